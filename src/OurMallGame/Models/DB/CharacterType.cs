namespace OurMallGame.Models.DB
{
	/// <summary>
	/// Values of Character.CharacterType.
	/// </summary>
	public static class CharacterType
	{
		public const string Customer = "customer";
		public const string Unique_Customer = "unique customer";
	}
}
