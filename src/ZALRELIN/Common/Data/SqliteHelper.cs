using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using ZALRELIN.Serialization;

namespace ZALRELIN.Common.Data
{
    /// <summary>
    /// Called for each record that ExecuteDataReader has filled from a row, before it is handed on.
    /// </summary>
    public delegate void DeserializationCallback<T>(T item);

    /// <summary>
    /// One SQLite database file. The connection opens on first use and stays open until Close,
    /// DisConnect or Dispose, so that lazy readers and a caller's transaction keep working across
    /// calls. Records are filled from the result columns named as their public fields.
    /// </summary>
    public class SqliteHelper : IDisposable
    {
        static readonly object syncRoot = new object();

        readonly string dbPath;
        readonly SQLiteDateFormats dateFormat;
        readonly DateTimeKind dateTimeKind;
        readonly SQLiteConnection connection;
        readonly Dictionary<string, DataTableSerializer> serializers = new Dictionary<string, DataTableSerializer>();

        public SqliteHelper(string path)
            : this(path, SQLiteDateFormats.Default, DateTimeKind.Unspecified, SQLiteJournalModeEnum.Default, SQLiteConnectionFlags.Default)
        {
        }

        public SqliteHelper(string path, SQLiteConnectionFlags flags)
            : this(path, SQLiteDateFormats.Default, DateTimeKind.Unspecified, SQLiteJournalModeEnum.Default, flags)
        {
        }

        public SqliteHelper(string path, SQLiteDateFormats dateFormat, DateTimeKind dateTimeKind)
            : this(path, dateFormat, dateTimeKind, SQLiteJournalModeEnum.Default, SQLiteConnectionFlags.Default)
        {
        }

        public SqliteHelper(string path, SQLiteDateFormats dateFormat, DateTimeKind dateTimeKind, SQLiteJournalModeEnum journalMode, SQLiteConnectionFlags flags)
        {
            this.dbPath = path;
            this.dateFormat = dateFormat;
            this.dateTimeKind = dateTimeKind;
            var builder = new SQLiteConnectionStringBuilder();
            builder.DataSource = path;
            builder.DateTimeFormat = dateFormat;
            builder.DateTimeKind = dateTimeKind;
            builder.JournalMode = journalMode;
            builder.Flags = flags;
            builder.Pooling = false;
            this.connection = new SQLiteConnection(builder.ToString());
        }

        /// <summary>
        /// Held while registering the functions that the schemas' triggers call.
        /// </summary>
        public static object SyncRoot
        {
            get { return syncRoot; }
        }

        public SQLiteConnection Connection
        {
            get { return this.connection; }
        }

        /// <summary>
        /// Whether the database file exists (asking does not create it).
        /// </summary>
        public bool DataBaseExists
        {
            get { return File.Exists(this.dbPath); }
        }

        public void Open()
        {
            if (this.connection.State != ConnectionState.Open)
            {
                this.connection.Open();
                // The stores' SQL quotes some strings with double quotes ("unixepoch"), which the
                // phone's SQLite takes as strings; this SQLite is built to refuse them unless asked.
                this.connection.SetConfigurationOption(SQLiteConfigDbOpsEnum.SQLITE_DBCONFIG_DQS_DML, true);
                this.connection.SetConfigurationOption(SQLiteConfigDbOpsEnum.SQLITE_DBCONFIG_DQS_DDL, true);
            }
        }

        public void Close()
        {
            this.connection.Close();
        }

        /// <summary>
        /// Closes the connection and releases the file, so that it can be deleted; the next call
        /// opens it again.
        /// </summary>
        public void DisConnect()
        {
            SQLiteConnection.ClearPool(this.connection);
            this.connection.Close();
        }

        public void Dispose()
        {
            this.connection.Close();
            this.connection.Dispose();
        }

        public long GetLastInsertRowId()
        {
            return this.connection.LastInsertRowId;
        }

        public bool TableExists(string tableName)
        {
            return ExecuteIntScalar("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = @name", new SQLiteParameter("@name", tableName)) > 0;
        }

        SQLiteCommand CreateCommand(string sql, SQLiteParameter[] parameters)
        {
            Open();
            var cmd = new SQLiteCommand(sql, this.connection);
            if (parameters != null)
            {
                foreach (var p in parameters)
                {
                    if (p != null)
                        cmd.Parameters.Add(p);
                }
            }
            return cmd;
        }

