using System;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using UnityEngine;

/// <summary>
/// The status bar over the main menu: its layout, the contest indicator, the VIP panel and the
/// club chat window it opens, and the outfit and boutique shares it posts to the club.
/// </summary>
public class StatusBarViewModel : BaseViewModel
{
	public enum StatusBarType
	{
		Normal,
		Half,
		None,
	}

	/// <summary>Runs whenever a popup opens from the status bar.</summary>
	public Action OnOpenPopup = delegate { };

	/// <summary>Runs with true when the chat window opens and false when it closes.</summary>
	public Action<bool> OnOpenningChatWindow = delegate { };

	public StatusBarViewModel(MainMenuViewModel mainMenu)
	{
		Parent = mainMenu;
		UserDataService = mainMenu.UserDataService;
	}

	public void Init()
	{
		ContestIndicatorViewModel = new ContestIndicatorViewModel(UserDataService);
		CurrentStatusBarType = StatusBarType.Normal;
	}

	public ContestIndicatorViewModel ContestIndicatorViewModel { get; private set; }

	private StatusBarType _CurrentStatusBarType;
	public StatusBarType CurrentStatusBarType
	{
		get { return _CurrentStatusBarType; }
		private set
		{
			_CurrentStatusBarType = value;
			RaisePropertyChanged(() => CurrentStatusBarType);
		}
	}

	public void SetStatus(StatusBarType type)
	{
		CurrentStatusBarType = type;
	}

	private bool _IsOpenChat;
	public bool IsOpenChat
	{
		get { return _IsOpenChat; }
		set
		{
			if (_IsOpenChat == value)
				return;
			_IsOpenChat = value;
			RaisePropertyChanged(() => IsOpenChat);
			if (value)
				OnOpenPopup();
			OnOpenningChatWindow(value);
		}
	}

	private ICommand _ChatCloseCommand;
	public ICommand ChatCloseCommand
	{
		get { return _ChatCloseCommand ?? (_ChatCloseCommand = new MvxCommand(() => IsOpenChat = false)); }
	}

	private bool _IsOpenVIPPanel;
	public bool IsOpenVIPPanel
	{
		get { return _IsOpenVIPPanel; }
		private set
		{
			_IsOpenVIPPanel = value;
			RaisePropertyChanged(() => IsOpenVIPPanel);
		}
	}

	private VIPLevelConfig _VIPPanelLevelConfig;
	/// <summary>The VIP level the VIP panel shows.</summary>
	public VIPLevelConfig VIPPanelLevelConfig
	{
		get { return _VIPPanelLevelConfig; }
		private set
		{
			_VIPPanelLevelConfig = value;
			RaisePropertyChanged(() => VIPPanelLevelConfig);
		}
	}

	public void ShowVIPPanel(VIPLevelConfig vip)
	{
		CloseStatusBarPopups();
		VIPPanelLevelConfig = vip;
		IsOpenVIPPanel = true;
		OnOpenPopup();
	}

	/// <summary>Closes the VIP panel and the contest details, and the chat window too when asked.</summary>
	public void CloseStatusBarPopups(bool closeChat = false)
	{
		IsOpenVIPPanel = false;
		ContestIndicatorViewModel.ShowDetails = false;
		if (closeChat)
			IsOpenChat = false;
	}

	private string _LastSharedMessage;
	/// <summary>The last share posted to the club chat.</summary>
	public string LastSharedMessage
	{
		get { return _LastSharedMessage; }
		private set
		{
			_LastSharedMessage = value;
			RaisePropertyChanged(() => LastSharedMessage);
		}
	}

	/// <summary>Posts an outfit share (caption, background and picture address) to the club chat and opens it.</summary>
	public void DoShareOutfit(string message, string backgroundTexture, string url)
	{
		PostToClub(string.Join(";;", new[] { message, url, backgroundTexture }));
	}

	private ICommand _ShareBoutiqueCommand;
	/// <summary>Posts a boutique share ("caption;;picture;;thumbnail") to the club chat and opens it.</summary>
	public ICommand ShareBoutiqueCommand
	{
		get { return _ShareBoutiqueCommand ?? (_ShareBoutiqueCommand = new MvxCommand<string>(PostToClub)); }
	}

	private void PostToClub(string payload)
	{
		Debug.Log(string.Format("Share to {0}: {1}", ClubService.MyClubInfo.ClubDisplayName, payload));
		LastSharedMessage = payload;
		IsOpenChat = true;
	}
}
