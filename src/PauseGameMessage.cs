using Cirrious.MvvmCross.Plugins.Messenger;

/// <summary>
/// Published when the application is paused (sent to the background).
/// </summary>
public class PauseGameMessage : MvxMessage
{
	public PauseGameMessage(object sender) : base(sender)
	{
	}
}
