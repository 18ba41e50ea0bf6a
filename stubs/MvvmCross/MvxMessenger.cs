// Stand-in for MvvmCross 3's messenger plug-in (Cirrious.MvvmCross.Plugins.Messenger): messages
// published to the subscribers of their type, in subscription order, until unsubscribed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cirrious.MvvmCross.Plugins.Messenger
{
	public abstract class MvxMessage
	{
		protected MvxMessage(object sender)
		{
			if (sender == null)
				throw new ArgumentNullException("sender");
			Sender = sender;
		}

		public object Sender { get; private set; }
	}

	public sealed class MvxSubscriptionToken : IDisposable
	{
		private readonly Action _dispose;

		public MvxSubscriptionToken(Guid id, Action dispose)
		{
			Id = id;
			_dispose = dispose;
		}

		public Guid Id { get; private set; }

		public void Dispose()
		{
			_dispose();
		}
	}

	public interface IMvxMessenger
	{
		MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
		void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
	}

	public class MvxMessengerHub : IMvxMessenger
	{
		private readonly object _lock = new object();
		private readonly List<Subscription> _subscriptions = new List<Subscription>();

		private class Subscription
		{
			public Guid Id;
			public Type MessageType;
			public Action<MvxMessage> Deliver;
		}

		/// <summary>
		/// The delivery action is held strongly until the token is disposed, unlike MvvmCross,
		/// whose default weak subscription also ends once the token is garbage collected.
		/// </summary>
		public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
		{
			if (deliveryAction == null)
				throw new ArgumentNullException("deliveryAction");
			var subscription = new Subscription
			{
				Id = Guid.NewGuid(),
				MessageType = typeof(TMessage),
				Deliver = message => deliveryAction((TMessage)message),
			};
			lock (_lock)
				_subscriptions.Add(subscription);
			return new MvxSubscriptionToken(subscription.Id, () => Unsubscribe(subscription.Id));
		}

		private void Unsubscribe(Guid id)
		{
			lock (_lock)
				_subscriptions.RemoveAll(x => x.Id == id);
		}

		public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
		{
			if (message == null)
				throw new ArgumentNullException("message");
			List<Subscription> receivers;
			lock (_lock)
				receivers = _subscriptions.Where(x => x.MessageType == message.GetType()).ToList();
			foreach (var receiver in receivers)
				receiver.Deliver(message);
		}
	}
}
