/*
 * Publish and subscribe by event type, with sync and async handler overloads for Subscribe and
 * Unsubscribe, plus a settable unseen-notifications flag.
 */
namespace ValtaVan.UILibrary.Services.Interfaces;

public interface IEventAggregator
{
    bool HasUnseenNotifications { get; }
    void Subscribe<TEvent>(Action<TEvent> handler);
    void Subscribe<TEvent>(Func<TEvent, Task> handler);
    void Unsubscribe<TEvent>(Action<TEvent> handler);
    void Unsubscribe<TEvent>(Func<TEvent, Task> handler);
    Task PublishAsync<TEvent>(TEvent eventToPublish);
    void SetHasUnseenNotifications(bool hasUnseen);
}
