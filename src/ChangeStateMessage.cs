using System;
using Cirrious.MvvmCross.Plugins.Messenger;
using OurMallGame.Services;

/// <summary>
/// Asks the main menu to move to the parameter's state; the callback runs once the change is done.
/// </summary>
public class ChangeStateMessage : MvxMessage
{
	public ChangeStateMessage(object sender, ChangeStateBaseParameter param, Action callBack = null) : base(sender)
	{
		Param = param;
		CallBack = callBack;
	}

	public ChangeStateBaseParameter Param { get; private set; }

	public Action CallBack { get; private set; }
}
