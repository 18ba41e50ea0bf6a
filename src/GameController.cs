/*
 * Handles what the player sees when they pick a locked item, and loads shop scenery from asset
 * bundles. Each ShowPopupWhen…IsHidden method checks the item's unlock sources in a fixed order:
 * reward deal (poses and expressions only), mystery set, bundle deal, then VIP. The first source
 * that matches shows its alert and the method returns true; if none matches it returns false.
 * Follow-up panels are wired as alert callbacks or run through Delay. The shop loaders drain
 * PrefabLoader enumerators on the spot and keep their results in shared fields such as ShopLoader,
 * ShopController and ShopEnvironmentInstance.
 */
using UnityEngine;
using EvdaFen;
using System;
using System.Collections;
using System.Collections.Generic;
using EvdaFen.Loader;
using EvdaFen.Diagnostics;
using System.Linq;
using OurMallGame.Models.DB;
using OurMallGame.Services;

public partial class GameController : MonoBehaviour
{
    /// <summary>
    /// The first source that matches wins, so a pose that is both a reward-deal item and in a
    /// mystery set only gets the reward-deal alert. The pose is used without a null check or an
    /// already-unlocked check, so callers must pass a non-null, still-locked pose.
    /// </summary>
    public bool ShowPopupWhenPoseIsHidden(Pose pose, bool showSpecialDeal = true)
    {
        // check reward deal
        RewardDealSet rewardDealBySet = MainMenuViewModel.UserDataService.GetRewardDealSet(UnlockTypeEnum.Pose, pose.PoseId);
        if (rewardDealBySet != null)
        {
            // Every true-returning branch except the bundle deal calls GoToNormalState before its
            // alert. The bundle-deal branch makes that call only inside its callback.
            StateService.Instance.GoToNormalState();
            // The alert gets this as its callback, which runs the deal collector panel command
            // through Delay with 0.5f instead of running it at once.
            Action action = () => Delay(0.5f, () => MainMenuViewModel.ShowDealCollectorPanelCommand.Execute(null));

            MainMenuViewModel.ShowAlert(AlertFactory.CreateRewardDealItemLockedAlert(pose.Name, rewardDealBySet.DisplayName), action);

            return true;
        }

        // check mystery deal
        MysterySet mysterySet = MysteryService.GetMysterySet(UnlockTypeEnum.Pose, pose.PoseId);
        if (mysterySet != null)
        {
            StateService.Instance.GoToNormalState();
            Action action = () =>
            {

                // The lookup runs when the callback fires, not when the alert is built, so it
                // reflects unlocks made in between. It matches UnlockedMysterySet entries by the
                // Key's MysterySetId.
                var unlockedSet = MysteryService.UnlockedMysterySet.Where(x => x.Key.MysterySetId == mysterySet.MysterySetId).Select(x => x.Key).FirstOrDefault();
                Delay(0.5f, () =>
                {
                    StateService.Instance.GoToNormalState();
                    // Example: if the mystery set with MysterySetId 7 is among the unlocked keys,
                    // the panel opens with 7; otherwise it gets 0.
                    MainMenuViewModel.ShowMysteryPanel(unlockedSet != null ? mysterySet.MysterySetId : 0);
                });
            };

            // Only the reward-item alert carries the callback. The plain collection alert below is
            // shown with no callback, so no mystery panel follows it.
            if (MysteryService.IsRewardItem(UnlockTypeEnum.Pose, pose.PoseId))
            {
                MainMenuViewModel.ShowAlert(AlertFactory.CreateCollectionRewardLockedAlert(pose.Name, mysterySet.DisplayName), action);
            }
            else
            {
                MainMenuViewModel.ShowAlert(AlertFactory.CreateCollectionItemLockedPopup(pose.Name, mysterySet.DisplayName));
            }

            return true;
        }

        // check bundle deal
        SpecialDealContent specialDealContent = UserDataService.GetSpecialDealContent(UnlockTypeEnum.Pose, pose.PoseId);
        // Only Deal-typed content is handled here. VIP-typed content skips this block and is
        // caught by the VIP check further down.
        if (specialDealContent != null && specialDealContent.DealContentType == SpecialDealContent.ContentType.Deal)
        {
            SpecialDeal specialDeal = UserDataService.GetSpecialDeal(specialDealContent.ContentDealId);
            MainMenuViewModel.ShowAlert(
                AlertFactory.CreateBundleItemLockedAlert(pose.Name, specialDeal.DealName),
                () =>
                {
                    // When showSpecialDeal is false, the alert still appears, but closing it does
                    // nothing more.
                    if (showSpecialDeal)
                    {
                        // The popup state is queued only when moveActiveDealToTop returns true.
                        // The order is: normal state first, then enqueue, then switch to popup
                        // state.
                        bool isDisplay = Instance.SpecialDealService.moveActiveDealToTop(specialDeal);
                        StateService.Instance.GoToNormalState();
                        if (isDisplay)
                        {
                            QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SpecialDeal);
                            StateService.Instance.GoToPopupState();
                        }
                    }
                });

            return true;
        }

