namespace OurMallGame.Services
{
    /// <summary>
    /// Opens the decorate screen, optionally on a manufacturer, furniture type or furniture (0 for
    /// none), with the contest tip or the contest details shown after it.
    /// </summary>
    public class ChangeToDecorateStateParameter : ChangeStateBaseParameter
    {
        public ChangeToDecorateStateParameter(int manuId, int typeId, int furnitureId, bool showContestTip, bool showContestIndicator)
            : base(MainState.Decorate)
        {
            ManuId = manuId;
            TypeId = typeId;
            FurnitureId = furnitureId;
            ShowContestTip = showContestTip;
            ShowContestIndicator = showContestIndicator;
        }

        public int ManuId { get; private set; }
        public int TypeId { get; private set; }
        public int FurnitureId { get; private set; }
        public bool ShowContestTip { get; private set; }
        public bool ShowContestIndicator { get; private set; }
    }
}
