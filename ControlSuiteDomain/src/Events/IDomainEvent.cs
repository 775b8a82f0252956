namespace ControlSuiteDomain.Events;

using ControlSuiteDomain.Services.Events;

/// <summary>
/// A member of the Domain Events system.
/// </summary>
public interface IDomainEvent
{
    /// <summary>
    /// Triggers the event's action on the given publisher.
    /// </summary>
    void Publish(IDomainEventPublisher publisher);
}
