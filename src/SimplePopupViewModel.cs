/// <summary>
/// A popup with a title, subtitle, message and one button; it shows what Params holds when it opens.
/// </summary>
public class SimplePopupViewModel : BaseViewModel
{
	public class Parameter
	{
		public string Title { get; set; }
		public string SubTitle { get; set; }
		public string Message { get; set; }
		public string Done { get; set; }
	}

	/// <summary>Set before the popup is shown.</summary>
	public static Parameter Params;

	public Parameter Content { get; private set; }

	public void Init()
	{
		Content = Params;
	}
}
