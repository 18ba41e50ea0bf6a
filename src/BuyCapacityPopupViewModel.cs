/// <summary>
/// The popup offering more capacity for a furniture type.
/// </summary>
public class BuyCapacityPopupViewModel : BaseViewModel
{
	public class Parameters
	{
		public int FurnitureTypeId { get; set; }
	}

	/// <summary>True while the popup is shown.</summary>
	public static bool IsShowing { get; private set; }

	public Parameters Parameter { get; private set; }

	public void Init(Parameters parameters)
	{
		Parameter = parameters;
		IsShowing = true;
	}

	protected override bool DoClose()
	{
		IsShowing = false;
		return base.DoClose();
	}
}
