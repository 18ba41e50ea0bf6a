namespace OurMallGame.Services
{
    /// <summary>
    /// The main menu's screens; Normal is the boutique with no panel open.
    /// </summary>
    public enum MainState
    {
        Normal,
        Order,
        Decorate,
        DressUpStaff,
        Popup,
        Contest,
        Map,
        Profile,
        BoostSoldOut,
        BoostTips
    }
}
