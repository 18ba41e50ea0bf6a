// Stand-in for the SQLite fork the game was written against (namespace SQLite): the shapes the game
// codes to. SQLiteConnection and TableQuery implement them over the sqlite-net package.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SQLite
{
	public interface ISQLiteConnection : IDisposable
	{
		string DatabasePath { get; }
		IntPtr Handle { get; }
		bool IsInTransaction { get; }
		bool StoreDateTimeAsTicks { get; }
		bool TimeExecution { get; set; }
		bool Trace { get; set; }
		int TransactionDepth { get; }

		void BeginTransaction();
		void Close();
		void Commit();
		ISQLiteCommand CreateCommand(string cmdText, params object[] ps);
		int CreateTable<T>();
		IEnumerable<object> DeferredQuery(ITableMapping map, string query, params object[] args);
		IEnumerable<T> DeferredQuery<T>(string query, params object[] args) where T : new();
		int Delete(object objectToDelete);
		int Delete<T>(object primaryKey);
		int DeleteAll<T>();
		int DropTable<T>();
		int Execute(string query, params object[] args);
		T ExecuteScalar<T>(string query, params object[] args);
		object Find(object pk, ITableMapping map);
		T Find<T>(object pk) where T : new();
		T Get<T>(object pk) where T : new();
		ITableMapping GetMapping(Type type);
		int Insert(object obj);
		int Insert(object obj, string extra);
		int Insert(object obj, Type objType);
		int Insert(object obj, string extra, Type objType);
		int InsertAll(IEnumerable objects, bool beginTransaction = true);
		List<object[]> Query(string query, params object[] args);
		List<object> Query(ITableMapping map, string query, params object[] args);
		List<T> Query<T>(string query, params object[] args) where T : new();
		void Rollback();
		void RunInTransaction(Action action);
		ITableQuery<T> Table<T>() where T : new();
		int Update(object obj);
		int Update(object obj, Type objType);
	}

	/// <summary>A table read, narrowed and ordered in SQL before its rows are read.</summary>
	public interface ITableQuery<T> : IEnumerable<T>
	{
		ITableQuery<T> Where(Expression<Func<T, bool>> predExpr);
		ITableQuery<T> OrderBy<U>(Expression<Func<T, U>> orderExpr);
		int Count();
		T First();
		T FirstOrDefault();
		T FirstOrDefault(Expression<Func<T, bool>> predExpr);
	}

	public interface ISQLiteCommand
	{
	}

	public interface ITableMapping
	{
	}

	/// <summary>A row that takes its column values by property name.</summary>
	public interface IDataSetter
	{
	}
}
