using System.Collections.Generic;
using System.Linq;
using EvdaFen.Efa;
using EvdaFen.Efa.Character;
using OurMallGame.Models.DB;
using UnityEngine;

namespace OurMallGame.Services
{
    /// <summary>
    /// What a character wears: one item per category. Equipping replaces the item of the same
    /// category; unequipping puts the character's default item of that category back. Reloading
    /// a part rebuilds the model's item children ("Item_{id}") for the items of that part. The
    /// model is a rig of the body and head spawned by the scene's AssetEfaService, with the
    /// items' assets bound to it and a legacy Animation playing its clips.
    /// </summary>
    public class EquipmentController
    {
        private readonly List<Item> _equipped = new List<Item>();
        private readonly GameObject _model;
        private readonly CharacterComponent _rig;
        private readonly List<AnimationClip> _clips = new List<AnimationClip>();

        public EquipmentController(GameObject model)
        {
            _model = model;
            _rig = model.GetComponent<CharacterComponent>() ?? model.AddComponent<CharacterComponent>();
            _rig.Animation = model.AddComponent<UnityEngine.Animation>();
            _rig.Body = Assets.SpawnBody(OnMissingAsset);
            _rig.Head = Assets.SpawnHead(OnMissingAsset);
            _rig.Body.transform.SetParent(model.transform, false);
            _rig.Head.transform.SetParent(model.transform, false);
        }

        private static AssetEfaService Assets
        {
            get { return GameController.Instance.AssetEfaService; }
        }

        /// <summary>
        /// A package not downloaded yet: the character shows without that part.
        /// </summary>
        private static void OnMissingAsset(string assetId)
        {
            Debug.LogWarning("Asset not available yet: " + assetId);
        }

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
        /// Rebuilds the model's item children of the given parts from the worn items. A spawned
        /// item carries its own materials, so refreshMaterials asks for nothing more.
        /// </summary>
        public void ReloadJsonItems(CosmeticPart parts, bool refreshMaterials)
        {
            if (_model == null || parts == CosmeticPart.None)
                return;
            HashSet<string> wanted = new HashSet<string>(_equipped.Where(x => (GetCosmeticPart(x) & parts) != 0).Select(x => ChildName(x)));
            foreach (Transform child in _model.transform.Cast<Transform>().ToList())
            {
                if (child.name.StartsWith("Item_") && !wanted.Contains(child.name) && (PartOfChild(child.name) & parts) != 0)
                    Despawn(child);
            }
            foreach (Item item in _equipped.Where(x => wanted.Contains(ChildName(x)) && _model.transform.Find(ChildName(x)) == null))
                Spawn(item);
        }

        /// <summary>
        /// An .efa item is spawned from its template and texture packages and bound to the rig
        /// (left out while its package is missing); another item is a plain child.
        /// </summary>
        private void Spawn(Item item)
        {
            EfaRootComponent asset = null;
            if (item.IsEfaAsset)
            {
                asset = Assets.SpawnAsset(item.TemplatePackageFileName, item.MaterialColorHdPvretc1PackageFileName, OnMissingAsset);
                if (asset == null)
                    return;
                _rig.Apply(asset);
            }
            GameObject child = asset != null ? asset.gameObject : new GameObject(ChildName(item));
            child.name = ChildName(item);
            child.transform.SetParent(_model.transform, false);
        }

        private void Despawn(Transform child)
        {
            child.SetParent(null);
            EfaRootComponent asset = child.GetComponent<EfaRootComponent>();
            if (asset == null)
            {
                Object.Destroy(child.gameObject);
                return;
            }
            _rig.Unapply(asset);
            Assets.DespawnAsset(asset);
        }

        /// <summary>
        /// Plays the clips of the face and body animations at the given paths (a null path plays
        /// none) on the model's Animation, and gives back the clips they replace.
        /// </summary>
        public void PlayAnimations(string faceAnimationPath, string bodyAnimationPath)
        {
            List<AnimationClip> clips = new[] { faceAnimationPath, bodyAnimationPath }.Where(x => x != null)
                .Select(x => Assets.GetAnimationClip(x, AnimLayers.All, false, OnMissingAsset)).Where(x => x != null).ToList();
            ReleaseClips();
            _rig.Animation.Stop();
            foreach (AnimationClip clip in clips)
            {
                _rig.Animation.AddClip(clip, clip.name);
                _rig.Animation[clip.name].enabled = true;
            }
            _clips.AddRange(clips);
        }

        private void ReleaseClips()
        {
            foreach (AnimationClip clip in _clips)
                Assets.ReleaseAnimationClip(clip);
            _clips.Clear();
        }

        /// <summary>
        /// Gives the model's parts back as the character leaves: its items, body and head are
        /// despawned and its clips released.
        /// </summary>
        public void DespawnModel()
        {
            foreach (Transform child in _model.transform.Cast<Transform>().Where(x => x.name.StartsWith("Item_")).ToList())
                Despawn(child);
            ReleaseClips();
            Assets.DespawnAsset(_rig.Body);
            Assets.DespawnAsset(_rig.Head);
        }

        /// <summary>
        /// Brings the model's item children of the given parts in line with what is worn.
        /// </summary>
        public void RefreshMaterials(CosmeticPart parts)
        {
            ReloadJsonItems(parts, false);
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
