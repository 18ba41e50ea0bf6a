using Cirrious.MvvmCross.Plugins.Messenger;

/// <summary>
/// What the main menu's header and slot bar show: coins and gems, XP, whether the slot bar may
/// expand, and whether it is hidden outright.
/// </summary>
public class HeaderUIMessage : MvxMessage
{
	public HeaderUIMessage(object sender) : base(sender)
	{
	}

	public bool ShowCoinGems { get; set; }

	public bool ShowXP { get; set; }

	public bool CanExpandSlotBar { get; set; }

	public bool ForceHideSlotBar { get; set; }
}
