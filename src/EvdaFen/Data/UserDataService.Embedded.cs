/*
 * Wraps another SQLite connection and passes almost every connection call straight through to it.
 * RunInTransaction and Table<T> behave differently: RunInTransaction only queues its callback in
 * CallBackList, and Table<T> also records the table query text with a stack trace. Those records
 * collect in TableAccess only after StartLog has been called, and ListAccess writes them to
 * TableAccess.txt in the working directory, so the order is StartLog, then the queries to trace,
 * then ListAccess. Closing or disposing the wrapper closes or disposes the wrapped connection.
 */
using System;
using System.Linq;
using System.IO;
using System.Data;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;

using OurMallGame.Models.DB;
using EvdaFen;
using EvdaFen.Data;
// https://github.com/praeclarum/sqlite-net
// http://sqlite.phxsoftware.com
// http://svn.phxsoftware.com/public/csharp/SQLite/Documentation.html
using SQLite;

	/// <summary>
	/// Parts of the data service that are inlined from project dependencies
	/// </summary>
	public partial class UserDataService : IDataAccessObject, INotifyPropertyChanged
	{
		private partial class ProfilerConnection : SQLite.ISQLiteConnection
        {
			/// <summary>
			/// Off after construction and set only by StartLog, which never turns it back off, so
			/// once on, every later Table&lt;T&gt; call adds an entry.
			/// </summary>
			bool Log;
            SQLite.ISQLiteConnection _connection;

            /// <summary>
            /// Grows without limit while Log is on; each entry holds the query text and the stack
            /// captured at the Table&lt;T&gt; call.
            /// </summary>
            List<Access> TableAccess = new List<Access>();
			public List<Action> CallBackList = new List<Action>();

			public ProfilerConnection(SQLite.ISQLiteConnection conn)
			{
				Log = false;
				_connection = conn;
			}

			/// <summary>
			/// Does not open a transaction or invoke callBack here; it only appends the callback to
			/// CallBackList, and no method in this class runs it, so the work happens only when a
			/// holder of CallBackList invokes it.
			/// </summary>
			public void RunInTransaction (Action callBack)
			{
				CallBackList.Add(callBack);
			}
			public string DatabasePath {
				get {
					return _connection.DatabasePath;
				}
			}
			
			public IntPtr Handle {
				get {
					return _connection.Handle;
				}
			}
			
			public bool IsInTransaction {
				get {
					return _connection.IsInTransaction;
				}
			}
			
			public bool StoreDateTimeAsTicks {
				get {
					return _connection.StoreDateTimeAsTicks;
				}
			}
			
			public bool TimeExecution {
				get {
					return _connection.TimeExecution;
				}
				set {
					_connection.TimeExecution = value;
				}
			}
			
			public bool Trace {
				get {
					return _connection.Trace;
				}
				set {
					_connection.Trace = value;
				}
			}
			
			public int TransactionDepth {
				get {
					return _connection.TransactionDepth;
				}
			}
		
			public void BeginTransaction ()
			{
				_connection.BeginTransaction();
			}
			
			public void Close ()
			{
				_connection.Close();
			}
	
			public void Commit ()
			{
				_connection.Commit();
			}
			
			public SQLite.ISQLiteCommand CreateCommand (string cmdText, params object[] ps)
			{
				return _connection.CreateCommand(cmdText, ps);
			}
			
			public int CreateTable<T> ()
			{
				return _connection.CreateTable<T>();
			}
			
			public System.Collections.Generic.IEnumerable<object> DeferredQuery (SQLite.ITableMapping map, string query, params object[] args)
			{
				return _connection.DeferredQuery(map, query, args);
			}
			
			public System.Collections.Generic.IEnumerable<T> DeferredQuery<T> (string query, params object[] args)
				where T : new()
			{
				return _connection.DeferredQuery<T>(query, args);
			}
	
			public int Delete (object objectToDelete)
			{
				return _connection.Delete(objectToDelete);
			}
			
			public int Delete<T> (object primaryKey)
			{
				return _connection.Delete<T>(primaryKey);
			}
			
			public int DeleteAll<T> ()
			{
				return _connection.DeleteAll<T>();
			}
	
			public void Dispose ()
			{
				_connection.Dispose();
			}
	
			public int DropTable<T> ()
			{
				return _connection.DropTable<T>();
			}
	
			public int Execute (string query, params object[] args)
			{
				return _connection.Execute(query, args);
			}
			
			public T ExecuteScalar<T> (string query, params object[] args)
			{
				return _connection.ExecuteScalar<T>(query, args);
			}
			
			public object Find (object pk, SQLite.ITableMapping map)
			{
				return _connection.Find(pk, map);
			}
			
			public T Find<T> (object pk)
				where T : new()
			{
				return _connection.Find<T>(pk);
			}

			public T Get<T> (object pk)
				where T : new()
			{
				return _connection.Get<T>(pk);
			}
	
			public SQLite.ITableMapping GetMapping (Type type)
			{
				return _connection.GetMapping(type);
			}
	
			public int Insert (object obj)
			{
				return _connection.Insert(obj);
			}
			
			public int Insert (object obj, string extra)
			{
				return _connection.Insert(obj, extra);
			}
			
			public int Insert (object obj, Type objType)
			{
				return _connection.Insert(obj, objType);
			}
			
			public int Insert (object obj, string extra, Type objType)
			{
				return _connection.Insert(obj, extra, objType);
			}
			
			public int InsertAll (System.Collections.IEnumerable objects, bool beginTransaction = true)
			{
				return _connection.InsertAll(objects, beginTransaction);
			}	
	
			public List<object[]> Query (string query, params object[] args)
			{
				return _connection.Query(query, args);
			}
	
			public List<object> Query (SQLite.ITableMapping map, string query, params object[] args)
			{
				return _connection.Query(map, query, args);
			}
	
			public List<T> Query<T> (string query, params object[] args)
				where T : new()
			{
				return _connection.Query<T>(query, args);
			}
	
			public void Rollback ()
			{
				_connection.Rollback();
			}

			/// <summary>
			/// The stack trace is captured on every call but kept only when Log is on. Frame 0 of
			/// that trace is this method, so ListAccess prints frames 1 and 2: the code that asked
			/// for the table and its caller.
			/// </summary>
			public SQLite.ITableQuery<T> Table<T> ()
				where T : new()
			{
				var tableQuery = _connection.Table<T>();
				var access = new Access();
				access.TableName = tableQuery.ToString();
				access.Stack = new System.Diagnostics.StackTrace(true);
				if(Log)
					TableAccess.Add(access);
				return tableQuery;
			}
	
			public int Update (object obj)
			{
				return _connection.Update(obj);
			}
			
			public int Update (object obj, Type objType)
			{
				return _connection.Update(obj, objType);
			}
			
			public void ListAccess()
			{
				// File.OpenWrite does not truncate an existing file, so deleting it first keeps
				// bytes from a longer earlier report from trailing the new one.
				if(File.Exists("TableAccess.txt"))
					File.Delete("TableAccess.txt");
				var file = File.OpenWrite("TableAccess.txt");
				var writer = new StreamWriter(file);
				for(int i = 0; i < TableAccess.Count; i++)
				{
					writer.WriteLine();
					writer.WriteLine("Table Access:" + TableAccess[i].TableName);
					writer.WriteLine("Location:" + TableAccess[i].Stack.GetFrame(1));
					writer.WriteLine("Location:" + TableAccess[i].Stack.GetFrame(2));
					writer.WriteLine();
				}
				// The writer is never closed, so this flush is what moves its buffered text into
				// the stream before the stream is closed; without it the last lines could be lost.
				writer.Flush();
                file.Close();
			}
			
			public void StartLog()
			{
				Log = true;
			}
        }
   }
