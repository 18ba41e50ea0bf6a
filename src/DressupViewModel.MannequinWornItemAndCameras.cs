/*
 * Keeps a mannequin's worn items in step with furniture data, wraps worn items and contest reward
 * items as dress-up objects, and supplies two camera setups for dress-up scenes.
 * MannequinDressupManager loads the mannequin's stored worn list when it is built and replaces
 * CurrentlyWornItems with the list FurnitureService returns on each equip or unequip. It writes
 * that list back through UserDataService on save, and on close it rebuilds the list from storage
 * and resyncs the mannequin. GetCurrentWornList turns each worn item into either a
 * CurrentlyWornItem or a ContestRewardItem. OthoCameraImpl works through the orthographic camera,
 * while DialogCameraImpl uses the dialog camera and keeps camera and character state between
 * PrepareSnapshot and RestoreAfterSnapshot, so those two calls must come as a pair.
 */
using EvdaFen.IO;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class DressupViewModel : BaseViewModel, IDressupViewModel
{
    /// <summary>
    /// Only Staff is pinned to 0; Mannequin, Contest and Avatar take 1, 2 and 3 by position, so
    /// inserting a member renumbers every member after it.
    /// </summary>
    public enum DressupModeEnum
    {
        Staff = 0,
        Mannequin,
        Contest,
        Avatar
    }

    /// <summary>
    /// Numbered by position from Look = 0, which makes None 9 and Blank 10; reordering members
    /// changes these numbers.
    /// </summary>
    public enum DressupTabEnum
    {
        Look = 0,
        Accessory,
        Beauty,
        Fashion,
        Brand,
        Worn,
        Contest,
        VipShop,
        DailySpecial,
        None, // to explicitly say there are no selected tab
        Blank
    }

    /// <summary>
    /// Numbered by position from None = 0: Category is 1, Brand 2 and Hidden 3.
    /// </summary>
    public enum DressupTabTypeEnum
    {
        None = 0,
        Category,
        Brand,
        Hidden
    }

    #region MannequinDressupManager

    /// <summary>
    /// This class manages the logic for mannequin dressup room.
    /// </summary>
    public partial class MannequinDressupManager : DressupManager
    {
        /// <summary>
        /// OmgFurniture is assigned before the worn-list lookup because that lookup reads
        /// OmgFurniture.UserFurniture.UserFurnitureId. A stored entry whose ItemId no longer
        /// resolves to an Item is skipped, so CurrentlyWornItems can be shorter than the stored
        /// list.
        /// </summary>
        public MannequinDressupManager(UserDataService userDataService, OmgFurniture omgFurniture, DressupViewModel dressupViewModel) : base(userDataService, dressupViewModel)
        {
            OmgFurniture = omgFurniture;
            CurrentlyWornItems = new List<Item>();
            var userMannequinWornItemList = UserDataService.GetUserMannequinWornItemList(OmgFurniture.UserFurniture.UserFurnitureId).ToList();
            foreach (var x in userMannequinWornItemList)
            {
                var item = UserDataService.GetItem(x.ItemId);
                if(item == null)
                {
                    // may be it failed to sync up the worn item list previously
                    continue;
                }
                CurrentlyWornItems.Add(item);
            }
            // Turning the dialog camera on here is paired with TurnOffDialogCamera in OnClose.
            GameController.Instance.TurnOnDialogCamera();
        }
        public OmgFurniture OmgFurniture { get; protected set; }
        /// <summary>
        /// Equip, Unequip and ReloadEquippedItems each replace this list with a new one instead of
        /// editing it in place.
        /// </summary>
        public IList<Item> CurrentlyWornItems { get; protected set; }
        /// <summary>
        /// Non-award items become CurrentlyWornItem wrappers. An award item gets one
        /// ContestRewardItem for each finished contest whose great reward is that item. For
        /// example, if finished contests 7 and 9 both have RewardGreatType "item" and
        /// RewardGreatValue 500, worn item 500 yields two entries, one with ContestId 7 and one
        /// with ContestId 9. If no contest matches, the item does not appear at all.
        /// </summary>
        public override List<IDressupObject> GetCurrentWornList(bool includeDefault = false)
        {
            var AllFinishContestList = GameController.Instance.ContestService.AllFinishContestList;
            var ret = new List<IDressupObject>();
            foreach (var x in CurrentlyWornItems)
            {
                if (x.IsAwardItem)
                {
                    foreach(var y in AllFinishContestList)
                    {
                        if(y.RewardGreatType == "item" && y.RewardGreatValue == x.ItemId)
                        {
                            ret.Add(new ContestRewardItem(y.ContestId, x.ItemId, y.RewardItemName));
                        }
                    }
                }
                else
                {
                    ret.Add(new CurrentlyWornItem() { Item = x });
                }
            }
            return ret;
        }

        /// <summary>
        /// Poses and expressions have no effect on a mannequin, and an id that does not resolve to
        /// an Item is ignored. FurnitureService decides the resulting worn set, and its result is
        /// copied into a new list. Without saveInstantly, the change is written only when
        /// SaveDressup or SaveCurrentWornItems runs.
        /// </summary>
        public override void Equip(IDressupObject dressupObject, bool saveInstantly = false)
        {
            if(dressupObject.UnlockType == UnlockTypeEnum.Pose || dressupObject.UnlockType == UnlockTypeEnum.Expression)
            {
                return;
            }
            var item = UserDataService.GetItem(dressupObject.GetItemId());
            if (item == null)
            {
                return;
            }
            CurrentlyWornItems = new List<Item>(GameController.Instance.FurnitureService.EquipMannequinItem(OmgFurniture, item));
            if (saveInstantly)
            {
                SaveCurrentWornItems();
            }
        }

        /// <summary>
        /// Mirrors Equip: the same guards apply, FurnitureService returns the worn set after the
        /// removal, and that set is copied into a new list.
        /// </summary>
        public override void Unequip(IDressupObject dressupObject, bool saveInstantly = false)
        {
            if (dressupObject.UnlockType == UnlockTypeEnum.Pose || dressupObject.UnlockType == UnlockTypeEnum.Expression)
            {
                return;
            }
            var item = UserDataService.GetItem(dressupObject.GetItemId());
            if (item == null)
            {
                return;
            }
            CurrentlyWornItems = new List<Item>(
                GameController.Instance.FurnitureService.UnequipMannequinItem(OmgFurniture, item));
            if (saveInstantly)
            {
                SaveCurrentWornItems();
            }
        }

        
        /// <summary>
        /// Each call adds one to the mannequin dressup counter before saving. The return value is
        /// whatever the last UpdateQuestStatus call left in PendingQuestComplete.
        /// </summary>
        public override bool SaveDressup()
        {
            UserDataService.UserStatLogger.TotalMannequinfDressup += 1;
            SaveCurrentWornItems();
            
            return PendingQuestComplete;
        }

        public override void SaveCurrentWornItems()
        {
            // Writes the whole current list for this furniture at once, not just the items that
            // changed.
            UserDataService.SaveUserMannequinWornItems(OmgFurniture.UserFurniture, CurrentlyWornItems);
        }

        /// <summary>
        /// The item may resolve to null; the overload below returns false for that case.
        /// </summary>
        public override bool IsWearing(IDressupObject dressupObject)
        {
            if (dressupObject.UnlockType == UnlockTypeEnum.Pose || dressupObject.UnlockType == UnlockTypeEnum.Expression)
            {
                return false;
            }
            var item = UserDataService.GetItem(dressupObject.GetItemId());
            return IsWearing(item, dressupObject.UnlockType, dressupObject.UnlockId);
        }

        public override bool IsWearing(Item item, UnlockTypeEnum unlockType, int unlockId)
        {
            if (unlockType == UnlockTypeEnum.Pose || unlockType == UnlockTypeEnum.Expression)
            {
                return false;
            }
            if (item == null)
                return false;
            // Answers from the worn list stored in UserDataService, not from CurrentlyWornItems,
            // so the result reflects what UserDataService holds at the moment of the call.
            return UserDataService.GetUserMannequinWornItemList(OmgFurniture.UserFurniture.UserFurnitureId).Count(x => x.ItemId == item.ItemId) > 0;
        }

        /// <summary>
        /// The reload runs before the camera is turned off, so the mannequin is resynced with the
        /// stored worn list when the room closes.
        /// </summary>
        public override void OnClose()
        {
            ReloadEquippedItems();
            GameController.Instance.TurnOffDialogCamera();
        }

        /// <summary>
        /// Category changes leave the camera unchanged in the mannequin room.
        /// </summary>
        public override void UpdateDressupCamera(int categoryId)
        {
            
        }

        /// <summary>
        /// Rebuilds the list the same way the constructor does, dropping entries that no longer
        /// resolve to an Item. It then hands the rebuilt list to SyncMannequin so the furniture
        /// matches it.
        /// </summary>
        public override void ReloadEquippedItems(bool RefreshMaterials = true)
        {
            CurrentlyWornItems = UserDataService.GetUserMannequinWornItemList(OmgFurniture.UserFurniture.UserFurnitureId).Select
                (x => UserDataService.GetItem(x.ItemId)).Where(y => y != null).ToList();
            GameController.Instance.FurnitureService.SyncMannequin(OmgFurniture, CurrentlyWornItems);
        }

        /// <summary>
        /// When no view exists for this furniture, it returns false and leaves PendingQuestComplete
        /// unchanged. Otherwise it runs the mannequin quest update and stores the finished-quest
        /// flag, which SaveDressup later returns.
        /// </summary>
        public override bool UpdateQuestStatus()
        {
            var furnitureView = GameController.Instance.FurnitureService.GetFurnitureView(OmgFurniture.UserFurniture.UserFurnitureId);
            if (furnitureView == null)
            {
                return false;
            }
            GameController.Instance.QuestService.UpdateMannequin();
            PendingQuestComplete = GameController.Instance.QuestService.HaveFinishedQuest;
            return PendingQuestComplete;
        }

        /// <summary>
        /// Pose, action, rotation and snapshot requests have no effect on a mannequin.
        /// </summary>
        public void PrepareSnapshot() { }
        public void RestoreAfterSnapshot() { }
        public override void PlayPose(int bodyAnimationAssetId, int faceAnimationAssetId) { }
        public override void ResetPose() { }
        public override void DoAction(int bodyAnimationAssetId) { }
        public override void rotateCharacter(int angle) { }
        public override void rotateCharacterBySwipe(float distance, float sizeX) { }
        public override void lerpRotateCharacter(float time, float sizeX) { }
        public override void ResetCharacterRotation() { }
        #endregion
    }

    /// <summary>
    /// Wraps an Item that is being worn. The matching Product and YouCustomization are looked up on
    /// first use, and product values win over item values where both exist.
    /// </summary>
    public class CurrentlyWornItem : IDressupObject, IUnlockableElement
    {
        public int GetQuestEventId()
        {
            return 0;
        }

        public Item Item { get; set; }
        /// <summary>
        /// A separate flag is kept so that a lookup which finds no product is remembered as well
        /// and is not repeated on every read.
        /// </summary>
        private bool ProductSearched;
        private Product _Product;

        /// <summary>
        /// The first read performs the lookup, so Item must already be set by then.
        /// </summary>
        public Product Product
        {
            get
            {
                if (ProductSearched == false)
                {
                    ProductSearched = true;
                    _Product = GameController.Instance.UserDataService.GetProductByItemId(Item.ItemId);
                    return _Product;
                }
                return _Product;
            }
        }

        /// <summary>
        /// Same one-time lookup as Product, here for the customization that matches the item.
        /// </summary>
        private bool YCSearched;
        private YouCustomization _YouCustomization;
        public YouCustomization YouCustomization
        {
            get
            {
                if (YCSearched == false)
                {
                    YCSearched = true;
                    _YouCustomization = GameController.Instance.UserDataService.GetYouCustomizationByItemId(Item.ItemId);
                    return _YouCustomization;
                }
                return _YouCustomization;
            }
        }

        /// <summary>
        /// Only ever changes from false to true. A false result is not cached, so later reads check
        /// the download state again.
        /// </summary>
        bool _IsOjectDownloaded = false;

        /// <summary>
        /// A JSON asset counts as downloaded when its thumbnail bundle has Downloaded status or its
        /// thumbnail file exists under streaming assets. An EFA asset needs both its thumbnail and
        /// its EfaFileName entries satisfied together, either both by bundle status or both by
        /// file. A mix, such as the thumbnail bundle downloaded but only the EFA file on disk,
        /// fails both tests. An item of any other type reads as not downloaded.
        /// </summary>
        public bool IsObjectDownloaded
        {
            get
            {
                if (_IsOjectDownloaded)
                {
                    return _IsOjectDownloaded;
                }
                if (Item.IsJsonAsset)
                {
                    // Bundle status is stored as text, so it is compared against the enum member's
                    // name.
                    if (UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(this.GetThumbnail()).Status == UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString())
                    {
                        _IsOjectDownloaded = true;
                    }
                    else if (System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(this.GetThumbnail())))
                    {
                        _IsOjectDownloaded = true;
                    }
                    return _IsOjectDownloaded;
                }
                else if (Item.IsEfaAsset)
                {
                    var userBundleForImage = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(this.GetThumbnail());
                    var userBundleForEfa =
                        UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(
                            Item.EfaFileName);
                    if (userBundleForImage.Status ==
                        UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString() &&
                        userBundleForEfa.Status ==
                        UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString())
                    {
                        _IsOjectDownloaded = true;
                    }
                    else if (System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(this.GetThumbnail())) && System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(this.Item.EfaFileName)))
                    {
                        _IsOjectDownloaded = true;
                    }
                    return _IsOjectDownloaded;
                }

                return _IsOjectDownloaded;
            }
        }

        public int GetMinVipLevel()
        {
            return 0;
        }

        public int GetUnlockLevel()
        {
            return 0;
        }

        public int GetUnlockQuestId()
        {
            return 0;
        }

        /// <summary>
        /// Reading Product here triggers the one-time product lookup.
        /// </summary>
        public bool IsProduct()
        {
            return Product != null;
        }

        public int GetProductId()
        {
            return Product == null ?
                0 : Product.ProductId;
        }

        /// <summary>
        /// Falls back from the product name to the customization name, and then to an empty string
        /// when neither is found.
        /// </summary>
        public string GetName()
        {
            return Product == null ? (YouCustomization == null ? string.Empty : YouCustomization.GetName()) : Product.GetName();
        }

        public int GetItemId()
        {
            return Item == null ? 0 : Item.ItemId;
        }

        public string GetThumbnail()
        {
            return Item.Thumbnail;
        }

        /// <summary>
        /// NotSpecified lets these wrappers pass the pose and expression guards in the manager's
        /// Equip, Unequip and IsWearing.
        /// </summary>
        public UnlockTypeEnum UnlockType
        {
            get
            {
                return UnlockTypeEnum.NotSpecified;
            }
        }

        public int UnlockId
        {
            get
            {
                return 0;
            }
        }

        public bool RequiresPurchaseInDressup
        {
            get
            {
                return false;
            }
        }

        public int SortId
        {
            get
            {
                return 0;
            }
        }

        public bool IsHidden
        {
            get
            {
                return false;
            }
        }

        public bool IsShowingInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Every colour and feature tag below uses the product's value when a product was found,
        /// and the item's own value otherwise.
        /// </summary>
        public int ColorTagId1
        {
            get
            {
                return Product == null ? Item.ColorTagId1 : Product.ColorTagId1;
            }
        }
        public int ColorTagId2
        {
            get
            {
                return Product == null ? Item.ColorTagId2 : Product.ColorTagId2;
            }
        }
        public int ColorTagId3
        {
            get
            {
                return Product == null ? Item.ColorTagId3 : Product.ColorTagId3;
            }
        }
        public int FeatureTagId1
        {
            get
            {
                return Product == null ? Item.FeatureTagId1 : Product.FeatureTagId1;
            }
        }
        public int FeatureTagId2
        {
            get
            {
                return Product == null ? Item.FeatureTagId2 : Product.FeatureTagId2;
            }
        }
        public int FeatureTagId3
        {
            get
            {
                return Product == null ? Item.FeatureTagId3 : Product.FeatureTagId3;
            }
        }
        public int FeatureTagId4
        {
            get
            {
                return Product == null ? Item.FeatureTagId4 : Product.FeatureTagId4;
            }
        }
        public int FeatureTagId5
        {
            get
            {
                return Product == null ? Item.FeatureTagId5 : Product.FeatureTagId5;
            }
        }
        public int FeatureTagId6
        {
            get
            {
                return Product == null ? Item.FeatureTagId6 : Product.FeatureTagId6;
            }
        }

        /// <summary>
        /// MinValue here stands for no daily limit date.
        /// </summary>
        public DateTime GetDailyLimitedDate()
        {
            return DateTime.MinValue;
        }
    }
}