        /// <summary>
        /// Runs sql (one statement or several) and gives the number of rows changed.
        /// </summary>
        public int ExecuteNonQuery(string sql, params SQLiteParameter[] parameters)
        {
            using (var cmd = CreateCommand(sql, parameters))
            {
                try
                {
                    return cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd.Parameters.Clear();
                }
            }
        }

        /// <summary>
        /// Runs each statement in turn with the same parameters and gives the rows changed in all.
        /// </summary>
        public int ExecuteNonQuery(string[] sqls, params SQLiteParameter[] parameters)
        {
            int count = 0;
            foreach (string sql in sqls)
            {
                count += ExecuteNonQuery(sql, parameters);
            }
            return count;
        }

        /// <summary>
        /// The first column of the first row; null where there is no row or the value is NULL.
        /// </summary>
        public object ExecuteScalar(string sql, params SQLiteParameter[] parameters)
        {
            using (var cmd = CreateCommand(sql, parameters))
            {
                try
                {
                    object value = cmd.ExecuteScalar();
                    return value is DBNull ? null : value;
                }
                finally
                {
                    cmd.Parameters.Clear();
                }
            }
        }

        /// <summary>
        /// The scalar as int; 0 where there is none.
        /// </summary>
        public int ExecuteIntScalar(string sql, params SQLiteParameter[] parameters)
        {
            return (int)ConvertValue(ExecuteScalar(sql, parameters), typeof(int));
        }

        public long ExecuteInt64Scalar(string sql, params SQLiteParameter[] parameters)
        {
            return (long)ConvertValue(ExecuteScalar(sql, parameters), typeof(long));
        }

        public string ExecuteStringScalar(string sql, params SQLiteParameter[] parameters)
        {
            return (string)ConvertValue(ExecuteScalar(sql, parameters), typeof(string));
        }

        /// <summary>
        /// The caller reads and disposes the reader.
        /// </summary>
        public SQLiteDataReader ExecuteReader(string sql, params SQLiteParameter[] parameters)
        {
            using (var cmd = CreateCommand(sql, parameters))
            {
                return cmd.ExecuteReader();
            }
        }

        public DataTable ExecuteDataTable(string sql, params SQLiteParameter[] parameters)
        {
            var table = new DataTable();
            using (var reader = ExecuteReader(sql, parameters))
            {
                table.Load(reader);
            }
            return table;
        }

        /// <summary>
        /// The first column of every row.
        /// </summary>
        public List<T> ExecuteList<T>(string sql, params SQLiteParameter[] parameters)
        {
            var list = new List<T>();
            using (var reader = ExecuteReader(sql, parameters))
            {
                while (reader.Read())
                {
                    list.Add((T)ConvertValue(reader.GetValue(0), typeof(T)));
                }
            }
            return list;
        }

        public List<int> ExecuteIntList(string sql, params SQLiteParameter[] parameters)
        {
            return ExecuteList<int>(sql, parameters);
        }

        public List<string> ExecuteStringList(string sql, params SQLiteParameter[] parameters)
        {
            return ExecuteList<string>(sql, parameters);
        }

        /// <summary>
        /// One record per row, read lazily: the query runs when the enumeration starts, and the
        /// reader stays open until it ends or is disposed.
        /// </summary>
        public DataReader<T> ExecuteDataReader<T>(string sql, params SQLiteParameter[] parameters) where T : new()
        {
            return new DataReader<T>(this, null, sql, parameters);
        }

        /// <summary>
        /// As ExecuteDataReader, calling callback with each record once it is filled.
        /// </summary>
        public DataReader<T> ExecuteDataReader<T>(DeserializationCallback<T> callback, string sql, params SQLiteParameter[] parameters) where T : new()
        {
            return new DataReader<T>(this, callback, sql, parameters);
        }

        /// <summary>
        /// The record of the first row, or null (default) where there is none.
        /// </summary>
        public T ExecuteDataItem<T>(string sql, params SQLiteParameter[] parameters) where T : new()
        {
            using (var reader = ExecuteDataReader<T>(sql, parameters))
            {
                foreach (T item in reader)
                    return item;
            }
            return default(T);
        }

