/*
 * Manages limited-time special deals. The constructor wraps each stored deal record and restores
 * the unexpired, unbought ones as active. Session start, level-ups and quest completions rebuild
 * an eligible pool and activate deals from it. Activating a deal stamps its view count and a stop
 * time, saves it, and tracks the earliest expiry in _nextTimeup so that CheckDealStatus only
 * prunes when something has run out. The class also persists two lists of shown deal ids, steps
 * through active deals for the UI, and downloads deal images with retries on a shared low-priority
 * thread pool.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using EvdaFen.Data;
using EvdaFen.IO;
using EvdaFen.Net;
using EvdaFen.Net.FileDownloader;
using EvdaFen.Services;
using EvdaFen.Services.SaveToGallery;
using Amib.Threading;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using OurMallGame.Models.DB;

namespace OurMallGame.Services
{
    /// <summary>
    /// Deriving from MvxNotifyPropertyChanged lets RaisePropertyChanged(() =&gt; ActiveDealCount)
    /// notify bound views whenever deals are added to or removed from ActiveDeals.
    /// </summary>
    public class SpecialDealService : MvxNotifyPropertyChanged
    {
        #region Fields
        private UserDataService _userDataService;
        private QuestService _questService;

        /// <summary>
        /// Cleared and refilled by _updateEligibleDeals with deals that are not active, not bought,
        /// and pass the level, cooldown, view-limit and trigger checks; CheatUnlockAllDeal also
        /// adds to it directly.
        /// </summary>
        protected IList<OmgSpecialDeal> _eligibleDealPool { get; set; }
        /// <summary>
        /// Master list, one wrapper per deal record, built once in the constructor; ActiveDeals and
        /// the eligible pool hold these same instances.
        /// </summary>
        protected IList<OmgSpecialDeal> _omgSpecialDealList { get; set; }
        private List<int> _showDealIdList;
        private List<int> _showDealIconIdList;
        /// <summary>
        /// Earliest StopDateTime among active deals; DateTime.MinValue means nothing is scheduled
        /// to expire.
        /// </summary>
        private DateTime _nextTimeup;
        private Dictionary<int, string> _dealUrlDict;
        private Dictionary<int, bool> _dealEnableUrlDict;
        private Dictionary<int, int> _dealUrlVersionDict;
        /// <summary>
        /// Static, so every instance shares one pool for image downloads.
        /// </summary>
        private static SmartThreadPool _stp;
        private ISaveToGalleryService _galleryService;
        #endregion

        #region Constructor
        public SpecialDealService(UserDataService userDataService, QuestService questService)
        {
            _userDataService = userDataService;
            _questService = questService;

            ActiveDeals = new List<OmgSpecialDeal>();
            _eligibleDealPool = new List<OmgSpecialDeal>();
            _omgSpecialDealList = new List<OmgSpecialDeal>();

            IList<SpecialDeal> specialDealList = UserDataService.GetSpecialDeals();
            foreach (SpecialDeal specialDeal in specialDealList)
            {
                UserSpecialDeal userSpecialDeal = _userDataService.GetUserSpecialDeal(specialDeal.SpecialDealId);
                OmgSpecialDeal omgSpecialDeal = new OmgSpecialDeal(UserDataService, specialDeal, UserDataService.GetSpecialDealContent(specialDeal.SpecialDealId));

                _omgSpecialDealList.Add(omgSpecialDeal);
            }

            // The active lists must exist before _initActiveDeals fills them, and the level-up
            // handler is attached only once the deal state is restored.
            _initActiveDeals();
            _userDataService.OnLevelUpAction += OnLevelUp;
        }
        #endregion

        #region Properties
        public UserDataService UserDataService
        {
            get { return _userDataService; }
        }

        public IList<OmgSpecialDeal> ActiveDeals { get; protected set; }
        /// <summary>
        /// Matches by deal id rather than by instance.
        /// </summary>
        public bool IsActiveDeal(int dealId)
        {
            foreach(OmgSpecialDeal deal in ActiveDeals){
                if(deal.SpecialDealId == dealId){
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Loaded from Preferences on first read; Convert.ToInt32 is needed because the ArrayList
        /// holds boxed objects. Changes stay in memory until SaveShowDealIdList is called.
        /// </summary>
        public List<int> ShowDealIdList
        {
            get
            {
                if (_showDealIdList == null)
                {
                    _showDealIdList = new List<int>();
                    var showDealIdArrayList = Preferences.Instance.GetArrayList("show_deal_list");
                    if (showDealIdArrayList != null)
                    {
                        foreach (var x in showDealIdArrayList)
                        {
                            _showDealIdList.Add(Convert.ToInt32(x));
                        }
                    }
                }
                return _showDealIdList;
            }
        }
        public void AddShowDealId(int dealId)
        {
            // Reading the property first guarantees that _showDealIdList has been loaded, which
            // the direct field access below depends on.
            if (!ShowDealIdList.Contains(dealId))
            {
                _showDealIdList.Add(dealId);
            }
        }
        /// <summary>
        /// Writes the whole list and flushes Preferences, so any in-memory additions since the last
        /// save are persisted together.
        /// </summary>
        public void SaveShowDealIdList()
        {
            var arrayList = new ArrayList(ShowDealIdList);
            Preferences.Instance.SetArrayList("show_deal_list", arrayList);
            Preferences.Instance.Save();
        }

        /// <summary>
        /// Same lazy load-from-Preferences pattern as ShowDealIdList, under its own key.
        /// </summary>
        public List<int> ShowDealIconIdList
        {
            get
            {
                if (_showDealIconIdList == null)
                {
                    _showDealIconIdList = new List<int>();
                    var showDealIconIdArrayList = Preferences.Instance.GetArrayList("show_deal_icon_list");
                    if (showDealIconIdArrayList != null)
                    {
                        foreach (var x in showDealIconIdArrayList)
                        {
                            _showDealIconIdList.Add(Convert.ToInt32(x));
                        }
                    }
                }
                return _showDealIconIdList;
            }
        }
        public void AddShowDealIconId(int dealId)
        {
            // The property read loads _showDealIconIdList before it is touched directly.
            if (!ShowDealIconIdList.Contains(dealId))
            {
                _showDealIconIdList.Add(dealId);
            }
        }
        public void SaveShowDealIconIdList()
        {
            var arrayList = new ArrayList(ShowDealIconIdList);
            Preferences.Instance.SetArrayList("show_deal_icon_list", arrayList);
            Preferences.Instance.Save();
        }

        public int ActiveDealCount
        {
            get
            {
                return ActiveDeals.Count;
            }
        }

        #endregion
        /// <summary>
        /// Every expiry comparison in this class goes through this value, so stored stop times are
        /// compared against its UTC form.
        /// </summary>
        public DateTime GetCurrentTime()
        {
            return UnbiasedTime.Instance.Now(true).ToUniversalTime();
        }

        public bool IsShowingPopup { get; set; }

        /// <summary>
        /// A deal counts if it was bought, was ever shown, or its MinBundleLevel is at or below the
        /// user level. For example, a deal with MinBundleLevel 3 and a level-5 user is listed even
        /// with zero views.
        /// </summary>
        public List<int> GetBoughtOrSeenSepcialDeals()
        {
            List<int> boughtorseensepcialdeallist = new List<int>();
            for (int i = 0; i < _omgSpecialDealList.Count; i++)
            {
                var deal = _omgSpecialDealList[i];
                if (deal.UserSpecialDeal.BoughtQty > 0 ||
                    deal.UserSpecialDeal.TotalSeen > 0 ||
                    deal.SpecialDealInfo.MinBundleLevel <= UserDataService.UserData.UserLevel)
                {
                    boughtorseensepcialdeallist.Add(deal.SpecialDealId);
                }
            }
            return boughtorseensepcialdeallist;
        }

        #region Methods
        /// <summary>
        /// Stamps the view, computes and saves a stop time, and puts the deal at the front of
        /// ActiveDeals. It then requests the deal's download and logs the show event with the
        /// user's level.
        /// </summary>
        protected void _createActiveDeal(OmgSpecialDeal omgSpecialDeal)
        {
            omgSpecialDeal.UserSpecialDeal.LastSeenDate = GetCurrentTime();
            omgSpecialDeal.UserSpecialDeal.TotalSeen += 1;

            // Stop time is now plus the countdown, capped at a set seasonal end. A countdown of
            // 86400 s with the season ending in 6 hours gives a stop time of the season end.
            DateTime dt = GetCurrentTime().AddSeconds(omgSpecialDeal.TotalCountdownSeconds);
            if (omgSpecialDeal.IsSeasonalDeal)
                if (omgSpecialDeal.SeasonalEndTime != DateTime.MinValue)
                    if (dt >= omgSpecialDeal.SeasonalEndTime)
                        dt = omgSpecialDeal.SeasonalEndTime;

            omgSpecialDeal.UserSpecialDeal.StopDateTime = dt;
            omgSpecialDeal.UserSpecialDeal.Save();
            // Keeps _nextTimeup as the earliest expiry, so CheckDealStatus wakes in time for this
            // deal.
            if (_nextTimeup == DateTime.MinValue || dt < _nextTimeup)
                _nextTimeup = dt;

            // Newest deal goes to index 0, ahead of those already active.
            ActiveDeals.Insert(0, omgSpecialDeal);
            RaisePropertyChanged(() => ActiveDealCount);
            GameController.Instance.OmgBundleUpdateService.DownloadSpecialDeal(omgSpecialDeal.SpecialDealId); // 동적 업데이트 새로운 한벌딜

            OmgGoogleAnalyticsService.Instance.LogSpecialDealWithLevel("ShowDeal", omgSpecialDeal.SpecialDealId, UserDataService.UserData.UserLevel);
        }

        /// <summary>
        /// Finds the active deal with the same id and moves it to index 0. The loop does not stop
        /// early, so with duplicates the last match is moved. Returns false when no deal is active
        /// with that id.
        /// </summary>
        public bool moveActiveDealToTop(SpecialDeal specialDeal)
        {
            if (ActiveDeals != null)
            {
                OmgSpecialDeal item = null;
                foreach (OmgSpecialDeal deal in ActiveDeals)
                {
                    if (deal.SpecialDealId == specialDeal.SpecialDealId)
                    {
                        item = deal;
                    }
                }
                if (item != null)
                {
                    ActiveDeals.Remove(item);
                    ActiveDeals.Insert(0, item);
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Only deals whose MinBundleLevel equals the new level exactly are candidates here; deals
        /// for lower levels wait for OnStartSession. One popup is queued however many deals get
        /// activated.
        /// </summary>
        public void OnLevelUp(int level)
        {
            bool needPopupDeal = false;
            var omgSpecialDealList = _omgSpecialDealList.Where(x => x.SpecialDealInfo.MinBundleLevel == level).ToList();
            if (omgSpecialDealList != null && omgSpecialDealList.Count > 0)
            {
                // The pool is rebuilt first so the just-reached level passes the level check.
                _updateEligibleDeals();

                foreach (var deal in omgSpecialDealList)
                {
                    if (_eligibleDealPool.Contains(deal) && !ActiveDeals.Contains(deal))
                    {
                        _createActiveDeal(deal);
                        needPopupDeal = true;
                    }
                }

                if (needPopupDeal)
                    GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SpecialDeal);
            }
        }

        /// <summary>
        /// Candidates are the deals triggered by this quest. Activation still requires the pool
        /// check, which for non-seasonal deals needs the quest's IsRewarded() to be true at this
        /// moment.
        /// </summary>
        public void OnQuestComplete(int questId)
        {
            bool needPopupDeal = false;
            var omgSpecialDealList = _omgSpecialDealList.Where(x => x.TriggerQuestId == questId).ToList();
            if (omgSpecialDealList != null && omgSpecialDealList.Count > 0)
            {
                _updateEligibleDeals();

                foreach (var deal in omgSpecialDealList)
                {
                    if (_eligibleDealPool.Contains(deal) && !ActiveDeals.Contains(deal))
                    {
                        _createActiveDeal(deal);
                        needPopupDeal = true;
                    }
                }

                if (needPopupDeal)
                    GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SpecialDeal);
            }
        }

        /// <summary>
        /// Forces deals into the pool and activates them, skipping the level, quest and seasonal
        /// checks. With showInactive false, bought deals are skipped, and a non-null id array
        /// limits the run to those ids. Deals already in the pool are left untouched, even if
        /// inactive. No popup is queued.
        /// </summary>
        public void CheatUnlockAllDeal(bool showInactive, int[] OnlyUnlockEarlyDealIds = null)
        {
            foreach (OmgSpecialDeal deal in _omgSpecialDealList)
            {
                if (deal == null) continue;

                if(!showInactive && deal.UserSpecialDeal.BoughtQty >= 1)
                    continue;

                if (OnlyUnlockEarlyDealIds != null && !OnlyUnlockEarlyDealIds.Contains(deal.SpecialDealId))
                    continue;

                if (!_eligibleDealPool.Contains(deal))
                {
                    _eligibleDealPool.Add(deal);
                    if (!ActiveDeals.Contains(deal))
                    {
                        _createActiveDeal(deal);
                    }
                }
            }
        }

        /// <summary>
        /// Each downloaded eligible deal enters the draw with probability InsertChance; one entrant
        /// is picked at random and activated, so at most one deal is added by the draw. A chance of
        /// 0.25 enters about one session in four, and a chance of 1 always enters.
        /// </summary>
        public void OnStartSession()
        {
            _updateEligibleDeals();

            var dealPoolToDisplay = new List<OmgSpecialDeal>();

            foreach (var deal in _eligibleDealPool)
            {
                if (!GameController.Instance.OmgBundleUpdateService.IsSpecialDealDownloaded(deal))
                    continue;

                float insertChance = deal.InsertChance;
                if (UnityEngine.Random.Range(0f, 1f) <= insertChance)
                {
                    dealPoolToDisplay.Add(deal);
                }
            }

            if (dealPoolToDisplay.Count > 0)
            {
                OmgSpecialDeal omgSpecialDeal = dealPoolToDisplay.GetRandomElement();
                _createActiveDeal(omgSpecialDeal);
            }

            // Runs after the draw so the new deal's stop time is also realigned to its seasonal
            // end.
            _updateSessionDealsEndtime();

            // Review path that activates the listed early deals once the new update service is in
            // use or the user has reached level 4.
            if (GameController.Instance.ShowAllDealEarlyForReview)
                if (GameController.Instance.OmgBundleUpdateService.UseNewBundleUpdateService
                    || UserDataService.UserData.UserLevel >= 4)
                    GameController.Instance.SpecialDealService.CheatUnlockAllDeal(false, GameController.Instance.UnlockEarlyDealIds);
        }

        /// <summary>
        /// Whenever the active deals time is up
        /// </summary>
        public void UpdateActiveDeals()
        {
            // Removals are collected first because removing from ActiveDeals inside its own
            // foreach would throw.
            List<OmgSpecialDeal> itemsToRemove = new List<OmgSpecialDeal>();
            foreach (OmgSpecialDeal omgSpecialDeal in ActiveDeals)
            {
                if (omgSpecialDeal.UserSpecialDeal.BoughtQty > 0 || GetCurrentTime() >= omgSpecialDeal.UserSpecialDeal.StopDateTime)
                {
                    itemsToRemove.Add(omgSpecialDeal);
                }
            }

            foreach (var itemToRemove in itemsToRemove)
            {
                ActiveDeals.Remove(itemToRemove);
            }
            if (itemsToRemove.Count > 0)
            {
                RaisePropertyChanged(() => ActiveDealCount);
            }
            // _nextTimeup is recomputed from scratch, since the removed deal may have been the
            // earliest.
            if (ActiveDeals.Count > 0)
                _nextTimeup = ActiveDeals.Min(x => x.UserSpecialDeal.StopDateTime);
            else
                _nextTimeup = DateTime.MinValue;
        }
        /// <summary>
        /// Cheap polling guard: the active list is only walked once the earliest known expiry has
        /// passed.
        /// </summary>
        public void CheckDealStatus()
        {
            if (_nextTimeup != DateTime.MinValue && _nextTimeup <= GetCurrentTime())
                UpdateActiveDeals();
        }
        /// <summary>
        /// Restores deals whose saved stop time is set, still in the future and unbought, adding
        /// them in random order. _nextTimeup becomes the earliest of their stop times.
        /// </summary>
        protected void _initActiveDeals()
        {
            List<OmgSpecialDeal> omgSpecialDealList = new List<OmgSpecialDeal>();
            foreach (OmgSpecialDeal deal in _omgSpecialDealList)
            {
                if (deal.UserSpecialDeal.StopDateTime != DateTime.MinValue
                    && GetCurrentTime() < deal.UserSpecialDeal.StopDateTime
                    && deal.UserSpecialDeal.BoughtQty == 0)
                {
                    omgSpecialDealList.Add(deal);
                }
            }

            while (omgSpecialDealList.Count > 0)
            {
                OmgSpecialDeal tempDeal = omgSpecialDealList.GetRandomElement();
                ActiveDeals.Add(tempDeal);
                // Raised once per restored deal.
                RaisePropertyChanged(() => ActiveDealCount);

                if (_nextTimeup == DateTime.MinValue || tempDeal.UserSpecialDeal.StopDateTime < _nextTimeup)
                    _nextTimeup = tempDeal.UserSpecialDeal.StopDateTime;

                omgSpecialDealList.Remove(tempDeal);
            }
        }

        /// <summary>
        /// Sets a seasonal deal's stop time to its seasonal end whenever the two differ, which can
        /// shorten or lengthen it. An exception is logged and ends the loop, so later deals are not
        /// adjusted.
        /// </summary>
        protected void _updateSessionDealsEndtime()
        {
            try
            {
                foreach (OmgSpecialDeal deal in ActiveDeals)
                {
                    if (deal.IsSeasonalDeal)
                        if (deal.UserSpecialDeal.StopDateTime != deal.SeasonalEndTime)
                            if (deal.SeasonalEndTime != DateTime.MinValue)
                            {
                                deal.UserSpecialDeal.StopDateTime = deal.SeasonalEndTime;
                                deal.UserSpecialDeal.Save();
                            }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }


        /// <summary>
        /// Rebuilds the pool from the master list. The checks run in order, and any failing check
        /// skips the deal.
        /// </summary>
        protected void _updateEligibleDeals()
        {
            _eligibleDealPool.Clear();
            foreach (OmgSpecialDeal deal in _omgSpecialDealList)
            {
                if (ActiveDeals.Contains(deal)) // already displayed
                    continue;
                if (deal.UserSpecialDeal.BoughtQty > 0) // bought already
                    continue;
                // Under the old update service, deals with a MinBundleLevel from 4 to 998 also
                // need that level's bundle downloaded first.
                if (deal.SpecialDealInfo.MinBundleLevel > 3 && deal.SpecialDealInfo.MinBundleLevel < 999)
                {
                    if (!GameController.Instance.OmgBundleUpdateService.UseNewBundleUpdateService)
                        if (!GameController.Instance.OmgBundleUpdateService.IsLevelBundleDownloaded(deal.SpecialDealInfo.MinBundleLevel))
                            continue;
                }

                if (deal.SpecialDealInfo.MinBundleLevel > UserDataService.UserData.UserLevel)
                    continue;

                // Cooldown: a deal that already expired stays out for the rest of that calendar
                // day. Expired at 09:00 and checked at 15:00 the same day, it is skipped; checked
                // the next day, it is allowed.
                if (deal.SpecialDealInfo.VariableM > 0)
                    if (deal.UserSpecialDeal.StopDateTime != DateTime.MinValue)
                        if (GetCurrentTime() >= deal.UserSpecialDeal.StopDateTime)
                        {
                            var stopDate = deal.UserSpecialDeal.StopDateTime;
                            if (stopDate.Date == GetCurrentTime().Date)
                                continue;
                        }
                // Once TotalSeen reaches the deal's view limit it no longer enters the pool.
                if (deal.SpecialDealInfo.VariableN > 0)
                    if (deal.UserSpecialDeal.TotalSeen >= deal.VariableN)
                        continue;

                if (deal.IsSeasonalDeal)
                {
                    if (UserDataService.UserData.UserLevel >= deal.SpecialDealInfo.SeasonalMinLevel)
                    {
                        // Inside the inclusive start-to-end window, or with both bounds unset,
                        // meaning no window.
                        if ((GetCurrentTime() >= deal.SeasonalStartTime && GetCurrentTime() <= deal.SeasonalEndTime) || (deal.SeasonalStartTime == DateTime.MinValue && deal.SeasonalEndTime == DateTime.MinValue))
                        {
                            _eligibleDealPool.Add(deal);
                            // Eligible deals are queued for download so OnStartSession's
                            // downloaded check can pass.
                            GameController.Instance.OmgBundleUpdateService.DownloadSpecialDeal(deal.SpecialDealId);
                        }
                    }
                }
                else
                {
                    // Non-seasonal deals become eligible only when their trigger quest exists and
                    // has been rewarded.
                    OmgQuest quest = _questService.GetQuest(deal.TriggerQuestId);

                    if (quest != null && quest.IsRewarded())
                    {
                        _eligibleDealPool.Add(deal);
                        GameController.Instance.OmgBundleUpdateService.DownloadSpecialDeal(deal.SpecialDealId);
                    }
                }
            }
        }

        /// <summary>
        /// Steps with wraparound. With 3 deals, next from index 2 gives 0 and previous from index 0
        /// gives 2. A deal not in the list gives index 0 when stepping forward.
        /// </summary>
        public OmgSpecialDeal GetNextDeal(OmgSpecialDeal currentDeal, bool isNextDeal)
        {
            if (ActiveDeals.Count == 0)
                return null;

            int currentDealIndex = ActiveDeals.IndexOf(currentDeal);
            if (isNextDeal)
            {
                currentDealIndex = (currentDealIndex + 1) % ActiveDeals.Count<OmgSpecialDeal>();
            }
            else
            {
                // C#'s % keeps the dividend's sign, so 0 - 1 stays -1 and is mapped to the last
                // index below.
                currentDealIndex = (currentDealIndex - 1) % ActiveDeals.Count<OmgSpecialDeal>();
                if (currentDealIndex == -1)
                    currentDealIndex = ActiveDeals.Count<OmgSpecialDeal>() - 1;
            }

            currentDeal = ActiveDeals[currentDealIndex];
            return currentDeal;
        }

        /// <summary>
        /// First deal triggered by the quest, or null when none.
        /// </summary>
        public OmgSpecialDeal GetSpecialDealByQuestId(int questId)
        {
            return _omgSpecialDealList.Where(x => x.TriggerQuestId == questId).FirstOrDefault();
        }

        /// <summary>
        /// Always returns a list, empty when no deal matches.
        /// </summary>
        public List<OmgSpecialDeal> GetSpecialDealsByQuestId(int questId)
        {
            var res = _omgSpecialDealList.Where(x => x.TriggerQuestId == questId);
            if (res.Count<OmgSpecialDeal>() > 0)
                return res.ToList<OmgSpecialDeal>();
            else
                return new List<OmgSpecialDeal>();
        }

        /// <summary>
        /// No wraparound: from index 0 the index becomes -1, the indexer throws, and the catch
        /// returns the deal that was passed in, so the first deal stays selected.
        /// </summary>
        public OmgSpecialDeal GetPreviousDeal(OmgSpecialDeal currentDeal)
        {
            if (ActiveDeals.Count == 0)
                return null;

            int currentDealIndex = ActiveDeals.IndexOf(currentDeal);

            currentDealIndex = (currentDealIndex - 1) % ActiveDeals.Count<OmgSpecialDeal>();

            try
            {
                currentDeal = ActiveDeals[currentDealIndex];
                return currentDeal;
            }
            catch (Exception)
            {
                return currentDeal;
            }
        }

        /// <summary>
        /// Created on first read, so callers never get null; the same applies to the two
        /// dictionaries below.
        /// </summary>
        public Dictionary<int, string> DealUrlDict
        {
            get
            {
                if (_dealUrlDict == null)
                {
                    _dealUrlDict = new Dictionary<int, string>();
                }
                return _dealUrlDict;
            }
        }

        public Dictionary<int, bool> DealEnableUrlDict
        {
            get
            {
                if (_dealEnableUrlDict == null)
                {
                    _dealEnableUrlDict = new Dictionary<int, bool>();
                }
                return _dealEnableUrlDict;
            }
        }

        public Dictionary<int, int> DealUrlVersionDict
        {
            get
            {
                if (_dealUrlVersionDict == null)
                {
                    _dealUrlVersionDict = new Dictionary<int, int>();
                }
                return _dealUrlVersionDict;
            }
        }

        /// <summary>
        /// Created on first use with 1 to 4 lowest-priority worker threads that retire after 10000
        /// ms idle. Exceptions from work items go to the Unity log.
        /// </summary>
        private static SmartThreadPool STP
        {
            get
            {
                if (_stp == null)
                {
                    STPStartInfo startInfo = new STPStartInfo();
                    startInfo.IdleTimeout = 10000;
                    startInfo.MaxWorkerThreads = 4;
                    startInfo.MinWorkerThreads = 1;
                    startInfo.ThreadPriority = System.Threading.ThreadPriority.Lowest;

                    _stp = new SmartThreadPool(startInfo);
                    _stp.ExceptionDelegate += UnityEngine.Debug.LogException;
                }

                return _stp;
            }
        }

        /// <summary>
        /// Resolved from the MvvmCross container on first use, then cached.
        /// </summary>
        public ISaveToGalleryService GalleryService
        {
            get 
            {
                if (_galleryService == null)
                {
                    _galleryService = Mvx.Resolve<ISaveToGalleryService>();
                }
                return _galleryService;
            }
        }

        /// <summary>
        /// Writes the bytes to a temporary file named from the deal id and version, so the same
        /// pair reuses one path. The path is passed to the callback. Exceptions thrown by the
        /// callback are swallowed, but write failures propagate.
        /// </summary>
        public void SaveToGallery(int dealId, int version, byte[] rawData, System.Action<string> callback)
        {
            string url = StoragePath.Instance.GetTemporaryPath(string.Format("specialdeal_{0}_{1}.jpg", dealId, version));
            
            File.WriteAllBytes(url, rawData);
            
            try
            {
                callback(url);
            }
            catch (System.Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Coroutine that downloads into memory and reports through the callback. A null or empty
        /// path ends without calling it at all.
        /// </summary>
        public static IEnumerator LoadImageAsyncEnumerator(string path, System.Action<bool, byte[]> callback)
        {
            if (string.IsNullOrEmpty(path))
            {
                yield break;
            }

            Stopwatch sw = new Stopwatch();
            sw.Start();
            Exception httpe = null;

            MemoryStream ms = new MemoryStream();

            // Each failed attempt reported through OnError takes one retry, so the loop gives up
            // after 50 errors.
            int retryCount = 50;
            bool breakout = false;
            int HttpStatusCode = 0;

            bool Complete = false;
            while (!breakout)
            {
                bool Error = false;

                HttpStatusCode = 0;
                // The buffer is emptied so bytes from a failed attempt are not mixed into the next
                // one.
                ms.SetLength(0);
                HTTPRequestFileDownloader httpfiledownloader = new HTTPRequestFileDownloader(path, ms);
                httpfiledownloader.OnComplete += (EvdaFen.Net.FileDownloader.IFileDownloader theobj) =>
                {
                };
                httpfiledownloader.OnError += (EvdaFen.Net.FileDownloader.IFileDownloader theobj, System.Exception exc) =>
                {
                    Error = true;
                    retryCount--;
                };

                // The blocking download runs on the shared pool, and the coroutine yields each
                // frame until the work item finishes.
                IWorkItemResult res = STP.QueueWorkItem(new System.Action(delegate
                {
                    httpfiledownloader.Download();

                }));

                while (!res.IsCompleted && !res.IsCanceled)
                    yield return null;

                HttpStatusCode = httpfiledownloader.HTTPStatusCode;
                // An attempt without errors ends the loop even if the length check fails; the
                // final check below decides the result.
                if (Error == false || retryCount == 0)
                {
                    breakout = true;
                }

                // Finished only when the received length equals a positive TotalLength.
                if (ms.Length == httpfiledownloader.TotalLength && httpfiledownloader.TotalLength > 0)
                {
                    Complete = true;
                    break;
                }

                // A 3xx to 5xx status is logged and stops retrying at once.
                if (httpfiledownloader.HTTPStatusCode >= 300 && httpfiledownloader.HTTPStatusCode <= 599)
                {
                    UnityEngine.Debug.LogException(new Exception("ContestService::LoadImageAsyncEnumerator::Path : " + path));
                    break;
                }
            }

            sw.Stop();
            // Success needs some bytes and a status not above 299; status 0 with bytes still
            // counts as success.
            if (ms.Length == 0 || HttpStatusCode > 299)
            {
                Exception exc = new Exception("ContestService::Failed Loading Image:" + path + ":" + ms.Length + ":" + HttpStatusCode + ":" + retryCount);
                UnityEngine.Debug.LogException(exc);
                callback(false, null);
            }
            else
                callback(true, ms.ToArray());
            // The stream is closed after the callback has received its own array copy from
            // ToArray.
            ms.Close();
            yield break;
        }

        #endregion
    }
}
