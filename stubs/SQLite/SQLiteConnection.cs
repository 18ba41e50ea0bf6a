// Stand-in for the SQLite fork the game was written against (SQLite.SQLiteConnection): the game's
// connection shape handed on to the sqlite-net package. Rows that are structs, and untyped rows
// (object[] per row), are read here, since sqlite-net fills class rows only.
extern alias sqlitenet;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Db = sqlitenet::SQLite;

namespace SQLite
{
	public class SQLiteConnection : ISQLiteConnection
	{
		private readonly Db.SQLiteConnection _db;
		private int _transactionDepth;

		public SQLiteConnection(string databasePath, bool readOnly = false)
			: this(databasePath, readOnly ? SQLiteOpenFlags.ReadOnly : SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create)
		{
		}

		public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks = false)
		{
			_db = new Db.SQLiteConnection(databasePath, openFlags, storeDateTimeAsTicks);
		}

		internal Db.SQLiteConnection Inner
		{
			get { return _db; }
		}

		public string DatabasePath { get { return _db.DatabasePath; } }
		public IntPtr Handle { get { return _db.Handle.DangerousGetHandle(); } }
		public bool IsInTransaction { get { return _db.IsInTransaction; } }
		public bool StoreDateTimeAsTicks { get { return _db.StoreDateTimeAsTicks; } }
		public bool TimeExecution { get { return _db.TimeExecution; } set { _db.TimeExecution = value; } }
		public bool Trace { get { return _db.Trace; } set { _db.Trace = value; } }
		public int TransactionDepth { get { return _transactionDepth; } }

		public void BeginTransaction()
		{
			_db.BeginTransaction();
			_transactionDepth = 1;
		}

		public void Commit()
		{
			_db.Commit();
			_transactionDepth = 0;
		}

		public void Rollback()
		{
			_db.Rollback();
			_transactionDepth = 0;
		}

		public void RunInTransaction(Action action)
		{
			_transactionDepth++;
			try
			{
				_db.RunInTransaction(action);
			}
			finally
			{
				_transactionDepth = Math.Max(0, _transactionDepth - 1);
			}
		}

		public void Close()
		{
			_db.Close();
		}

		public void Dispose()
		{
			_db.Dispose();
		}

		public ISQLiteCommand CreateCommand(string cmdText, params object[] ps)
		{
			return new Command(_db.CreateCommand(cmdText, ps));
		}

		/// <summary>Creates the table, or adds the columns it lacks; 1 when the table is new.</summary>
		public int CreateTable<T>()
		{
			return _db.CreateTable(typeof(T)) == Db.CreateTableResult.Created ? 1 : 0;
		}

		public int DropTable<T>()
		{
			return _db.DropTable(_db.GetMapping(typeof(T)));
		}

		public int Execute(string query, params object[] args)
		{
			return _db.Execute(query, args);
		}

		public T ExecuteScalar<T>(string query, params object[] args)
		{
			return _db.ExecuteScalar<T>(query, args);
		}

		public ITableMapping GetMapping(Type type)
		{
			return new Mapping(_db.GetMapping(type));
		}

		public List<T> Query<T>(string query, params object[] args) where T : new()
		{
			return DeferredQuery<T>(query, args).ToList();
		}

		public IEnumerable<T> DeferredQuery<T>(string query, params object[] args) where T : new()
		{
			if (!typeof(T).IsValueType)
				return _db.DeferredQuery<T>(query, args);
			return ReadMapped(_db.GetMapping(typeof(T)), query, args).Cast<T>();
		}

		public List<object> Query(ITableMapping map, string query, params object[] args)
		{
			return DeferredQuery(map, query, args).ToList();
		}

		public IEnumerable<object> DeferredQuery(ITableMapping map, string query, params object[] args)
		{
			// The cast accepts only the Mapping that GetMapping returns. Any other ITableMapping
			// throws InvalidCastException here, and again in Find.
			var inner = ((Mapping)map).Inner;
			if (!inner.MappedType.IsValueType)
				return _db.DeferredQuery(inner, query, args);
			return ReadMapped(inner, query, args);
		}

		/// <summary>
		/// Rows as arrays of column values: integers as int (long when they do not fit), reals as
		/// double, text as string, blobs as byte[], NULL as null.
		/// </summary>
		public List<object[]> Query(string query, params object[] args)
		{
			var rows = new List<object[]>();
			foreach (var row in Read(query, args))
				rows.Add(row.Values);
			return rows;
		}

		public object Find(object pk, ITableMapping map)
		{
			return _db.Find(pk, ((Mapping)map).Inner);
		}

		public T Find<T>(object pk) where T : new()
		{
			return _db.Find<T>(pk);
		}

		public T Get<T>(object pk) where T : new()
		{
			return _db.Get<T>(pk);
		}

		public int Delete(object objectToDelete)
		{
			return _db.Delete(objectToDelete);
		}

		public int Delete<T>(object primaryKey)
		{
			return _db.Delete(primaryKey, _db.GetMapping(typeof(T)));
		}

		public int DeleteAll<T>()
		{
			return _db.DeleteAll(_db.GetMapping(typeof(T)));
		}

		public int Insert(object obj)
		{
			return _db.Insert(obj);
		}

		public int Insert(object obj, string extra)
		{
			return _db.Insert(obj, extra);
		}

		public int Insert(object obj, Type objType)
		{
			return _db.Insert(obj, objType);
		}

