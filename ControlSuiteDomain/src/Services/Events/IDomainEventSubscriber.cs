namespace ControlSuiteDomain.Services.Events;

using ControlSuiteDomain.Events;

/// <summary>
/// Marker for any subscriber, so subscribers of different event types can be stored together.
/// </summary>
public interface IDomainEventSubscriber
{
}

/// <summary>
/// A member of the Domain Event system which wants to be notified when a particular type of event is fired.
/// </summary>
/// <typeparam name="T">The type of event for which it wants to be notified.</typeparam>
public interface IDomainEventSubscriber<T> : IDomainEventSubscriber where T : IDomainEvent
{
    /// <summary>
    /// Trigger handling of the specified event.
    /// </summary>
    void HandleEvent(T domainEvent);
}
