using System;
using System.Collections.Generic;
using System.Linq;
using OurMallGame.Models.DB;

namespace OurMallGame.Services
{
    /// <summary>
    /// The device's local notifications, scheduled when the game goes to the background: each
    /// order that will be ready, the refilled mystery box, and the catalogue's event
    /// notifications still ahead. The device delivers them; here they are kept as scheduled.
    /// </summary>
    public static class NotificationController
    {
        public class Notification
        {
            public DateTime FireTimeUtc;
            public string Message;
        }

        private static readonly List<Notification> scheduled = new List<Notification>();

        /// <summary>
        /// Replaces the scheduled notifications with those of the game's state now.
        /// </summary>
        public static void ScheduleNotifications()
        {
            GameController controller = GameController.Instance;
            UserDataService userDataService = controller != null ? controller.UserDataService : null;
            List<Notification> notifications = new List<Notification>();
            DateTime now = UnbiasedTime.Instance.Now(true).ToUniversalTime();
            if (userDataService != null)
            {
                foreach (UserSlot slot in userDataService.UserSlotList.Where(x => x.ProductId > 0 && x.ReceiveTime > userDataService.GameTime))
                {
                    notifications.Add(new Notification
                    {
                        FireTimeUtc = now.AddSeconds(slot.ReceiveTime - userDataService.GameTime),
                        Message = "Your order has arrived!"
                    });
                }
                if (userDataService.UserData.NextMysteryBoxDate > now)
                {
                    notifications.Add(new Notification
                    {
                        FireTimeUtc = userDataService.UserData.NextMysteryBoxDate,
                        Message = "The mystery box is full again!"
                    });
                }
                foreach (EventNotification eventNotification in userDataService.GetEventNotificationList().Where(x => x.FireDate > now))
                {
                    notifications.Add(new Notification { FireTimeUtc = eventNotification.FireDate, Message = eventNotification.Message });
                }
            }
            lock (scheduled)
            {
                scheduled.Clear();
                scheduled.AddRange(notifications.OrderBy(x => x.FireTimeUtc));
            }
        }
    }
}
