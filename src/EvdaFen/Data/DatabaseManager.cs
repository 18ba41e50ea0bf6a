using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using EvdaFen.IO;
using OurMallGame.Models.DB;
using SQLite;

namespace EvdaFen.Data
{
	/// <summary>
	/// Owns the game's database connection: Name (the player's user.db) under the secure documents,
	/// with each of AttachmentNames (the app.db catalogue) attached from the streaming assets, so
	/// unqualified table names reach both. Whoever holds the manager hands the connection on when
	/// Connected fires and drops it when Disconnected fires.
	/// </summary>
	public class DatabaseManager
	{
		public const string UserDbName = "user.db";

		public event Action<ISQLiteConnection> Connected;
		public event Action Disconnected;

		public string Name { get; set; }
		public string[] AttachmentNames { get; set; }
		public ISQLiteConnection Connection { get; private set; }

		public bool IsConnected
		{
			get { return Connection != null; }
		}

		public void Connect()
		{
			var connection = new SQLiteConnection(StoragePath.Instance.GetSecureDocumentPath(Name), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);
			foreach (string attachment in AttachmentNames ?? new string[0])
			{
				connection.Execute("ATTACH DATABASE ? AS ?", StoragePath.Instance.GetStreamingAssetsPath(attachment), Path.GetFileNameWithoutExtension(attachment));
			}
			Connection = connection;
			if (Connected != null)
				Connected(connection);
		}

		/// <summary>Does nothing when not connected.</summary>
		public void Disconnect()
		{
			if (Connection == null)
				return;
			Connection.Close();
			Connection = null;
			if (Disconnected != null)
				Disconnected();
		}

		/// <summary>
		/// A save kept in the user documents by an older version is copied to the secure documents
		/// when the secure copy is missing.
		/// </summary>
		public void CheckUserDB()
		{
			string securePath = StoragePath.Instance.GetSecureDocumentPath(UserDbName);
			string userDocumentPath = Path.Combine(StoragePath.Instance.UserDocumentPath, UserDbName);
			if (!File.Exists(securePath) && File.Exists(userDocumentPath))
			{
				File.Copy(userDocumentPath, securePath);
			}
		}

		/// <summary>Creates an empty database at path; the start then creates the user tables in it.</summary>
		public void CreateUserDb(string path)
		{
			new SQLiteConnection(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create).Close();
		}

		public void DeleteUserDb()
		{
			File.Delete(StoragePath.Instance.GetSecureDocumentPath(UserDbName));
		}

		/// <summary>
		/// Records the application version the save was last opened with (PRAGMA user_version,
		/// e.g. 2.87.1 as 28701); an older record is raised, a newer one kept.
		/// </summary>
		public void Upgrade(int[] version)
		{
			int number = 0;
			for (int i = 0; i < 3; i++)
			{
				number = number * 100 + (i < version.Length ? version[i] : 0);
			}
			if (Connection.ExecuteScalar<int>("PRAGMA user_version") < number)
			{
				Connection.Execute("PRAGMA user_version = " + number);
			}
		}

		/// <summary>
		/// Settings that older versions kept in the preferences (the UserConfigKey keys) are copied
		/// into the user_config table, as text the way UserConfigService writes them, where the
		/// table has no value for them yet.
		/// </summary>
		public void TransferPlayerPreference(ISQLiteConnection connection)
		{
			foreach (FieldInfo field in typeof(UserConfigKey).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				string key = (string)field.GetValue(null);
				if (!Preferences.Instance.HasKey(key) || connection.ExecuteScalar<int>("SELECT count(*) FROM user_config WHERE key = ?", key) > 0)
					continue;
				string value = Preferences.Instance.GetString(key, null);
				float floatValue = Preferences.Instance.GetFloat(key, float.NaN);
				if (value == null)
					value = float.IsNaN(floatValue) ? Preferences.Instance.GetInt(key).ToString(CultureInfo.InvariantCulture) : floatValue.ToString("R", CultureInfo.InvariantCulture);
				connection.Insert(new UserConfig { Key = key, Value = value });
			}
		}
	}
}
