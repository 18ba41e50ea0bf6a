using System.Collections.Generic;
using System.Linq;
using EvdaFen.Efa.Character;
using EvdaFen.WebService;
using OurMallGame.Models.DB;
using UnityEngine;

namespace OurMallGame.Services
{
    /// <summary>
    /// A character shown close up in front of the dialog or orthographic camera (dialogs,
    /// dress-up previews, profiles): a model of the character dressed in its saved outfit, placed
    /// by its position, playing idle and action animations.
    /// </summary>
    public class DialogCharacter
    {
        public enum DialogPosition
        {
            Left,
            Center,
            Right,
            Dressup
        }

        /// <summary>
        /// The body animation played when no pose is chosen: the catalogue's "stand".
        /// </summary>
        public const int IdleBodyAnimationAssetId = 30;

        private readonly UserDataService _userDataService;

        public DialogCharacter(UserDataService userDataService, int characterId, DialogPosition position, bool orthographic, Transform parent)
        {
            _userDataService = userDataService;
            IsOrthographic = orthographic;
            GameObject model = new GameObject(orthographic ? "OrthographicCharacter" : "DialogCharacter");
            model.transform.SetParent(parent, false);
            CharacterComponent = model.AddComponent<CharacterComponent>();
            EquipmentController = new EquipmentController(model);
            ChangeCharacter(characterId, position);
        }

        public int CharacterId { get; private set; }
        public DialogPosition Position { get; private set; }
        public bool IsOrthographic { get; private set; }
        public CharacterComponent CharacterComponent { get; private set; }
        public EquipmentController EquipmentController { get; private set; }

        /// <summary>
        /// Character 1 is the player's own avatar.
        /// </summary>
        public bool IsYou()
        {
            return CharacterId == 1;
        }

        public string FaceAnimationPath { get; private set; }
        public string BodyAnimationPath { get; private set; }

        /// <summary>
        /// True while the last animation played is an action rather than the idle loop.
        /// </summary>
        public bool IsPlayingAction { get; private set; }

        // Download state of the items worn by another player's profile shown on this character.
        public BundleDownloadProgress BundleDownloadProgress { get; set; }
        public float DownloadProgress { get; set; }
        public bool IsAllItemsDownloaded { get; set; }

        /// <summary>
        /// Shows another character at the given position, dressed in its saved outfit (its own
        /// items for a character the player has no record of).
        /// </summary>
        public void ChangeCharacter(int characterId, DialogPosition position)
        {
            CharacterId = characterId;
            Position = position;
            CharacterComponent.gameObject.name = (IsOrthographic ? "OrthographicCharacter_" : "DialogCharacter_") + characterId;
            CharacterComponent.transform.localPosition = PositionOf(position);
            CharacterComponent.transform.localRotation = Quaternion.identity;

            UserCharacter userCharacter = _userDataService.GetUserCharacterByCharacterId(characterId);
            List<Item> outfit = userCharacter != null
                ? _userDataService.GetUserCharacterWornItemList(userCharacter).Select(x => _userDataService.GetItem(x.ItemId)).Where(x => x != null).ToList()
                : new List<Item>();
            if (outfit.Count == 0)
                outfit = _userDataService.GetItemListForCharacter(characterId).ToList();
            SyncItems(outfit, true);
            EquipmentController.AdjustHeelHeight();
        }

        private static Vector3 PositionOf(DialogPosition position)
        {
            switch (position)
            {
                case DialogPosition.Left:
                    return new Vector3(-1f, 0f, 3f);
                case DialogPosition.Right:
                    return new Vector3(1f, 0f, 3f);
                case DialogPosition.Center:
                    return new Vector3(0f, 0f, 3f);
                default:
                    return new Vector3(0f, 0f, 2.85f);
            }
        }

        /// <summary>
        /// Makes the model wear exactly the given items; returns the parts that changed.
        /// </summary>
        public CosmeticPart SyncItems(IEnumerable<Item> items, bool reload)
        {
            return StaffCharacter.SyncEquipment(EquipmentController, items, reload);
        }

        public void PlayIdleAnimation(string faceAnimationPath, string bodyAnimationPath)
        {
            FaceAnimationPath = faceAnimationPath;
            BodyAnimationPath = bodyAnimationPath;
            IsPlayingAction = false;
            EquipmentController.PlayAnimations(faceAnimationPath, bodyAnimationPath);
        }

        public void DoAction(string faceAnimationPath, string bodyAnimationPath)
        {
            FaceAnimationPath = faceAnimationPath;
            BodyAnimationPath = bodyAnimationPath;
            IsPlayingAction = true;
            EquipmentController.PlayAnimations(faceAnimationPath, bodyAnimationPath);
        }

        public void Destroy()
        {
            if (CharacterComponent == null)
                return;
            EquipmentController.DespawnModel();
            Object.Destroy(CharacterComponent.gameObject);
        }
    }
}
