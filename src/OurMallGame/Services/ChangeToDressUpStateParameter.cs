namespace OurMallGame.Services
{
    /// <summary>
    /// Opens the dress-up screen for a staff character, a mannequin or a contest entry, optionally
    /// on a product, category, brand or customization (0 for none).
    /// </summary>
    public class ChangeToDressUpStateParameter : ChangeStateBaseParameter
    {
        public enum DressupSubState
        {
            Staff,
            Mannequin,
            Contest
        }

        public enum DressupObjectType
        {
            Product,
            DailySpecial
        }

        public ChangeToDressUpStateParameter(DressupSubState subState)
            : base(MainState.DressUpStaff)
        {
            SubState = subState;
            TargetObjectType = DressupObjectType.Product;
        }

        public DressupSubState SubState { get; private set; }
        public DressupObjectType TargetObjectType { get; set; }
        public OmgCharacter Character { get; set; }
        public int ProductId { get; set; }
        public int CategoryId { get; set; }
        public int BrandId { get; set; }
        public int YouCustomizationId { get; set; }
        public int UserFurnitureId { get; set; }
        public int ContestId { get; set; }
        public bool ShowContestTip { get; set; }
    }
}
