using System;
using System.Collections.Generic;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Plugins.UserInteraction;
using OurMallGame.Services;

/// <summary>
/// The base of the game's view models: the user data and statistics services from the container,
/// messenger subscriptions kept until disposal, popups shown by type with a close callback, and
/// alerts.
/// </summary>
public class BaseViewModel : MvxViewModel, IDisposable
{
	private readonly List<MvxSubscriptionToken> _tokens = new List<MvxSubscriptionToken>();
	private readonly List<IDisposable> _disposables = new List<IDisposable>();

	public BaseViewModel()
	{
		UserDataService userDataService;
		if (Mvx.TryResolve(out userDataService))
			UserDataService = userDataService;
		StatisticsService statisticsService;
		if (Mvx.TryResolve(out statisticsService))
			StatisticsService = statisticsService;
	}

	public UserDataService UserDataService { get; protected set; }

	public StatisticsService StatisticsService { get; protected set; }

	public BaseViewModel Parent { get; protected set; }

	/// <summary>True once the close command has run, until a view model that is entered again resets it.</summary>
	public bool IsCalledCloseCommand { get; protected set; }

	private string _TitleBarText;
	public string TitleBarText
	{
		get { return _TitleBarText; }
		set
		{
			_TitleBarText = value;
			RaisePropertyChanged(() => TitleBarText);
		}
	}

	private ICommand _CloseCommand;
	public ICommand CloseCommand
	{
		get
		{
			return _CloseCommand ?? (_CloseCommand = new MvxCommand(() =>
			{
				IsCalledCloseCommand = true;
				DoClose();
			}));
		}
	}

	protected virtual bool DoClose()
	{
		return Close(this);
	}

	/// <summary>Closes this view model, handing the result to the close callback of whoever showed it.</summary>
	protected bool CloseWithResult(object result)
	{
		return ViewDispatcher.ChangePresentation(new MvxClosePresentationHint(this, result));
	}

	/// <summary>Closes this view model's own view; what it showed and subscribed to stays.</summary>
	protected void Clear()
	{
		Close(this);
	}

	protected bool ShowViewModel<T>(object param = null, IMvxBundle bundle = null, Action<object> onClose = null) where T : IMvxViewModel
	{
		return ViewDispatcher.ShowViewModel(new MvxViewModelRequest(typeof(T), param, bundle) { OnClosed = onClose });
	}

	/// <summary>Shows the alert; OK runs onOk, any other close runs onCancel.</summary>
	public void ShowAlert(Alert alert, Action onOk = null, Action onCancel = null)
	{
		Mvx.Resolve<IMvxUserInteraction>().ShowAlert<AlertView>(alert, closed =>
		{
			if (closed.IsConfirmed)
			{
				if (onOk != null)
					onOk();
			}
			else if (onCancel != null)
				onCancel();
		});
	}

	protected MvxSubscriptionToken Subscribe<T>(Action<T> onMessage) where T : MvxMessage
	{
		var token = Mvx.Resolve<IMvxMessenger>().Subscribe<T>(onMessage);
		lock (_tokens)
			_tokens.Add(token);
		return token;
	}

	protected void Unsubscribe(MvxSubscriptionToken token)
	{
		lock (_tokens)
			_tokens.Remove(token);
		token.Dispose();
	}

	protected void Publish<T>(T message) where T : MvxMessage
	{
		Mvx.Resolve<IMvxMessenger>().Publish(message);
	}

	protected void AddDisposable(IDisposable disposable)
	{
		lock (_disposables)
			_disposables.Add(disposable);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>Ends the messenger subscriptions and disposes what was added with AddDisposable.</summary>
	protected virtual void Dispose(bool disposing)
	{
		if (!disposing)
			return;
		MvxSubscriptionToken[] tokens;
		lock (_tokens)
		{
			tokens = _tokens.ToArray();
			_tokens.Clear();
		}
		foreach (var token in tokens)
			token.Dispose();
		IDisposable[] disposables;
		lock (_disposables)
		{
			disposables = _disposables.ToArray();
			_disposables.Clear();
		}
		foreach (var disposable in disposables)
			disposable.Dispose();
	}
}
