/*
 * Keeps the progress of the active contest's requirements up to date. ResumeActiveBoutiqueContest
 * reads the saved contest id, loads that contest's requirements and attaches their conditions from
 * the database. CheckRequirements then writes the counts and met flags into those same requirement
 * objects. It takes the latest close-up character's outfit, the staff outfits, the mannequins, the
 * stocked products or the furniture, depending on the requirement type. The dress-up change hooks
 * simply run the whole count again, so callers must run the resume step first or the list stays
 * empty.
 */
using System.Collections.Generic;
using System.Linq;
using OurMallGame.Models.DB;

namespace OurMallGame.Services
{
    /// <summary>
    /// The requirements of the contest the player is working on (the active contest): how many
    /// looks, stocked products, furniture or dressed mannequins must match each requirement's
    /// conditions, and how many do. The active contest is kept in the user config and resumed at
    /// start while still open.
    /// </summary>
    public class ContestRequirementService
    {
        /// <summary>
        /// Saved with UserConfigService; 0 means no active contest.
        /// </summary>
        private const string ActiveContestKey = "active_contest_id";

        private readonly UserDataService _userDataService;

        public ContestRequirementService(UserDataService userDataService)
        {
            _userDataService = userDataService;
            // With an empty list, IsAllRequirementsMet is true, because LINQ All returns true when
            // there are no elements.
            Requirements = new List<ContestRequirement>();
        }

        public int ActiveContestId { get; private set; }

        /// <summary>
        /// The active contest's requirements with their progress.
        /// </summary>
        public List<ContestRequirement> Requirements { get; private set; }

        public bool IsAllRequirementsMet
        {
            get { return Requirements.All(x => x.IsMetRequirement); }
        }

        public void RemoveActiveContest()
        {
            ActiveContestId = 0;
            Requirements = new List<ContestRequirement>();
            // The saved key is cleared as well, so the next resume does not pick this contest up
            // again.
            UserConfigService.Instance.SetInt(ActiveContestKey, 0);
        }

        /// <summary>
        /// At start: the saved active contest is taken up again while it is open, else dropped.
        /// </summary>
        public void ResumeActiveBoutiqueContest()
        {
            int contestId = UserConfigService.Instance.GetInt(ActiveContestKey);
            // A missing id (0), an unknown contest or one no longer taking entries all lead to the
            // else branches.
            Contest contest = contestId > 0 ? _userDataService.GetContest(contestId) : null;
            if (contest != null && ContestService.IsEnterable(contest, ContestService.Now))
            {
                ActiveContestId = contestId;
                // The whole table is read and then filtered in memory by contest id.
                Requirements = _userDataService.Connection.Table<ContestRequirement>().ToList().Where(x => x.ContestId == contestId).ToList();
                List<ContestRequirementContent> contents = _userDataService.Connection.Table<ContestRequirementContent>().ToList();
                // Each requirement gets the condition rows with its id; one without rows gets an
                // empty list, so it imposes no condition beyond the meta category.
                foreach (ContestRequirement requirement in Requirements)
                    requirement.Conditions = contents.Where(x => x.ContestRequirementId == requirement.ContestRequirementId).ToList();
                // Progress is computed right away so the UI has counts as soon as the contest
                // resumes.
                CheckRequirements();
            }
            else if (contestId > 0)
                RemoveActiveContest();
        }

        public void OnStaffDressupChanged()
        {
            CheckRequirements();
        }

        public void OnMannequinDressupChanged()
        {
            CheckRequirements();
        }

        /// <summary>
        /// Leaving a fashion contest's dress-up: its look no longer counts.
        /// </summary>
        public void OnLeaveFashionContest()
        {
            foreach (ContestRequirement requirement in Requirements.Where(x => x.RequirementType == ContestRequirement.ContestRequirementType.FashionDressStaff))
            {
                // Only the fashion requirements are zeroed; the next CheckRequirements counts them
                // again from whatever close-up character is last.
                requirement.DressupFullfillCount = 0;
                requirement.FullfillCount = 0;
                requirement.IsMetRequirement = false;
            }
        }

