using System;
using System.Collections.Generic;
using System.Linq;
using EvdaFen.Data;
using OurMallGame.Models.DB;
using UnityEngine;

namespace OurMallGame.Services
{
    /// <summary>
    /// The player's quests and their tasks. A quest is given once the player's level reaches its
    /// unlock level and every prerequisite quest is rewarded; the game's actions move its tasks on
    /// (dress-up, mannequins, designs, assists, snapshots, contests, levels); once every task is
    /// done the quest is finished and its reward popup queued; collecting the reward gives coins,
    /// gems and XP, starts the deals tied to the quest and gives the quests that follow it.
    /// </summary>
    public class QuestService
    {
        public const string TaskStateStarted = "started";
        public const string TaskStateDone = "finished";

        // Task types of the catalogue's task table. "34" is the assist task whose count is reset
        // each day.
        public const string TaskReachLevel = "1";
        public const string TaskLevelUp = "2";
        public const string TaskDressUp = "10";
        public const string TaskDressMannequin = "11";
        public const string TaskDesignProduct = "12";
        public const string TaskContestScore = "20";
        public const string TaskContestRank = "21";
        public const string TaskSnapshotBoutique = "30";
        public const string TaskAssistShopper = "34";

        private readonly UserDataService _userDataService;
        private readonly Dictionary<int, OmgQuest> _quests = new Dictionary<int, OmgQuest>();
        private int _newQuestId;

        public QuestService(UserDataService userDataService)
        {
            _userDataService = userDataService;

            foreach (UserQuest userQuest in _userDataService.GetUserQuestTable().ToList())
            {
                Quest quest = _userDataService.GetQuest(userQuest.QuestId);
                if (quest != null)
                    _quests[quest.QuestId] = Build(quest, userQuest);
            }

            UpdateOutdated();
            GiveUnlockedQuests(false);
            RefreshNewQuestIndicator();
        }

        #region Properties

        /// <summary>
        /// Ids of the quests the player has been given and has still to do.
        /// </summary>
        public List<int> AvailQuestIdList
        {
            get { return AvailableQuests.Select(x => x.QuestId).ToList(); }
        }

        public IEnumerable<OmgQuest> AvailableQuests
        {
            get { lock (_quests) return _quests.Values.Where(x => x.IsActive()).OrderBy(x => x.QuestId).ToList(); }
        }

        /// <summary>
        /// Quests whose tasks are all done and whose reward is still to collect.
        /// </summary>
        public IEnumerable<OmgQuest> FinishedQuests
        {
            get { lock (_quests) return _quests.Values.Where(x => x.IsFinished()).OrderBy(x => x.QuestId).ToList(); }
        }

        public bool HaveFinishedQuest
        {
            get { return FinishedQuests.Any(); }
        }

        public bool ShowNewQuestIndicator { get; set; }

        /// <summary>
        /// The quest whose task panel follows its auto-start dialog.
        /// </summary>
        public int AutoStartQuestId { get; private set; }

        private DateTime Now
        {
            get { return UnbiasedTime.Instance.Now(true).ToUniversalTime(); }
        }

        #endregion

        #region Look-ups

        /// <summary>
        /// The quest if the player has been given it, otherwise null.
        /// </summary>
        public OmgQuest GetQuest(int questId)
        {
            lock (_quests)
            {
                OmgQuest quest;
                return _quests.TryGetValue(questId, out quest) ? quest : null;
            }
        }

        /// <summary>
        /// The quest from the catalogue, given or not; null if the catalogue has no such quest.
        /// </summary>
        public OmgQuest GetQuestRaw(int questId)
        {
            OmgQuest quest = GetQuest(questId);
            if (quest != null)
                return quest;
            Quest row = _userDataService.GetQuest(questId);
            return row == null ? null : new OmgQuest(row, null, TasksOf(questId), new List<UserTask>());
        }

        public string GetQuestTitle(int questId)
        {
            Quest quest = _userDataService.GetQuest(questId);
            return quest != null ? quest.Title : string.Empty;
        }

