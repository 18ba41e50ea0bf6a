/*
 * Maps the player's save to the user_data table through column attributes. Counters such as level,
 * coins, gems, keys and VIP points live in private fields, and their setters announce every
 * change. The ORM builds the object with the parameterless constructor and then sets each mapped
 * column, so stored values replace the constructor's defaults. The timers, the game clock and the
 * flags are plain auto-properties and notify nobody.
 */
using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// The player's one save row: level, XP, currencies, keys, tickets, VIP, the game clock and the
	/// mystery-box and ticket timers. The HUD values raise PropertyChanged.
	/// </summary>
	[Table("user_data")]
	public class UserData : IDataAccessObject, IDataSetter, System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// A new save is row 1, at level 1, on its first launch.
		/// </summary>
		public UserData()
		{
			// Every new instance starts with primary key 1, so separate new instances share the
			// same key instead of each getting its own.
			UserDataId = 1;
			// The backing field is set directly, so construction raises no PropertyChanged. No
			// handler could be attached yet anyway.
			_userLevel = 1;
			IsFirstLaunch = true;
		}

		[PrimaryKey]
		[Column("user_data_id")]
		public int UserDataId { get; set; }

		[Column("user_level")]
		public int UserLevel
		{
			get { return _userLevel; }
			// The event fires on every assignment, even when the value is unchanged. For example,
			// setting UserLevel to 3 while it is already 3 still notifies.
			set { _userLevel = value; OnPropertyChanged("UserLevel"); }
		}
		int _userLevel;

		[Column("user_xp")]
		public int UserXp
		{
			get { return _userXp; }
			set { _userXp = value; OnPropertyChanged("UserXp"); }
		}
		int _userXp;

		[Column("user_coin")]
		public int UserCoin
		{
			get { return _userCoin; }
			set { _userCoin = value; OnPropertyChanged("UserCoin"); }
		}
		int _userCoin;

		[Column("user_gem")]
		public int UserGem
		{
			get { return _userGem; }
			set { _userGem = value; OnPropertyChanged("UserGem"); }
		}
		int _userGem;

		[Column("user_key")]
		public int UserKey
		{
			get { return _userKey; }
			set { _userKey = value; OnPropertyChanged("UserKey"); }
		}
		int _userKey;

		[Column("user_max_key")]
		public int UserMaxKey
		{
			get { return _userMaxKey; }
			set { _userMaxKey = value; OnPropertyChanged("UserMaxKey"); }
		}
		int _userMaxKey;

		[Column("user_ticket")]
		public int UserTicket
		{
			get { return _userTicket; }
			set { _userTicket = value; OnPropertyChanged("UserTicket"); }
		}
		int _userTicket;

		[Column("user_vip_level")]
		public int UserVIP_Level
		{
			get { return _userVIP_Level; }
			set { _userVIP_Level = value; OnPropertyChanged("UserVIP_Level"); }
		}
		int _userVIP_Level;

		[Column("user_vip_pt")]
		public int UserVIP_Pt
		{
			get { return _userVIP_Pt; }
			set { _userVIP_Pt = value; OnPropertyChanged("UserVIP_Pt"); }
		}
		int _userVIP_Pt;

		[Column("user_contest_count")]
		public int UserContestCount
		{
			get { return _userContestCount; }
			set { _userContestCount = value; OnPropertyChanged("UserContestCount"); }
		}
		int _userContestCount;

		[Column("successful_assist_count")]
		public int SuccessfulAssistCount
		{
			get { return _successfulAssistCount; }
			set { _successfulAssistCount = value; OnPropertyChanged("SuccessfulAssistCount"); }
		}
		int _successfulAssistCount;

		[Column("mystery_box_pick")]
		public int MysteryBoxPick
		{
			get { return _mysteryBoxPick; }
			set { _mysteryBoxPick = value; OnPropertyChanged("MysteryBoxPick"); }
		}
		int _mysteryBoxPick;

		/// <summary>
		/// From here down the columns are auto-properties without notification, so a display bound
		/// to them does not update when they change.
		/// </summary>
		[Column("game_time")]
		public float GameTime { get; set; }

		[Column("sign_out_time")]
		public DateTime SignOutTime { get; set; }

		[Column("is_first_launch")]
		public bool IsFirstLaunch { get; set; }

		[Column("is_cheating")]
		public bool IsCheating { get; set; }

		[Column("device_id")]
		public string DeviceId { get; set; }

		[Column("previous_version")]
		public string PreviousVersion { get; set; }

		[Column("next_mystery_box_date")]
		public DateTime NextMysteryBoxDate { get; set; }

		[Column("next_cleanup_ticket_date")]
		public DateTime NextCleanupTicketDate { get; set; }

		[Column("next_vote_ticket_date")]
		public DateTime NextVoteTicketDate { get; set; }

		[Column("next_spend_gem_ticket_date")]
		public DateTime NextSpendGemTicketDate { get; set; }

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		void OnPropertyChanged(string propertyName)
		{
			// The handler is copied to a local first. This way a subscriber removed between the
			// null check and the call cannot leave a null delegate to be invoked.
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}
	}
}
