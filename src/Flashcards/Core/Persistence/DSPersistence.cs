/*
 * A thin SQLite access layer keyed by named contexts. SetDB stores a file path under a context
 * name in a static dictionary. DSDatabaseContext creates a new DSDatabaseInstance on each access.
 * That instance looks up the path on every call, opens a fresh connection for each operation, and
 * retries failures. The top-level query helpers on DSPersistence always use the default context,
 * so SetDB for that context has to run before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Polly;
using Polly.Retry;
using Flashcards.Core.Utility;

namespace Flashcards.Core.Persistence;

/// <summary>
/// No instance is cached. An unknown context name only fails when an operation runs, at the
/// dictionary lookup in DbPath.
/// </summary>
public class DSDatabaseContext
{
    public DSPersistence.DSDatabaseInstance Default => this[Constants.DbDefaultContext];

    public DSPersistence.DSDatabaseInstance this[string contextName] =>
        new DSPersistence.DSDatabaseInstance(contextName);
}

public class DSPersistence
{
    /// <summary>
    /// Dictionary to store list of Database paths for each context.
    /// - `_DEFAULT_` context always points to MAIN DB.
    /// </summary>
    public static Dictionary<string, string> dbPathHolder = new Dictionary<string, string>();

    /// <summary>
    /// Static, so every DSPersistence object shares this context, just as it shares the static path
    /// dictionary.
    /// </summary>
    private static readonly DSDatabaseContext dbContext =
        new DSDatabaseContext();

    public DSDatabaseContext Context => dbContext;

    /// <summary>
    /// Registering a context again overwrites its path. Later operations pick up the new path
    /// because DbPath is read on every call.
    /// </summary>
    public void SetDB(string dbPath, string contextName = Constants.DbDefaultContext)
    {
        dbPathHolder[contextName] = dbPath;
    }

    /// <summary>
    /// Checks only that a path is registered, not that the file exists.
    /// </summary>
    public bool HasDB(string contextName)
    {
        if (dbPathHolder == null)
            return false;
        return dbPathHolder.Keys.Contains(contextName);
    }

    public int ExecuteNonQuery(string sql, params object[] parameters) =>
        Context.Default.ExecuteNonQuery(sql, parameters);

    public T GetScalar<T>(string sql, params object[] parameters) =>
        Context.Default.GetScalar<T>(sql, parameters);

    public T[] RunQuery<T>(string sql, params object[] parameters) where T : class, new() =>
        Context.Default.RunQuery<T>(sql, parameters);

    public T RunSingleQuery<T>(string sql, params object[] parameters) where T : class, new() =>
        Context.Default.RunSingleQuery<T>(sql, parameters);

    /// <summary>
    /// Builds a 13-digit number from the local month, day, hour, minute, second and millisecond,
    /// then adds a random 0–98. For example, 3 July 14:05:09.123 gives 0703140509123, which parses
    /// to 703140509123. The year is not part of the value.
    /// </summary>
    public long GetUniqueId()
    {
        long dateComponent = 0;
        long.TryParse(DateTime.Now.ToString("MMddHHmmssfff"), out dateComponent);
        return dateComponent + new Random().Next(99);
    }

    public class DSDatabaseInstance
    {
        private readonly string contextName;

        private RetryPolicy policy;

        internal DSDatabaseInstance(string contextName)
        {
            this.contextName = contextName;
            // Any exception triggers a retry. WaitAndRetry(5, …) allows up to six attempts with a
            // fixed 1000 ms pause between them. A failure that persists therefore blocks the
            // caller for about five seconds before the last exception is rethrown.
            policy = Policy.Handle<Exception>()
                .WaitAndRetry(5, attempt => TimeSpan.FromMilliseconds(1000));
        }

        /// <summary>
        /// Throws KeyNotFoundException when SetDB has not registered this context name.
        /// </summary>
        private string DbPath => dbPathHolder[contextName];

        public T Read<T>(object pk) where T : class, new() =>
            policy.Execute(() =>
            {
                // Each call opens and disposes its own connection; the second argument is
                // sqlite-net's storeDateTimeAsTicks flag.
                using (var DB = new SQLiteConnection(DbPath, true))
                    return DB.Find<T>(pk);
            });

        /// <summary>
        /// Inserts a new row or replaces the existing row with the same primary key, returning the
        /// affected row count.
        /// </summary>
        public int Save(object obj) =>
            policy.Execute(() =>
            {
                using (var DB = new SQLiteConnection(DbPath, true))
                    return DB.InsertOrReplace(obj);
            });

        public int Delete(object obj) =>
            policy.Execute(() =>
            {
                using (var DB = new SQLiteConnection(DbPath, true))
                    return DB.Delete(obj);
            });

        public List<T> List<T>() where T : class, new() =>
            policy.Execute(() =>
            {
                using (var DB = new SQLiteConnection(DbPath, true))
                    return DB.Table<T>().ToList();
            });

        public int ExecuteNonQuery(string sql, params object[] parameters) =>
            policy.Execute(() =>
            {
                using (var DB = new SQLiteConnection(DbPath, true))
                    return DB.Execute(sql, parameters);
            });

        public T GetScalar<T>(string sql, params object[] parameters) =>
            policy.Execute(() =>
            {
                using (var DB = new SQLiteConnection(DbPath, true))
                    return DB.ExecuteScalar<T>(sql, parameters);
            });

        /// <summary>
        /// Runs all statements in one transaction, so a failing statement rolls back the whole
        /// batch. The retry policy then reruns the batch from the start.
        /// </summary>
        public void RunBatch(IList<string> sqlQueryBatch) =>
            policy.Execute(() =>
            {
                using (var DB = new SQLiteConnection(DbPath, true))
                {
                    DB.RunInTransaction(() =>
                    {
                        foreach (var sql in sqlQueryBatch)
                        {
                            DB.Execute(sql);
                        }
                    });
                }
            });

        /// <summary>
        /// Parameters bind in order to the ? placeholders in the SQL.
        /// </summary>
        public T[] RunQuery<T>(string sql, params object[] parameters) where T : class, new() =>
            policy.Execute(() =>
            {
                using (var DB = new SQLiteConnection(DbPath, true))
                    return DB.Query<T>(sql, parameters).ToArray();
            });

        public T RunSingleQuery<T>(string sql, params object[] parameters) where T : class, new() =>
            policy.Execute(() =>
            {
                using (var DB = new SQLiteConnection(DbPath, true))
                {
                    var result = DB.Query<T>(sql, parameters);
                    // Returns null when no row matches and ignores any rows after the first.
                    return result.Count <= 0 ? null : result[0];
                }
            });
    }
}