        /// <summary>
        /// The thumbnail of the character who gives the first quest to do, or empty when there is
        /// none.
        /// </summary>
        public string GetAvailCharacterThumbnail()
        {
            OmgQuest quest = AvailableQuests.FirstOrDefault(x => x.Quest.CharacterId > 0);
            return quest != null ? _userDataService.GetCharacterThumbnail(quest.Quest.CharacterId) : string.Empty;
        }

        /// <summary>
        /// An event is on while the player has one of its quests given and not outdated.
        /// </summary>
        public bool IsQuestEventAvaliable(int questEventId)
        {
            UpdateOutdated();
            lock (_quests)
                return _quests.Values.Any(x => x.Quest.QuestEventId == questEventId && !x.IsOutdated());
        }

        public void RefreshNewQuestIndicator()
        {
            ShowNewQuestIndicator = AvailableQuests.Any(x => x.IsNew);
        }

        public int GetNewQuestId()
        {
            return _newQuestId;
        }

        public void SetNewQuestId(int questId)
        {
            _newQuestId = questId;
        }

        public void ResetNewQuest()
        {
            _newQuestId = 0;
        }

        public void RegisterAutoStartQuestId(int questId)
        {
            AutoStartQuestId = questId;
        }

        #endregion

        #region Giving quests

        /// <summary>
        /// Gives a quest. Unless forced, the quest needs the unlock level and its prerequisites
        /// rewarded. With notify, it becomes the new quest and its auto-start popup is queued.
        /// </summary>
        public bool AddQuest(int questId, bool force = false, bool notify = false)
        {
            Quest quest = _userDataService.GetQuest(questId);
            if (quest == null || GetQuest(questId) != null)
                return false;
            if (!force && !CanGive(quest))
                return false;

            UserQuest userQuest = new UserQuest
            {
                QuestId = questId,
                State = OmgQuest.StateNew,
                IsNew = true,
                EndTime = EndTimeOf(quest)
            };
            userQuest.Create();

            OmgQuest omgQuest = Build(quest, userQuest);
            lock (_quests)
                _quests[questId] = omgQuest;

            // Reach-level tasks already met are done at once.
            Progress(omgQuest, TaskReachLevel, 0, _userDataService.UserData.UserLevel, true);
            CheckQuestComplete(omgQuest, notify);

            if (notify && omgQuest.IsActive())
            {
                SetNewQuestId(questId);
                GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.QuestAutoStart);
            }
            RefreshNewQuestIndicator();
            return true;
        }

        private bool CanGive(Quest quest)
        {
            if (quest.UnlockLevel > _userDataService.UserData.UserLevel)
                return false;
            foreach (QuestPrerequisite prerequisite in _userDataService.GetQuestPrerequisiteTable().ToList().Where(x => x.QuestId == quest.QuestId))
            {
                OmgQuest before = GetQuest(prerequisite.PrerequisiteQuestId);
                if (before == null || !before.IsRewarded())
                    return false;
            }
            return true;
        }

        private DateTime EndTimeOf(Quest quest)
        {
            if (quest.IsQuestEvent)
                return Now.Add(quest.QuestEventTimeSpan);
            if (quest.IsDurationQuest)
                return Now.Add(quest.DurationTimeSpan);
            return DateTime.MinValue;
        }

        /// <summary>
        /// Gives every quest the player now qualifies for.
        /// </summary>
        private void GiveUnlockedQuests(bool notify)
        {
            foreach (Quest quest in _userDataService.QuestDictionary.Values.OrderBy(x => x.QuestId).ToList())
            {
                if (GetQuest(quest.QuestId) == null && CanGive(quest))
                    AddQuest(quest.QuestId, false, notify);
            }
        }

        /// <summary>
        /// Timed quests not done by their end time become outdated.
        /// </summary>
        private void UpdateOutdated()
        {
            DateTime now = Now;
            lock (_quests)
            {
                foreach (OmgQuest quest in _quests.Values)
                {
                    if (quest.IsActive() && quest.UserQuest.EndTime != DateTime.MinValue && now > quest.UserQuest.EndTime)
                    {
                        quest.UserQuest.State = OmgQuest.StateOutdated;
                        quest.UserQuest.Save();
                    }
                }
            }
        }

