/*
 * Runs in-process publish/subscribe keyed by event type, keeping one list of handlers per type.
 * Subscribe and Unsubscribe accept either a synchronous Action or an async Func returning Task,
 * and both feed shared internals. Those internals create a type's list on first use and remove it
 * once it is empty. PublishAsync invokes handlers in subscription order and awaits each async one
 * before starting the next. The class also carries an unseen-notifications flag that callers set
 * and read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValtaVan.UILibrary.Services.Interfaces;

namespace ValtaVan.UILibrary.Services
{
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, List<Delegate>> _subscriptions = new Dictionary<Type, List<Delegate>>();
        private bool _hasUnseenNotifications;

        public bool HasUnseenNotifications => _hasUnseenNotifications;

        public void Subscribe<TEvent>(Action<TEvent> handler)
        {
            SubscribeInternal<TEvent>(handler);
        }
        public void Subscribe<TEvent>(Func<TEvent, Task> handler)
        {
            SubscribeInternal<TEvent>(handler);
        }

        public void Unsubscribe<TEvent>(Action<TEvent> handler)
        {
            UnsubscribeInternal<TEvent>(handler);
        }
        public void Unsubscribe<TEvent>(Func<TEvent, Task> handler)
        {
            UnsubscribeInternal<TEvent>(handler);
        }

        public async Task PublishAsync<TEvent>(TEvent eventToPublish)
        {
            // The lookup uses the compile-time TEvent, so only handlers registered for exactly
            // that type are invoked.
            var eventType = typeof(TEvent);

            if (_subscriptions.TryGetValue(eventType, out var handlers))
            {
                // Iterates over a copy, so a handler that subscribes or unsubscribes while
                // publishing does not break the enumeration.
                var handlersToInvoke = new List<Delegate>(handlers);

                foreach (var handler in handlersToInvoke)
                {
                    if (handler is Action<TEvent> typedAction)
                    {
                        typedAction(eventToPublish);
                    }
                    else if (handler is Func<TEvent, Task> typedFunc)
                    {
                        await typedFunc(eventToPublish);
                    }
                }
            }
        }

        public void SetHasUnseenNotifications(bool hasUnseen)
        {
            _hasUnseenNotifications = hasUnseen;
        }

        private void SubscribeInternal<TEvent>(Delegate handler)
        {
            var eventType = typeof(TEvent);
            if (!_subscriptions.ContainsKey(eventType))
            {
                _subscriptions[eventType] = new List<Delegate>();
            }
            // Duplicates are kept, so a handler subscribed twice runs twice per publish.
            _subscriptions[eventType].Add(handler);
        }

        private void UnsubscribeInternal<TEvent>(Delegate handler)
        {
            var eventType = typeof(TEvent);
            if (_subscriptions.ContainsKey(eventType))
            {
                // List.Remove drops only the first entry equal to the delegate, where equality
                // means the same target and method.
                _subscriptions[eventType].Remove(handler);
                if (_subscriptions[eventType].Count == 0)
                {
                    _subscriptions.Remove(eventType);
                }
            }
        }
    }
}
