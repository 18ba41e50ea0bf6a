using System.Collections.Generic;
using System.Linq;
using OurMallGame.Models.DB;
using UnityEngine;

namespace OurMallGame.Services
{
    /// <summary>
    /// A staff member in the boutique, with the player's record of it and the outfit saved there.
    /// </summary>
    public class StaffCharacter : OmgCharacter
    {
        public StaffCharacter(UserDataService userDataService, Character character, UserCharacter userCharacter, int characterCount, Transform parent)
            : base(userDataService, character, characterCount, parent)
        {
            UserCharacter = userCharacter;
        }

        public UserCharacter UserCharacter { get; private set; }

        /// <summary>
        /// The character's own items, worn where nothing else is.
        /// </summary>
        public IEnumerable<Item> DefaultItems
        {
            get { return UserDataService.GetItemListForCharacter(CharacterId); }
        }

        /// <summary>
        /// Makes the staff member wear exactly the given items (reloading the model when asked).
        /// Returns the parts that changed.
        /// </summary>
        public CosmeticPart SyncItems(IEnumerable<Item> items, bool reload)
        {
            return SyncEquipment(EquipmentController, items, reload);
        }

        public static CosmeticPart SyncEquipment(EquipmentController equipment, IEnumerable<Item> items, bool reload)
        {
            List<Item> wanted = items.Where(x => x != null).ToList();
            List<Item> worn = equipment.GetEquippedItems().ToList();
            CosmeticPart changed = CosmeticPart.None;
            foreach (Item item in worn.Where(x => !wanted.Any(y => y.ItemId == x.ItemId)))
                changed |= equipment.UnequipItemChecked(item, null, false);
            foreach (Item item in wanted.Where(x => !worn.Any(y => y.ItemId == x.ItemId)))
                changed |= equipment.EquipItemChecked(item, null, false);
            if (reload)
                equipment.ReloadJsonItems(changed, true);
            return changed;
        }
    }
}
