using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using OurMallGame.Models.DB;
using UnityEngine;

namespace OurMallGame.Services
{
    /// <summary>
    /// A character in the boutique: a shopper (customer or unique customer) or a staff member. It
    /// has a model in the scene wearing its items, and, for shoppers, what it asks of the player:
    /// assistance for an occasion, advice, or a video ad.
    /// </summary>
    public class OmgCharacter : MvxNotifyPropertyChanged
    {
        private bool _needAssist;
        private bool _assisted;
        private bool _waitForAssist;
        private bool _sync;

        public OmgCharacter(UserDataService userDataService, Character character, int characterCount, Transform parent)
        {
            UserDataService = userDataService;
            Character = character;
            CharacterCount = characterCount;
            Name = IsCustomer() && character.CharacterType == CharacterType.Customer ? userDataService.GetRandomCustomerName() : character.DisplayName;
            RewardFactor = character.CharacterType == CharacterType.Unique_Customer ? 2f : 1f;

            Model = new GameObject(string.Format("Character_{0}_{1}", character.CharacterId, characterCount));
            Model.transform.SetParent(parent, false);
            EquipmentController = new EquipmentController(Model);
            EquipmentController.PlayAnimations(null, AssetEfaService.GetAnimationPath(DialogCharacter.IdleBodyAnimationAssetId));
        }

        protected UserDataService UserDataService { get; private set; }
        public Character Character { get; private set; }

        /// <summary>
        /// The scene object of the character.
        /// </summary>
        public GameObject Model { get; private set; }
        public EquipmentController EquipmentController { get; private set; }

        public int CharacterId
        {
            get { return Character.CharacterId; }
        }

        public string DisplayName
        {
            get { return Character.DisplayName; }
        }

        /// <summary>
        /// The shopper's own name, or the staff member's display name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The character's type as the catalogue writes it ("customer", "unique customer",
        /// "staff" ...).
        /// </summary>
        public string CharacterTypeInCharacter
        {
            get { return Character.CharacterType; }
        }

        /// <summary>
        /// Running number of the spawn, telling apart two shoppers of the same character.
        /// </summary>
        public int CharacterCount { get; private set; }

        /// <summary>
        /// The occasion the shopper needs assistance for.
        /// </summary>
        public Occasions AssistMode { get; set; }

        public float RewardFactor { get; private set; }

        /// <summary>
        /// The style the shopper dresses for (its occasion), shown as its icon.
        /// </summary>
        public string StyleName
        {
            get { return AssistMode != null ? AssistMode.OccasionName : string.Empty; }
        }

        /// <summary>
        /// How dressed up the character is: the number of items it wears.
        /// </summary>
        public int StyleScore
        {
            get { return EquipmentController.GetEquippedItems().Count(); }
        }

        public float SpawnTime { get; set; }

        public bool IsCustomer()
        {
            return Character.CharacterType == CharacterType.Customer || Character.CharacterType == CharacterType.Unique_Customer;
        }

        public bool IsStaff()
        {
            return Character.CharacterType == "staff";
        }

        /// <summary>
        /// Character 1 is the player's own avatar.
        /// </summary>
        public bool IsYou()
        {
            return CharacterId == 1;
        }

        public bool NeedAssist
        {
            get { return _needAssist; }
            set { _needAssist = value; RaisePropertyChanged(() => NeedAssist); }
        }

        public bool NeedAdvice { get; set; }

        public bool Assisted
        {
            get { return _assisted; }
            set { _assisted = value; RaisePropertyChanged(() => Assisted); }
        }

        public bool Adviced { get; set; }

        public bool WaitForAssist
        {
            get { return _waitForAssist; }
            set { _waitForAssist = value; RaisePropertyChanged(() => WaitForAssist); }
        }

        /// <summary>
        /// Set once a staff member has reached the shopper.
        /// </summary>
        public bool Sync
        {
            get { return _sync; }
            set { _sync = value; RaisePropertyChanged(() => Sync); }
        }

        /// <summary>
        /// The assistance counts for a quest's assist task rather than as a plain assist.
        /// </summary>
        public bool AssistTask { get; set; }

        /// <summary>
        /// The shopper offers a video ad instead of asking for assistance.
        /// </summary>
        public bool HasVideoAd { get; set; }

        public bool HasShopperAssist()
        {
            return NeedAssist;
        }

        public bool HasShopperAdvice()
        {
            return NeedAdvice && !Assisted;
        }

        /// <summary>
        /// Dresses the model in the given items.
        /// </summary>
        public void Wear(IEnumerable<Item> items)
        {
            EquipmentController.UnequipAllItems(false);
            EquipmentController.EquipAllItems(items.Where(x => x != null), false);
            EquipmentController.ReloadJsonItems(CosmeticPart.All, true);
        }
    }
}