		public int Insert(object obj, string extra, Type objType)
		{
			return _db.Insert(obj, extra, objType);
		}

		public int InsertAll(IEnumerable objects, bool beginTransaction = true)
		{
			return _db.InsertAll(objects, beginTransaction);
		}

		public int Update(object obj)
		{
			return _db.Update(obj);
		}

		public int Update(object obj, Type objType)
		{
			return _db.Update(obj, objType);
		}

		public ITableQuery<T> Table<T>() where T : new()
		{
			return new TableQuery<T>(this);
		}

		private IEnumerable<object> ReadMapped(Db.TableMapping map, string query, object[] args)
		{
			foreach (var row in Read(query, args))
			{
				var obj = Activator.CreateInstance(map.MappedType);
				for (int i = 0; i < row.Names.Length; i++)
				{
					var column = map.FindColumn(row.Names[i]);
					if (column != null && row.Values[i] != null)
						column.SetValue(obj, ToColumnType(row.Values[i], column.ColumnType));
				}
				yield return obj;
			}
		}

		private object ToColumnType(object value, Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type.IsInstanceOfType(value))
				return value;
			if (type.IsEnum)
				return value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, value);
			if (type == typeof(DateTime))
				return value is string ? DateTime.Parse((string)value) : new DateTime(Convert.ToInt64(value));
			if (type == typeof(TimeSpan))
				return new TimeSpan(Convert.ToInt64(value));
			return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
		}

		private struct Row
		{
			public string[] Names;
			public object[] Values;
		}

		private IEnumerable<Row> Read(string query, object[] args)
		{
			var stmt = Db.SQLite3.Prepare2(_db.Handle, query);
			try
			{
				for (int i = 0; args != null && i < args.Length; i++)
					Bind(stmt, i + 1, args[i]);
				int count = Db.SQLite3.ColumnCount(stmt);
				var names = new string[count];
				for (int i = 0; i < count; i++)
					names[i] = Db.SQLite3.ColumnName16(stmt, i);
				Db.SQLite3.Result result;
				while ((result = Db.SQLite3.Step(stmt)) == Db.SQLite3.Result.Row)
				{
					var values = new object[count];
					for (int i = 0; i < count; i++)
						values[i] = ReadColumn(stmt, i);
					yield return new Row { Names = names, Values = values };
				}
				if (result != Db.SQLite3.Result.Done)
					throw Db.SQLiteException.New(result, Db.SQLite3.GetErrmsg(_db.Handle));
			}
			finally
			{
				Db.SQLite3.Finalize(stmt);
			}
		}

		private static object ReadColumn(SQLitePCL.sqlite3_stmt stmt, int index)
		{
			switch (Db.SQLite3.ColumnType(stmt, index))
			{
			case Db.SQLite3.ColType.Integer:
				long value = Db.SQLite3.ColumnInt64(stmt, index);
				return value >= int.MinValue && value <= int.MaxValue ? (object)(int)value : value;
			case Db.SQLite3.ColType.Float:
				return Db.SQLite3.ColumnDouble(stmt, index);
			case Db.SQLite3.ColType.Text:
				return Db.SQLite3.ColumnString(stmt, index);
			case Db.SQLite3.ColType.Blob:
				return Db.SQLite3.ColumnByteArray(stmt, index);
			default:
				return null;
			}
		}

		private void Bind(SQLitePCL.sqlite3_stmt stmt, int index, object value)
		{
			if (value == null)
				Db.SQLite3.BindNull(stmt, index);
			else if (value is string)
				SQLitePCL.raw.sqlite3_bind_text(stmt, index, (string)value);
			else if (value is byte[])
				SQLitePCL.raw.sqlite3_bind_blob(stmt, index, (byte[])value);
			else if (value is bool)
				Db.SQLite3.BindInt(stmt, index, (bool)value ? 1 : 0);
			else if (value is float || value is double || value is decimal)
				Db.SQLite3.BindDouble(stmt, index, Convert.ToDouble(value));
			else if (value is DateTime)
			{
				if (_db.StoreDateTimeAsTicks)
					Db.SQLite3.BindInt64(stmt, index, ((DateTime)value).Ticks);
				else
					SQLitePCL.raw.sqlite3_bind_text(stmt, index, ((DateTime)value).ToString(_db.DateTimeStringFormat, System.Globalization.CultureInfo.InvariantCulture));
			}
			else if (value is Enum || value is IConvertible)
				Db.SQLite3.BindInt64(stmt, index, Convert.ToInt64(value));
			else
				SQLitePCL.raw.sqlite3_bind_text(stmt, index, value.ToString());
		}

		/// <summary>
		/// In this stub, ISQLiteCommand has no members, so a command from CreateCommand cannot be
		/// executed or read. sqlite-net's own SQLiteCommand can run its query. The wrapped command
		/// is only held here.
		/// </summary>
		private sealed class Command : ISQLiteCommand
		{
			private readonly Db.SQLiteCommand _command;

			public Command(Db.SQLiteCommand command)
			{
				_command = command;
			}
		}

		/// <summary>
		/// This wrapper exposes nothing through ITableMapping. Only this class reads Inner, by
		/// casting the mapping back.
		/// </summary>
		private sealed class Mapping : ITableMapping
		{
			public readonly Db.TableMapping Inner;

			public Mapping(Db.TableMapping inner)
			{
				Inner = inner;
			}
		}
	}
}
