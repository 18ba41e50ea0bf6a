/*
 * Keeps the popups waiting to be shown in a first-in-first-out queue, and every member locks that
 * queue before touching it, so a count, dequeue or membership check never sees an enqueue from
 * another thread half done.
 */
using System.Collections.Generic;

namespace OurMallGame.Services
{
    /// <summary>
    /// The popups waiting to be shown, first in first out. The main menu's popup state takes them
    /// one at a time until Empty comes back.
    /// </summary>
    public class QueuePopupService
    {
        public enum QueuePopupState
        {
            /// <summary>
            /// Doubles as the dequeue result when nothing is waiting.
            /// </summary>
            Empty,
            Levelup,
            QuestReward,
            QuestAutoStart,
            QuestAutoStartBTest,
            QuestPanelShow,
            TaskPanelShow,
            SpecialDeal,
            DealCollectorPanel,
            DealCollectorPanelNoStamping,
            DailySpecial,
            MysteryBox,
            SalesReport,
            ReturningSalesReport,
            SmartAds,
            VideoAdOpeningDialog,
            VideoAdClosingDialog,
            ContestStarted,
            ContestResult,
            ContestWinner,
            GooglePanelShow,
            Profile,
            CrossPromoGreeting,
            CrossPromoFarewell,
            ClubInfo,
            ClubFind,
            ClubCreate,
            ClubInfoEdit,
            JoinClub,
            ChangeLeader
        }

        /// <summary>
        /// Serves as the store and as the lock object for every member.
        /// </summary>
        private readonly Queue<QueuePopupState> _queue = new Queue<QueuePopupState>();

        public int QueueCount
        {
            get { lock (_queue) return _queue.Count; }
        }

        public void EnqueuePopupState(QueuePopupState state)
        {
            lock (_queue)
                _queue.Enqueue(state);
        }

        public QueuePopupState DequeuePopupState()
        {
            // Count is checked first because Queue.Dequeue throws on an empty queue, so after two
            // enqueues the third call gives Empty.
            lock (_queue)
                return _queue.Count > 0 ? _queue.Dequeue() : QueuePopupState.Empty;
        }

        public bool HaveLevelUpPopupInQueue()
        {
            lock (_queue)
                return _queue.Contains(QueuePopupState.Levelup);
        }

        public bool HavQuestAutoStartPopupInQueue()
        {
            // Either quest auto-start variant counts, and Contains only scans, so the queue order
            // is left as it is.
            lock (_queue)
                return _queue.Contains(QueuePopupState.QuestAutoStart) || _queue.Contains(QueuePopupState.QuestAutoStartBTest);
        }
    }
}
