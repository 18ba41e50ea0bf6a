/*
 * Routes a contest requirement's shortcut to the matching dressup tab, category, brand, popup or
 * deal, and defines the managers that drive a dressed character preview. The callback reads the
 * shortcut's label and id and checks whether hidden content is unlocked. It then selects a tab and
 * a filter, scrolls to the first matching entry and selects it. DressupManager holds the state
 * every manager shares: the equipped list, lists of earlier worn sets and the pending-quest flag.
 * CharacterDressupManager works on two characters: edits go to a preview character taken from the
 * camera, worn items, poses and expressions are read from user data, and SaveDressup copies the
 * preview onto the real staff character.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using EvdaFen.Efa;
using UnityEngine;
using OurMallGame;
using OurMallGame.Models.DB;
using OurMallGame.Services;

public partial class DressupViewModel : BaseViewModel, IDressupViewModel
{
	/// <summary>
	/// Handles the "go" action of a contest requirement. The explicit cast throws if obj is some
	/// other type; a null obj passes the cast and the null check below turns the call into a no-op,
	/// as does a parameter without a ShortcutCondition.
	/// </summary>
	public void OnContestRequirementGoCallback(System.Object obj)
	{
		ContestRequirementGoParameter paraObj = (ContestRequirementGoParameter)obj;
		if (paraObj != null && paraObj.ShortcutCondition != null)
		{
            // IntValue wins when positive, otherwise IntValueOr is used; for example IntValue 0
            // and IntValueOr 1234 give 1234, while IntValue 5 gives 5 whatever IntValueOr holds.
            int value = paraObj.ShortcutCondition.IntValue <= 0 ? paraObj.ShortcutCondition.IntValueOr : paraObj.ShortcutCondition.IntValue;
			switch (paraObj.ShortcutCondition.Label)
			{
			case "SpecificItem":
			{
				Item item = UserDataService.GetItem(value);
				if (item != null)
				{
					var categoryId = item.CategoryId;
					Product product = GameController.Instance.UserDataService.GetProductByItemId(item.ItemId);
					// A hidden product the user has not unlocked shows a popup instead; the break
					// leaves the whole switch, so no tab or selection change happens.
					if (product != null && product.IsHidden &&
					    !GameController.Instance.UserDataService.HasUserUnlockItem(product))
					{
						GameController.Instance.ShowPopupWhenItemIsHidden(product, false);
						break;
					}

					YouCustomization youCustomization = GameController.Instance.UserDataService.GetYouCustomizationByItemId(item.ItemId);
					if (youCustomization != null && youCustomization.IsHidden &&
					    !GameController.Instance.UserDataService.HasUserUnlockItem(youCustomization))
					{
						GameController.Instance.ShowPopupWhenLockItemLocked(youCustomization, false);
						break;
					}
				
					Category category = UserDataService.GetCategory(categoryId);
					if (category != null)
					{
						// Either branch of the accessory check opens tab 0, so every you-only
						// category ends on the same tab before its customization filter is
						// applied.
						if (category.OnlyForYou)
						{
							if (UserDataService.IsAccessory(category.CategoryId))
							{
								OnTabSelectedCommand.Execute(0);
							} else	{
								OnTabSelectedCommand.Execute(0);
							}
							
							_onYouCustomizationSelected(categoryId);
						} else	{
							OnTabSelectedCommand.Execute(3);
							_onCategorySelected(categoryId);
						}
						// The search runs after the tab and category calls, over whatever
						// _dressupObjects holds at that point; only the first entry with this item
						// id is scrolled to, and the quest popup appears only for a locked entry.
						foreach (var item1 in _dressupObjects)
						{
							if (item1.GetItemId() == value) 
							{
								var index = DressupObjects.IndexOf(item1);
								jumpTo(index);
								if (!GameController.Instance.UserDataService.HasUserUnlockItem(item1))
								{
									_checkDisplayQuestLockedPopup(item1.GetUnlockQuestId());
								}

								break;		
							}
						}
						// Selection is a second pass over the same list, matching on item.ItemId
						// rather than value, and nothing is selected when no entry matches.
						var taget = _dressupObjects.Where(x => x.GetItemId() == item.ItemId).FirstOrDefault();
						if (taget != null)
						{
							OnSelected(taget);
						}
					}
				}
				break;
			}
			case "SpecificPose":
			{
				Pose pose = UserDataService.GetPose(value);
				if (pose != null)
				{
					// The pose is reachable when the user data is flagged as cheating, the pose is
					// not hidden, or the user has unlocked it; otherwise only the hidden-pose
					// popup is shown.
					if (UserDataService.UserData.IsCheating || !pose.IsHidden ||
					    GameController.Instance.UserDataService.HasUserUnlockItem(pose))
					{
						OnTabSelectedCommand.Execute(0);
						_onYouCustomizationSelected(19);
						foreach (var item1 in _dressupObjects)
						{
							// Poses and expressions are matched by UnlockId, not by item id,
							// because these entries carry the pose or expression id there.
							if (item1.UnlockId == value)
							{
								var index = DressupObjects.IndexOf(item1);
								jumpTo(index);
								break;
							}
						}
						var taget = _dressupObjects.Where(x => x.UnlockId == value).FirstOrDefault();
						if (taget != null)
						{
							OnSelected(taget);
						}
					}
					else
					{
						GameController.Instance.ShowPopupWhenPoseIsHidden(pose, false);
					}
				}
				break;
			}
			case "SpecificExpression":
			{
				Expression expression = UserDataService.GetExpression(value);
				if (expression != null)
				{
					// Same visibility rule as poses: cheating, not hidden, or unlocked.
					if (UserDataService.UserData.IsCheating || !expression.IsHidden ||
					    GameController.Instance.UserDataService.HasUserUnlockItem(expression))
					{
						OnTabSelectedCommand.Execute(0);
						_onYouCustomizationSelected(74);
						foreach (var item1 in _dressupObjects)
						{
							if (item1.UnlockId == value)
							{
								var index = DressupObjects.IndexOf(item1);
								jumpTo(index);
								break;
							}
						}
						var taget = _dressupObjects.Where(x => x.UnlockId == value).FirstOrDefault();
						if (taget != null)
						{
							OnSelected(taget);
						}
					}
					else
					{
						GameController.Instance.ShowPopupWhenExpressionIsHidden(expression, false);
					}
				}
				break;
			}
			case "AwardItem":
				OnTabSelectedCommand.Execute(6);
				break;
			case "Brand":
				OnTabSelectedCommand.Execute(4);
				_onBrandSelected(value);
				break;
			case "Collection":
				// ContainsKey looks the set object up as the key of UnlockedMysterySet, so a set
				// the user has not unlocked opens its mystery panel, while an unlocked one goes to
				// tab 4 with brand 29.
				MysterySet mysterySet = GameController.Instance.MysteryService.GetMysterySetById(value);
				if (mysterySet != null)
				{
                    if (!GameController.Instance.MysteryService.UnlockedMysterySet.ContainsKey(mysterySet))
					{
                        GameController.Instance.MainMenuViewModel.ShowMysteryPanel(mysterySet.MysterySetId, null);
					}
					else
					{
						OnTabSelectedCommand.Execute(4);
						_onBrandSelected(29);
					}
				}
				break;
			// Three outcomes: an active deal the user holds is shown as a queued popup, an
			// inactive one jumps to the first of its items that has a product, and a deal the user
			// does not hold shows a not-available alert.
			case "Deal":
				if(UserDataService.IsUserSpecialDeal(value))
				{
					if(GameController.Instance.SpecialDealService.IsActiveDeal(value))
					{
						// The state goes to normal before the popup is queued and the popup state
						// entered, so the queued deal popup is what the popup state picks up.
						StateService.Instance.GoToNormalState(null);
						GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SpecialDeal);
						StateService.Instance.GoToPopupState();
					}
					else
					{
                        // FirstOrDefault returns null when no "item" entry has a product, and
                        // then the id is 0, which names no item, so nothing is selected.
                        var dealContent = UserDataService.GetSpecialDealContent(value).Where(x => x.UnlockType.Equals("item") && UserDataService.GetProductByItemId(x.UnlockId) != null).FirstOrDefault();
                        int dealItemId = dealContent != null ? dealContent.UnlockId : 0;
                        Item item1 = UserDataService.GetItem(dealItemId);
						if (item1 != null)
                        {
                            Product product = GameController.Instance.UserDataService.GetProductByItemId(dealItemId);
                            if (product != null)
                            {
                                // The item is reached through its brand on tab 4, then scrolled to
                                // and selected the same way as in the SpecificItem case.
                                OnTabSelectedCommand.Execute(4);
                                _onBrandSelected(item1.BrandId);
                                foreach (var item2 in _dressupObjects)
                                {
                                    if (item2.GetItemId() == dealItemId)
                                    {
                                        var index = DressupObjects.IndexOf(item2);
                                        jumpTo(index);
                                        break;
                                    }
                                }
                                var target = _dressupObjects.Where(x => x.GetItemId() == dealItemId).FirstOrDefault();
                                if (target != null)
                                {
                                    OnSelected(target);
                                }
                            }
						}
					}
				}
				else
				{
					// The alert callback is empty, so dismissing it does nothing further.
					GameController.Instance.MainMenuViewModel.ShowAlert(AlertFactory.CreatSpecialDealNotAvailableAlert(), () =>
					{
					}, null);
				}
				break;
			case "Type":
			{
				// Tab 3 is opened first; if the category id is unknown the view stays there with
				// no filter change, otherwise the category decides the final tab as in the
				// SpecificItem case.
				OnTabSelectedCommand.Execute(3);
                var categoryId = value;
				var category = UserDataService.GetCategory(categoryId);
				if (category != null)
				{
					if (category.OnlyForYou)
                    {
                        if (UserDataService.IsAccessory(category.CategoryId))
                        {
                            OnTabSelectedCommand.Execute(0);
                        }
                        else
                        {
                            OnTabSelectedCommand.Execute(0);
                        }
                        _onYouCustomizationSelected(categoryId);
					} else	{
						OnTabSelectedCommand.Execute(3);
						_onCategorySelected(categoryId);
					}
				}
				break;
			}
			// Color and feature shortcuts are accepted but have no effect.
			case "Color":
				break;
			case "feature":
				break;
			}
		}
	}

	/// <summary>
	/// Base for managers that preview and save outfits. Subclasses supply equipping, saving, pose
	/// playback and rotation; the constructor leaves the equipped list and worn-history lists empty
	/// and the undo level at 0.
	/// </summary>
	public abstract class DressupManager
	{

		protected UserDataService UserDataService;
		public DressupCameraImpl DressupCameraImpl { get; protected set; }
		
		public DressupViewModel DressupViewModel { get; protected set; }
		public List<IDressupObject> CurrentlyEquippedItems { get; protected set; }
		public List<List<IDressupObject>> PreviousWornList { get; set; }
		public List<bool> RemovePrevious { get; set; }
		public int currentUndoLevel { get; set; }

		/// <summary>
		/// Set by UpdateQuestStatus in subclasses and handed back by SaveDressup; false until the
		/// first quest check.
		/// </summary>
		public bool PendingQuestComplete { get; protected set; }

		public DressupManager(UserDataService userDataService, DressupViewModel dressupViewModel)
		{
			UserDataService = userDataService;
			CurrentlyEquippedItems = new List<IDressupObject>();
			PreviousWornList = new List<List<IDressupObject>>();
			RemovePrevious = new List<bool>();
			currentUndoLevel = 0;
			PendingQuestComplete = false;
			DressupViewModel = dressupViewModel;
		}

		public abstract List<IDressupObject> GetCurrentWornList(bool includeDefault = false);
		public abstract void Equip(IDressupObject dressupObject, bool saveInstantly = false);
		public abstract void Unequip(IDressupObject dressupObject, bool saveInstantly = false);
		public abstract bool SaveDressup();
		public abstract void SaveCurrentWornItems();

		public abstract bool IsWearing(IDressupObject dressupObject);
		public abstract bool IsWearing(Item item, UnlockTypeEnum unlockType, int unlockId);
		public abstract void OnClose();
		public abstract void UpdateDressupCamera(int categoryId);
		public abstract void ReloadEquippedItems(bool RefreshMaterials = true);
		public abstract bool UpdateQuestStatus();
		public abstract void PlayPose(int bodyAnimationAssetId, int faceAnimationAssetId);
		public abstract void ResetPose();

		public abstract void DoAction(int bodyAnimationAssetId);
		public abstract void rotateCharacter(int angle);
		public abstract void rotateCharacterBySwipe(float disance, float sizeX);
		public abstract void lerpRotateCharacter(float distance, float sizeX);
		public abstract void ResetCharacterRotation();
		
		
		/// <summary>
		/// Default answer for managers that have no cosmetic part mapping; CharacterDressupManager
		/// overrides it.
		/// </summary>
		public virtual CosmeticPart GetCosmeticsPart(IDressupObject dressupObject)
		{
			return CosmeticPart.None;
		}
	}

	/// <summary>
	/// Manages the outfit of one character through a separate preview character. Item edits change
	/// only the preview until they are saved, while pose and expression removal write to user data
	/// at once.
	/// </summary>
	public class CharacterDressupManager : DressupManager
	{
		public OmgCharacter Character { get; protected set; }
		public DialogCharacter DressupCharacter { get; protected set; }

		public CharacterDressupManager(UserDataService userDataService, OmgCharacter omgCharacter,
			DressupViewModel dressupViewModel, bool resetPose = true)
			: base(userDataService, dressupViewModel)
		{
			Character = omgCharacter;
			// The camera is built from the character id and supplies the preview character;
			// DressupCharacter must be set before ResetPose runs, because PlayPose plays on it.
			DressupCameraImpl = new OthoCameraImpl(Character.CharacterId);
			DressupCharacter = DressupCameraImpl.GetDialogCharacter();

			if (resetPose)
			{
				ResetPose();
			}
		}

		/// <summary>
		/// Builds the displayable worn list from the saved worn items. Ids with no database item
		/// are skipped, and unless includeDefault is true the character's own default items are
		/// skipped too.
		/// </summary>
		public override List<IDressupObject> GetCurrentWornList(bool includeDefault = false)
		{
			List<Contest> contests = GameController.Instance.ContestService.AllFinishContestList;
			List<IDressupObject> results = new List<IDressupObject>();
			List<UserCharacterWornItem> list1 = UserDataService.GetUserCharacterWornItemList(UserDataService.GetUserCharacterByCharacterId(Character.CharacterId)).ToList<UserCharacterWornItem>();
			List<Item> staffDefaultItems = new List<Item>();
			if (!includeDefault)
			{
				staffDefaultItems = UserDataService.GetItemListForCharacter(Character.CharacterId).ToList<Item>();
			}
			foreach (UserCharacterWornItem item in list1)
			{
				Item fromdb = UserDataService.GetItem(item.ItemId);
				if (fromdb == null)
				{
					continue;
				}

				// With includeDefault true staffDefaultItems stays empty, so this test never skips
				// anything.
				if (staffDefaultItems.Contains(fromdb))
				{
					continue;
				}

					
				// An award item is listed only when a finished contest names it as its "item"
				// reward; the first such contest supplies the name and id, and an award item with
				// no matching contest is dropped from the result.
				if (fromdb.IsAwardItem)
				{
					foreach (Contest contest in contests)
					{
						if (contest.RewardGreatType == "item" && contest.RewardGreatValue == fromdb.ItemId)
						{
							results.Add(new ContestRewardItem(contest.ContestId, fromdb.ItemId, contest.RewardItemName, true));
							break;
						}
					}
				}
				else
				{
					results.Add(new CurrentlyWornItem {Item = fromdb});
				}
			}
			return results;
		}

		/// <summary>
		/// Same filtering as GetCurrentWornList but returns plain Item records, award items
		/// included without any contest lookup.
		/// </summary>
		public List<Item> GetCurrentWornItemList(bool includeDefault = false)
		{
			List<Item> results = new List<Item>();
			List<UserCharacterWornItem> list1 = UserDataService.GetUserCharacterWornItemList(UserDataService.GetUserCharacterByCharacterId(Character.CharacterId)).ToList<UserCharacterWornItem>();
			List<Item> staffDefaultItems = new List<Item>();
			if (!includeDefault)
			{
				staffDefaultItems = UserDataService.GetItemListForCharacter(Character.CharacterId).ToList<Item>();
			}
			foreach (UserCharacterWornItem item in list1)
			{
				Item fromdb = UserDataService.GetItem(item.ItemId);
				if (fromdb == null)
				{
					continue;
				}

				if (staffDefaultItems.Contains(fromdb))
				{
					continue;
				}
				results.Add(fromdb);
			}
			return results;
		}

		/// <summary>
		/// Returns None when the object's item id has no database item; otherwise the preview's
		/// equipment controller decides the part.
		/// </summary>
		public override CosmeticPart GetCosmeticsPart(IDressupObject dressupObject)
		{
			CosmeticPart part = CosmeticPart.None;
			Item staffItem = UserDataService.GetItem(dressupObject.GetItemId());
			if (staffItem != null)
			{
				part = DressupCharacter.EquipmentController.GetCosmeticPart(staffItem);
			}
			return part;
		}


		/// <summary>
		/// Applies one object to the preview; it does nothing for a character that is not staff.
		/// Poses and expressions change the animation only, while items change the preview's
		/// equipment.
		/// </summary>
		public override void Equip(IDressupObject dressupObject, bool saveInstantly = false)
		{
			if (Character.IsStaff())
			{
				UserCharacter userCharacter = UserDataService.GetUserCharacterByCharacterId(Character.CharacterId);
				if (dressupObject.UnlockType == UnlockTypeEnum.Pose)
				{
					Pose pose = UserDataService.GetPose(dressupObject.UnlockId);
					if (pose == null)
					{
						Debug.LogError("Pose Id: " + dressupObject.UnlockId + " is null, ignore ...");
						return;
					}

					// The new pose keeps the current expression's face animation; 0 makes PlayPose
					// fall back to the idle face.
					Expression expression = UserDataService.GetUserCharacterEquippedExpression(userCharacter);
					PlayPose(pose.BodyAnimationAssetId,
					         expression != null ? expression.FaceAnimationAssetId : 0);
					// After the pose changes, the preview's json items are rebuilt from the saved
					// worn list including defaults and their animations replayed.
					DressupCharacter.EquipmentController.ReloadJsonItems(
						DressupCharacter.SyncItems(GetCurrentWornItemList(true), false), false);
					DressupCharacter.EquipmentController.PlayAssetAnimations(GetCurrentWornItemList(true));
					// Without saveInstantly the pose is only played, not stored, so IsWearing
					// still reports the stored pose.
					if (saveInstantly)
					{
						UserDataService.SaveUserCharacterPose(userCharacter, pose);
					}
				}
				else if (dressupObject.UnlockType == UnlockTypeEnum.Expression)
				{
					Expression expression = UserDataService.GetExpression(dressupObject.UnlockId);
					if (expression == null)
					{
						Debug.LogError("Expression Id: " + dressupObject.UnlockId + " is null, ignore ...");
						return;
					}

					Pose pose = UserDataService.GetUserCharacterEquippedPose(userCharacter);
					PlayPose(pose != null ? pose.BodyAnimationAssetId : 0, expression.FaceAnimationAssetId);
					if (saveInstantly)
					{
						UserDataService.SaveUserCharacterExpression(userCharacter, expression);
					}
				}
				else
				{
					// The saved pose is replayed before the item is equipped; an unknown item id
					// returns after that with nothing equipped.
					ResetPose();
					Item item = UserDataService.GetItem(dressupObject.GetItemId());
					if (item == null)
					{
						return;
					}

					// The cast is valid only because IsStaff was checked above.
					StaffCharacter staffCharacter = (StaffCharacter) Character;
					CosmeticPart changedParts = DressupCharacter.EquipmentController.EquipItemChecked(item, staffCharacter.DefaultItems, false);
					DressupCharacter.EquipmentController.AdjustHeelHeight();

					// Saving happens before the reload and stores the preview's equipped items, so
					// it records the outfit with the new item.
					if (saveInstantly)
					{
						SaveCurrentWornItems();
					}
					
					// Json assets are rebuilt for the changed parts; other assets only refresh
					// materials, and only when some part actually changed.
					if (item.AssetType == "json")
					{
						DressupCharacter.EquipmentController.ReloadJsonItems(changedParts, true);
					}
					else if (changedParts != CosmeticPart.None)
					{
						DressupCharacter.EquipmentController.RefreshMaterials(changedParts);
					}
				}
				DressupCharacter.EquipmentController.PlayAssetAnimations(GetCurrentWornItemList(true));
			}
		}

		/// <summary>
		/// Reverses Equip for staff characters only. Pose and expression removal write to user data
		/// immediately, whatever saveInstantly says.
		/// </summary>
		public override void Unequip(IDressupObject dressupObject, bool saveInstantly = false)
		{
			if (Character.IsStaff())
			{
				if (dressupObject.UnlockType == UnlockTypeEnum.Pose)
				{
					Pose pose = UserDataService.GetPose(dressupObject.UnlockId);
					if (pose == null)
					{
						return;
					}

					UserCharacter userCharacter = UserDataService.GetUserCharacterByCharacterId(Character.CharacterId);
					UserDataService.RemoveCharacterPose(userCharacter);

					Expression expression = UserDataService.GetUserCharacterEquippedExpression(userCharacter);
					// Passing 0 for the body makes PlayPose use the idle body animation while
					// keeping the current expression.
					PlayPose(0, expression != null ? expression.FaceAnimationAssetId : 0);
				}
				else if (dressupObject.UnlockType == UnlockTypeEnum.Expression)
				{
					Expression expression = UserDataService.GetExpression(dressupObject.UnlockId);
					if (expression == null)
					{
						return;
					}

					UserCharacter userCharacter = UserDataService.GetUserCharacterByCharacterId(Character.CharacterId);
					UserDataService.RemoveCharacterExpression(userCharacter);

					Pose pose = UserDataService.GetUserCharacterEquippedPose(userCharacter);
					// Passing 0 for the face makes PlayPose use the idle face while the equipped
					// pose keeps playing.
					PlayPose(pose != null ? pose.BodyAnimationAssetId : 0, 0);
				}
				else
				{
					Item item = UserDataService.GetItem(dressupObject.GetItemId());
					if (item == null)
					{
						return;
					}

					StaffCharacter staffCharacter = (StaffCharacter) Character;
					// Unlike Equip, the pose is reset after the unequip, and the worn list is
					// saved after the reload rather than before it.
					CosmeticPart changedParts = DressupCharacter.EquipmentController.UnequipItemChecked(item, staffCharacter.DefaultItems, false);
					ResetPose();
					DressupCharacter.EquipmentController.AdjustHeelHeight();
					if (item.AssetType == "json")
					{
						DressupCharacter.EquipmentController.ReloadJsonItems(changedParts, true);
					}
					else if (changedParts != CosmeticPart.None)
					{
						DressupCharacter.EquipmentController.RefreshMaterials(changedParts);
					}
					if (saveInstantly)
					{
						SaveCurrentWornItems();
					}
				}
				DressupCharacter.EquipmentController.PlayAssetAnimations(GetCurrentWornItemList(true));
			}
		}

		/// <summary>
		/// Commits the preview: updates dressup counters, saves the preview's items, then syncs
		/// them onto the real staff character with materials refreshed. Returns false without
		/// saving when Character is null or not staff; otherwise returns the quest flag as last set
		/// by UpdateQuestStatus.
		/// </summary>
		public override bool SaveDressup()
		{
			if(Character != null && Character.IsStaff())
			{
				UserDataService.UserStatLogger.TotalStaffDressup++;
				if (Character.IsYou())
				{
					UserDataService.UserStatLogger.TotalYoufDressup++;
				}
				else
				{
					UserDataService.UserStatLogger.TotalOtherStaffDressup++;
				}
				SaveCurrentWornItems();
				StaffCharacter staffCharacter = (StaffCharacter) Character;
				staffCharacter.EquipmentController.ReloadJsonItems(staffCharacter.SyncItems(DressupCharacter.EquipmentController.GetEquippedItems(), false), true);
				return PendingQuestComplete;
			}
			return false;
		}

		/// <summary>
		/// Character must be a StaffCharacter; the cast throws otherwise. The saved list is taken
		/// from the preview, not from the real character.
		/// </summary>
		public override void SaveCurrentWornItems()
		{
			StaffCharacter staffCharacter = (StaffCharacter) Character;
			UserDataService.SaveUserCharacterWornItems(staffCharacter.UserCharacter, DressupCharacter.EquipmentController.GetEquippedItems());
		}

		/// <summary>
		/// Poses and expressions are checked by id alone, so no item lookup is made for them.
		/// </summary>
		public override bool IsWearing(IDressupObject dressupObject)
		{
			if (dressupObject.UnlockType == UnlockTypeEnum.Pose || dressupObject.UnlockType == UnlockTypeEnum.Expression)
			{
				return IsWearing(null, dressupObject.UnlockType, dressupObject.UnlockId);
			}
			else
			{
				Item item = UserDataService.GetItem(dressupObject.GetItemId());
				return IsWearing(item, dressupObject.UnlockType, dressupObject.UnlockId);
			}
		}

		/// <summary>
		/// Answers from saved user data, not from the preview, so an equipped but unsaved item
		/// reads as not worn. A null character or a null item gives false, as does a pose or
		/// expression slot with nothing equipped.
		/// </summary>
		public override bool IsWearing(Item item, UnlockTypeEnum unlockType, int unlockId)
		{
			if (Character == null)
			{
				return false;
			}

			if (unlockType == UnlockTypeEnum.Pose)
			{
				int poseId = unlockId;
				UserCharacter userCharacter = UserDataService.GetUserCharacterByCharacterId(Character.CharacterId);
				Pose equippedPose = UserDataService.GetUserCharacterEquippedPose(userCharacter);
				if (equippedPose == null)
				{
					return false;
				}

				return equippedPose.PoseId == poseId;
			}
			else if (unlockType == UnlockTypeEnum.Expression)
			{
				int expressionId = unlockId;
				UserCharacter userCharacter = UserDataService.GetUserCharacterByCharacterId(Character.CharacterId);
				Expression expression = UserDataService.GetUserCharacterEquippedExpression(userCharacter);
				if (expression == null)
				{
					return false;
				}

				return expression.ExpressionId == expressionId;
			}
			else
			{
				UserCharacter userCharacter = UserDataService.GetUserCharacterByCharacterId(Character.CharacterId);
				if (item == null)
				{
					return false;
				}
				// True when any saved worn entry carries this item id; duplicates make no
				// difference.
				return UserDataService.GetUserCharacterWornItemList(userCharacter).Count(x => x.ItemId == item.ItemId) > 0;
			}
		}

		public override void OnClose()
		{
			DressupCameraImpl.OnClose();
		}

		/// <summary>
		/// The listed category ids zoom the camera to the face; every other id, including unknown
		/// ones, resets the zoom.
		/// </summary>
		public override void UpdateDressupCamera(int categoryId)
		{
			switch (categoryId)
			{
				case 14:
				case 15:
				case 16:
				case 17:
				case 18:
				case 21:
				case 22:
				case 24:
				case 25:
				case 35:
				case 37:
				case 38:
				case 39:
				case 40:
				case 41:
				case 42:
				case 43:
				case 44:
				case 74:
					DressupViewModel.ZoomToFace();
					break;
				default:
					DressupViewModel.ResetZoom();
					break;
			}
		}

		/// <summary>
		/// Replays the saved pose, then rebuilds the preview's items from the saved worn list
		/// including defaults, so any unsaved item changes on the preview are replaced.
		/// </summary>
		public override void ReloadEquippedItems(bool RefreshMaterials = true)
		{
			ResetPose();
			DressupCharacter.EquipmentController.ReloadJsonItems(DressupCharacter.SyncItems(GetCurrentWornItemList(true), false), RefreshMaterials);
			DressupCharacter.EquipmentController.PlayAssetAnimations(GetCurrentWornItemList(true));
		}

		/// <summary>
		/// New items are those on the preview but neither on the real character nor among its
		/// defaults; for example preview {A, B, D}, real {A}, defaults {D} gives {B}. Except also
		/// drops duplicates.
		/// </summary>
		public override bool UpdateQuestStatus()
		{
			StaffCharacter staffCharacter = (StaffCharacter) Character;
			IEnumerable<Item> newEquippedItems = DressupCharacter.EquipmentController.GetEquippedItems().Except(Character.EquipmentController.GetEquippedItems()).Except(staffCharacter.DefaultItems);
			GameController.Instance.QuestService.UpdateDressUp(DressupCharacter, newEquippedItems);
			// The quest service's flag is cached here so that SaveDressup can return it later.
			PendingQuestComplete = GameController.Instance.QuestService.HaveFinishedQuest;
			return PendingQuestComplete;
		}

		/// <summary>
		/// A 0 id means no animation chosen and is replaced by the idle one; PlayPose(0, 0)
		/// therefore plays the idle face and idle body.
		/// </summary>
		public override void PlayPose(int bodyAnimationAssetId, int faceAnimationAssetId)
		{
			if (faceAnimationAssetId == 0)
			{
				faceAnimationAssetId = DressupIdleFaceAnimationAssetId;
			}

			if (bodyAnimationAssetId == 0)
			{
				bodyAnimationAssetId = DialogCharacter.IdleBodyAnimationAssetId;
			}
			DressupCharacter.PlayIdleAnimation( AssetEfaService.GetAnimationPath(faceAnimationAssetId), AssetEfaService.GetAnimationPath(bodyAnimationAssetId));
		}

		/// <summary>
		/// Replays whatever pose and expression are stored for the character, with idle animations
		/// filling any missing one.
		/// </summary>
		public override void ResetPose()
		{
			UserCharacter userCharacter = UserDataService.GetUserCharacterByCharacterId(Character.CharacterId);
			Pose pose = UserDataService.GetUserCharacterEquippedPose(userCharacter);
			Expression expression = UserDataService.GetUserCharacterEquippedExpression(userCharacter);
			PlayPose(pose != null ? pose.BodyAnimationAssetId : 0,
					 expression != null ? expression.FaceAnimationAssetId : 0);
		}

		/// <summary>
		/// The face always uses the idle face animation, whatever expression is stored.
		/// </summary>
		public override void DoAction(int bodyAnimationAssetId)
		{
			DressupCharacter.DoAction(AssetEfaService.GetAnimationPath(DressupIdleFaceAnimationAssetId), AssetEfaService.GetAnimationPath(bodyAnimationAssetId));
		}

		public override void rotateCharacter(int angle)
		{
			// Rotate defaults to the object's own space, so angle is added about its local Y axis.
			DressupCharacter.CharacterComponent.transform.Rotate(0,angle,0);

		}
		
		/// <summary>
		/// Clears the local rotation, undoing every Rotate, swipe and tween turn.
		/// </summary>
		public override void ResetCharacterRotation()
		{
            DressupCharacter.CharacterComponent.transform.localEulerAngles = new Vector3(0, 0, 0);
		}
		
		public override void lerpRotateCharacter (float deltaY, float sizeX)
		{
            Transform trans = DressupCharacter.CharacterComponent.transform;
            // The target is the current world Y plus deltaY/sizeX*720 degrees, so a swipe across
            // the full width turns two full circles; for example deltaY 100 and sizeX 1000 add 72
            // degrees over one second. FastBeyond360 lets the tween turn past 360 instead of
            // taking the shortest way.
            DressupViewModel.rotateTween = trans.DORotate(new Vector3(0, deltaY/sizeX*720 +trans.rotation.eulerAngles.y, 0), 1f, RotateMode.FastBeyond360);
            // DOPlay on the transform starts every paused tween that targets it, not only the one
            // just created.
            trans.DOPlay();
		}

		public override void rotateCharacterBySwipe(float delta, float sizeX)
		{
			// The turn is half a circle per full width and opposite in sign to the swipe; for
			// example delta 100 and sizeX 1000 rotate by -18 degrees.
			DressupCharacter.CharacterComponent.transform.Rotate(0, -delta / sizeX * 180f, 0);
		}
	}

	public partial class MannequinDressupManager : DressupManager
	{
	}
}
