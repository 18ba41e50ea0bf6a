using Cirrious.MvvmCross.Plugins.Messenger;

/// <summary>
/// Published when the application comes back from a pause.
/// </summary>
public class ResumeGameMessage : MvxMessage
{
	public ResumeGameMessage(object sender) : base(sender)
	{
	}
}
