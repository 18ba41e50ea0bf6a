using Cirrious.MvvmCross.Plugins.Messenger;

/// <summary>
/// Moves the character list back to its normal mode.
/// </summary>
public class CharacterCollectionViewChangeModeMessage : MvxMessage
{
	private CharacterCollectionViewChangeModeMessage(object sender) : base(sender)
	{
	}

	public static CharacterCollectionViewChangeModeMessage ChangeToNormalMode(object sender)
	{
		return new CharacterCollectionViewChangeModeMessage(sender);
	}
}
