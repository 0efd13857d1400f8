/*
 * Runs SQLite operations against database files registered by context name in a static path table
 * shared by every instance. SetDB must store a path for a name before any instance for that name
 * is used. Each operation then opens a new connection on that path, does one piece of work and
 * closes it. Every instance operation runs under a retry policy, so a failure is tried again
 * before it surfaces. The top-level query methods forward to the default context, and GetUniqueId
 * builds time-based numeric ids.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Polly;
using DrareVia.Core.Contracts.Persistence;
using File = CommonLibrary.FileSystem.DSFile;

namespace DrareVia.Core.Persistence
{
    public class DSPersistence : IDSPersistence
    {
        /// <summary>
        /// The path is looked up on every call, so a later SetDB for the same name takes effect on
        /// the next operation of an instance that already exists.
        /// </summary>
        public class DSDatabaseInstance
        {
            private readonly string contextName;
            /// <summary>
            /// Any exception triggers up to five retries, each after a fixed one-second pause. A
            /// call that keeps failing therefore makes six attempts over about five seconds before
            /// the last exception propagates.
            /// </summary>
            private Polly.Retry.RetryPolicy policy;

            internal DSDatabaseInstance(string contextName)
            {
                this.contextName = contextName;
                policy = Policy
                    .Handle<Exception>()
                    .WaitAndRetry(
                        retryCount: 5,
                        sleepDurationProvider: (attempt) => TimeSpan.FromMilliseconds(1000)
				    );
            }

            /// <summary>
            /// A context name that was never registered throws here, inside the retried delegate,
            /// so that failure is retried like any other.
            /// </summary>
            private string DbPath => dbPathHolder[contextName];

            public T Read<T>(object pk) where T : class, new()
            {
                return policy.Execute(() =>
                {
                    using (var db = new SQLite.SQLiteConnection(DbPath))
                    {
                        // Find looks the row up by primary key and yields null when no row
                        // matches.
                        return db.Find<T>(pk);
                    }
                });
            }

            public int Save(object obj)
            {
                return policy.Execute(() =>
                {
                    using (var db = new SQLite.SQLiteConnection(DbPath))
                    {
                        // Inserts a new row, or replaces the row that has the same primary key.
                        return db.InsertOrReplace(obj);
                    }
                });
            }

            public int Delete(object obj)
            {
                return policy.Execute(() =>
                {
                    using (var db = new SQLite.SQLiteConnection(DbPath))
                    {
                        return db.Delete(obj);
                    }
                });
            }


            public List<T> List<T>() where T : class, new()
            {
                return policy.Execute(() =>
                {
                    using (var db = new SQLite.SQLiteConnection(DbPath))
                    {
                        // ToList loads every row of T's table into memory before the connection is
                        // disposed; the result would not be readable after that.
                        return db.Table<T>().ToList<T>();
                    }
                });
            }

            public int ExecuteNonQuery(string sql, params object[] parameters)
            {
                return policy.Execute(() =>
                {
                    using (var db = new SQLite.SQLiteConnection(DbPath))
                    {
                        return db.Execute(sql, parameters);
                    }
                });
            }

            public T GetScalar<T>(string sql, params object[] parameters)
            {
                return policy.Execute(() =>
                {
                    using (var db = new SQLite.SQLiteConnection(DbPath))
                    {
                        return db.ExecuteScalar<T>(sql, parameters);
                    }
                });
            }

            public void RunBatch(IList<string> sqlQueryBatch)
            {
                policy.Execute(() =>
                {
                    using (var db = new SQLite.SQLiteConnection(DbPath))
                    {
                        // All queries commit together. If one throws, the transaction is rolled
                        // back, and the retry runs the whole batch again from the first query.
                        db.RunInTransaction(() =>
                        {
                            foreach (string query in sqlQueryBatch)
                            {
                                db.Execute(query);
                            }
                        });
                    }
                });
            }

            public T[] RunQuery<T>(string sql, params object[] parameters) where T : class, new()
            {
                return policy.Execute(() =>
                {
                    using (var db = new SQLite.SQLiteConnection(DbPath))
                    {
                        // ToArray materializes the rows while the connection is still open.
                        return db.Query<T>(sql, parameters).ToArray();
                    }
                });
            }

            public SQLite.DSGenericRecordList RunQuery(string sql, params object[] parameters)
            {
                return policy.Execute(() =>
                {
                    using (var db = new SQLite.SQLiteConnection(DbPath))
                    {
                        return db.GenericQuery(sql, parameters);
                    }
                });
            }

            public T RunSingleQuery<T>(string sql, params object[] parameters) where T : class, new()
            {
                return policy.Execute(() =>
                {
                    using (var db = new SQLite.SQLiteConnection(DbPath))
                    {
                        var result = db.Query<T>(sql, parameters);
                        // An empty result gives null instead of throwing; when several rows match,
                        // only the first is returned.
                        return result.Count <= 0 ? null : result[0];
                    }
                });
            }

            public bool TableExists(string tableName)
            {
                return policy.Execute(() =>
                {
                    using (var db = new SQLite.SQLiteConnection(DbPath))
                    {
                        var tableExists = false;

                        // LIKE makes the match case-insensitive for ASCII names, and a % or _ in
                        // tableName acts as a wildcard.
                        var sql = "SELECT name FROM sqlite_master WHERE type = 'table' AND name LIKE ?";
                        // RunQuery opens its own connection and applies its own retries, so this
                        // call can retry inside the outer retry, up to 6 × 6 = 36 attempts.
                        var results = RunQuery(sql, tableName);
                        if(results.Count > 0)
                        {
                            // A table counts as present only when the first matching row has a
                            // non-blank name.
                            tableExists = !string.IsNullOrWhiteSpace(results[0]["name"].ToString());
                        }

                        return tableExists;
                    }
                });
            }
        }

        /// <summary>
        /// One context object is shared by every DSPersistence instance; it holds no state, since
        /// each lookup builds a fresh instance.
        /// </summary>
        static readonly DSDatabaseContext dbContext = new DSDatabaseContext();

        public DSDatabaseContext Context
        {
            get
            {
                return dbContext;
            }
        }

        /// <summary>
        /// Maps context names to file paths for all instances in the process; a later SetDB for the
        /// same name replaces the earlier path.
        /// </summary>
        public static Dictionary<string, string> dbPathHolder = new Dictionary<string, string>();

        public void SetDB(string dbPath, string contextName = "_DEFAULT_")
        {
            dbPathHolder[contextName] = dbPath;
        }

        public bool HasDB(string contextName)
        {
            if (dbPathHolder == null)
                return false;

            return dbPathHolder.Keys.Contains(contextName);
        }

        public int ExecuteNonQuery(string sql, params object[] parameters)
        {
            // These forwarding methods reach only the default context; any other context must be
            // reached through Context[name].
            return Context.Default.ExecuteNonQuery(sql, parameters);
        }

        public T GetScalar<T>(string sql, params object[] parameters)
        {
            return Context.Default.GetScalar<T>(sql, parameters);
        }

        public T[] RunQuery<T>(string sql, params object[] parameters) where T: class, new()
        {
            return Context.Default.RunQuery<T>(sql, parameters);
        }
            
        public SQLite.DSGenericRecordList RunQuery(string sql, params object[] parameters)
        {
            return Context.Default.RunQuery(sql, parameters);
        }

        public T RunSingleQuery<T>(string sql, params object[] parameters) where T : class, new()
        {
            return Context.Default.RunSingleQuery<T>(sql, parameters);
        }

        public bool TableExists(string tableName)
        {
            return Context.Default.TableExists(tableName);
        }

        /// <summary>
        /// Create a unique serial which starts with current datetime and ends with a random number for an extra 
        /// precaution against duplication
        /// </summary>
        public long GetUniqueId()
        {
            // Format yields month, day, 24-hour hour, minutes, seconds and three fraction digits,
            // e.g. 0315213045120 for 15 March 21:30:45.120. If parsing fails id becomes 0.
            Int64.TryParse(DateTime.Now.ToString("MMddHHmmssfff", CultureInfo.InvariantCulture), out var id);

            // Two more digits hold a random number below 100, from one generator shared by all
            // calls, so it does not overlap the next millisecond's serial.
            id = id * 100 + random.Next(100);

            // For the example above, 315213045120 × 100 + 42 gives 31521304512042, because the
            // leading month zero is lost. Values stay below about 1.3e14, far inside the range of
            // long. The format has no year, so the same serial comes round again each year.
            return id;
        }

        private static readonly Random random = new Random();
    }
}
