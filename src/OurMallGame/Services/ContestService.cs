using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvdaFen.Data;
using OurMallGame.Models.DB;
using UnityEngine;

namespace OurMallGame.Services
{
    /// <summary>
    /// The contests: each is open for entries from its start to its enter end, then voted on until
    /// its vote end, then finished. The player enters with a snapshot (a key each), the contest
    /// server ranks the entries, and once a contest is finished its score gives the good or great
    /// reward. Results and winners are queued for their popups by the main menu.
    /// </summary>
    public class ContestService
    {
        public const string ContestServerUrl = "http://contest.gamehost.example/omg/contest/";

        /// <summary>
        /// The shape of a fashion contest snapshot (3:4).
        /// </summary>
        public static Vector2 FashionSnapshotSize = new Vector2(768f, 1024f);

        public static bool BoutiqueContestShownToday;
        public static bool FashionContestShownToday;

        /// <summary>
        /// An entry of a contest's top ten, as the contest server ranks them.
        /// </summary>
        public class TopTenData
        {
            public int RecordId;
            public int Rank;
            public int Score;
            public string ImagePath;
            public string UserName;
        }

        /// <summary>
        /// What a result or winner popup shows.
        /// </summary>
        public class ResultPopupData
        {
            public Contest Contest;
            public UserContest UserContest;
            public TopTenData WinnerData;
            public int Score;
            public bool IsGemRewarded;
            public bool IsCoinRewarded;
            public bool IsItemRewarded;
            public Item RewardItem;
            public byte[] UserSubmittedImageRaw;
            public byte[] WinnerImageRaw;
        }

        private readonly UserDataService _userDataService;
        private readonly Dictionary<int, List<TopTenData>> _topTen = new Dictionary<int, List<TopTenData>>();
        private readonly List<int> _fakeFinishedContestIds = new List<int>();
        private Dictionary<int, Contest> _contestDictionary;
        private Dictionary<int, UserContest> _userContestDictionary;

        public ContestService(UserDataService userDataService)
        {
            _userDataService = userDataService;
            CheatContestIds = new List<int>();
            CheatContestList = new List<Contest>();
            DownloadedContestId = new List<int>();
            ContestResultPopupDataQueue = new List<ResultPopupData>();
            ContestWinneropupDataQueue = new List<ResultPopupData>();
            MaxDressupObjCountdownTime = TimeSpan.FromDays(1);
        }

        #region State

        public bool IsContestServiceReady { get; set; }

        public List<int> CheatContestIds { get; private set; }
        public List<Contest> CheatContestList { get; private set; }
        public List<int> DownloadedContestId { get; private set; }
        public List<ResultPopupData> ContestResultPopupDataQueue { get; private set; }
        public List<ResultPopupData> ContestWinneropupDataQueue { get; private set; }

        /// <summary>
        /// How long a pose or expression used in an entry stays marked as used.
        /// </summary>
        public TimeSpan MaxDressupObjCountdownTime { get; private set; }

        public Dictionary<int, Contest> ContestDictionary
        {
            get { return _contestDictionary ?? (_contestDictionary = _userDataService.GetContestTable().ToList().ToDictionary(x => x.ContestId)); }
        }

        /// <summary>
        /// The player's entries, by contest id.
        /// </summary>
        public Dictionary<int, UserContest> UserContestDictionary
        {
            get { return _userContestDictionary ?? (_userContestDictionary = _userDataService.GetUserContestTable().ToList().ToDictionary(x => x.ContestId)); }
        }

        /// <summary>
        /// Whether the player's level lets them enter contests.
        /// </summary>
        public bool CanJoinContest
        {
            get { return _userDataService.IsContestUnlocked; }
        }

        /// <summary>
        /// The contest server's time (the device's, corrected, until it is known).
        /// </summary>
        public static DateTime Now
        {
            get
            {
                return EvdaFen.GameTime.IsStartGameServerTimeReady
                    ? EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn)
                    : UnbiasedTime.Instance.Now(true).ToUniversalTime();
            }
        }

