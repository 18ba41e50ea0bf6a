using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.Data;
using OurMallGame.Models.DB;
using UnityEngine;

namespace OurMallGame.Services
{
    /// <summary>
    /// The characters in the boutique: the staff, and the shoppers who come in (AddCustomer), stay
    /// a while and leave. A shopper may ask for assistance for an occasion; the player sends a
    /// staff member (RequestStaffTask), and HelpShopper then works out the reward. Also makes the
    /// dialog and orthographic characters shown close up.
    /// </summary>
    public class CharacterService : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Game seconds a shopper stays in the boutique, unless it waits for assistance.
        /// </summary>
        public const float CustomerStaySeconds = 90f;

        /// <summary>
        /// Seconds the staff takes to reach a shopper.
        /// </summary>
        public const float StaffWalkSeconds = 1f;

        /// <summary>
        /// Chance that a new shopper asks for assistance while the day's assists are not used up,
        /// and that one who does not asks for advice instead.
        /// </summary>
        public const float AssistChance = 0.5f;
        public const float AdviceChance = 0.3f;

        private readonly UserDataService _userDataService;
        private readonly GameObject _root;
        private readonly GameObject _dialogRoot;
        private readonly List<DialogCharacter> _dialogCharacters = new List<DialogCharacter>();
        private int _characterCount;
        private bool _canDoNormalAction = true;

        public CharacterService(UserDataService userDataService)
        {
            _userDataService = userDataService;
            _root = new GameObject("Characters");
            _dialogRoot = new GameObject("DialogCharacters");
            CharacterList = new ObservableCollection<OmgCharacter>();
            CanSelectCharacter = true;
            CheatAssistEnabled = true;
        }

        #region Properties

        public ObservableCollection<OmgCharacter> CharacterList { get; private set; }

        public int CustomerCount
        {
            get { return CharacterList.Count(x => x.IsCustomer()); }
        }

        public bool CanDoNormalAction
        {
            get { return _canDoNormalAction; }
            set { _canDoNormalAction = value; RaisePropertyChanged(() => CanDoNormalAction); }
        }

        /// <summary>
        /// Whether the characters can be tapped: not while hidden.
        /// </summary>
        public bool CanSelectCharacter { get; private set; }

        /// <summary>
        /// Whether new shoppers may ask for assistance (a developer switch).
        /// </summary>
        public bool CheatAssistEnabled { get; set; }

        /// <summary>
        /// Developer switch: the assistance bubble cycles through the occasion icons.
        /// </summary>
        public bool CheckIconEnabled { get; set; }

        /// <summary>
        /// The staff member sent to the last shopper.
        /// </summary>
        public StaffCharacter AssistStaff { get; private set; }

        public bool LastAssistSuccessful { get; set; }
        public bool LastAssistTaskSuccessful { get; set; }

        #endregion

        #region Staff

        /// <summary>
        /// Brings the staff member into the boutique (once), dressed in the outfit saved for it, or
        /// in its own items the first time.
        /// </summary>
        public StaffCharacter CreateStaff(int characterId)
        {
            StaffCharacter staff = GetStaffByCharacterId(characterId);
            if (staff != null)
                return staff;
            Character character = _userDataService.GetCharacter(characterId);
            if (character == null)
            {
                Debug.LogWarning("CreateStaff: no character " + characterId);
                return null;
            }

            UserCharacter userCharacter = _userDataService.GetUserCharacterByCharacterId(characterId);
            if (userCharacter == null)
            {
                userCharacter = new UserCharacter { CharacterId = characterId };
                userCharacter.Create();
                _userDataService.UserCharacterList.Add(userCharacter);
            }

            staff = new StaffCharacter(_userDataService, character, userCharacter, ++_characterCount, _root.transform);
            List<Item> outfit = _userDataService.GetUserCharacterWornItemList(userCharacter).Select(x => _userDataService.GetItem(x.ItemId)).Where(x => x != null).ToList();
            if (outfit.Count == 0)
            {
                outfit = staff.DefaultItems.ToList();
                _userDataService.SaveUserCharacterWornItems(userCharacter, outfit);
            }
            staff.Wear(outfit);
            staff.SpawnTime = _userDataService.GameTime;
            CharacterList.Add(staff);
            return staff;
        }

