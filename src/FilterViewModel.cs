using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;

/// <summary>
/// Where the filter panel was opened from.
/// </summary>
public enum FilterPosition
{
	Dressup,
}

/// <summary>
/// Which list the filter panel filters.
/// </summary>
public enum FilterListType
{
	AllFashion,
	AllLook,
	Award,
	Brand,
	Look,
	Other,
	Tattoo,
	VipShop,
}

/// <summary>
/// The filter panel: tags are chosen on a copy of the current dress-up filter, which replaces the
/// user data service's filter when applied.
/// </summary>
public class FilterViewModel : BaseViewModel
{
	public class Parameters
	{
		public FilterPosition PositionType { get; set; }
		public FilterListType ListType { get; set; }
	}

	public FilterPosition PositionType { get; private set; }

	public FilterListType ListType { get; private set; }

	public FilterParm Filter { get; private set; }

	public void Init(Parameters parameters)
	{
		PositionType = parameters.PositionType;
		ListType = parameters.ListType;
		Filter = new FilterParm(FilterParm.FilterTypeEnum.DRESS_UP);
		var current = UserDataService.DressupFilterParm;
		if (current != null)
		{
			Filter.ColorTagIds.AddRange(current.ColorTagIds);
			Filter.FeatureTagIds.AddRange(current.FeatureTagIds);
		}
	}

	private ICommand _ToggleColorTagCommand;
	public ICommand ToggleColorTagCommand
	{
		get
		{
			return _ToggleColorTagCommand ?? (_ToggleColorTagCommand = new MvxCommand<int>(id =>
			{
				if (!Filter.ColorTagIds.Remove(id))
					Filter.ColorTagIds.Add(id);
				RaisePropertyChanged(() => Filter);
			}));
		}
	}

	private ICommand _ApplyCommand;
	public ICommand ApplyCommand
	{
		get
		{
			return _ApplyCommand ?? (_ApplyCommand = new MvxCommand(() =>
			{
				UserDataService.DressupFilterParm = Filter;
				DoClose();
			}));
		}
	}
}
