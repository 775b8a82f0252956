namespace ControlSuiteDomain.Services.Events;

using ControlSuiteDomain.Events;

/// <summary>
/// Contains methods for registering listeners to receive events from a shared pool.
/// </summary>
public interface IDomainEventPublisher
{
    /// <summary>
    /// Inform all dependencies of the given event that it has occurred.
    /// </summary>
    /// <typeparam name="T">The type of the event. This is used to select dependencies.</typeparam>
    /// <param name="domainEvent">The event to fire.</param>
    void PublishEvent<T>(T domainEvent) where T : IDomainEvent;

    /// <summary>
    /// Register a new subscriber for a particular event in the pool.
    /// </summary>
    /// <typeparam name="T">The type of the event this subscriber wants to listen for.</typeparam>
    void Subscribe<T>(IDomainEventSubscriber<T> subscriber) where T : IDomainEvent;

    /// <summary>
    /// De-register a subscriber for a particular event from the pool.
    /// </summary>
    /// <typeparam name="T">The type of the event this subscriber wants to remove from the queue.</typeparam>
    void Unsubscribe<T>(IDomainEventSubscriber<T> subscriber) where T : IDomainEvent;
}
