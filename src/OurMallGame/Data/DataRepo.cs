using Cirrious.CrossCore;
using OurMallGame.Services;

namespace OurMallGame.Data
{
    /// <summary>
    /// Puts the game's character and furniture data in the container, so the list view models
    /// shown after loading are built with them.
    /// </summary>
    public static class DataRepo
    {
        public static void RegisterCharacters()
        {
            Mvx.RegisterSingleton<CharacterService>(GameController.Instance.CharacterService);
        }

        public static void RegisterFurnitures()
        {
            Mvx.RegisterSingleton<FurnitureService>(GameController.Instance.FurnitureService);
        }
    }
}