/// <summary>
/// The constructor first sets up the orthographic dressup camera with no anchor, then hides the
/// scene characters and turns the camera on, and finally creates the orthographic character at the
/// Dressup position.
/// </summary>
public class OthoCameraImpl : DressupCameraImpl
{
    /// <summary>
    /// Created by the constructor and removed in OnClose.
    /// </summary>
    protected DialogCharacter _DialogCharacter;

    public OthoCameraImpl(int characterId)
    {
        GameController.Instance.OrthographicCameraSetup.SetupDressupCamera(null);
        GameController.Instance.CharacterService.HideCharacters();
        TurnOnCamera();
        _DialogCharacter = GameController.Instance.CharacterService.CreateOthographicCharacter(characterId, DialogCharacter.DialogPosition.Dressup);
    }

    /// <summary>
    /// A null anchor is what the constructor and RestoreAfterSnapshot pass.
    /// </summary>
    public void SetupDressupCamera(Transform anchorUI)
    {
        GameController.Instance.OrthographicCameraSetup.SetupDressupCamera(anchorUI);
    }

    public DialogCharacter GetDialogCharacter()
    {
        return this._DialogCharacter;
    }

    public void TurnOnCamera()
    {
        GameController.Instance.TurnOnOrthographicCamera();
    }

    /// <summary>
    /// Camera animations are stopped before the camera is switched off.
    /// </summary>
    public void TurnOffCamera()
    {
        GameController.Instance.OrthographicCameraSetup.KillAnimations();
        GameController.Instance.TurnOffOrthographicCamera();
    }

