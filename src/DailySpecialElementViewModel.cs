using System;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using OurMallGame.Models.DB;

/// <summary>
/// A cell of the daily special lists: one of today's featured items or an item on sale; tapping
/// it hands the item to onTapped.
/// </summary>
public class DailySpecialElementViewModel : DressupElementViewModel
{
	private readonly Action<IDressupObject> _onTapped;

	public DailySpecialElementViewModel(int index, UserDataService userDataService, DressupViewModel parent, IDressupObject item, bool isFeaturedToday = false, Action<IDressupObject> onTapped = null)
		: base(parent, null, null, index)
	{
		UserDataService = userDataService;
		IsFeaturedToday = isFeaturedToday;
		_onTapped = onTapped;
		UpdateElement(item, 0f);
	}

	public bool IsFeaturedToday { get; private set; }

	private ICommand _TapCommand;
	public override ICommand SelectProductCommand
	{
		get
		{
			return _TapCommand ?? (_TapCommand = new MvxCommand(() =>
			{
				if (_onTapped != null)
					_onTapped(DressupObject);
			}));
		}
	}
}
