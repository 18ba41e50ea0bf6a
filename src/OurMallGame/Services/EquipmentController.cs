using System.Collections.Generic;
using System.Linq;
using OurMallGame.Models.DB;
using UnityEngine;

namespace OurMallGame.Services
{
    /// <summary>
    /// What a character wears: one item per category. Equipping replaces the item of the same
    /// category; unequipping puts the character's default item of that category back. Reloading
    /// a part rebuilds the model's item children ("Item_{id}") for the items of that part.
    /// </summary>
    public class EquipmentController
    {
        private readonly List<Item> _equipped = new List<Item>();
        private readonly GameObject _model;

        public EquipmentController(GameObject model)
        {
            _model = model;
        }

        /// <summary>
        /// The parts whose materials were last refreshed.
        /// </summary>
        public CosmeticPart LastRefreshedParts { get; private set; }

        /// <summary>
        /// Ids of the worn items whose asset animations are playing.
        /// </summary>
        public List<int> PlayingAnimationItemIds { get; private set; }

        public IEnumerable<Item> GetEquippedItems()
        {
            return _equipped.ToList();
        }

        public CosmeticPart GetCosmeticPart(Item item)
        {
            UserDataService userDataService = GameController.Instance.UserDataService;
            if (userDataService.IsAccessory(item) || userDataService.IsAccessory(item.CategoryId))
                return CosmeticPart.Accessory;
            Category category = userDataService.GetCategory(item.CategoryId);
            if (category != null && category.UITabGroupEnum == CategoryUITabGroupEnum.BEAUTY)
                return CosmeticPart.Makeup;
            return CosmeticPart.Clothes;
        }

        /// <summary>
        /// Puts the item on in place of the item of its category. Returns the parts changed.
        /// </summary>
        public CosmeticPart EquipItemChecked(Item item, IEnumerable<Item> defaultItems, bool reload)
        {
            if (_equipped.Any(x => x.ItemId == item.ItemId))
                return CosmeticPart.None;
            CosmeticPart changed = GetCosmeticPart(item);
            foreach (Item replaced in _equipped.Where(x => x.CategoryId == item.CategoryId).ToList())
            {
                _equipped.Remove(replaced);
                changed |= GetCosmeticPart(replaced);
            }
            _equipped.Add(item);
            if (reload)
                ReloadJsonItems(changed, true);
            return changed;
        }

        /// <summary>
        /// Takes the item off; the default item of its category, if any, goes back on. Returns the
        /// parts changed.
        /// </summary>
        public CosmeticPart UnequipItemChecked(Item item, IEnumerable<Item> defaultItems, bool reload)
        {
            Item worn = _equipped.FirstOrDefault(x => x.ItemId == item.ItemId);
            if (worn == null)
                return CosmeticPart.None;
            _equipped.Remove(worn);
            CosmeticPart changed = GetCosmeticPart(worn);
            Item fallback = defaultItems == null ? null : defaultItems.FirstOrDefault(x => x.CategoryId == worn.CategoryId);
            if (fallback != null)
            {
                _equipped.Add(fallback);
                changed |= GetCosmeticPart(fallback);
            }
            if (reload)
                ReloadJsonItems(changed, true);
            return changed;
        }

        public void EquipAllItems(IEnumerable<Item> items, bool reload)
        {
            CosmeticPart changed = CosmeticPart.None;
            foreach (Item item in items)
                changed |= EquipItemChecked(item, null, false);
            if (reload)
                ReloadJsonItems(changed, true);
        }

        public void UnequipAllItems(bool reload)
        {
            CosmeticPart changed = CosmeticPart.None;
            foreach (Item item in _equipped)
                changed |= GetCosmeticPart(item);
            _equipped.Clear();
            if (reload)
                ReloadJsonItems(changed, true);
        }

        /// <summary>
        /// Puts the model back on the floor (no item here raises it).
        /// </summary>
        public void AdjustHeelHeight()
        {
            if (_model == null)
                return;
            Vector3 position = _model.transform.localPosition;
            _model.transform.localPosition = new Vector3(position.x, 0f, position.z);
        }

        /// <summary>
        /// Rebuilds the model's item children of the given parts from the worn items.
        /// </summary>
        public void ReloadJsonItems(CosmeticPart parts, bool refreshMaterials)
        {
            if (_model == null || parts == CosmeticPart.None)
                return;
            HashSet<string> wanted = new HashSet<string>(_equipped.Where(x => (GetCosmeticPart(x) & parts) != 0).Select(x => ChildName(x)));
            foreach (Transform child in _model.transform.Cast<Transform>().ToList())
            {
                if (child.name.StartsWith("Item_") && !wanted.Contains(child.name) && (PartOfChild(child.name) & parts) != 0)
                {
                    child.SetParent(null);
                    Object.Destroy(child.gameObject);
                }
            }
            foreach (string name in wanted)
            {
                if (_model.transform.Find(name) == null)
                    new GameObject(name).transform.SetParent(_model.transform, false);
            }
            if (refreshMaterials)
                RefreshMaterials(parts);
        }

        public void RefreshMaterials(CosmeticPart parts)
        {
            LastRefreshedParts = parts;
        }

        /// <summary>
        /// Starts the asset animations of the given items that are worn.
        /// </summary>
        public void PlayAssetAnimations(IEnumerable<Item> items)
        {
            HashSet<int> worn = new HashSet<int>(_equipped.Select(x => x.ItemId));
            PlayingAnimationItemIds = items.Where(x => x != null && worn.Contains(x.ItemId)).Select(x => x.ItemId).ToList();
        }

        private static string ChildName(Item item)
        {
            return "Item_" + item.ItemId;
        }

        private CosmeticPart PartOfChild(string childName)
        {
            int itemId;
            if (!int.TryParse(childName.Substring("Item_".Length), out itemId))
                return CosmeticPart.None;
            Item item = GameController.Instance.UserDataService.GetItem(itemId);
            return item != null ? GetCosmeticPart(item) : CosmeticPart.All;
        }
    }
}