        // check VIP only
        if (specialDealContent != null && specialDealContent.DealContentType == SpecialDealContent.ContentType.VIP)
        {
            StateService.Instance.GoToNormalState();
            // The VIP config is read now, but the panel and alert run later inside Delay. The
            // panel is opened before the alert in that same deferred call.
            VIPLevelConfig vip = UserDataService.GetVIPLevelConfig(specialDealContent.ContentDealId);

            Delay(0.5f, () =>
            {
                StatusBarViewModel.ShowVIPPanel(vip);
                MainMenuViewModel.ShowAlert(AlertFactory.CreateVIPItemLockedAlert(pose.Name, vip.BundleName, vip.VipLevel));
            });
            return true;
        }

        // Nothing matched, and no state change was made on this path, so the caller can go on with
        // its own handling.
        return false;
    }

    /// <summary>
    /// Follows the same order and branches as the pose version, keyed by ExpressionId. The
    /// bundle-deal alert comes from CreateBundleDealItemLockedPopup, and there are no null or
    /// already-unlocked guards.
    /// </summary>
    public bool ShowPopupWhenExpressionIsHidden(Expression expression, bool showSpecialDeal = true)
    {
        // check reward deal
        RewardDealSet rewardDealBySet = MainMenuViewModel.UserDataService.GetRewardDealSet(UnlockTypeEnum.Expression, expression.ExpressionId);
        // A reward deal takes precedence over any mystery, bundle or VIP source for the same
        // expression.
        if (rewardDealBySet != null)
        {
            StateService.Instance.GoToNormalState();
            Action action = () => Delay(0.5f, () => MainMenuViewModel.ShowDealCollectorPanelCommand.Execute(null));

            MainMenuViewModel.ShowAlert(AlertFactory.CreateRewardDealItemLockedAlert(expression.Name, rewardDealBySet.DisplayName), action);

            return true;
        }

        // check mystery deal
        MysterySet mysterySet = MysteryService.GetMysterySet(UnlockTypeEnum.Expression, expression.ExpressionId);
        if (mysterySet != null)
        {
            StateService.Instance.GoToNormalState();
            Action action = () =>
            {
                // Reads the unlocked sets when the callback fires; a match on MysterySetId selects
                // that set's id for the panel, otherwise 0 is passed.
                var unlockedSet = MysteryService.UnlockedMysterySet.Where(x => x.Key.MysterySetId == mysterySet.MysterySetId).Select(x => x.Key).FirstOrDefault();
                Delay(0.5f, () =>
                {
                    // The deferred step calls GoToNormalState again just before opening the panel,
                    // as the pose version does.
                    StateService.Instance.GoToNormalState();
                    MainMenuViewModel.ShowMysteryPanel(unlockedSet != null ? mysterySet.MysterySetId : 0);
                });
            };

            // Only reward items get the panel-opening callback; the plain collection popup is
            // shown without one.
            if (MysteryService.IsRewardItem(UnlockTypeEnum.Expression, expression.ExpressionId))
            {
                MainMenuViewModel.ShowAlert(AlertFactory.CreateCollectionRewardLockedAlert(expression.Name, mysterySet.DisplayName), action);
            }
            else
            {
                MainMenuViewModel.ShowAlert(AlertFactory.CreateCollectionItemLockedPopup(expression.Name, mysterySet.DisplayName));
            }

            return true;
        }

        // check bundle deal
        SpecialDealContent specialDealContent = UserDataService.GetSpecialDealContent(UnlockTypeEnum.Expression, expression.ExpressionId);
        if (specialDealContent != null && specialDealContent.DealContentType == SpecialDealContent.ContentType.Deal)
        {
            SpecialDeal specialDeal = UserDataService.GetSpecialDeal(specialDealContent.ContentDealId);

            MainMenuViewModel.ShowAlert(
                AlertFactory.CreateBundleDealItemLockedPopup(expression.Name, specialDeal.DealName),
                () =>
                {
                    // With showSpecialDeal false, the alert is still shown but its callback is a
                    // no-op.
                    if (showSpecialDeal)
                    {
                        // The returned flag decides whether the special-deal popup is queued after
                        // returning to normal state.
                        bool isDisplay = Instance.SpecialDealService.moveActiveDealToTop(specialDeal);
                        StateService.Instance.GoToNormalState();
                        if (isDisplay)
                        {
                            QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SpecialDeal);
                            StateService.Instance.GoToPopupState();
                        }
                    }
                });

            return true;
        }

        // check VIP only
        if (specialDealContent != null && specialDealContent.DealContentType == SpecialDealContent.ContentType.VIP)
        {
            // Returns to normal state right away; the VIP panel and alert follow through Delay.
            StateService.Instance.GoToNormalState();

            VIPLevelConfig vip = UserDataService.GetVIPLevelConfig(specialDealContent.ContentDealId);

            Delay(0.5f, () =>
            {
                StatusBarViewModel.ShowVIPPanel(vip);
                MainMenuViewModel.ShowAlert(AlertFactory.CreateVIPItemLockedAlert(expression.Name, vip.BundleName, vip.VipLevel));

            });
            return true;
        }

        // No unlock source matched, so no alert was scheduled.
        return false;
    }

    /// <summary>
    /// Unlike the pose and expression versions, this returns false for a null item or one the user
    /// has already unlocked, before any state change. There is no reward-deal check, so the mystery
    /// set is checked first.
    /// </summary>
    public bool ShowPopupWhenFurnitureIsHidden(Furniture p, bool showSpecialDeal = true)
    {
        if (p == null)
        {
            return false;
        }

        if (UserDataService.HasUserUnlockItem(p))
        {
            return false;
        }

        MysterySet mysterySet = MysteryService.GetMysterySet(UnlockTypeEnum.Furniture, p.FurnitureId);
        // Both mystery alerts in this method carry the panel callback, including the non-reward
        // collection alert.
        if (mysterySet != null)
        {
            StateService.Instance.GoToNormalState();

            Action action = () =>
            {
                // Evaluated when the callback fires. The deferred step opens the panel without
                // calling GoToNormalState again.
                var unlockedSet = MysteryService.UnlockedMysterySet.Where(x => x.Key.MysterySetId == mysterySet.MysterySetId).Select(x => x.Key).FirstOrDefault();
                Delay(0.5f, () =>
                {
                    MainMenuViewModel.ShowMysteryPanel(unlockedSet != null ? mysterySet.MysterySetId : 0);
                });
            };

            if (MysteryService.IsRewardItem(UnlockTypeEnum.Furniture, p.FurnitureId))
            {
                MainMenuViewModel.ShowAlert(AlertFactory.CreateCollectionRewardLockedAlert(p.DisplayName, mysterySet.DisplayName), action);
            }
            else
            {
                MainMenuViewModel.ShowAlert(AlertFactory.CreateCollectionItemLockedAlert(p.DisplayName, mysterySet.DisplayName), action);
            }

            return true;
        }

        SpecialDealContent specialDealContent = UserDataService.GetSpecialDealContent(UnlockTypeEnum.Furniture, p.FurnitureId);
        // The deal is resolved only when content exists, so a missing content record never calls
        // GetSpecialDeal.
        SpecialDeal specialDeal = null;
        if (specialDealContent != null)
        {
            specialDeal = UserDataService.GetSpecialDeal(specialDealContent.ContentDealId);
        }

        // The deal must resolve too. Deal-typed content whose GetSpecialDeal returns null matches
        // neither this branch nor the VIP branch, so the method returns false.
        if (specialDealContent != null && specialDeal != null && specialDealContent.DealContentType == SpecialDealContent.ContentType.Deal)
        {
            MainMenuViewModel.ShowAlert(
                AlertFactory.CreateBundleItemLockedAlert(p.DisplayName, specialDeal.DealName),
                () =>
                {
                    // Skipped entirely when showSpecialDeal is false, leaving only the alert.
                    if (showSpecialDeal)
                    {
                        bool isDisplay = Instance.SpecialDealService.moveActiveDealToTop(specialDeal);
                        StateService.Instance.GoToNormalState();
                        if (isDisplay)
                        {
                            QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SpecialDeal);
                            StateService.Instance.GoToPopupState();
                        }
                    }
                });
            return true;
        }

        // check VIP only
        if (specialDealContent != null && specialDealContent.DealContentType == SpecialDealContent.ContentType.VIP)
        {
            StateService.Instance.GoToNormalState();

            VIPLevelConfig vip = UserDataService.GetVIPLevelConfig(specialDealContent.ContentDealId);

            // The VIP panel opens before the alert, both after Delay with 0.5f.
            Delay(0.5f, () =>
            {
                StatusBarViewModel.ShowVIPPanel(vip);
                MainMenuViewModel.ShowAlert(AlertFactory.CreateVIPItemLockedAlert(p.DisplayName, vip.BundleName, vip.VipLevel));

            });
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same flow as the furniture version, keyed by WallpaperId: null and already-unlocked guards,
    /// then mystery set, then bundle deal, then VIP.
    /// </summary>
    public bool ShowPopupWhenWallpaperIsHidden(Wallpaper w, bool showSpecialDeal = true)
    {
        if (w == null)
        {
            return false;
        }

        if (UserDataService.HasUserUnlockItem(w))
        {
            return false;
        }

        MysterySet mysterySet = MysteryService.GetMysterySet(UnlockTypeEnum.Wallpaper, w.WallpaperId);
        if (mysterySet != null)
        {
            StateService.Instance.GoToNormalState();

            Action action = () =>
            {
                // Looks up the unlocked state when the alert callback runs; matched sets open by
                // id, others with 0.
                var unlockedSet = MysteryService.UnlockedMysterySet.Where(x => x.Key.MysterySetId == mysterySet.MysterySetId).Select(x => x.Key).FirstOrDefault();
                Delay(0.5f, () =>
                {
                    MainMenuViewModel.ShowMysteryPanel(unlockedSet != null ? mysterySet.MysterySetId : 0);
                });
            };

            if (MysteryService.IsRewardItem(UnlockTypeEnum.Wallpaper, w.WallpaperId))
            {
                MainMenuViewModel.ShowAlert(AlertFactory.CreateCollectionRewardLockedAlert(w.DisplayName, mysterySet.DisplayName), action);
            }
            else
            {
                MainMenuViewModel.ShowAlert(AlertFactory.CreateCollectionItemLockedAlert(w.DisplayName, mysterySet.DisplayName), action);
            }

            return true;
        }

        SpecialDealContent specialDealContent = UserDataService.GetSpecialDealContent(UnlockTypeEnum.Wallpaper, w.WallpaperId);
        SpecialDeal specialDeal = null;
        if (specialDealContent != null)
        {
            specialDeal = UserDataService.GetSpecialDeal(specialDealContent.ContentDealId);
        }

        // Requires both the content record and a resolved deal. Deal-typed content with no deal
        // falls through to a false return.
        if (specialDealContent != null && specialDeal != null && specialDealContent.DealContentType == SpecialDealContent.ContentType.Deal)
        {
            MainMenuViewModel.ShowAlert(
                AlertFactory.CreateBundleItemLockedAlert(w.DisplayName, specialDeal.DealName),
                () =>
                {
                    if (showSpecialDeal)
                    {
                        bool isDisplay = Instance.SpecialDealService.moveActiveDealToTop(specialDeal);
                        StateService.Instance.GoToNormalState();
                        if (isDisplay)
                        {
                            QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SpecialDeal);
                            StateService.Instance.GoToPopupState();
                        }
                    }
                });
            return true;
        }

        // check VIP only
        if (specialDealContent != null && specialDealContent.DealContentType == SpecialDealContent.ContentType.VIP)
        {
            StateService.Instance.GoToNormalState();

            VIPLevelConfig vip = UserDataService.GetVIPLevelConfig(specialDealContent.ContentDealId);

            // Deferred call that shows the VIP panel first, then the locked-item alert naming the
            // bundle and VIP level.
            Delay(0.5f, () =>
            {
                StatusBarViewModel.ShowVIPPanel(vip);
                MainMenuViewModel.ShowAlert(AlertFactory.CreateVIPItemLockedAlert(w.DisplayName, vip.BundleName, vip.VipLevel));
            });
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same flow as the furniture version, keyed by FloorTileId. Returns false early for null or
    /// already-unlocked tiles.
    /// </summary>
    public bool ShowPopupWhenFloorTileIsHidden(FloorTile ft, bool showSpecialDeal = true)
    {
        if (ft == null)
        {
            return false;
        }

        if (UserDataService.HasUserUnlockItem(ft))
        {
            return false;
        }

        MysterySet mysterySet = MysteryService.GetMysterySet(UnlockTypeEnum.FloorTile, ft.FloorTileId);
        if (mysterySet != null)
        {
            StateService.Instance.GoToNormalState();

            Action action = () =>
            {
                // Checked when the callback runs, so a set unlocked while the alert was open opens
                // by its id.
                var unlockedSet = MysteryService.UnlockedMysterySet.Where(x => x.Key.MysterySetId == mysterySet.MysterySetId).Select(x => x.Key).FirstOrDefault();
                Delay(0.5f, () =>
                {
                    MainMenuViewModel.ShowMysteryPanel(unlockedSet != null ? mysterySet.MysterySetId : 0);
                });
            };

            if (MysteryService.IsRewardItem(UnlockTypeEnum.FloorTile, ft.FloorTileId))
            {
                MainMenuViewModel.ShowAlert(AlertFactory.CreateCollectionRewardLockedAlert(ft.DisplayName, mysterySet.DisplayName), action);
            }
            else
            {
                MainMenuViewModel.ShowAlert(AlertFactory.CreateCollectionItemLockedAlert(ft.DisplayName, mysterySet.DisplayName), action);
            }

            return true;
        }

        SpecialDealContent specialDealContent = UserDataService.GetSpecialDealContent(UnlockTypeEnum.FloorTile, ft.FloorTileId);
        SpecialDeal specialDeal = null;
        if (specialDealContent != null)
        {
            specialDeal = UserDataService.GetSpecialDeal(specialDealContent.ContentDealId);
        }

        // Only a Deal-typed record with a resolvable deal reaches this alert.
        if (specialDealContent != null && specialDeal != null && specialDealContent.DealContentType == SpecialDealContent.ContentType.Deal)
        {
            MainMenuViewModel.ShowAlert(
                AlertFactory.CreateBundleItemLockedAlert(ft.DisplayName, specialDeal.DealName),
                () =>
                {
                    if (showSpecialDeal)
                    {
                        bool isDisplay = Instance.SpecialDealService.moveActiveDealToTop(specialDeal);
                        StateService.Instance.GoToNormalState();
                        if (isDisplay)
                        {
                            QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SpecialDeal);
                            StateService.Instance.GoToPopupState();
                        }
                    }
                });
            return true;
        }

        // check VIP only
        if (specialDealContent != null && specialDealContent.DealContentType == SpecialDealContent.ContentType.VIP)
        {
            StateService.Instance.GoToNormalState();

            VIPLevelConfig vip = UserDataService.GetVIPLevelConfig(specialDealContent.ContentDealId);

            // Both the panel and the alert wait for Delay, while the state change above happens
            // immediately.
            Delay(0.5f, () =>
            {
                StatusBarViewModel.ShowVIPPanel(vip);
                MainMenuViewModel.ShowAlert(AlertFactory.CreateVIPItemLockedAlert(ft.DisplayName, vip.BundleName, vip.VipLevel));
            });
            return true;
        }

        return false;
    }

    /// <summary>
    /// Passes null to ShowVIPPanel instead of a level config, unlike the item-specific VIP
    /// branches, and pairs it with the VIP0 alert.
    /// </summary>
    public void ShowPopupWhenNoItemInVIP()
    {
        StateService.Instance.GoToNormalState();
        StatusBarViewModel.ShowVIPPanel(null);
        MainMenuViewModel.ShowAlert(AlertFactory.CreateVIP0Alert());
    }

    #region Loading Shop

    public void LoadShopEnvironment(int boutiqueId)
    {
        if (!ExpandBoutiqueFeature)
        {
            return;
        }

        // {0:00} pads to at least two digits: boutiqueId 3 gives "Shop03", 12 gives "Shop12", and
        // 123 gives "Shop123".
        string identifier = string.Format("Shop{0:00}", boutiqueId);

        string assetBundleName = string.Format("Project/AssetBundles/Shop{0:00}/Shop{0:00}_Environment", boutiqueId);

        ShopEnvironmentLoader = PrefabLoader.GetOrCreate(identifier, assetBundleName);
        // Load returns an IEnumerator, and the loop steps through it right here on the calling
        // frame. Any yields inside are passed over at once rather than spread across frames by a
        // coroutine.
        IEnumerator enumerator = ShopEnvironmentLoader.Load(allowUncompressed: true);
        while (enumerator.MoveNext()) ;
        // This uses UnityEngine.Object's bool conversion, which is false for null or destroyed
        // objects. If there is no prefab, ShopEnvironmentInstance and EventEnvironment keep their
        // previous values.
        if (ShopEnvironmentLoader.Prefab)
        {
            ShopEnvironmentInstance = GameObject.Instantiate(ShopEnvironmentLoader.Prefab) as GameObject;
            // GameObject.Find searches active scene objects by name and returns null if none is
            // found.
            EventEnvironment = GameObject.Find("EventEnvironment");
        }

        // Because a failed load leaves the field untouched, this error is logged only when the
        // field was also empty beforehand.
        if (!ShopEnvironmentInstance)
        {
            Debug.LogError("Cannot load " + ShopEnvironmentLoader.Identifier);
        }

        // Snow is switched on only for the boutique whose id equals Boutique2018XmasId, and
        // switched off for every other id.
        bool isChristmas = (boutiqueId == Boutique2018XmasId);
        if (SnowEffect != null)
        {
            SnowEffect.gameObject.SetActive(isChristmas);
        }
    }

    /// <summary>
    /// Transform.Find looks up a child by name or slash-separated path. The child is shown or
    /// hidden by EnableOlympic; a null root or a missing child is skipped.
    /// </summary>
    void EnableSeasonalEnvironment(GameObject root, string seasonalEnvironment)
    {
        if (root == null)
            return;

        var sea = root.transform.Find(seasonalEnvironment);
        if (sea != null)
        {
            sea.gameObject.SetActive(EnableOlympic);
        }
    }

    /// <summary>
    /// Returns the instantiated shop, or null if no prefab could be loaded. It tries a
    /// level-specific bundle first when ExpandBoutiqueFeature is on, then falls back to the base
    /// shop bundle.
    /// </summary>
    public GameObject LoadShop(int boutiqueId, int boutiqueLevel, bool preview = false)
    {
        GameObject shop = null;
        EvdaFenCrashReporter.StaticLogBreadCrumbs(string.Format("boutique id:{0},boutique level:{1}", boutiqueId, boutiqueLevel));
        string identifier = string.Format("Shop{0:00}", boutiqueId);

        if (ExpandBoutiqueFeature)
        {
            // Example: boutiqueId 3 at boutiqueLevel 2 gives
            // "Project/AssetBundles/Shop03/Shop03_L02".
            string assetBundleName = string.Format("Project/AssetBundles/Shop{0:00}/Shop{0:00}_L{1:00}", boutiqueId, boutiqueLevel);

            ShopLoader = PrefabLoader.GetOrCreate(identifier, assetBundleName);
            IEnumerator enumerator = ShopLoader.Load(allowUncompressed: false);
            while (enumerator.MoveNext()) ;
            // A failed level bundle is unloaded and ShopLoader is cleared, so the fallback block
            // below runs.
            if (!ShopLoader.Prefab)
            {
                ShopLoader.Unload();
                ShopLoader = null;
                EvdaFenCrashReporter.StaticLogBreadCrumbs("ExpandBoutiqueFeature::ShopLoader = null");
            }
        }

        // The fallback also runs when the feature is off and no loader exists yet. With the
        // feature off and ShopLoader already set from an earlier call, that loader is reused
        // without loading again.
        if (ShopLoader == null)
        {
            // Example: boutiqueId 3 gives "Project/AssetBundles/Shop03/Shop03".
            string assetPath = string.Format("Project/AssetBundles/Shop{0:00}/Shop{0:00}", boutiqueId);

            Debug.LogFormat("<color=yellow>Loading {0}</color>", assetPath);

            ShopLoader = PrefabLoader.GetOrCreate(identifier, assetPath);
            EvdaFenCrashReporter.StaticLogBreadCrumbs("ShopLoader = null and load shop again");
            IEnumerator enumerator = ShopLoader.Load(allowUncompressed: false);
            while (enumerator.MoveNext()) ;
        }

        if (ShopLoader.Prefab)
        {
            shop = GameObject.Instantiate(ShopLoader.Prefab) as GameObject;

            // ShopController is set only when the feature is on and the instantiated prefab has
            // that component; otherwise the field keeps its previous value.
            if (ExpandBoutiqueFeature && shop != null)
            {
                var shopController = shop.GetComponent<ShopController>();
                if (shopController != null)
                {
                    if (preview)
                    {
                        // The camera's IdealPosition is stored in LastCameraPosition before
                        // preview mode is enabled.
                        this.LastCameraPosition = CameraController.Instance.IdealPosition;
                        shopController.EnablePreviewShop();
                    }
                    else
                    {
                        shopController.EnableShopComponent();
                    }

                    this.ShopController = shopController;
                }
            }
        }

        // On failure the error goes to both the Unity log and the crash-reporter breadcrumbs, and
        // null is returned.
        if (!shop)
        {
            Debug.LogError("Cannot load " + ShopLoader.Identifier);
            EvdaFenCrashReporter.StaticLogBreadCrumbs("Cannot load " + ShopLoader.Identifier);
        }

        return shop;
    }

    public void EnableShopWalls()
    {
        _SetShopWalls(true);
    }

    public void DisableShopWalls()
    {
        _SetShopWalls(false);
    }

    void _SetShopWalls(bool isEnable)
    {
    }

    #endregion
}
