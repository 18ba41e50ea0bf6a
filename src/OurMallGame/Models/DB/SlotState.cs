namespace OurMallGame.Models.DB
{
	/// <summary>
	/// The state of an order slot, saved with the slot.
	/// </summary>
	public enum SlotState
	{
		Empty,
		IsFilled,
		IsReady,
		IsStocking,
		RequiresPurchasing
	}
}