        /// <summary>
        /// Counts, for each requirement, what in the game now matches it.
        /// </summary>
        public void CheckRequirements()
        {
            foreach (ContestRequirement requirement in Requirements)
            {
                // A quantity of 0 or less counts as 1. For example, Quantity 3 and DressupQuantity
                // 2 on a staff requirement need three staff members, each wearing at least two
                // matching items.
                int needed = requirement.Quantity > 0 ? requirement.Quantity : 1;
                int perLook = requirement.DressupQuantity > 0 ? requirement.DressupQuantity : 1;
                int count;
                switch (requirement.RequirementType)
                {
                    case ContestRequirement.ContestRequirementType.FashionDressStaff:
                        // The fashion type compares the number of matching items in the one
                        // preview look against Quantity; DressupQuantity plays no part here.
                        requirement.DressupFullfillCount = Matching(requirement, PreviewLook());
                        count = requirement.DressupFullfillCount;
                        break;
                    case ContestRequirement.ContestRequirementType.BoutiqueDressStaff:
                        count = StaffLooks().Count(look => Matching(requirement, look) >= perLook);
                        break;
                    case ContestRequirement.ContestRequirementType.BoutiqueMannequin:
                        count = MannequinLooks(requirement).Count(look => Matching(requirement, look) >= perLook);
                        break;
                    case ContestRequirement.ContestRequirementType.BoutiqueStockItem:
                        // This counts furniture pieces that hold a product whose item matches, so
                        // two pieces stocked with the same product count twice.
                        count = InBoutique(requirement).Where(x => x.ProductId > 0)
                            .Select(x => _userDataService.GetProduct(x.ProductId)).Where(x => x != null)
                            .Count(x => MatchesItem(requirement, _userDataService.GetItem(x.ItemId)));
                        break;
                    case ContestRequirement.ContestRequirementType.BoutiqueFurniture:
                        count = InBoutique(requirement).Count(x => MatchesFurniture(requirement, x));
                        break;
                    default:
                        // An unknown type sets needed to 0 as well, so 0 >= 0 marks it as met.
                        count = 0;
                        needed = 0;
                        break;
                }
                requirement.FullfillCount = count;
                requirement.IsMetRequirement = count >= needed;
            }
        }

        private IEnumerable<Item> PreviewLook()
        {
            CharacterService characters = GameController.Instance.CharacterService;
            // The last close-up character added is taken as the look being dressed; with none, the
            // look is empty and matches 0.
            DialogCharacter preview = characters != null ? characters.DialogCharacters.LastOrDefault() : null;
            return preview != null ? preview.EquipmentController.GetEquippedItems() : Enumerable.Empty<Item>();
        }

        private IEnumerable<IEnumerable<Item>> StaffLooks()
        {
            CharacterService characters = GameController.Instance.CharacterService;
            if (characters == null)
                return Enumerable.Empty<IEnumerable<Item>>();
            // ToList takes a snapshot of the staff outfits at the moment of counting.
            return characters.CharacterList.OfType<StaffCharacter>().Select(x => x.EquipmentController.GetEquippedItems()).ToList();
        }

        private IEnumerable<IEnumerable<Item>> MannequinLooks(ContestRequirement requirement)
        {
            FurnitureService furniture = GameController.Instance.FurnitureService;
            // Mannequins are only counted when the furniture service's current boutique fits the
            // requirement. A MannequinId of 0 or less accepts any mannequin.
            if (furniture == null || !BoutiqueMatches(requirement, furniture.BoutiqueId))
                return Enumerable.Empty<IEnumerable<Item>>();
            return furniture.FurnitureList.Where(x => x.IsMannequin && (requirement.MannequinId <= 0 || x.UserFurniture.FurnitureId == requirement.MannequinId))
                .Select(x => (IEnumerable<Item>)x.WornItems).ToList();
        }