    /// <summary>
    /// Zoom has no effect on the orthographic view, and neither does AvatarResetZoom below.
    /// </summary>
    public void AvatarZoomToFace()
    {
    }

    public void AvatarResetZoom()
    {
    }

    /// <summary>
    /// The character is removed before the camera is turned off.
    /// </summary>
    public void OnClose()
    {
        GameController.Instance.CharacterService.RemoveDialogCharacter(_DialogCharacter);
        this.TurnOffCamera();
    }

    public void PrepareSnapshot()
    {
        GameController.Instance.OrthographicCameraSetup.SetupDressupSnapshotCamera();
    }

    /// <summary>
    /// After reverting the snapshot camera, it reapplies the dressup setup with a null anchor, so
    /// any anchor passed earlier is not brought back.
    /// </summary>
    public void RestoreAfterSnapshot()
    {
        GameController.Instance.OrthographicCameraSetup.RevertDressupSnapshotCamera();
        this.SetupDressupCamera(null);
    }
}

/// <summary>
/// Uses the dialog camera. The _old fields hold camera and character state from PrepareSnapshot
/// until RestoreAfterSnapshot puts it back.
/// </summary>
public class DialogCameraImpl : DressupCameraImpl
{
    protected DialogCharacter _DialogCharacter;
    /// <summary>
    /// These keep their default values until PrepareSnapshot fills them, so RestoreAfterSnapshot is
    /// only meaningful after PrepareSnapshot has run.
    /// </summary>
    int _oldMask;
    Vector3 _oldCamPos;
    float _oldCamDepth;
    Vector3 _oldCharPos;
    Vector3 _oldCharScale;
    Quaternion _oldRotation;