        /// <summary>
        /// After an update of the catalogue: quests whose rows are gone are dropped and new ones
        /// given.
        /// </summary>
        public void OnUpgrade()
        {
            lock (_quests)
            {
                foreach (int questId in _quests.Keys.ToList())
                {
                    Quest quest = _userDataService.GetQuest(questId);
                    if (quest == null)
                        _quests.Remove(questId);
                    else
                        _quests[questId] = Build(quest, _quests[questId].UserQuest);
                }
            }
            GiveUnlockedQuests(false);
        }

        #endregion

        #region Progress hooks

        public void LevelUp()
        {
            ProgressAll(TaskLevelUp, 0, 1, false, true);
        }

        public void ReachLevel(int level, bool notify)
        {
            ProgressAll(TaskReachLevel, 0, level, true, notify);
            GiveUnlockedQuests(notify);
        }

        public void UpdateDressUp(DialogCharacter character, IEnumerable<Item> newEquippedItems)
        {
            foreach (Item item in newEquippedItems.ToList())
                ProgressAll(TaskDressUp, item.ItemId, 1, false, true);
        }

        public void UpdateMannequin()
        {
            ProgressAll(TaskDressMannequin, 0, 1, false, true);
        }

        public void DesignProduct(Product product, bool skipPopup)
        {
            ProgressAll(TaskDesignProduct, product.ProductId, 1, false, !skipPopup);
        }

        public void AssistShopper(OmgCharacter character)
        {
            ProgressAll(TaskAssistShopper, character.CharacterId, 1, false, true);
        }

        public void TakeSnapshotBoutique(int boutiqueId)
        {
            ProgressAll(TaskSnapshotBoutique, boutiqueId, 1, false, true);
        }

        /// <summary>
        /// A contest score reaching a score task's target completes it.
        /// </summary>
        public void GetContestReward(Contest contest, int score)
        {
            ProgressAll(TaskContestScore, contest.ContestId, score, true, true);
        }

        /// <summary>
        /// A ranking at or above a rank task's target (1 is best) completes it.
        /// </summary>
        public void GetContestTopResult(Contest contest, int ranking)
        {
            foreach (OmgQuest quest in AvailableQuests)
            {
                foreach (UserTask userTask in quest.UserTasks)
                {
                    Task task = quest.GetTask(userTask.TaskId);
                    if (task == null || task.TaskType != TaskContestRank || userTask.State == TaskStateDone)
                        continue;
                    if ((task.TargetId == 0 || task.TargetId == contest.ContestId) && ranking > 0 && ranking <= Target(task))
                        Complete(userTask, Target(task));
                }
                CheckQuestComplete(quest, true);
            }
        }

        /// <summary>
        /// Completes every task of a given quest (a quest the player has been given is needed).
        /// </summary>
        public void ForceFinishQuest(int questId, bool notify)
        {
            OmgQuest quest = GetQuest(questId);
            if (quest == null || !quest.IsActive())
                return;
            foreach (UserTask userTask in quest.UserTasks)
            {
                Task task = quest.GetTask(userTask.TaskId);
                Complete(userTask, task != null ? Target(task) : userTask.Progress);
            }
            CheckQuestComplete(quest, notify);
        }

        /// <summary>
        /// Quests done while the game was away (or before an update) are finished, and their
        /// reward popup queued.
        /// </summary>
        public void CheckExistingQuestComplete()
        {
            UpdateOutdated();
            foreach (OmgQuest quest in AvailableQuests)
                CheckQuestComplete(quest, true);
        }

        private void ProgressAll(string taskType, int targetId, int amount, bool absolute, bool notify)
        {
            foreach (OmgQuest quest in AvailableQuests)
            {
                Progress(quest, taskType, targetId, amount, absolute);
                CheckQuestComplete(quest, notify);
            }
        }