        #endregion

        #region Lists

        public Contest GetContest(int contestId)
        {
            Contest contest;
            return ContestDictionary.TryGetValue(contestId, out contest) ? contest : null;
        }

        public UserContest GetUserContest(int contestId)
        {
            UserContest userContest;
            return UserContestDictionary.TryGetValue(contestId, out userContest) ? userContest : null;
        }

        private bool HasEntered(int contestId)
        {
            UserContest userContest = GetUserContest(contestId);
            return userContest != null && !string.IsNullOrEmpty(userContest.SubmittedPath);
        }

        public static bool IsEnterable(Contest contest, DateTime now)
        {
            return contest.StartDate <= now && now < contest.EnterEndDate;
        }

        public static bool IsVoting(Contest contest, DateTime now)
        {
            return contest.EnterEndDate <= now && now < contest.VoteEndDate;
        }

        public static bool IsFinished(Contest contest, DateTime now)
        {
            return contest.VoteEndDate <= now;
        }

        /// <summary>
        /// The contests open for entries (and those a developer added), newest first; at most
        /// limit of them (-1 for all).
        /// </summary>
        public List<Contest> GetEnterList(int limit = -1)
        {
            DateTime now = Now;
            List<Contest> list = ContestDictionary.Values.Where(x => IsEnterable(x, now))
                .Concat(CheatContestList.Where(x => !IsEnterable(x, now)))
                .OrderByDescending(x => x.StartDate).ToList();
            return limit >= 0 ? list.Take(limit).ToList() : list;
        }

        public List<Contest> GetVoteList()
        {
            DateTime now = Now;
            return ContestDictionary.Values.Where(x => IsVoting(x, now)).OrderByDescending(x => x.EnterEndDate).ToList();
        }

        /// <summary>
        /// Finished contests, the most recently finished first.
        /// </summary>
        public List<Contest> AllFinishContestList
        {
            get
            {
                DateTime now = Now;
                return ContestDictionary.Values.Where(x => IsFinished(x, now) || _fakeFinishedContestIds.Contains(x.ContestId))
                    .OrderByDescending(x => x.VoteEndDate).ToList();
            }
        }

        public List<int> FinishedContestIdList
        {
            get { return AllFinishContestList.Select(x => x.ContestId).ToList(); }
        }

        /// <summary>
        /// Finished contests the player entered.
        /// </summary>
        public List<Contest> JoinedFinishContest
        {
            get { return AllFinishContestList.Where(x => HasEntered(x.ContestId)).ToList(); }
        }

        /// <summary>
        /// Contests not finished yet (open, voting or still to start), soonest first.
        /// </summary>
        public List<Contest> GetAllFurtureContestsList()
        {
            DateTime now = Now;
            return ContestDictionary.Values.Where(x => !IsFinished(x, now)).OrderBy(x => x.StartDate).ToList();
        }

        public List<Contest> GetCheatAllContestList()
        {
            return GetAllFurtureContestsList().Concat(CheatContestList).Distinct().ToList();
        }

        /// <summary>
        /// Finished contests the player entered whose reward is still to collect.
        /// </summary>
        public List<Contest> GetUncollectedContestList()
        {
            return JoinedFinishContest.Where(x => GetUserContest(x.ContestId).Rewarded == 0).ToList();
        }

        /// <summary>
        /// How many open contests the player has not entered yet.
        /// </summary>
        public int GetCanEnterCount()
        {
            return GetEnterList().Count(x => !HasEntered(x.ContestId));
        }

        /// <summary>
        /// The newest open contest the player has not entered, or null.
        /// </summary>
        public Contest NewestEnterableContest
        {
            get { return GetEnterList().FirstOrDefault(x => !HasEntered(x.ContestId)); }
        }

