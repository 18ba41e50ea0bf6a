using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A local notification for a game event.
	/// </summary>
	[Table("event_notification")]
	public class EventNotification : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("event_notification_id")]
		public int EventNotificationId { get; set; }

		[Column("message")]
		public string Message { get; set; }

		[Column("fire_date")]
		public DateTime FireDate { get; set; }
	}
}
