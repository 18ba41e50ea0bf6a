using Cirrious.MvvmCross.Plugins.Messenger;

/// <summary>
/// Published when the game asks to be started again from the beginning (after a reset).
/// </summary>
public class RestartGameMessage : MvxMessage
{
	public RestartGameMessage(object sender) : base(sender)
	{
	}
}