        public TimeSpan GetContestEnterRemainingTime(Contest contest)
        {
            TimeSpan left = contest.EnterEndDate - Now;
            return left > TimeSpan.Zero ? left : TimeSpan.Zero;
        }

        public int GetContestVotingHours(Contest contest)
        {
            return (int)Math.Round((contest.VoteEndDate - contest.EnterEndDate).TotalHours);
        }

        public void AddFakeinishedContest(int contestId)
        {
            if (!_fakeFinishedContestIds.Contains(contestId))
                _fakeFinishedContestIds.Add(contestId);
        }

        public void CheatResetKey()
        {
            _userDataService.UserData.UserKey = _userDataService.UserData.UserMaxKey;
            _userDataService.UserData.Save();
        }

        #endregion

        #region Scores and rewards

        /// <summary>
        /// 100 for the first of the entries, falling evenly to the contest's base percent for the
        /// last; 0 without a ranking.
        /// </summary>
        public static int GetScore(int ranking, int totalUser, int basePercent)
        {
            if (ranking <= 0 || totalUser <= 0)
                return 0;
            ranking = Math.Min(ranking, totalUser);
            if (totalUser == 1)
                return 100;
            return (int)Math.Round(basePercent + (100f - basePercent) * (totalUser - ranking) / (totalUser - 1f), MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Whether the contest's reward for a great result is of the kind: 0 gems, 1 an item, 2
        /// coins.
        /// </summary>
        public bool CanShowGoodGreatRewardInResult(Contest contest, int kind)
        {
            string type = kind == 0 ? "gem" : kind == 1 ? "item" : "coin";
            return contest.RewardGreatType == type;
        }

        #endregion

        #region Entries

        /// <summary>
        /// The items the player's avatar wears, as an entry's meta: "unixtime:id,id,...".
        /// </summary>
        public string GetCurrentDressingMeta()
        {
            UserCharacter you = _userDataService.GetUserCharacterByCharacterId(1);
            IEnumerable<int> ids = you != null ? _userDataService.GetUserCharacterWornItemList(you).Select(x => x.ItemId) : Enumerable.Empty<int>();
            long time = (long)(Now - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            return time + ":" + string.Join(",", ids);
        }

        /// <summary>
        /// Reads an entry's meta back: its items, the highest unlock level among them, its time,
        /// and the ids the catalogue does not have.
        /// </summary>
        public void ResolveMetaStrintoItemIdBeta(string meta, out List<Item> list, out int maxLevel, out int time, out string notFoundListStr)
        {
            list = new List<Item>();
            maxLevel = 0;
            time = 0;
            List<string> notFound = new List<string>();
            string ids = meta ?? string.Empty;
            int colon = ids.IndexOf(':');
            if (colon >= 0)
            {
                int.TryParse(ids.Substring(0, colon), out time);
                ids = ids.Substring(colon + 1);
            }
            foreach (string part in ids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int itemId;
                Item item = int.TryParse(part.Trim(), out itemId) ? _userDataService.GetItem(itemId) : null;
                if (item == null)
                {
                    notFound.Add(part.Trim());
                    continue;
                }
                list.Add(item);
                Product product = _userDataService.ProductList.Values.FirstOrDefault(x => x.ItemId == item.ItemId);
                if (product != null)
                    maxLevel = Math.Max(maxLevel, product.UnlockLevel);
            }
            notFoundListStr = string.Join(",", notFound);
        }

        /// <summary>
        /// Enters the contest with the snapshot whatever its dates, without keys.
        /// </summary>
        public void CheatSubmitSnapshot(Contest contest, byte[] png, Action<bool, int> callback)
        {
            Submit(contest, png, callback);
        }

        private void Submit(Contest contest, byte[] png, Action<bool, int> callback)
        {
            string meta = GetCurrentDressingMeta();
            string url = string.Format("{0}submit?contest_id={1}&user={2}&meta={3}", ContestServerUrl, contest.ContestId,
                Uri.EscapeDataString(UserId), Uri.EscapeDataString(meta));
            GameServerRequest.Send(url, png, (success, answer) =>
            {
                Hashtable result = success ? Parse(answer) : null;
                if (result == null || result["record_id"] == null)
                {
                    callback(false, -1);
                    return;
                }
                UserContest userContest = GetUserContest(contest.ContestId);
                if (userContest == null)
                {
                    userContest = new UserContest { ContestId = contest.ContestId };
                    userContest.Create();
                    UserContestDictionary[contest.ContestId] = userContest;
                }
                userContest.ServerRecordId = Convert.ToInt32(result["record_id"]);
                userContest.SubmittedPath = (string)result["image_path"];
                userContest.Meta = meta;
                userContest.Rewarded = 0;
                ApplyStatus(userContest, result);
                _userDataService.UserData.UserContestCount = GetCanEnterCount();
                _userDataService.UserData.Save();
                callback(true, 0);
            });
        }

        /// <summary>
        /// Uploads a snapshot to share (a fashion look, or the boutique) and gives its address.
        /// </summary>
        public void UploadImage(Texture2D texture, string name, bool isFashion, Action<bool, string> callback)
        {
            if (texture == null)
            {
                callback(false, null);
                return;
            }
            string url = string.Format("{0}upload?user={1}&name={2}&kind={3}", ContestServerUrl, Uri.EscapeDataString(UserId),
                Uri.EscapeDataString(name ?? string.Empty), isFashion ? "fashion" : "boutique");
            GameServerRequest.Send(url, texture.EncodeToPNG(), (success, answer) =>
            {
                Hashtable result = success ? Parse(answer) : null;
                string path = result != null ? result["image_path"] as string : null;
                callback(path != null, path);
            });
        }

        #endregion

        #region Server updates

        private string UserId
        {
            get { return string.IsNullOrEmpty(_userDataService.UserData.DeviceId) ? EvdaFen.SystemInfo.DeviceUniqueIdentifier : _userDataService.UserData.DeviceId; }
        }

        /// <summary>
        /// Fetches the ranking of every entry of the player from the contest server.
        /// </summary>
        public void InitUpdate(Action<bool, int> callback)
        {
            List<UserContest> entries = UserContestDictionary.Values.Where(x => !string.IsNullOrEmpty(x.SubmittedPath)).ToList();
            string url = string.Format("{0}status?user={1}&contest_ids={2}", ContestServerUrl, Uri.EscapeDataString(UserId),
                string.Join(",", entries.Select(x => x.ContestId)));
            GameServerRequest.Send(url, null, (success, answer) =>
            {
                Hashtable result = success ? Parse(answer) : null;
                if (result == null)
                {
                    callback(false, -1);
                    return;
                }
                foreach (UserContest entry in entries)
                {
                    Hashtable status = result[entry.ContestId.ToString()] as Hashtable;
                    if (status != null)
                        ApplyStatus(entry, status);
                }
                callback(true, 0);
            });
        }

        /// <summary>
        /// Fetches a contest's top ten and the player's ranking in it from the contest server.
        /// </summary>
        public void UpdateContestAndTopTen(Contest contest, Action<bool, int> callback, bool onMainThread = true)
        {
            string url = string.Format("{0}topten?contest_id={1}&user={2}", ContestServerUrl, contest.ContestId, Uri.EscapeDataString(UserId));
            GameServerRequest.Send(url, null, (success, answer) =>
            {
                Hashtable result = success ? Parse(answer) : null;
                if (result == null)
                {
                    callback(false, -1);
                    return;
                }
                List<TopTenData> topTen = new List<TopTenData>();
                ArrayList entries = result["top_ten"] as ArrayList;
                if (entries != null)
                {
                    foreach (Hashtable entry in entries.OfType<Hashtable>())
                    {
                        topTen.Add(new TopTenData
                        {
                            RecordId = Convert.ToInt32(entry["record_id"]),
                            Rank = Convert.ToInt32(entry["rank"]),
                            ImagePath = entry["image_path"] as string,
                            UserName = entry["user"] as string
                        });
                    }
                }
                int total = result["total_user"] != null ? Convert.ToInt32(result["total_user"]) : topTen.Count;
                foreach (TopTenData data in topTen)
                    data.Score = GetScore(data.Rank, total, contest.BasePercent);
                lock (_topTen)
                    _topTen[contest.ContestId] = topTen;

                UserContest userContest = GetUserContest(contest.ContestId);
                if (userContest != null && result["ranking"] != null)
                    ApplyStatus(userContest, result);
                callback(true, 0);
            });
        }

        public List<TopTenData> GetTopTenList(Contest contest)
        {
            lock (_topTen)
            {
                List<TopTenData> topTen;
                return _topTen.TryGetValue(contest.ContestId, out topTen) ? topTen : null;
            }
        }

        private static void ApplyStatus(UserContest userContest, Hashtable status)
        {
            if (status["ranking"] != null)
                userContest.Ranking = Convert.ToInt32(status["ranking"]);
            if (status["total_user"] != null)
                userContest.TotalUser = Convert.ToInt32(status["total_user"]);
            userContest.UserLastUpdate = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            userContest.Save();
        }

        private static Hashtable Parse(byte[] answer)
        {
            try
            {
                return fastJSON.JSON.Parse(Encoding.UTF8.GetString(answer)) as Hashtable;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Prepares the result popups of finished contests the player entered and has not
        /// collected: once the server's ranking and both images are in, the result is queued.
        /// </summary>
        public void CheckContestFinishedAndNotRewardYet()
        {
            foreach (Contest contest in GetUncollectedContestList())
            {
                Contest finished = contest;
                UserContest userContest = GetUserContest(finished.ContestId);
                UpdateContestAndTopTen(finished, (success, errorCode) =>
                {
                    if (!success)
                        return;
                    List<TopTenData> topTen = GetTopTenList(finished);
                    ResultPopupData data = new ResultPopupData
                    {
                        Contest = finished,
                        UserContest = userContest,
                        WinnerData = topTen != null && topTen.Count > 0 ? topTen[0] : null,
                        Score = GetScore(userContest.Ranking, userContest.TotalUser, finished.BasePercent),
                        IsGemRewarded = CanShowGoodGreatRewardInResult(finished, 0),
                        IsCoinRewarded = CanShowGoodGreatRewardInResult(finished, 2),
                        IsItemRewarded = CanShowGoodGreatRewardInResult(finished, 1),
                        RewardItem = _userDataService.GetItem(finished.RewardGreatValue)
                    };
                    if (data.WinnerData == null)
                        return;
                    int loaded = 0;
                    Action<int, bool, byte[]> onLoaded = (rid, loadSuccess, raw) =>
                    {
                        if (!loadSuccess)
                            return;
                        if (rid == userContest.ServerRecordId && data.UserSubmittedImageRaw == null)
                            data.UserSubmittedImageRaw = raw;
                        else
                            data.WinnerImageRaw = raw;
                        if (++loaded == 2)
                        {
                            ContestResultPopupDataQueue.Add(data);
                            GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestResult);
                        }
                    };
                    EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(LoadImageAsyncEnumerator(userContest.ServerRecordId, userContest.SubmittedPath, onLoaded));
                    EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(LoadImageAsyncEnumerator(data.WinnerData.RecordId, data.WinnerData.ImagePath, onLoaded));
                });
            }
        }

        /// <summary>
        /// Loads an entry's image; the callback gets the record id, whether it loaded, and the
        /// bytes.
        /// </summary>
        public static IEnumerator LoadImageAsyncEnumerator(int recordId, string path, Action<int, bool, byte[]> callback)
        {
            return SpecialDealService.LoadImageAsyncEnumerator(path, (success, data) => callback(recordId, success, data));
        }

        #endregion
    }
}
