// Stand-in for MvvmCross 3's weak subscriptions (Cirrious.CrossCore.WeakSubscription): handlers for
// property and collection changes held by weak reference to their target; Dispose unsubscribes.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Cirrious.CrossCore.WeakSubscription
{
	public abstract class MvxWeakEventSubscription<TEventArgs> : IDisposable where TEventArgs : EventArgs
	{
		private readonly WeakReference _target;
		private readonly MethodInfo _method;
		private readonly bool _static;
		private bool _subscribed;

		protected MvxWeakEventSubscription(Delegate handler)
		{
			_static = handler.Target == null;
			_target = new WeakReference(handler.Target);
			_method = handler.Method;
		}

		protected abstract void AddHandler();
		protected abstract void RemoveHandler();

		protected void Subscribe()
		{
			AddHandler();
			_subscribed = true;
		}

		protected void OnSourceEvent(object sender, TEventArgs e)
		{
			var target = _target.Target;
			if (target == null && !_static)
			{
				Dispose();
				return;
			}
			try
			{
				_method.Invoke(target, new object[] { sender, e });
			}
			catch (TargetInvocationException ex)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
			}
		}

		public void Dispose()
		{
			if (!_subscribed)
				return;
			RemoveHandler();
			_subscribed = false;
		}
	}

	public class MvxNotifyPropertyChangedEventSubscription : MvxWeakEventSubscription<PropertyChangedEventArgs>
	{
		/// <summary>
		/// The source is held strongly, so it lives at least as long as this subscription;
		/// MvvmCross holds the source by weak reference as well as the handler's target.
		/// </summary>
		private readonly INotifyPropertyChanged _source;
		private readonly string _propertyName;

		public MvxNotifyPropertyChangedEventSubscription(INotifyPropertyChanged source, string propertyName, Delegate handler)
			: base(handler)
		{
			_source = source;
			_propertyName = propertyName;
			Subscribe();
		}

		protected override void AddHandler()
		{
			_source.PropertyChanged += OnPropertyChanged;
		}

		protected override void RemoveHandler()
		{
			_source.PropertyChanged -= OnPropertyChanged;
		}

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_propertyName == null || string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _propertyName)
				OnSourceEvent(sender, e);
		}
	}

	public class MvxNotifyCollectionChangedEventSubscription : MvxWeakEventSubscription<NotifyCollectionChangedEventArgs>
	{
		/// <summary>
		/// As with the property subscription, the source is held strongly here, not weakly as in
		/// MvvmCross.
		/// </summary>
		private readonly INotifyCollectionChanged _source;

		public MvxNotifyCollectionChangedEventSubscription(INotifyCollectionChanged source, Delegate handler)
			: base(handler)
		{
			_source = source;
			Subscribe();
		}

		protected override void AddHandler()
		{
			_source.CollectionChanged += OnSourceEvent;
		}

		protected override void RemoveHandler()
		{
			_source.CollectionChanged -= OnSourceEvent;
		}
	}

	public static class MvxWeakSubscriptionExtensionMethods
	{
		/// <summary>Subscribes to the changes of the one property the expression names.</summary>
		public static MvxNotifyPropertyChangedEventSubscription WeakSubscribe<T>(this INotifyPropertyChanged source, Expression<Func<T>> property, EventHandler<PropertyChangedEventArgs> eventHandler)
		{
			var body = property.Body;
			if (body is UnaryExpression)
				body = ((UnaryExpression)body).Operand;
			var member = body as MemberExpression;
			if (member == null)
				throw new ArgumentException("Not a property expression: " + property);
			return new MvxNotifyPropertyChangedEventSubscription(source, member.Member.Name, eventHandler);
		}

		public static MvxNotifyCollectionChangedEventSubscription WeakSubscribe(this INotifyCollectionChanged source, EventHandler<NotifyCollectionChangedEventArgs> eventHandler)
		{
			return new MvxNotifyCollectionChangedEventSubscription(source, eventHandler);
		}
	}
}