    /// <summary>
    /// Scene characters are hidden and the dialog camera is on before the dialog character is
    /// created at the Dressup position.
    /// </summary>
    public DialogCameraImpl(int characterId)
    {
        GameController.Instance.CharacterService.HideCharacters();
        GameController.Instance.TurnOnDialogCamera();
        _DialogCharacter = GameController.Instance.CharacterService.CreateDialogCharacter(characterId, DialogCharacter.DialogPosition.Dressup);
    }

    public DialogCharacter GetDialogCharacter()
    {
        return this._DialogCharacter;
    }

    public void TurnOnCamera()
    {
        GameController.Instance.TurnOnDialogCamera();
    }

    public void TurnOffCamera()
    {
        GameController.Instance.TurnOffDialogCamera();
    }

    /// <summary>
    /// Sets a fixed close-up pose. AvatarResetZoom sets a different fixed pose and saves nothing,
    /// so a reset returns to that constant pose, not to the pose the character had before zooming.
    /// </summary>
    public void AvatarZoomToFace()
    {
        _DialogCharacter.CharacterComponent.transform.localPosition = new Vector3(-0.37f, -1.4f, 1.33f);
        _DialogCharacter.CharacterComponent.transform.localRotation = Quaternion.Euler(-5.9f, -10f, 0f);
    }