        /// <summary>
        /// Moves on the quest's open tasks of the type whose target is any (0) or the given one:
        /// by amount, or to amount when absolute (levels, scores).
        /// </summary>
        private void Progress(OmgQuest quest, string taskType, int targetId, int amount, bool absolute)
        {
            foreach (UserTask userTask in quest.UserTasks)
            {
                Task task = quest.GetTask(userTask.TaskId);
                if (task == null || task.TaskType != taskType || userTask.State == TaskStateDone)
                    continue;
                if (task.TargetId != 0 && targetId != 0 && task.TargetId != targetId)
                    continue;

                int progress = absolute ? Math.Max(userTask.Progress, amount) : userTask.Progress + amount;
                if (taskType == TaskAssistShopper)
                    userTask.SuccessAssistTaskCount += amount;
                if (progress >= Target(task))
                {
                    Complete(userTask, progress);
                }
                else
                {
                    userTask.Progress = progress;
                    userTask.Save();
                }
            }
        }

        private static int Target(Task task)
        {
            return Math.Max(1, task.TargetQuantity);
        }

        private static void Complete(UserTask userTask, int progress)
        {
            userTask.Progress = progress;
            userTask.State = TaskStateDone;
            userTask.Save();
        }

        /// <summary>
        /// A quest whose tasks are all done is finished, and (with notify) its reward popup queued.
        /// </summary>
        private void CheckQuestComplete(OmgQuest quest, bool notify)
        {
            if (!quest.IsActive() || !quest.AllTasksDone())
                return;
            quest.UserQuest.State = OmgQuest.StateFinished;
            quest.UserQuest.Save();
            if (notify)
                GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.QuestReward);
        }

        #endregion

        #region Rewards

        /// <summary>
        /// Collects a finished quest's reward: its coins, gems and XP (the XP raised by the VIP
        /// bonus), then the deals tied to it and the quests that follow it.
        /// </summary>
        public void RewardQuest(OmgQuest quest)
        {
            quest.UserQuest.State = OmgQuest.StateRewarded;
            quest.UserQuest.Save();

            if (quest.Quest.RewardCoin > 0)
                _userDataService.EarnCoin(quest.Quest.RewardCoin, TransactionPlace.NONE);
            if (quest.Quest.RewardGem > 0)
                _userDataService.EarnGem(quest.Quest.RewardGem, TransactionPlace.NONE);
            if (quest.Quest.RewardXp > 0)
                _userDataService.EarnXp(_userDataService.getVipQuestXP(_userDataService.UserData.UserVIP_Level, quest.Quest.RewardXp));

            Debug.Log(string.Format("Quest {0} rewarded", quest.Quest.QuestId));

            if (GameController.Instance.SpecialDealService != null)
                GameController.Instance.SpecialDealService.OnQuestComplete(quest.Quest.QuestId);

            GiveUnlockedQuests(true);
            RefreshNewQuestIndicator();
        }

        #endregion

        private OmgQuest Build(Quest quest, UserQuest userQuest)
        {
            IList<Task> tasks = TasksOf(quest.QuestId);
            List<UserTask> userTasks = new List<UserTask>();
            foreach (Task task in tasks)
            {
                UserTask userTask;
                if (!_userDataService.UserTaskDictionary.TryGetValue(task.TaskId, out userTask))
                {
                    userTask = new UserTask
                    {
                        TaskId = task.TaskId,
                        QuestId = quest.QuestId,
                        State = TaskStateStarted,
                        Progress = 0,
                        SuccessAssistTaskCount = 0
                    };
                    userTask.Create();
                    _userDataService.UserTaskDictionary[task.TaskId] = userTask;
                }
                userTasks.Add(userTask);
            }
            return new OmgQuest(quest, userQuest, tasks, userTasks);
        }

        private IList<Task> TasksOf(int questId)
        {
            return _userDataService.GetTaskTable().ToList().Where(x => x.QuestId == questId).OrderBy(x => x.TaskId).ToList();
        }
    }
}
