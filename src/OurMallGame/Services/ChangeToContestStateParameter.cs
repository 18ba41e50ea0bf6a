namespace OurMallGame.Services
{
    /// <summary>
    /// Opens the contest screen on a contest (0 for the list), or on its snapshot.
    /// </summary>
    public class ChangeToContestStateParameter : ChangeStateBaseParameter
    {
        public ChangeToContestStateParameter(int contestId, bool isSnapshot)
            : base(MainState.Contest)
        {
            ContestId = contestId;
            IsSnapshot = isSnapshot;
        }

        public int ContestId { get; private set; }
        public bool IsSnapshot { get; private set; }
    }
}
