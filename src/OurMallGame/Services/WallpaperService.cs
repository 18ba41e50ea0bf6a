using System.Collections.Generic;
using OurMallGame.Data;
using OurMallGame.Models.DB;

namespace OurMallGame.Services
{
    /// <summary>
    /// The wallpapers of the catalogue as decoration elements, each with the player's stock of it.
    /// </summary>
    public class WallpaperService
    {
        private readonly UserDataService _userDataService;
        private readonly Dictionary<int, OmgWallpaper> _omgWallpapers = new Dictionary<int, OmgWallpaper>();

        public WallpaperService(UserDataService userDataService)
        {
            _userDataService = userDataService;
        }

        /// <summary>
        /// The wallpaper's element, made once; null if the catalogue has no such wallpaper.
        /// </summary>
        public OmgWallpaper GetOmgWallpaper(int wallpaperId)
        {
            lock (_omgWallpapers)
            {
                OmgWallpaper omgWallpaper;
                if (!_omgWallpapers.TryGetValue(wallpaperId, out omgWallpaper))
                {
                    Wallpaper wallpaper = _userDataService.GetWallpaper(wallpaperId);
                    if (wallpaper == null)
                        return null;
                    omgWallpaper = new OmgWallpaper(wallpaper, _userDataService.GetUserWallpaperInventory(wallpaperId));
                    _omgWallpapers[wallpaperId] = omgWallpaper;
                }
                return omgWallpaper;
            }
        }

        /// <summary>
        /// After an update of the catalogue the elements are made again from the new rows.
        /// </summary>
        public void OnUpgrade()
        {
            lock (_omgWallpapers)
                _omgWallpapers.Clear();
        }
    }
}
