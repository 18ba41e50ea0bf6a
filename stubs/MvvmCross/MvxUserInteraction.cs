// Stand-in for the MvvmCross user-interaction plug-in as the game uses it
// (Cirrious.MvvmCross.Plugins.UserInteraction): an alert is shown in a view component of the given
// type on its own GameObject and stays open until a button answers it or its view closes it; then
// the view goes and the callback runs with the answered alert.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Cirrious.MvvmCross.Plugins.UserInteraction
{
	public class Alert
	{
		public string Title { get; set; }
		public string Message { get; set; }
		public string OkButtonText { get; set; }
		/// <summary>Null when the alert has no cancel button.</summary>
		public string CancelButtonText { get; set; }

		public bool IsClosed { get; private set; }
		/// <summary>True when the OK button closed the alert.</summary>
		public bool IsConfirmed { get; private set; }

		internal event Action<Alert> Closed;

		/// <summary>The OK button.</summary>
		public void Confirm()
		{
			Close(true);
		}

		/// <summary>The cancel button, or the alert closed without an answer.</summary>
		public void Cancel()
		{
			Close(false);
		}

		private void Close(bool confirmed)
		{
			if (IsClosed)
				return;
			IsClosed = true;
			IsConfirmed = confirmed;
			var closed = Closed;
			if (closed != null)
				closed(this);
		}

		public override string ToString()
		{
			return Title + ": " + Message;
		}
	}

	/// <summary>A view that shows an alert gets it here.</summary>
	public interface IMvxAlertView
	{
		Alert Alert { get; set; }
	}

	public interface IMvxUserInteraction
	{
		bool IsAlertExist { get; }
		void ShowAlert<TView>(Alert alert, Action<Alert> onClosed) where TView : Component;
	}

	public class MvxUserInteraction : IMvxUserInteraction
	{
		private readonly object _lock = new object();
		private readonly List<Alert> _open = new List<Alert>();

		public bool IsAlertExist
		{
			get
			{
				lock (_lock)
					return _open.Count > 0;
			}
		}

		/// <summary>The alerts shown and not yet answered, oldest first.</summary>
		public IList<Alert> OpenAlerts
		{
			get
			{
				lock (_lock)
					return _open.ToList();
			}
		}

		public void ShowAlert<TView>(Alert alert, Action<Alert> onClosed) where TView : Component
		{
			Debug.Log("Alert: " + alert);
			lock (_lock)
				_open.Add(alert);
			var view = new GameObject(typeof(TView).Name).AddComponent<TView>();
			var alertView = view as IMvxAlertView;
			if (alertView != null)
				alertView.Alert = alert;
			alert.Closed += closed =>
			{
				lock (_lock)
					_open.Remove(closed);
				UnityEngine.Object.Destroy(view.gameObject);
				if (onClosed != null)
					onClosed(closed);
			};
		}
	}
}
