using OurMallGame.Models.DB;

/// <summary>
/// What the contest indicator's "go" shortcut hands to the screens: the requirement and the
/// condition of it to take the player to.
/// </summary>
public class ContestRequirementGoParameter
{
	public ContestRequirement Requirement { get; set; }

	public ContestRequirementContent ShortcutCondition { get; set; }
}
