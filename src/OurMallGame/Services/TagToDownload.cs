namespace OurMallGame.Services
{
    /// <summary>A bundle tag to fetch, with the level it belongs to and how to treat the history.</summary>
    public class TagToDownload
    {
        public string Tag;
        public int Level;
        public bool ForceDownload;
        public bool CheckedHistory = true;

        public TagToDownload(string tag, int level)
        {
            Tag = tag;
            Level = level;
        }
    }
}
