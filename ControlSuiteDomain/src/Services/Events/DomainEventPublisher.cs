/*
 * Routes domain events to the subscribers registered for each event type, guarding the registry
 * with one lock while handlers run outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ControlSuiteDomain.Events;

namespace ControlSuiteDomain.Services.Events
{
    public class DomainEventPublisher : IDomainEventPublisher
    {
        /// <summary>
        /// Keyed by the generic type given to Subscribe, so PublishEvent matches on the static type
        /// T, not on the event's runtime type.
        /// </summary>
        private Dictionary<Type, List<IDomainEventSubscriber>> _subscribers = [];
        private object _lock = new();

        public void Subscribe<T>(IDomainEventSubscriber<T> subscriber) where T : IDomainEvent
        {
            lock (_lock)
            {
                if (!_subscribers.ContainsKey(typeof(T)))
                {
                    _subscribers.Add(typeof(T), []);
                }
                // Adding the same subscriber twice is ignored; Unsubscribe leaves an emptied list
                // in place.
                if (!_subscribers[typeof(T)].Contains(subscriber))
                {
                    _subscribers[typeof(T)].Add(subscriber);
                }
            }
        }

        public void Unsubscribe<T>(IDomainEventSubscriber<T> subscriber) where T : IDomainEvent
        {
            lock (_lock)
            {
                if (_subscribers.ContainsKey(typeof(T)) && _subscribers[typeof(T)].Contains(subscriber))
                {
                    _subscribers[typeof(T)].Remove(subscriber);
                }
            }
        }

        public void PublishEvent<T>(T domainEvent) where T : IDomainEvent
        {
            List<IDomainEventSubscriber<T>>? subscriberList = null;
            lock (_lock)
            {
                // Copies the list under the lock, so handlers can subscribe or unsubscribe without
                // changing this pass; an exception from one handler stops the rest.
                subscriberList = _subscribers.GetValueOrDefault(typeof(T))?.Cast<IDomainEventSubscriber<T>>().ToList();
            }
            if (subscriberList == null)
            {
                return;
            }
            foreach (var subscriber in subscriberList)
            {
                subscriber.HandleEvent(domainEvent);
            }
        }
    }
}
