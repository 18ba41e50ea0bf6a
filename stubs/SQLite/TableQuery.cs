// Stand-in for the SQLite fork the game was written against (SQLite.TableQuery): the game's table
// query shape over sqlite-net's TableQuery, which turns the expressions into SQL.
extern alias sqlitenet;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using Db = sqlitenet::SQLite;

namespace SQLite
{
	public class TableQuery<T> : ITableQuery<T> where T : new()
	{
		private readonly Db.TableQuery<T> _query;

		public TableQuery(SQLiteConnection conn)
			: this(conn.Inner.Table<T>())
		{
		}

		private TableQuery(Db.TableQuery<T> query)
		{
			_query = query;
		}

		public ITableQuery<T> Where(Expression<Func<T, bool>> predExpr)
		{
			return new TableQuery<T>(_query.Where(predExpr));
		}

		public ITableQuery<T> OrderBy<U>(Expression<Func<T, U>> orderExpr)
		{
			return new TableQuery<T>(_query.OrderBy(orderExpr));
		}

		public int Count()
		{
			return _query.Count();
		}

		public T First()
		{
			return _query.First();
		}

		public T FirstOrDefault()
		{
			return _query.FirstOrDefault();
		}

		public T FirstOrDefault(Expression<Func<T, bool>> predExpr)
		{
			return _query.FirstOrDefault(predExpr);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _query.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>The table's name.</summary>
		public override string ToString()
		{
			return _query.Table.TableName;
		}
	}
}