        public StaffCharacter GetStaffByCharacterId(int characterId)
        {
            return CharacterList.OfType<StaffCharacter>().FirstOrDefault(x => x.CharacterId == characterId);
        }

        #endregion

        #region Shoppers

        /// <summary>
        /// Brings a shopper in: the given character, or one picked at random among the shoppers
        /// the player has active for this boutique and level. Shoppers whose stay is over leave
        /// first; nobody comes in while the boutique is full. Returns the shopper, or null.
        /// </summary>
        public OmgCharacter AddCustomer(Character character = null)
        {
            RemoveLeavingCustomers();
            if (CustomerCount >= _userDataService.GetMaxCharacter())
                return null;

            if (character == null)
            {
                List<Character> candidates = SpawnableCustomers();
                if (candidates.Count == 0)
                    return null;
                character = candidates[Random.Range(0, candidates.Count)];
            }

            OmgCharacter customer = new OmgCharacter(_userDataService, character, ++_characterCount, _root.transform);
            customer.Wear(_userDataService.GetItemListForCharacter(character.CharacterId));
            customer.SpawnTime = _userDataService.GameTime;
            customer.AssistMode = PickOccasion();
            customer.Model.SetActive(CanSelectCharacter);

            int assistCap = _userDataService.getVipAssistCap(_userDataService.UserData.UserVIP_Level, _userDataService.CurrentLevelConfig.MaxAssistCap);
            if (CheatAssistEnabled && customer.AssistMode != null && _userDataService.UserData.SuccessfulAssistCount < assistCap && Random.value < AssistChance)
            {
                customer.NeedAssist = true;
                customer.AssistTask = GameController.Instance.QuestService != null && HasAssistTask();
            }
            else if (Random.value < AdviceChance)
            {
                customer.NeedAdvice = true;
            }

            CharacterList.Add(customer);
            Debug.Log(string.Format("Shopper {0} ({1}) comes in{2}", customer.CharacterCount, customer.Name, customer.NeedAssist ? ", asking for assistance" : string.Empty));
            return customer;
        }

        private List<Character> SpawnableCustomers()
        {
            int level = _userDataService.UserData.UserLevel;
            int boutiqueId = GameController.Instance.CurrentBoutiqueId;
            return _userDataService.CharacterList.Where(x =>
                (x.CharacterType == CharacterType.Customer || x.CharacterType == CharacterType.Unique_Customer) &&
                x.SpawnLevel <= level &&
                (boutiqueId <= 0 || x.BoutiqueId <= 0 || x.BoutiqueId == boutiqueId) &&
                IsActive(x.CharacterId)).ToList();
        }

        private bool IsActive(int characterId)
        {
            UserUnlockCharacter unlocked = _userDataService.getUserUnlockCharacterByUnlockId(characterId);
            return unlocked != null && unlocked.State == (int)CharacterUnlockState.Active;
        }

        /// <summary>
        /// An occasion of the player's level, drawn by weight.
        /// </summary>
        private Occasions PickOccasion()
        {
            List<Occasions> occasions = _userDataService.OccasionList.Where(x => x.Level <= _userDataService.UserData.UserLevel).ToList();
            int total = occasions.Sum(x => Mathf.Max(1, x.Weight));
            if (total <= 0)
                return null;
            int roll = Random.Range(0, total);
            foreach (Occasions occasion in occasions)
            {
                roll -= Mathf.Max(1, occasion.Weight);
                if (roll < 0)
                    return occasion;
            }
            return occasions.LastOrDefault();
        }

        private bool HasAssistTask()
        {
            return GameController.Instance.QuestService.AvailableQuests.Any(q => q.Tasks.Any(t => t.TaskType == QuestService.TaskAssistShopper));
        }

