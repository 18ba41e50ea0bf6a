using System;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using OurMallGame.Models.DB;

/// <summary>
/// One cell of the dress-up grid. Tapping an object the player owns puts it on or takes it off;
/// tapping a locked one previews it and offers the unlock button, which buys, unlocks or designs
/// it.
/// </summary>
public class DressupElementViewModel : BaseViewModel
{
	private readonly Action<DressupElementViewModel> _preview;
	private readonly Action<DressupElementViewModel> _equipOrUnequip;

	public DressupElementViewModel(DressupViewModel parent, Action<DressupElementViewModel> preview, Action<DressupElementViewModel> equipOrUnequip, int index = 0)
	{
		Parent = parent;
		UserDataService = parent.UserDataService;
		_preview = preview;
		_equipOrUnequip = equipOrUnequip;
		Index = index;
	}

	public new DressupViewModel Parent
	{
		get { return (DressupViewModel)base.Parent; }
		protected set { base.Parent = value; }
	}

	public int Index { get; private set; }

	private IDressupObject _DressupObject;
	public IDressupObject DressupObject
	{
		get { return _DressupObject; }
		private set
		{
			_DressupObject = value;
			RaisePropertyChanged(() => DressupObject);
		}
	}

	private bool _IsWearing;
	public bool IsWearing
	{
		get { return _IsWearing; }
		private set
		{
			_IsWearing = value;
			RaisePropertyChanged(() => IsWearing);
		}
	}

	private bool _IsLocked;
	public bool IsLocked
	{
		get { return _IsLocked; }
		private set
		{
			_IsLocked = value;
			RaisePropertyChanged(() => IsLocked);
		}
	}

	/// <summary>True while a delayed refresh is pending.</summary>
	public bool IsRefreshing { get; private set; }

	private bool _ShowUnlockButton;
	public bool ShowUnlockButton
	{
		get { return _ShowUnlockButton; }
		set
		{
			_ShowUnlockButton = value;
			RaisePropertyChanged(() => ShowUnlockButton);
		}
	}

	/// <summary>Shows another object in this cell, refreshed after the delay.</summary>
	public void UpdateElement(IDressupObject data, float delay)
	{
		DressupObject = data;
		ShowUnlockButton = false;
		Refresh(delay);
	}

	/// <summary>Reads the worn and locked state again, at once or after the delay in seconds.</summary>
	public void Refresh(float delay = 0f)
	{
		if (delay <= 0f || GameController.Instance == null)
		{
			RefreshNow();
			return;
		}
		IsRefreshing = true;
		GameController.Instance.Delay(delay, RefreshNow);
	}

	private void RefreshNow()
	{
		IsRefreshing = false;
		if (DressupObject == null)
			return;
		IsWearing = Parent.IsWearingObject(DressupObject);
		IsLocked = !Parent.IsObjectUnlocked(DressupObject);
	}

	private ICommand _SelectProductCommand;
	public virtual ICommand SelectProductCommand
	{
		get
		{
			return _SelectProductCommand ?? (_SelectProductCommand = new MvxCommand(() =>
			{
				if (DressupObject == null)
					return;
				if (Parent.IsObjectUnlocked(DressupObject))
				{
					if (_equipOrUnequip != null)
						_equipOrUnequip(this);
				}
				else
				{
					if (_preview != null)
						_preview(this);
					Parent.OfferUnlock(this);
				}
			}));
		}
	}

	private ICommand _UnlockCommand;
	/// <summary>The unlock button: a product within the player's level is designed, anything else bought or unlocked.</summary>
	public ICommand UnlockCommand
	{
		get
		{
			return _UnlockCommand ?? (_UnlockCommand = new MvxCommand(() =>
			{
				if (DressupObject == null)
					return;
				var product = DressupObject as OurMallGame.Models.DB.Product;
				if (product != null && product.GetUnlockLevel() <= UserDataService.UserData.UserLevel)
					Parent.Design(product);
				else
					Parent.UnlockOrBuy(DressupObject);
			}));
		}
	}
}