        /// <summary>
        /// The first row's record T1 handed with a new T2 to parser; T2 is given, or null where
        /// there is no row.
        /// </summary>
        public T2 ExecuteDataItem<T1, T2>(Action<T1, T2> parser, string sql, params SQLiteParameter[] parameters) where T1 : new() where T2 : new()
        {
            foreach (T2 item in ExecuteDataParser<T1, T2>(parser, sql, parameters))
                return item;
            return default(T2);
        }

        public List<T> ExecuteDataList<T>(string sql, params SQLiteParameter[] parameters) where T : new()
        {
            using (var reader = ExecuteDataReader<T>(sql, parameters))
            {
                return new List<T>(reader);
            }
        }

        /// <summary>
        /// Lazily, for each row: fills a T1, hands it with a new T2 to parser and yields the T2.
        /// </summary>
        public IEnumerable<T2> ExecuteDataParser<T1, T2>(Action<T1, T2> parser, string sql, params SQLiteParameter[] parameters) where T1 : new() where T2 : new()
        {
            using (var reader = ExecuteDataReader<T1>(sql, parameters))
            {
                foreach (T1 item in reader)
                {
                    T2 result = new T2();
                    parser(item, result);
                    yield return result;
                }
            }
        }

        /// <summary>
        /// The adapter, table and serializer that write records of objType into tableName. The
        /// table holds the columns the record's fields name, plus the key, so that an insert
        /// leaves the other columns to their defaults and an update or delete finds the row by its
        /// key alone. The table is emptied on each call.
        /// </summary>
        public DataTableSerializer GetSerializer(string tableName, Type objType)
        {
            string key = tableName + "|" + (objType == null ? string.Empty : objType.AssemblyQualifiedName);
            DataTableSerializer ts;
            if (!this.serializers.TryGetValue(key, out ts))
            {
                var fields = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (objType != null)
                {
                    foreach (FieldInfo field in objType.GetFields(BindingFlags.Public | BindingFlags.Instance))
                        fields.Add(field.Name);
                }
                var columns = new List<string>();
                using (var reader = ExecuteReader("PRAGMA table_info(" + QuoteName(tableName) + ")"))
                {
                    while (reader.Read())
                    {
                        string name = reader.GetString(1);
                        bool isKey = Convert.ToInt64(reader.GetValue(5)) > 0;
                        if (objType == null || isKey || fields.Contains(name))
                            columns.Add(QuoteName(name));
                    }
                }
                string select = "SELECT " + (columns.Count > 0 ? string.Join(", ", columns.ToArray()) : "*") + " FROM " + QuoteName(tableName);
                var adapter = new SQLiteDataAdapter(select, this.connection);
                var builder = new SQLiteCommandBuilder(adapter);
                builder.ConflictOption = ConflictOption.OverwriteChanges;
                var table = new DataTable(tableName);
                adapter.FillSchema(table, SchemaType.Source);
                // SqliteHelperHelper adds the row before it fills it: the table checks nothing.
                table.PrimaryKey = null;
                table.Constraints.Clear();
                foreach (DataColumn column in table.Columns)
                {
                    column.ReadOnly = false;
                    column.AutoIncrement = false;
                    column.AllowDBNull = true;
                }
                ts = new DataTableSerializer(adapter, builder, new DataSerializer(table, objType));
                this.serializers.Add(key, ts);
            }
            ts.Table.Clear();
            return ts;
        }

        /// <summary>
        /// A number read into a DateTime field, by the connection's date format: ticks, a Julian
        /// day, or else seconds since 1970.
        /// </summary>
        DateTime ToDateTime(object value)
        {
            if (this.dateFormat == SQLiteDateFormats.Ticks)
                return new DateTime(Convert.ToInt64(value, CultureInfo.InvariantCulture), this.dateTimeKind);
            if (this.dateFormat == SQLiteDateFormats.JulianDay)
                return SQLiteConvert.ToDateTime(Convert.ToDouble(value, CultureInfo.InvariantCulture), this.dateTimeKind);
            DateTime utc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            return this.dateTimeKind == DateTimeKind.Local ? utc.ToLocalTime() : DateTime.SpecifyKind(utc, this.dateTimeKind);
        }

