/// <summary>
/// The popup that announces an unlocked item.
/// </summary>
public class UnlockPopupViewModel : BaseViewModel
{
	public class Parameters
	{
		public string Name { get; set; }
		public string Thumbnail { get; set; }
		public string Description { get; set; }
		public bool CanOrderItem { get; set; }
		public bool CanWearItem { get; set; }
	}

	public Parameters Parameter { get; private set; }

	public void Init(Parameters parameters)
	{
		Parameter = parameters;
	}
}
