using SQLite;

namespace EvdaFen.Data
{
	/// <summary>
	/// Writes rows through the one shared connection, which the database manager's owner sets on
	/// connect and clears on disconnect.
	/// </summary>
	public static class IDataAccessObjectExtensionMethods
	{
		public static ISQLiteConnection Connection { get; set; }
		public static IUnitOfWork UnitOfWork { get; set; }

		/// <summary>Inserts the row; an auto-increment key is filled in on the object.</summary>
		public static int Create<T>(this T dataAccessObject) where T : IDataAccessObject
		{
			return Connection.Insert(dataAccessObject);
		}

		/// <summary>
		/// Inserts the row, or replaces the one with the same key. A row whose auto-increment key is
		/// still 0 is a new one: it is inserted and its key filled in.
		/// </summary>
		public static int Save<T>(this T dataAccessObject) where T : IDataAccessObject
		{
			if (HasUnsetAutoIncrementKey(dataAccessObject))
			{
				return Connection.Insert(dataAccessObject);
			}
			return Connection.Insert(dataAccessObject, "OR REPLACE");
		}

		private static bool HasUnsetAutoIncrementKey(object dataAccessObject)
		{
			foreach (var property in dataAccessObject.GetType().GetProperties())
			{
				if (property.IsDefined(typeof(PrimaryKeyAttribute), true) && property.IsDefined(typeof(AutoIncrementAttribute), true))
				{
					return System.Convert.ToInt64(property.GetValue(dataAccessObject)) == 0;
				}
			}
			return false;
		}

		public static int Remove(this IDataAccessObject dataAccessObject)
		{
			return Connection.Delete(dataAccessObject);
		}

		public static int Update(this IDataAccessObject dataAccessObject)
		{
			return Connection.Update(dataAccessObject);
		}
	}
}