    public void AvatarResetZoom()
    {
        _DialogCharacter.CharacterComponent.transform.localPosition = new Vector3(-1, -0.94f, 3.3f);
        _DialogCharacter.CharacterComponent.transform.localRotation = Quaternion.Euler(0, -10, 0);
    }

    public void OnClose()
    {
        GameController.Instance.CharacterService.RemoveDialogCharacter(_DialogCharacter);
        this.TurnOffCamera();
    }

    /// <summary>
    /// Saves the camera's culling mask, position and depth, then narrows the mask to the Dialog and
    /// UI layers, moves the camera and sets its depth to 3. It then saves the character's position,
    /// scale and rotation and puts the character into a fixed upright pose at 0.9 scale.
    /// </summary>
    public void PrepareSnapshot()
    {
        _oldMask = GameController.Instance.DialogCamera.cullingMask;
        _oldCamPos = GameController.Instance.DialogCamera.gameObject.transform.localPosition;
        _oldCamDepth = GameController.Instance.DialogCamera.depth;
        // Each shift is evaluated before the OR, so the mask has exactly the Dialog and UI bits
        // set. For example, with Dialog on layer 8 and UI on layer 5, the mask is 256 | 32 = 288.
        GameController.Instance.DialogCamera.cullingMask = 1 << LayerMask.NameToLayer("Dialog") | 1 << LayerMask.NameToLayer("UI");
        GameController.Instance.DialogCamera.gameObject.transform.localPosition = new Vector3(0, 10f, -3.15f);
        GameController.Instance.DialogCamera.depth = 3;

        _oldCharPos = _DialogCharacter.CharacterComponent.gameObject.transform.localPosition;
        _oldCharScale = _DialogCharacter.CharacterComponent.gameObject.transform.localScale;
        _oldRotation = _DialogCharacter.CharacterComponent.gameObject.transform.localRotation;

        _DialogCharacter.CharacterComponent.gameObject.transform.localPosition = new Vector3(0, -0.715f, 2.85f);
        _DialogCharacter.CharacterComponent.gameObject.transform.localScale = new Vector3(0.9f, 0.9f, 1);
        _DialogCharacter.CharacterComponent.gameObject.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Writes back exactly the six values PrepareSnapshot saved, with the character first and then
    /// the camera.
    /// </summary>
    public void RestoreAfterSnapshot()
    {
        _DialogCharacter.CharacterComponent.gameObject.transform.localPosition = _oldCharPos;
        _DialogCharacter.CharacterComponent.gameObject.transform.localScale = _oldCharScale;
        _DialogCharacter.CharacterComponent.gameObject.transform.localRotation = _oldRotation;

        GameController.Instance.DialogCamera.cullingMask = _oldMask;
        GameController.Instance.DialogCamera.gameObject.transform.localPosition = _oldCamPos;
        GameController.Instance.DialogCamera.depth = _oldCamDepth;
    }

    /// <summary>
    /// Forwards the anchor to the orthographic camera setup; the dialog camera itself is not
    /// changed here.
    /// </summary>
    public void SetupDressupCamera(Transform anchorUI = null)
    {
        GameController.Instance.OrthographicCameraSetup.SetupDressupCamera(anchorUI);
    }
}

/// <summary>
/// Represents an item won as a contest reward. It is built from a contest id, an item id and the
/// reward name, and the Item is looked up by id on first use. It reports UnlockType Item, requires
/// purchase in dressup and uses the contest id as its SortId.
/// </summary>
public class ContestRewardItem : IDressupObject, IUnlockableElement
{
    public ContestRewardItem(int contestId, int itemId, string name, bool isDownloaded = true)
    {
        this.ItemId = itemId;
        this.ContestId = contestId;
        this.Name = name;
        // IsDownloaded keeps the value passed in (true by default). IsObjectDownloaded below works
        // out its own answer and does not read it.
        this.IsDownloaded = isDownloaded;
    }
    bool _IsOjectDownloaded = false;
    public int ContestId { get; protected set; }
    public int ItemId { get; protected set; }
    public string Name { get; protected set; }
    public bool IsDownloaded { get; protected set; }

