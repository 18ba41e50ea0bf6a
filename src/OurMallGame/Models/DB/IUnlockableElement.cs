namespace OurMallGame.Models.DB
{
	/// <summary>
	/// Something the player can own, named by its unlock type and id (the key of a UserUnlockItem).
	/// </summary>
	public interface IUnlockableElement
	{
		UnlockTypeEnum UnlockType { get; }

		int UnlockId { get; }
	}
}
