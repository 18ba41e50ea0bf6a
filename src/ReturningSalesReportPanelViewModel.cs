using System.Collections.Generic;

/// <summary>
/// The welcome-back sales report: coins each boutique sold while the player was away, collected when the report
/// closes.
/// </summary>
public class ReturningSalesReportPanelViewModel : BaseViewModel
{
	public IDictionary<int, int> BoutiqueCoins { get; private set; }

	public void Init()
	{
		BoutiqueCoins = GameController.Instance.FurnitureService.OfflineSellBoutiqueCoins;
	}

	protected override bool DoClose()
	{
		GameController.Instance.FurnitureService.CollectAllOfflineSellBoutiqueCoins();
		return base.DoClose();
	}
}