        private IEnumerable<UserFurniture> InBoutique(ContestRequirement requirement)
        {
            return _userDataService.UserFurnitureList.Where(x => BoutiqueMatches(requirement, x.UserBoutiqueId));
        }

        private static bool BoutiqueMatches(ContestRequirement requirement, int boutiqueId)
        {
            // A requirement with neither boutique id set accepts every boutique; otherwise the
            // boutique must equal one of the two.
            if (requirement.BoutiqueId <= 0 && requirement.BoutiqueIdOr <= 0)
                return true;
            return boutiqueId == requirement.BoutiqueId || boutiqueId == requirement.BoutiqueIdOr;
        }

        private int Matching(ContestRequirement requirement, IEnumerable<Item> look)
        {
            IEnumerable<Item> items = look.Where(x => MatchesItem(requirement, x));
            // With NeedUnique, repeated items count once. For example, a look holding item 7 twice
            // and item 9 once gives 2, or 3 without it.
            return requirement.NeedUnique ? items.Select(x => x.ItemId).Distinct().Count() : items.Count();
        }

        /// <summary>
        /// An item matches when it is of the requirement's meta category (if any) and meets every
        /// condition (each by its value or its alternative value).
        /// </summary>
        private bool MatchesItem(ContestRequirement requirement, Item item)
        {
            if (item == null)
                return false;
            // When either meta category is set, the item must belong to one of the two.
            if ((requirement.MetaCategoryId > 0 || requirement.MetaCategoryIdOr > 0) &&
                item.MetaCategoryId != requirement.MetaCategoryId && item.MetaCategoryId != requirement.MetaCategoryIdOr)
                return false;
            // Null conditions count as no conditions, so any item of the right category matches.
            return (requirement.Conditions ?? new List<ContestRequirementContent>()).All(c => MatchesItem(c, item));
        }

        private bool MatchesItem(ContestRequirementContent condition, Item item)
        {
            // The label picks which property of the item is compared; labels not listed here, such
            // as Furniture, never match an item.
            switch (condition.Label)
            {
                case ContestRequirement.LabelType.Brand:
                    return Is(condition, item.BrandId);
                case ContestRequirement.LabelType.SpecificItem:
                    return Is(condition, item.ItemId);
                case ContestRequirement.LabelType.Type:
                    return Is(condition, item.CategoryId);
                case ContestRequirement.LabelType.AwardItem:
                    return item.IsAwardItem;
                case ContestRequirement.LabelType.Collection:
                    MysteryService mystery = GameController.Instance.MysteryService;
                    // An item in no mystery set, or with no mystery service, fails the Collection
                    // condition.
                    MysterySet set = mystery != null ? mystery.GetMysterySet(UnlockTypeEnum.Item, item.ItemId) : null;
                    return set != null && Is(condition, set.MysterySetId);
                case ContestRequirement.LabelType.Deal:
                    SpecialDealContent content = _userDataService.GetSpecialDealContent(UnlockTypeEnum.Item, item.ItemId);
                    return content != null && Is(condition, content.ContentDealId);
                default:
                    return false;
            }
        }

        private static bool MatchesFurniture(ContestRequirement requirement, UserFurniture furniture)
        {
            // Every condition must be a Furniture label matching the piece's FurnitureId; with no
            // conditions, every piece in the boutique counts.
            return (requirement.Conditions ?? new List<ContestRequirementContent>()).All(c =>
                c.Label == ContestRequirement.LabelType.Furniture && Is(c, furniture.FurnitureId));
        }

        private static bool Is(ContestRequirementContent condition, int value)
        {
            // An IntValueOr of 0 means there is no alternative. For example, IntValue 12 with
            // IntValueOr 0 matches only 12, while IntValueOr 15 also matches 15.
            return value == condition.IntValue || (condition.IntValueOr != 0 && value == condition.IntValueOr);
        }
    }
}
