using System.Collections.Generic;

namespace OurMallGame.Services
{
    /// <summary>
    /// A player's public profile as the cloud profile service stores it: the item ids worn and
    /// the face and body animation assets of the pose ("none" when there is none), the level and the
    /// club (none: empty).
    /// </summary>
    public class UserProfile
    {
        public List<string> wearing_list = new List<string>();
        public string face_animation_asset_path;
        public string body_animation_asset_path;
        public string user_level = "1";
        public string club_id = string.Empty;

        public bool HasClub
        {
            get { return !string.IsNullOrEmpty(club_id); }
        }
    }
}