        private void RemoveLeavingCustomers()
        {
            float now = _userDataService.GameTime;
            foreach (OmgCharacter customer in CharacterList.Where(x => x.IsCustomer() && !x.WaitForAssist && now - x.SpawnTime >= CustomerStaySeconds).ToList())
                RemoveCharacter(customer);
        }

        public void RemoveCharacter(OmgCharacter character)
        {
            CharacterList.Remove(character);
            character.EquipmentController.DespawnModel();
            Object.Destroy(character.Model);
        }

        /// <summary>
        /// Shows the characters; with canSelect false they cannot be tapped (as while the
        /// boutique is photographed).
        /// </summary>
        public void ShowCharacters(bool canSelect = true)
        {
            CanSelectCharacter = canSelect;
            _root.SetActive(true);
        }

        public void HideCharacters()
        {
            CanSelectCharacter = false;
            _root.SetActive(false);
        }

        #endregion

        #region Assistance

        /// <summary>
        /// Sends the first staff member to the task's shopper: the start action runs, then, once
        /// the staff has walked over, the success action; the failure action runs instead when
        /// there is no staff or the shopper has left.
        /// </summary>
        public void RequestStaffTask(StaffTask task)
        {
            StaffCharacter staff = CharacterList.OfType<StaffCharacter>().FirstOrDefault();
            OmgCharacter shopper = FindShopper(task.CharacterCount);
            if (staff == null || shopper == null)
            {
                task.Fail();
                return;
            }

            AssistStaff = staff;
            task.Start();
            GameController.Instance.Delay(StaffWalkSeconds, () =>
            {
                if (FindShopper(task.CharacterCount) != null)
                    task.Succeed();
                else
                    task.Fail();
            });
        }

        private OmgCharacter FindShopper(int characterCount)
        {
            return CharacterList.FirstOrDefault(x => x.IsCustomer() && x.CharacterCount == characterCount);
        }

        /// <summary>
        /// The reward for assisting the shopper. The presentation count is the player's number of
        /// assists (0 for a quest's assist task): the 1st and 3rd assists give no coins or XP but
        /// lead to the gem and ticket offers; others give coins, or XP for an assist task.
        /// </summary>
        public UserDataService.Reward HelpShopper(OmgCharacter character, out int numberOfRewardPresentationTimes)
        {
            character.NeedAssist = false;
            character.WaitForAssist = false;
            numberOfRewardPresentationTimes = character.AssistTask ? 0 : _userDataService.UserData.SuccessfulAssistCount;

            UserDataService.Reward reward = new UserDataService.Reward();
            if (numberOfRewardPresentationTimes == 1 || numberOfRewardPresentationTimes == 3)
                return reward;
            if (character.AssistTask)
                reward.ShopperAssistXpGain = _userDataService.assistXPBonus(character);
            else
                reward.ShopperAssistCoinGain = _userDataService.assistCoinsBonus(character);
            return reward;
        }

        #endregion

        #region Dialog characters

        /// <summary>
        /// The close-up characters shown, the latest last.
        /// </summary>
        public IList<DialogCharacter> DialogCharacters
        {
            get { return _dialogCharacters.ToList(); }
        }

        public DialogCharacter CreateDialogCharacter(int characterId, DialogCharacter.DialogPosition position)
        {
            return CreateCloseUp(characterId, position, false);
        }

        public DialogCharacter CreateOthographicCharacter(int characterId, DialogCharacter.DialogPosition position)
        {
            return CreateCloseUp(characterId, position, true);
        }

        private DialogCharacter CreateCloseUp(int characterId, DialogCharacter.DialogPosition position, bool orthographic)
        {
            DialogCharacter character = new DialogCharacter(_userDataService, characterId, position, orthographic, _dialogRoot.transform);
            _dialogCharacters.Add(character);
            return character;
        }

        public void RemoveDialogCharacter(DialogCharacter character)
        {
            if (character == null)
                return;
            _dialogCharacters.Remove(character);
            character.Destroy();
        }

        #endregion
    }
}
