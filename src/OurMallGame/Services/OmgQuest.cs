using System.Collections.Generic;
using System.Linq;
using EvdaFen.Data;
using OurMallGame.Models.DB;

namespace OurMallGame.Services
{
    /// <summary>
    /// A quest of the catalogue with the player's record of it and of its tasks. UserQuest is
    /// null for a quest the player has not been given.
    /// </summary>
    public class OmgQuest
    {
        public const string StateNew = "new_quest";
        public const string StateFinished = "finished";
        public const string StateRewarded = "rewarded";
        public const string StateOutdated = "outdated";

        public OmgQuest(Quest quest, UserQuest userQuest, IList<Task> tasks, IList<UserTask> userTasks)
        {
            Quest = quest;
            UserQuest = userQuest;
            Tasks = tasks;
            UserTasks = userTasks;
        }

        public Quest Quest { get; private set; }
        public UserQuest UserQuest { get; private set; }
        public IList<Task> Tasks { get; private set; }
        public IList<UserTask> UserTasks { get; private set; }

        public int QuestId
        {
            get { return Quest.QuestId; }
        }

        public int OpenDialogId
        {
            get { return Quest.OpenDialogId; }
        }

        /// <summary>
        /// True until the player has seen the quest's opening; kept in the player's record.
        /// </summary>
        public bool IsNew
        {
            get { return UserQuest != null && UserQuest.IsNew; }
            set
            {
                if (UserQuest == null || UserQuest.IsNew == value)
                    return;
                UserQuest.IsNew = value;
                UserQuest.Save();
            }
        }

        public bool IsFinished()
        {
            return UserQuest != null && UserQuest.State == StateFinished;
        }

        public bool IsRewarded()
        {
            return UserQuest != null && UserQuest.State == StateRewarded;
        }

        public bool IsOutdated()
        {
            return UserQuest != null && UserQuest.State == StateOutdated;
        }

        /// <summary>
        /// Given to the player and still to be done: neither finished, rewarded nor outdated.
        /// </summary>
        public bool IsActive()
        {
            return UserQuest != null && !IsFinished() && !IsRewarded() && !IsOutdated();
        }

        public Task GetTask(int taskId)
        {
            return Tasks.FirstOrDefault(x => x.TaskId == taskId);
        }

        public bool AllTasksDone()
        {
            return UserTasks.All(x => x.State == QuestService.TaskStateDone);
        }
    }
}
