/*
 * Wraps SQLite access behind named database contexts. SetDB binds a path to a name, which is
 * "_DEFAULT_" unless one is given. Queries run SQL with positional parameters and return typed
 * rows, generic records or a scalar.
 */
using SQLite;

namespace DrareVia.Core.Contracts.Persistence
{
    using DrareVia.Core.Persistence;
    public interface IDSPersistence
    {
        DSDatabaseContext Context { get; }
        void SetDB(string dbPath, string contextName = "_DEFAULT_");
        bool HasDB(string contextName);
        int ExecuteNonQuery(string sql, params object[] parameters);
        T GetScalar<T>(string sql, params object[] parameters);
        T[] RunQuery<T>(string sql, params object[] parameters) where T : class, new();
        DSGenericRecordList RunQuery(string sql, params object[] parameters);
        T RunSingleQuery<T>(string sql, params object[] parameters) where T : class, new();
        bool TableExists(string tableName);
        long GetUniqueId();
    }
}
