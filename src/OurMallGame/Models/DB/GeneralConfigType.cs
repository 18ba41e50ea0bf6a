namespace OurMallGame.Models.DB
{
	/// <summary>
	/// The keys of the general_config table, stored by name.
	/// </summary>
	public enum GeneralConfigType
	{
		MysteryBoxPickPerPeriodBase,
		MysteryBoxExtraForWeekend,
		SocialJoinClubLevel
	}
}
