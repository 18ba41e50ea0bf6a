using System.Collections.Generic;
using OurMallGame.Models.DB;

namespace OurMallGame.Services
{
    /// <summary>
    /// The floor tiles of the catalogue as decoration elements, each with the player's stock of
    /// it.
    /// </summary>
    public class FloorTileService
    {
        private readonly UserDataService _userDataService;
        private readonly Dictionary<int, OmgFloorTile> _omgFloorTiles = new Dictionary<int, OmgFloorTile>();

        public FloorTileService(UserDataService userDataService)
        {
            _userDataService = userDataService;
        }

        /// <summary>
        /// The tile's element, made once; null if the catalogue has no such tile.
        /// </summary>
        public OmgFloorTile GetOmgFloorTile(int floorTileId)
        {
            lock (_omgFloorTiles)
            {
                OmgFloorTile omgFloorTile;
                if (!_omgFloorTiles.TryGetValue(floorTileId, out omgFloorTile))
                {
                    FloorTile floorTile = _userDataService.GetFloorTile(floorTileId);
                    if (floorTile == null)
                        return null;
                    omgFloorTile = new OmgFloorTile(floorTile, _userDataService.GetUserFloorTileInventory(floorTileId));
                    _omgFloorTiles[floorTileId] = omgFloorTile;
                }
                return omgFloorTile;
            }
        }

        /// <summary>
        /// After an update of the catalogue the elements are made again from the new rows.
        /// </summary>
        public void OnUpgrade()
        {
            lock (_omgFloorTiles)
                _omgFloorTiles.Clear();
        }
    }
}
