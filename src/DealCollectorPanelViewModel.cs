/// <summary>
/// The deal collector: the stamps of bought deals by page; page -1 with stamping plays the stamp of the newest deal.
/// </summary>
public class DealCollectorPanelViewModel : BaseViewModel
{
	public class Params
	{
		public int pageNumber { get; set; }
		public bool showStampingAnimation { get; set; }
	}

	public Params Parameters { get; private set; }

	public void Init(Params parameters)
	{
		Parameters = parameters;
	}
}
