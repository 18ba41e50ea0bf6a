namespace OurMallGame.Models.DB
{
	/// <summary>
	/// The state of an unlocked customer character, saved as its int value.
	/// </summary>
	public enum CharacterUnlockState
	{
		Deactivated = 0,
		Active = 1
	}
}
