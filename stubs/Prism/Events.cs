// Small working replacement for Prism's event aggregator (Prism.Events), written from BRAVEBEX.Maps' callers:
// one event object per type; Publish calls the subscribers at once, on the publisher's thread, in subscription order.
namespace Prism.Events
{
	public interface IEventAggregator
	{
		TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
	}

	public class EventAggregator : IEventAggregator
	{
		private readonly Dictionary<Type, EventBase> _events = new();

		public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
		{
			lock (_events)
			{
				if (!_events.TryGetValue(typeof(TEvent), out var e))
					_events[typeof(TEvent)] = e = new TEvent();
				return (TEvent)e;
			}
		}
	}

	public sealed class SubscriptionToken
	{
	}

	public abstract class EventBase
	{
		private readonly List<Delegate> _subscribers = new();

		protected SubscriptionToken InternalSubscribe(Delegate action)
		{
			ArgumentNullException.ThrowIfNull(action);
			lock (_subscribers)
				_subscribers.Add(action);
			// The token is empty, so unlike Prism it cannot unsubscribe; Unsubscribe takes the
			// delegate.
			return new SubscriptionToken();
		}

		protected void InternalUnsubscribe(Delegate action)
		{
			lock (_subscribers)
				_subscribers.Remove(action);
		}

		protected Delegate[] Subscribers()
		{
			lock (_subscribers)
				return _subscribers.ToArray();
		}
	}

	public class PubSubEvent : EventBase
	{
		public SubscriptionToken Subscribe(Action action) => InternalSubscribe(action);

		public void Publish()
		{
			foreach (Action action in Subscribers())
				action();
		}
	}

	// Subscribers are held strongly, so keepSubscriberReferenceAlive makes no difference.
	public class PubSubEvent<TPayload> : EventBase
	{
		public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive = false) => InternalSubscribe(action);

		public void Unsubscribe(Action<TPayload> subscriber) => InternalUnsubscribe(subscriber);

		public void Publish(TPayload payload)
		{
			foreach (Action<TPayload> action in Subscribers())
				action(payload);
		}
	}
}
