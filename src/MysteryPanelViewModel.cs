using System.Collections.Generic;
using System.Linq;
using OurMallGame.Models.DB;

/// <summary>
/// The mystery box panel on one mystery set (0 for the default): a tile for each thing the set
/// holds; tapping a tile selects it.
/// </summary>
public class MysteryPanelViewModel : BaseViewModel
{
	public class Parameters
	{
		public int SelectedSetId { get; set; }
	}

	public Parameters Parameter { get; private set; }

	public MysterySet MysterySet { get; private set; }

	public IList<MysteryContentElementViewModel> Contents { get; private set; }

	private MysteryContentElementViewModel _SelectedContent;
	public MysteryContentElementViewModel SelectedContent
	{
		get { return _SelectedContent; }
		private set
		{
			_SelectedContent = value;
			RaisePropertyChanged(() => SelectedContent);
		}
	}

	public void Init(Parameters parameters)
	{
		Parameter = parameters;
		MysterySet = GameController.Instance.MysteryService.GetMysterySetById(parameters.SelectedSetId);
		Contents = new List<MysteryContentElementViewModel>();
		if (MysterySet == null)
			return;
		foreach (var content in UserDataService.Connection.Table<MysterySetContent>().ToList().Where(x => x.MysterySetId == MysterySet.MysterySetId))
		{
			var tile = new MysteryContentElementViewModel();
			tile.MysterySetContent = content;
			tile.OnMysteryContentChanged();
			tile.OnSelectedCallback = x => SelectedContent = x;
			Contents.Add(tile);
		}
	}
}
