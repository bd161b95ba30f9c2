// Stand-in for SQL Server, which cannot run here: an ADO.NET provider and an Entity Framework 6
// DbProviderServices that keep the data in a SQLite file through Mono.Data.Sqlite. EF's own SQL
// Server provider writes the SQL; it is rewritten for SQLite before it runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.SqlServer;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqliteProvider
{
    public sealed class SqliteProviderFactory : DbProviderFactory
    {
        public static readonly SqliteProviderFactory Instance = new SqliteProviderFactory();
        public override DbConnection CreateConnection() { return new StoreConnection(); }
        public override DbCommand CreateCommand() { return new StoreCommand(); }
        public override DbParameter CreateParameter() { return new StoreParameter(); }
    }

    public sealed class SqliteProviderServices : DbProviderServices
    {
        public static readonly SqliteProviderServices Instance = new SqliteProviderServices();

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest manifest, DbCommandTree tree)
        {
            DbCommand sql = SqlProviderServices.Instance.CreateCommandDefinition(manifest, tree).CreateCommand();
            var command = new StoreCommand
            {
                CommandText = SqlRewriter.Rewrite(sql.CommandText, tree is DbModificationCommandTree),
                ResultTypes = ResultTypes(tree)
            };
            foreach (DbParameter p in sql.Parameters)
            {
                command.Parameters.Add(new StoreParameter { ParameterName = p.ParameterName, DbType = p.DbType, Value = p.Value });
            }
            return CreateCommandDefinition(command);
        }

        /// <summary>
        /// The token is always "2008" and the connection is never asked, unlike
        /// SqlProviderServices, which reads the server's version to choose the manifest.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection) { return "2008"; }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return SqlProviderServices.Instance.GetProviderManifest(manifestToken);
        }

        /// <summary>CLR types of the result row's columns, so the reader can hand EF what it expects.</summary>
        private static Type[] ResultTypes(DbCommandTree tree)
        {
            TypeUsage type = null;
            var query = tree as DbQueryCommandTree;
            var insert = tree as DbInsertCommandTree;
            var update = tree as DbUpdateCommandTree;
            if (query != null) type = query.Query.ResultType;
            else if (insert != null && insert.Returning != null) type = insert.Returning.ResultType;
            else if (update != null && update.Returning != null) type = update.Returning.ResultType;
            if (type == null) return null;
            var collection = type.EdmType as CollectionType;
            if (collection != null) type = collection.TypeUsage;
            var row = type.EdmType as RowType;
            if (row == null) return null;
            return row.Properties.Select(p => p.TypeUsage.EdmType is PrimitiveType ? ((PrimitiveType)p.TypeUsage.EdmType).ClrEquivalentType : null).ToArray();
        }
    }

    /// <summary>The few changes that turn EF's SQL Server text into SQLite.</summary>
    public static class SqlRewriter
    {
        private static readonly Regex Top = new Regex(@"SELECT\s+(DISTINCT\s+)?TOP\s*\((\d+)\)\s*", RegexOptions.IgnoreCase);

        public static string Rewrite(string sql, bool modification)
        {
            sql = sql.Replace("[dbo].", "");
            sql = Regex.Replace(sql, @"\binsert\s+\[", "INSERT INTO [", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bdelete\s+\[", "DELETE FROM [", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"scope_identity\(\)", "last_insert_rowid()", RegexOptions.IgnoreCase);
            sql = sql.Replace("@@ROWCOUNT", "changes()");
            if (modification)
            {
                sql = new Regex(@"\r?\n(select\s)", RegexOptions.IgnoreCase).Replace(sql, ";\n$1", 1);
            }
            for (Match m = Top.Match(sql); m.Success; m = Top.Match(sql))
            {
                // LIMIT goes where that SELECT ends: at the parenthesis that closes its level.
                int start = m.Index + m.Length, end = start, level = 0;
                for (; end < sql.Length; end++)
                {
                    if (sql[end] == '(') level++;
                    else if (sql[end] == ')' && level-- == 0) break;
                }
                sql = sql.Substring(0, m.Index) + "SELECT " + m.Groups[1].Value + sql.Substring(start, end - start)
                      + " LIMIT " + m.Groups[2].Value + sql.Substring(end);
            }
            return sql;
        }
    }

    public sealed class StoreConnection : DbConnection
    {
        private string _connectionString = "";
        private SqliteConnection _inner;

        internal SqliteConnection Inner { get { return _inner; } }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value ?? ""; }
        }

        /// <summary>
        /// Always "main" whatever the connection string names, and ChangeDatabase below does
        /// nothing, where SqlConnection switches to the named database.
        /// </summary>
        public override string Database { get { return "main"; } }
        public override string DataSource { get { return _inner == null ? null : _inner.DataSource; } }
        public override string ServerVersion { get { return "10.0"; } }
        public override ConnectionState State { get { return _inner == null ? ConnectionState.Closed : ConnectionState.Open; } }
        protected override DbProviderFactory DbProviderFactory { get { return SqliteProviderFactory.Instance; } }

        public override void ChangeDatabase(string databaseName) { }

        /// <summary>
        /// "Data Source" may start with |DataDirectory| (the program's folder); "Schema" names the
        /// script, relative to that folder, that creates a database file that does not exist yet.
        /// </summary>
        public override void Open()
        {
            // Opening a connection that is already open returns quietly here, where SqlConnection
            // throws InvalidOperationException.
            if (_inner != null) return;
            var builder = new DbConnectionStringBuilder { ConnectionString = _connectionString };
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string file = Convert.ToString(builder["Data Source"]).Replace("|DataDirectory|", baseDir + Path.DirectorySeparatorChar);
            string schema = builder.ContainsKey("Schema") ? Path.Combine(baseDir, Convert.ToString(builder["Schema"])) : null;
            builder.Remove("Schema");
            builder["Data Source"] = file;
            bool create = !File.Exists(file);
            _inner = new SqliteConnection(builder.ConnectionString);
            _inner.Open();
            if (create && schema != null) Execute(File.ReadAllText(schema));
            Execute("PRAGMA foreign_keys = ON");
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        private void Execute(string sql)
        {
            using (var command = _inner.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        public override void Close()
        {
            if (_inner == null) return;
            _inner.Dispose();
            _inner = null;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // The requested isolation level is ignored and the parameterless BeginTransaction is
            // used, while IsolationLevel on the result always reports Serializable; SqlConnection
            // honours the level asked for.
            return new StoreTransaction(this, _inner.BeginTransaction());
        }

        protected override DbCommand CreateDbCommand() { return new StoreCommand { Connection = this }; }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }

    public sealed class StoreTransaction : DbTransaction
    {
        private readonly StoreConnection _connection;
        internal readonly SqliteTransaction Inner;

        internal StoreTransaction(StoreConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection { get { return _connection; } }
        public override IsolationLevel IsolationLevel { get { return IsolationLevel.Serializable; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class StoreCommand : DbCommand, ICloneable
    {
        private readonly StoreParameterCollection _parameters = new StoreParameterCollection();

        /// <summary>CLR types of the result columns, when EF made the command; null otherwise.</summary>
        internal Type[] ResultTypes { get; set; }

        public override string CommandText { get; set; }
        /// <summary>
        /// CommandTimeout is kept but never passed on to the SQLite command built below, unlike
        /// SqlCommand, which enforces it.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return _parameters; } }

        /// <summary>
        /// Cancel and Prepare do nothing here, where SqlCommand can stop a running command and
        /// prepare the statement on the server.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new StoreParameter(); }

        /// <summary>
        /// Parameters keep EF's names (EF sets some values by those names after the command is
        /// made) and are bound as @name, by value: dates as ISO text, decimals as reals.
        /// </summary>
        private SqliteCommand Build()
        {
            var command = ((StoreConnection)DbConnection).Inner.CreateCommand();
            command.CommandText = CommandText;
            if (DbTransaction != null) command.Transaction = ((StoreTransaction)DbTransaction).Inner;
            foreach (StoreParameter p in _parameters)
            {
                object value = p.Value ?? DBNull.Value;
                if (value is DateTime) value = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                else if (value is decimal) value = (double)(decimal)value;
                else if (value is bool) value = (bool)value ? 1 : 0;
                // Direction is ignored: every parameter is bound as input, and output or
                // return-value parameters are never filled in after execution, unlike SqlCommand.
                command.Parameters.Add(new SqliteParameter(p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName, value));
            }
            return command;
        }

        public override int ExecuteNonQuery()
        {
            using (var command = Build()) return command.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            using (var command = Build()) return command.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            // The CommandBehavior argument is ignored, so flags such as CloseConnection or
            // SingleRow have no effect, unlike SqlCommand.
            return new StoreReader(Build().ExecuteReader(), ResultTypes);
        }

        public object Clone()
        {
            var copy = new StoreCommand
            {
                CommandText = CommandText, CommandTimeout = CommandTimeout, CommandType = CommandType,
                ResultTypes = ResultTypes, DbConnection = DbConnection, DbTransaction = DbTransaction
            };
            foreach (StoreParameter p in _parameters)
            {
                copy.Parameters.Add(new StoreParameter { ParameterName = p.ParameterName, DbType = p.DbType, Value = p.Value });
            }
            return copy;
        }
    }

    public sealed class StoreParameter : DbParameter
    {
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        /// <summary>
        /// ResetDbType always sets String here, where SqlParameter goes back to inferring the type
        /// from Value.
        /// </summary>
        public override void ResetDbType() { DbType = DbType.String; }
    }

    public sealed class StoreParameterCollection : DbParameterCollection
    {
        private readonly List<StoreParameter> _list = new List<StoreParameter>();

        public override int Count { get { return _list.Count; } }
        public override object SyncRoot { get { return _list; } }
        public override int Add(object value) { _list.Add((StoreParameter)value); return _list.Count - 1; }
        public override void AddRange(Array values) { foreach (var v in values) Add(v); }
        public override void Clear() { _list.Clear(); }
        public override bool Contains(object value) { return _list.Contains(value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)_list).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return _list.GetEnumerator(); }
        public override int IndexOf(object value) { return _list.IndexOf((StoreParameter)value); }
        public override int IndexOf(string name)
        {
            return _list.FindIndex(p => p.ParameterName.TrimStart('@') == name.TrimStart('@'));
        }
        public override void Insert(int index, object value) { _list.Insert(index, (StoreParameter)value); }
        public override void Remove(object value) { _list.Remove((StoreParameter)value); }
        public override void RemoveAt(int index) { _list.RemoveAt(index); }
        public override void RemoveAt(string name) { _list.RemoveAt(IndexOf(name)); }
        protected override DbParameter GetParameter(int index) { return _list[index]; }
        protected override DbParameter GetParameter(string name) { return _list[IndexOf(name)]; }
        protected override void SetParameter(int index, DbParameter value) { _list[index] = (StoreParameter)value; }
        protected override void SetParameter(string name, DbParameter value) { _list[IndexOf(name)] = (StoreParameter)value; }
    }

    /// <summary>Hands out each value converted to the CLR type that EF expects for its column.</summary>
    public sealed class StoreReader : DbDataReader
    {
        private readonly SqliteDataReader _reader;
        private readonly Type[] _types;

        internal StoreReader(SqliteDataReader reader, Type[] types)
        {
            _reader = reader;
            _types = types;
        }

        public override object GetValue(int ordinal)
        {
            object value = _reader.GetValue(ordinal);
            Type type = _types != null && ordinal < _types.Length ? _types[ordinal] : null;
            if (value == null || value is DBNull) return DBNull.Value;
            if (type == null || type.IsInstanceOfType(value)) return value;
            if (type == typeof(DateTime)) return value is string ? DateTime.Parse((string)value, CultureInfo.InvariantCulture) : Convert.ToDateTime(value);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public override int FieldCount { get { return _reader.FieldCount; } }
        public override bool HasRows { get { return _reader.HasRows; } }
        public override bool IsClosed { get { return _reader.IsClosed; } }
        public override int RecordsAffected { get { return _reader.RecordsAffected; } }
        public override int Depth { get { return 0; } }
        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override bool Read() { return _reader.Read(); }
        public override bool NextResult() { return _reader.NextResult(); }
        public override void Close() { _reader.Close(); }
        public override string GetName(int ordinal) { return _reader.GetName(ordinal); }
        public override int GetOrdinal(string name) { return _reader.GetOrdinal(name); }
        public override string GetDataTypeName(int ordinal) { return _reader.GetDataTypeName(ordinal); }
        public override Type GetFieldType(int ordinal)
        {
            return _types != null && ordinal < _types.Length && _types[ordinal] != null ? _types[ordinal] : _reader.GetFieldType(ordinal);
        }
        public override bool IsDBNull(int ordinal) { return GetValue(ordinal) is DBNull; }
        public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }
        public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }
        public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal)); }
        public override DateTime GetDateTime(int ordinal) { return (DateTime)GetValue(ordinal); }
        public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }
        public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal)); }
        public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal)); }
        public override Guid GetGuid(int ordinal) { return (Guid)GetValue(ordinal); }
        public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal)); }
        public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }
        public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal)); }
        public override string GetString(int ordinal) { return Convert.ToString(GetValue(ordinal), CultureInfo.InvariantCulture); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            return _reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            return _reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        }
        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _reader.Dispose();
            base.Dispose(disposing);
        }
    }
}