    public int GetMinVipLevel()
    {
        return 0;
    }

    public int GetQuestEventId()
    {
        return 0;
    }
    public int GetUnlockLevel()
    {
        return 0;
    }

    /// <summary>
    /// Applies the same JSON and EFA download rules as CurrentlyWornItem.IsObjectDownloaded, using
    /// this object's thumbnail and the looked-up Item.
    /// </summary>
    public bool IsObjectDownloaded
    {
        get
        {
            if (_IsOjectDownloaded)
            {
                return _IsOjectDownloaded;
            }
            if (Item.IsJsonAsset)
            {
                if (UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(this.GetThumbnail()).Status == UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString())
                {
                    _IsOjectDownloaded = true;
                }
                else if (System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(this.GetThumbnail())))
                {
                    _IsOjectDownloaded = true;
                }
                return _IsOjectDownloaded;
            }
            else if (Item.IsEfaAsset)
            {
                var userBundleForImage = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(this.GetThumbnail());
                var userBundleForEfa =
                    UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(
                        Item.EfaFileName);
                if (userBundleForImage.Status ==
                    UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString() &&
                    userBundleForEfa.Status ==
                    UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString())
                {
                    _IsOjectDownloaded = true;
                }
                else if (System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(this.GetThumbnail())) && System.IO.File.Exists(StoragePath.Instance.GetStreamingAssetsPath(this.Item.EfaFileName)))
                {
                    _IsOjectDownloaded = true;
                }
                return _IsOjectDownloaded;
            }

