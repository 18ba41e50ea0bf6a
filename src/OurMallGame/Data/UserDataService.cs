/*
 * Holds nested pieces of UserDataService. FakeConnection satisfies ISQLiteConnection without
 * writing anything: it queues transaction callbacks, answers queries with empty lists and updates
 * with 0, builds Table queries over the live DatabaseManager connection, and throws
 * NotSupportedException for every other member. ProfilerConnection can switch Log off and defines
 * Access, which records a stack trace and a table name. Reward gathers coin, gem and xp amounts
 * from several sources and sums them into totals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using SQLite;

using Cirrious.CrossCore;

using EvdaFen.Data;

    public partial class UserDataService : IDataAccessObject, INotifyPropertyChanged
    {
        private partial class ProfilerConnection : ISQLiteConnection, IDisposable
        {
            public void StopLog()
            {
                Log = false;
            }

            /// <summary>
            /// One recorded access, made of the captured call stack and the table involved.
            /// TableName starts empty rather than null, and Stack is null until it is assigned.
            /// </summary>
            public class Access
            {
                public StackTrace Stack;
                public string TableName = string.Empty;
            }
        }

        private class FakeConnection : ISQLiteConnection, IDisposable
        {
            /// <summary>
            /// Callbacks passed to RunInTransaction, kept in call order. The list grows with every
            /// call, and nothing in this class clears it.
            /// </summary>
            public List<Action> CallBackList = new List<Action>();

            /// <summary>
            /// Queues the callback instead of running it. No work happens and no transaction opens
            /// until something replays CallBackList.
            /// </summary>
            public void RunInTransaction(Action callBack)
            {
                CallBackList.Add(callBack);
            }

            /// <summary>
            /// Every member that would read or change real connection state throws
            /// NotSupportedException, including Close and Dispose. Disposing this object in a using
            /// block therefore throws.
            /// </summary>
            public string DatabasePath
            {
                get { throw new NotSupportedException(); }
            }

            public IntPtr Handle
            {
                get { throw new NotSupportedException(); }
            }

            public bool IsInTransaction
            {
                get { throw new NotSupportedException(); }
            }

            public bool StoreDateTimeAsTicks
            {
                get { throw new NotSupportedException(); }
            }

            public bool TimeExecution
            {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }

            public bool Trace
            {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }

            public int TransactionDepth
            {
                get { throw new NotSupportedException(); }
            }

            public void BeginTransaction()
            {
                throw new NotSupportedException();
            }

            public void Close()
            {
                throw new NotSupportedException();
            }

            public void Commit()
            {
                throw new NotSupportedException();
            }

            public ISQLiteCommand CreateCommand(string cmdText, params object[] ps)
            {
                throw new NotSupportedException();
            }

            public int CreateTable<T>()
            {
                throw new NotSupportedException();
            }

            public IEnumerable<object> DeferredQuery(ITableMapping map, string query, params object[] args)
            {
                throw new NotSupportedException();
            }

            public IEnumerable<T> DeferredQuery<T>(string query, params object[] args) where T : new()
            {
                throw new NotSupportedException();
            }

            public int Delete(object objectToDelete)
            {
                throw new NotSupportedException();
            }

            public int Delete<T>(object primaryKey)
            {
                throw new NotSupportedException();
            }

            public int DeleteAll<T>()
            {
                throw new NotSupportedException();
            }

            public void Dispose()
            {
                throw new NotSupportedException();
            }

            public int DropTable<T>()
            {
                throw new NotSupportedException();
            }

            public int Execute(string query, params object[] args)
            {
                throw new NotSupportedException();
            }

            public T ExecuteScalar<T>(string query, params object[] args)
            {
                throw new NotSupportedException();
            }

            public object Find(object pk, ITableMapping map)
            {
                throw new NotSupportedException();
            }

            public T Find<T>(object pk) where T : new()
            {
                throw new NotSupportedException();
            }

            public T Get<T>(object pk) where T : new()
            {
                throw new NotSupportedException();
            }

            public ITableMapping GetMapping(Type type)
            {
                throw new NotSupportedException();
            }

            public int Insert(object obj)
            {
                throw new NotSupportedException();
            }

            public int Insert(object obj, string extra)
            {
                throw new NotSupportedException();
            }

            public int Insert(object obj, Type objType)
            {
                throw new NotSupportedException();
            }

            public int Insert(object obj, string extra, Type objType)
            {
                throw new NotSupportedException();
            }

            public int InsertAll(IEnumerable objects, bool beginTransaction = true)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Each Query overload returns a new empty list, so reads through this object find no
            /// rows.
            /// </summary>
            public List<object[]> Query(string query, params object[] args)
            {
                return new List<object[]>();
            }

            public List<object> Query(ITableMapping map, string query, params object[] args)
            {
                return new List<object>();
            }

            public List<T> Query<T>(string query, params object[] args) where T : new()
            {
                return new List<T>();
            }

            public void Rollback()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Table queries still reach the real database. The DatabaseManager connection resolved
            /// from the Mvx container must be a concrete SQLiteConnection, or the cast throws
            /// InvalidCastException.
            /// </summary>
            public ITableQuery<T> Table<T>() where T : new()
            {
                return new TableQuery<T>((SQLiteConnection)Mvx.Resolve<DatabaseManager>().Connection);
            }

            /// <summary>
            /// Reports 0 rows changed and writes nothing.
            /// </summary>
            public int Update(object obj)
            {
                return 0;
            }

            public int Update(object obj, Type objType)
            {
                return 0;
            }
        }

        /// <summary>
        /// Amounts earned or spent. The Total properties add up the parts, and every field is 0 in
        /// a default struct.
        /// </summary>
        public struct Reward
        {
            public int OfflineCoinGain;
            public int StockXpGain;
            public int AssetCleanUpGemGain;
            public int AssetCleanUpCoinGain;
            public int AssetCleanUpXpGain;
            public int FurnitureCleanUpCoinGain;
            public int FurnitureCleanUpXpGain;
            public int BuyFurnitureCoinCost;
            public int BuyFurnitureGemCost;
            public int BuyFurnitureXpGain;
            public int ShopperAssistGemGain;
            public int ShopperAssistCoinGain;
            public int ShopperAssistXpGain;

            /// <summary>
            /// Only furniture purchases count as costs, so TotalCoinCost and TotalGemCost each
            /// mirror a single field.
            /// </summary>
            public int TotalCoinCost
            {
                get { return BuyFurnitureCoinCost; }
            }

            public int TotalGemCost
            {
                get { return BuyFurnitureGemCost; }
            }

            /// <summary>
            /// Example: OfflineCoinGain 100, AssetCleanUpCoinGain 20 and FurnitureCleanUpCoinGain
            /// 30 with no shopper assist coins give 150. The furniture purchase fields are left out
            /// because they are costs.
            /// </summary>
            public int TotalCoinGain
            {
                get { return OfflineCoinGain + AssetCleanUpCoinGain + FurnitureCleanUpCoinGain + ShopperAssistCoinGain; }
            }

            /// <summary>
            /// Only asset clean-up and shopper assist give gems.
            /// </summary>
            public int TotalGemGain
            {
                get { return AssetCleanUpGemGain + ShopperAssistGemGain; }
            }

            /// <summary>
            /// StockXpGain counts only here. Buying furniture adds xp even though its coin and gem
            /// figures are costs.
            /// </summary>
            public int TotalXpGain
            {
                get { return StockXpGain + AssetCleanUpXpGain + FurnitureCleanUpXpGain + BuyFurnitureXpGain + ShopperAssistXpGain; }
            }

            /// <summary>
            /// Kept apart from the amounts; none of the totals read it.
            /// </summary>
            public bool IsBonus { get; set; }
        }
    }
