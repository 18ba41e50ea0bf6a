using OurMallGame.Models.DB;

/// <summary>
/// A contest whose reward item was replaced: players who earned OldRewardItemId get
/// NewRewardItemId. FixCount counts the revisions of the fix; a revision above 1 is applied again
/// on devices that only had an earlier one.
/// </summary>
public class ContestFix
{
	public ContestId ContestId;
	public int OldRewardItemId;
	public int NewRewardItemId;
	public int FixCount = 1;

	public bool ForceFixAgain
	{
		get { return FixCount > 1; }
	}
}
