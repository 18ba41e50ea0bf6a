using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Cirrious.CrossCore.WeakSubscription;
using OurMallGame.Services;

/// <summary>
/// The characters in the boutique as the view shows them: a CharacterViewModel for each, following
/// the character service's list.
/// </summary>
public class CharacterListViewModel : BaseViewModel
{
	public CharacterListViewModel(UserDataService userDataService)
	{
		UserDataService = userDataService;
	}

	public ObservableCollection<CharacterViewModel> List { get; private set; }

	public void Init()
	{
		var characters = GameController.Instance.CharacterService.CharacterList;
		List = new ObservableCollection<CharacterViewModel>(characters.Select(x => new CharacterViewModel(this, x)));
		var changing = characters as INotifyCollectionChanged;
		if (changing != null)
			AddDisposable(changing.WeakSubscribe(OnCharacterCollectionChanged));
	}

	/// <summary>
	/// Taps on the characters act only while the furniture list is in Normal or Stock mode and the
	/// furniture service allows normal actions.
	/// </summary>
	public bool CanDoNormalAction
	{
		get
		{
			var furnitureService = GameController.Instance.FurnitureService;
			return (furnitureService.FurnitureCollectionViewMode == FurnitureCollectionViewMode.Normal
				|| furnitureService.FurnitureCollectionViewMode == FurnitureCollectionViewMode.Stock)
				&& furnitureService.CanDoNormalAction;
		}
	}

	private void OnCharacterCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		// The list drives the bindings, so it changes on the main thread only.
		InvokeOnMainThread(() =>
		{
			if (e.OldItems != null)
				foreach (OmgCharacter character in e.OldItems)
				{
					var viewModel = List.FirstOrDefault(x => x.Character == character);
					if (viewModel != null)
						List.Remove(viewModel);
				}
			if (e.NewItems != null)
				foreach (OmgCharacter character in e.NewItems)
					List.Add(new CharacterViewModel(this, character));
			if (e.Action == NotifyCollectionChangedAction.Reset)
			{
				List.Clear();
				foreach (var character in GameController.Instance.CharacterService.CharacterList)
					List.Add(new CharacterViewModel(this, character));
			}
		});
	}
}
