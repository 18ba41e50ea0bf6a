/// <summary>
/// The names of the A/B tests: each is the key the player's group is saved under and the name
/// the test is reported by.
/// </summary>
public static class ABTestGroup
{
	public const string NUXNewYou = "NUXNewYou";
	public const string NUXInitCoin = "NUXInitCoin";
	public const string NuxInitGem = "NuxInitGem";
	public const string NUXFirstOrderTime = "NUXFirstOrderTime";
}
