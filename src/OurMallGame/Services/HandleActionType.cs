namespace OurMallGame.Services
{
    /// <summary>
    /// What a staff task sends the staff to do.
    /// </summary>
    public enum HandleActionType
    {
        Assist
    }
}
