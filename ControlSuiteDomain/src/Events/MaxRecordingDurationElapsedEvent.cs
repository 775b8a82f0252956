/*
 * A domain event with no data that hands itself to the publisher passed in.
 */
using ControlSuiteDomain.Services.Events;

namespace ControlSuiteDomain.Events
{
    public class MaxRecordingDurationElapsedEvent : IDomainEvent
    {
        public void Publish(IDomainEventPublisher publisher)
        {
            publisher.PublishEvent(this);
        }
    }
}
