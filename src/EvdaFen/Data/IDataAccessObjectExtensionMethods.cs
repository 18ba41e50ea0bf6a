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

		/// <summary>Inserts the row, or replaces the one with the same key.</summary>
		public static int Save<T>(this T dataAccessObject) where T : IDataAccessObject
		{
			return Connection.Insert(dataAccessObject, "OR REPLACE");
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
