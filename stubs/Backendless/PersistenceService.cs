// Stand-in for BackendlessAPI.Service.PersistenceService and BackendlessAPI.Data.IDataStore (Backendless .NET SDK): objects saved
// into in-memory tables, one row per save (column names from [SetClientClassMemberName], plus "objectId" and "___class"),
// answered at once through the callback; each save is printed with its table and columns. Stand-in only, for tests:
// Backendless.Data.SavedRows(table) lists a table's rows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BackendlessAPI.Async;
using BackendlessAPI.Data;
using BackendlessAPI.Exception;
using BackendlessAPI.Service;
using Weborb.Service;

namespace BackendlessAPI.Service
{
    public class PersistenceService
    {
        readonly Dictionary<Type, string> tableNames = new Dictionary<Type, string>();
        readonly Dictionary<string, List<Dictionary<string, object>>> tables = new Dictionary<string, List<Dictionary<string, object>>>();
        int lastId;

        public void MapTableToType(string tableName, Type type) => tableNames[type] = tableName;

        public IDataStore<T> Of<T>() => new DataStore<T>(this, tableNames.TryGetValue(typeof(T), out var name) ? name : typeof(T).Name);

        public IReadOnlyList<IReadOnlyDictionary<string, object>> SavedRows(string tableName) =>
            tables.TryGetValue(tableName, out var rows) ? rows : new List<Dictionary<string, object>>();

        // Saves a new row, or replaces the row whose objectId the entity carries; returns that objectId.
        internal string Save(string tableName, object entity)
        {
            var row = new Dictionary<string, object>();
            MemberInfo idMember = null;
            foreach (var m in entity.GetType().GetMembers(BindingFlags.Instance | BindingFlags.Public))
            {
                object value;
                if (m is PropertyInfo p && p.CanRead && p.GetIndexParameters().Length == 0) value = p.GetValue(entity);
                else if (m is FieldInfo f) value = f.GetValue(entity);
                else continue;
                if (m.Name == "objectId") idMember = m;
                row[m.GetCustomAttribute<SetClientClassMemberName>()?.ClientClassMemberName ?? m.Name] = value;
            }
            if (!tables.TryGetValue(tableName, out var rows)) tables[tableName] = rows = new List<Dictionary<string, object>>();
            var id = row.TryGetValue("objectId", out var given) && given is string s && s != "" ? s : null;
            int index = id == null ? -1 : rows.FindIndex(r => (string)r["objectId"] == id);
            // Ids here come from a sequential hex counter set into a fixed pattern; in
            // Backendless, the server assigns each objectId.
            id ??= $"{++lastId:X8}-0000-4000-8000-000000000000";
            row["objectId"] = id;
            // Only objectId and ___class are added here; the Backendless server also fills system
            // columns such as created, updated and ownerId.
            row["___class"] = tableName;
            if (index >= 0) rows[index] = row; else rows.Add(row);
            UnityEngine.Debug.Log($"[Backendless] {tableName} saved: " + string.Join(", ", row.Select(c => $"{c.Key}={c.Value}")));
            if (idMember is PropertyInfo ip && ip.CanWrite) ip.SetValue(entity, id);
            else if (idMember is FieldInfo fi) fi.SetValue(entity, id);
            return id;
        }
    }
}

namespace BackendlessAPI.Data
{
    public interface IDataStore<T>
    {
        void Save(T entity, AsyncCallback<T> responder);
    }

    internal class DataStore<T> : IDataStore<T>
    {
        readonly PersistenceService service;
        readonly string tableName;

        public DataStore(PersistenceService service, string tableName)
        {
            this.service = service;
            this.tableName = tableName;
        }

        public void Save(T entity, AsyncCallback<T> responder)
        {
            if (string.IsNullOrEmpty(Backendless.AppId))
                responder?.ErrorHandler?.Invoke(new BackendlessFault("Application ID is not set. Call Backendless.InitApp first."));
            else if (entity == null)
                responder?.ErrorHandler?.Invoke(new BackendlessFault("Entity cannot be null."));
            else
            {
                service.Save(tableName, entity);
                responder?.ResponseHandler?.Invoke(entity);
            }
        }
    }
}
