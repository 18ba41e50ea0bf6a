namespace OurMallGame.Services
{
    /// <summary>
    /// What tapping the boutique's furniture does: nothing (no list shown), the normal actions,
    /// moving a piece, stocking a product, or placing a new piece.
    /// </summary>
    public enum FurnitureCollectionViewMode
    {
        None,
        Normal,
        Move,
        Stock,
        Build
    }
}
