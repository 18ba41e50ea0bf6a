using System;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;

/// <summary>
/// A tab entry of a dress-up list: a category or brand by index, selectable, possibly locked with
/// the level that unlocks it.
/// </summary>
public class ElementViewModel : BaseViewModel
{
	private readonly Action<ElementViewModel> _onSelect;

	/// <summary>Raised when the list should scroll to this entry.</summary>
	public event Action<ElementViewModel> ScrollRequested;

	public ElementViewModel(int index, string name, Action<ElementViewModel> onSelect)
	{
		Index = index;
		Name = name;
		_onSelect = onSelect;
	}

	public int Index { get; private set; }

	public string Name { get; private set; }

	private bool _IsSelected;
	public bool IsSelected
	{
		get { return _IsSelected; }
		set
		{
			_IsSelected = value;
			RaisePropertyChanged(() => IsSelected);
		}
	}

	private bool _IsLocked;
	public bool IsLocked
	{
		get { return _IsLocked; }
		set
		{
			_IsLocked = value;
			RaisePropertyChanged(() => IsLocked);
		}
	}

	private string _LockText;
	public string LockText
	{
		get { return _LockText; }
		set
		{
			_LockText = value;
			RaisePropertyChanged(() => LockText);
		}
	}

	private ICommand _SelectCommand;
	/// <summary>Selects the entry; a locked entry does nothing.</summary>
	public ICommand SelectCommand
	{
		get
		{
			return _SelectCommand ?? (_SelectCommand = new MvxCommand(() =>
			{
				if (!IsLocked && _onSelect != null)
					_onSelect(this);
			}));
		}
	}

	public void Scroll()
	{
		var scroll = ScrollRequested;
		if (scroll != null)
			scroll(this);
	}
}
