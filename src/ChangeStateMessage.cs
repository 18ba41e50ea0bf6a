using System;
using Cirrious.MvvmCross.Plugins.Messenger;
using OurMallGame.Services;

/// <summary>
/// Asks the main menu to move to the parameter's state; the callback runs once the change is done.
/// </summary>
public class ChangeStateMessage : MvxMessage
{
	public ChangeStateMessage(object sender) : base(sender)
	{
	}

	public ChangeStateBaseParameter Param { get; set; }

	public Action CallBack { get; set; }
}