        static string QuoteName(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// value as type: NULL as the type's default, numbers, text and blobs converted between
        /// each other, enums from their numbers.
        /// </summary>
        internal static object ConvertValue(object value, Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
                return type.IsValueType && t == type ? Activator.CreateInstance(type) : null;
            if (t == typeof(object) || t.IsInstanceOfType(value))
                return value;
            if (t.IsEnum)
            {
                if (value is string)
                    return Enum.Parse(t, (string)value, true);
                return Enum.ToObject(t, Convert.ChangeType(value, Enum.GetUnderlyingType(t), CultureInfo.InvariantCulture));
            }
            if (t == typeof(string))
            {
                byte[] bytes = value as byte[];
                if (bytes != null)
                    return Encoding.UTF8.GetString(bytes);
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (t == typeof(byte[]) && value is string)
                return Encoding.UTF8.GetBytes((string)value);
            if (t == typeof(Guid))
                return value is byte[] ? new Guid((byte[])value) : new Guid(value.ToString());
            if (t == typeof(bool) && value is string)
            {
                bool b;
                if (bool.TryParse((string)value, out b))
                    return b;
                return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
            }
            return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The records of one query, filled each from its row by field name. Enumerating runs the
        /// query; disposing closes a reader still open.
        /// </summary>
        public class DataReader<T> : IEnumerable<T>, IDisposable where T : new()
        {
            readonly SqliteHelper helper;
            readonly DeserializationCallback<T> callback;
            readonly string sql;
            readonly SQLiteParameter[] parameters;
            SQLiteDataReader current;

            internal DataReader(SqliteHelper helper, DeserializationCallback<T> callback, string sql, SQLiteParameter[] parameters)
            {
                this.helper = helper;
                this.callback = callback;
                this.sql = sql;
                this.parameters = parameters;
            }

            public IEnumerator<T> GetEnumerator()
            {
                using (var reader = this.helper.ExecuteReader(this.sql, this.parameters))
                {
                    this.current = reader;
                    var fields = new FieldInfo[reader.FieldCount];
                    var all = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance);
                    for (int i = 0; i < fields.Length; i++)
                    {
                        string name = reader.GetName(i);
                        fields[i] = Array.Find(all, f => f.Name == name) ?? Array.Find(all, f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
                    }
                    while (reader.Read())
                    {
                        object item = new T();
                        for (int i = 0; i < fields.Length; i++)
                        {
                            if (fields[i] == null || reader.IsDBNull(i))
                                continue;
                            object value = reader.GetValue(i);
                            Type type = fields[i].FieldType;
                            if ((type == typeof(DateTime) || type == typeof(DateTime?)) && (value is long || value is double))
                                value = this.helper.ToDateTime(value);
                            fields[i].SetValue(item, ConvertValue(value, type));
                        }
                        if (this.callback != null)
                            this.callback((T)item);
                        yield return (T)item;
                    }
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public void Dispose()
            {
                if (this.current != null)
                {
                    if (!this.current.IsClosed)
                        this.current.Close();
                    this.current = null;
                }
            }
        }

        /// <summary>
        /// The adapter whose Update writes Table's changed rows, and the serializer that fills them.
        /// </summary>
        public class DataTableSerializer
        {
            internal DataTableSerializer(SQLiteDataAdapter adapter, SQLiteCommandBuilder builder, DataSerializer serializer)
            {
                this.DataAdapter = adapter;
                this.CommandBuilder = builder;
                this.Serializer = serializer;
            }

            public SQLiteDataAdapter DataAdapter { get; private set; }

            internal SQLiteCommandBuilder CommandBuilder { get; private set; }

            public DataSerializer Serializer { get; private set; }

            public DataTable Table
            {
                get { return this.Serializer.Table; }
            }
        }
    }
}

namespace System.Data.SQLite
{
    using ZALRELIN.Common;

    /// <summary>
    /// Registers the SQLiteFunction classes that the schemas' triggers call.
    /// </summary>
    public static class SQLiteFunctionHelper
    {
        static readonly HashSet<Type> registered = new HashSet<Type>();

        /// <summary>
        /// Registers the function class for the connections opened after it, once per class; a
        /// failure is logged, not thrown.
        /// </summary>
        public static void SafeRegisterFunction(Type type)
        {
            lock (registered)
            {
                if (registered.Contains(type))
                    return;
                try
                {
                    SQLiteFunction.RegisterFunction(type);
                    registered.Add(type);
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("SafeRegisterFunction " + type + " error: ", ex);
                }
            }
        }
    }
}
