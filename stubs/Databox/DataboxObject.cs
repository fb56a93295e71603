// Stand-in for Databox (DataboxObject): a database of tables -> entries -> fields -> typed values, saved to savePath as JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Databox
{
    public class DataboxObject : UnityEngine.ScriptableObject
    {
        public delegate void DataboxEvents();

        /// <summary>One entry: field name -> (value type -> value).</summary>
        [Serializable]
        public class DatabaseEntry
        {
            public Dictionary<string, Dictionary<Type, DataboxType>> data = new Dictionary<string, Dictionary<Type, DataboxType>>();
        }

        /// <summary>File read by LoadDatabase and written by SaveDatabase (used as given, relative to the working directory).</summary>
        public string savePath;
        /// <summary>When set, the file holds the JSON XOR-encoded and Base64-wrapped (see DataboxJson).</summary>
        public bool encryption;
        public bool databaseLoaded;
        /// <summary>Raised after every successful LoadDatabase.</summary>
        public DataboxEvents OnDatabaseLoaded;

        internal Dictionary<string, Dictionary<string, DatabaseEntry>> tables = new Dictionary<string, Dictionary<string, DatabaseEntry>>();

        /// <summary>Replaces the data with the file's. A missing file, or a plain one that is not JSON, leaves the data as is and databaseLoaded false.</summary>
        public void LoadDatabase()
        {
            if (string.IsNullOrEmpty(savePath) || !File.Exists(savePath))
            {
                databaseLoaded = false;
                UnityEngine.Debug.LogWarning("Databox: no save file at " + savePath);
                return;
            }
            databaseLoaded = false;
            var read = DataboxJson.Read(File.ReadAllText(savePath), encryption, savePath);
            if (read == null) return;
            tables = read;
            databaseLoaded = true;
            OnDatabaseLoaded?.Invoke();
        }

        public void SaveDatabase()
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(savePath));
            Directory.CreateDirectory(dir);
            File.WriteAllText(savePath, DataboxJson.Write(tables, encryption));
        }

        public void ClearDatabase() => tables.Clear();

        public void AddDatabaseTable(string table)
        {
            if (!tables.ContainsKey(table)) tables[table] = new Dictionary<string, DatabaseEntry>();
        }

        public void RemoveDatabaseTable(string table) => tables.Remove(table);

        /// <summary>The table's live entries, or null when the table does not exist.</summary>
        public Dictionary<string, DatabaseEntry> GetEntriesFromTable(string table)
            => tables.TryGetValue(table, out var entries) ? entries : null;

        public DatabaseEntry GetEntryFromTable(string table, string entry)
            => GetEntriesFromTable(table) is { } entries && entries.TryGetValue(entry, out var e) ? e : null;

        public Dictionary<string, Dictionary<Type, DataboxType>> GetValuesFromEntry(string table, string entry)
            => GetEntryFromTable(table, entry)?.data;

        public bool EntryExists(string table, string entry) => GetEntryFromTable(table, entry) != null;

        public void RemoveEntry(string table, string entry) => GetEntriesFromTable(table)?.Remove(entry);

        /// <summary>Adds (or replaces) a value, creating the table and entry when missing.</summary>
        public void AddData(string TableName, string EntryName, string DataKey, DataboxType value)
        {
            AddDatabaseTable(TableName);
            if (!tables[TableName].TryGetValue(EntryName, out var e)) tables[TableName][EntryName] = e = new DatabaseEntry();
            if (!e.data.TryGetValue(DataKey, out var values)) e.data[DataKey] = values = new Dictionary<Type, DataboxType>();
            values[value.GetType()] = value;
        }

        public void SetData<T>(string TableName, string EntryName, string DataKey, T value) where T : DataboxType
        {
            var values = GetValuesFromEntry(TableName, EntryName);
            if (values != null && values.TryGetValue(DataKey, out var types)) types.Remove(typeof(T));
            AddData(TableName, EntryName, DataKey, value);
        }

        /// <summary>The stored value itself (changes to it change the database), or null when missing.</summary>
        public T GetData<T>(string TableName, string EntryName, string DataKey) where T : DataboxType
        {
            if (TryGetData(TableName, EntryName, DataKey, out T value)) return value;
            UnityEngine.Debug.LogWarning($"Databox: no {typeof(T).Name} at {TableName}/{EntryName}/{DataKey}");
            return null;
        }

        public bool TryGetData<T>(string TableName, string EntryName, string DataKey, out T value) where T : DataboxType
        {
            value = null;
            var values = GetValuesFromEntry(TableName, EntryName);
            if (values == null || !values.TryGetValue(DataKey, out var types)) return false;
            value = types.TryGetValue(typeof(T), out var v) ? v as T : types.Values.OfType<T>().FirstOrDefault();
            return value != null;
        }

        /// <summary>Copies table/entry deeply into target's same table under newEntry.</summary>
        public void RegisterToDatabase(DataboxObject target, string table, string entry, string newEntry)
            => RegisterToDatabase(target, table, entry, table, newEntry);

        /// <summary>Copies fromTable/entry deeply into target's toTable (created when missing) under newEntry, replacing it.</summary>
        public void RegisterToDatabase(DataboxObject target, string fromTable, string entry, string toTable, string newEntry)
        {
            var source = GetEntryFromTable(fromTable, entry);
            if (source == null)
            {
                UnityEngine.Debug.LogWarning($"Databox: no entry {fromTable}/{entry} to register");
                return;
            }
            target.AddDatabaseTable(toTable);
            var copy = new DatabaseEntry();
            foreach (var field in source.data)
                copy.data[field.Key] = field.Value.ToDictionary(p => p.Key, p => DataboxJson.Clone(p.Value));
            target.tables[toTable][newEntry] = copy;
        }
    }
}