            return _IsOjectDownloaded;
        }
    }

    Item _Item;
    /// <summary>
    /// A null lookup result is not cached, so the lookup repeats on every read until it finds an
    /// item.
    /// </summary>
    Item Item { get {
            if (_Item == null)
            {
                _Item = GameController.Instance.UserDataService.GetItem(this.GetItemId());
            }
            return _Item;
        } }

    /// <summary>
    /// Returns null while the item id does not resolve to an Item.
    /// </summary>
    public string GetThumbnail()
    {
        if(Item != null)
        {
            return Item.Thumbnail;
        }
        return null;
    }

    public int GetUnlockQuestId()
    {
        return 0;
    }

    public bool IsProduct()
    {
        return false;
    }

    public int GetProductId()
    {
        return 0;
    }

    public string GetName()
    {
        return Name;
    }

    public int GetItemId()
    {
        return ItemId;
    }

    public UnlockTypeEnum UnlockType
    {
        get
        {
            return UnlockTypeEnum.Item;
        }
    }

    public int UnlockId
    {
        get
        {
            return ItemId;
        }
    }

    public bool RequiresPurchaseInDressup
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// The contest id doubles as the sort key, so rewards are ordered by contest.
    /// </summary>
    public int SortId
    {
        get
        {
            return ContestId;
        }
    }

    public bool IsHidden
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Excluded from SQLite table mapping, so this flag is never persisted.
    /// </summary>
    [SQLite.Ignore]
    public bool IsShowingInfo { get; set; }


    /// <summary>
    /// Unlike CurrentlyWornItem, every tag here comes straight from the Item, with no product
    /// fallback.
    /// </summary>
    public int ColorTagId1
    {
        get
        {
            return Item.ColorTagId1;
        }
    }
    public int ColorTagId2
    {
        get
        {
            return Item.ColorTagId2;
        }
    }
    public int ColorTagId3
    {
        get
        {
            return Item.ColorTagId3;
        }
    }
    public int FeatureTagId1
    {
        get
        {
            return Item.FeatureTagId1;
        }
    }
    public int FeatureTagId2
    {
        get
        {
            return Item.FeatureTagId2;
        }
    }
    public int FeatureTagId3
    {
        get
        {
            return Item.FeatureTagId3;
        }
    }
    public int FeatureTagId4
    {
        get
        {
            return Item.FeatureTagId4;
        }
    }
    public int FeatureTagId5
    {
        get
        {
            return Item.FeatureTagId5;
        }
    }
    public int FeatureTagId6
    {
        get
        {
            return Item.FeatureTagId6;
        }
    }

    /// <summary>
    /// MinValue here stands for no daily limit date.
    /// </summary>
    public DateTime GetDailyLimitedDate()
    {
        return DateTime.MinValue;
    }
}
