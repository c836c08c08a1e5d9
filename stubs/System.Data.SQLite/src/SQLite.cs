// Stands in for System.Data.SQLite: SQLiteConnection, SQLiteCommand and SQLiteParameter as the
// EDS cache of Eds uses them (through IDbConnection/IDbCommand), each handing on to the
// matching class of Mono.Data.Sqlite. The legacy connection string keys (New=, Compress=,
// UTF8Encoding=, Synchronous=) are passed through as they are.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
	/// <summary>A connection to an SQLite database file.</summary>
	public class SQLiteConnection : DbConnection
	{
		internal readonly SqliteConnection inner;

		/// <summary>
		/// Only a parameterless constructor is offered here, while System.Data.SQLite's
		/// SQLiteConnection also has one that takes the connection string.
		/// </summary>
		public SQLiteConnection()
		{
			inner = new SqliteConnection();
		}

		public override string ConnectionString
		{
			get { return inner.ConnectionString; }
			set { inner.ConnectionString = value; }
		}

		public override string Database { get { return inner.Database; } }
		public override string DataSource { get { return inner.DataSource; } }
		public override string ServerVersion { get { return inner.ServerVersion; } }
		public override ConnectionState State { get { return inner.State; } }

		public override void Open()
		{
			inner.Open();
		}

		public override void Close()
		{
			inner.Close();
		}

		public override void ChangeDatabase(string databaseName)
		{
			inner.ChangeDatabase(databaseName);
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			// The transaction handed back is Mono.Data.Sqlite's SqliteTransaction, where
			// System.Data.SQLite gives its own SQLiteTransaction.
			return inner.BeginTransaction(isolationLevel);
		}

		protected override DbCommand CreateDbCommand()
		{
			return new SQLiteCommand(this);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				inner.Dispose();
			base.Dispose(disposing);
		}
	}

	/// <summary>An SQL statement on a connection; parameters are bound by name (@x) or position (?).</summary>
	public class SQLiteCommand : DbCommand
	{
		internal readonly SqliteCommand inner;
		SQLiteConnection connection;
		readonly SQLiteParameterCollection parameters;

		/// <summary>
		/// This constructor is internal, so commands come only from a connection;
		/// System.Data.SQLite's SQLiteCommand has public constructors, including one with no
		/// connection.
		/// </summary>
		internal SQLiteCommand(SQLiteConnection connection)
		{
			this.connection = connection;
			inner = connection.inner.CreateCommand();
			parameters = new SQLiteParameterCollection(inner.Parameters);
		}

		public new SQLiteParameter CreateParameter()
		{
			return new SQLiteParameter();
		}

		protected override DbParameter CreateDbParameter()
		{
			return CreateParameter();
		}

		public override string CommandText
		{
			get { return inner.CommandText; }
			set { inner.CommandText = value; }
		}

		public override int CommandTimeout
		{
			get { return inner.CommandTimeout; }
			set { inner.CommandTimeout = value; }
		}

		public override CommandType CommandType
		{
			get { return inner.CommandType; }
			set { inner.CommandType = value; }
		}

		public override bool DesignTimeVisible
		{
			get { return inner.DesignTimeVisible; }
			set { inner.DesignTimeVisible = value; }
		}

		public override UpdateRowSource UpdatedRowSource
		{
			get { return inner.UpdatedRowSource; }
			set { inner.UpdatedRowSource = value; }
		}

		protected override DbConnection DbConnection
		{
			get { return connection; }
			set
			{
				connection = (SQLiteConnection)value;
				inner.Connection = connection == null ? null : connection.inner;
			}
		}

		protected override DbParameterCollection DbParameterCollection
		{
			get { return parameters; }
		}

		protected override DbTransaction DbTransaction
		{
			get { return inner.Transaction; }
			set { inner.Transaction = (SqliteTransaction)value; }
		}

		public override void Cancel()
		{
			inner.Cancel();
		}

		public override void Prepare()
		{
			inner.Prepare();
		}

		public override int ExecuteNonQuery()
		{
			return inner.ExecuteNonQuery();
		}

		public override object ExecuteScalar()
		{
			return inner.ExecuteScalar();
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			// The reader is Mono.Data.Sqlite's SqliteDataReader rather than the SQLiteDataReader
			// that System.Data.SQLite returns.
			return inner.ExecuteReader(behavior);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				inner.Dispose();
			base.Dispose(disposing);
		}
	}

	/// <summary>A value bound to a command; without a name it binds by position.</summary>
	public class SQLiteParameter : DbParameter
	{
		internal readonly SqliteParameter inner;

		public SQLiteParameter()
		{
			inner = new SqliteParameter();
		}

		/// <summary>
		/// Only this and the parameterless constructor exist, while System.Data.SQLite's
		/// SQLiteParameter has more, such as one taking a name and a value.
		/// </summary>
		public SQLiteParameter(string parameterName, DbType dbType)
		{
			inner = new SqliteParameter(parameterName, dbType);
		}

		public override DbType DbType
		{
			get { return inner.DbType; }
			set { inner.DbType = value; }
		}

		public override ParameterDirection Direction
		{
			get { return inner.Direction; }
			set { inner.Direction = value; }
		}

		public override bool IsNullable
		{
			get { return inner.IsNullable; }
			set { inner.IsNullable = value; }
		}

		public override string ParameterName
		{
			get { return inner.ParameterName; }
			set { inner.ParameterName = value; }
		}

		public override int Size
		{
			get { return inner.Size; }
			set { inner.Size = value; }
		}

		public override string SourceColumn
		{
			get { return inner.SourceColumn; }
			set { inner.SourceColumn = value; }
		}

		public override bool SourceColumnNullMapping
		{
			get { return inner.SourceColumnNullMapping; }
			set { inner.SourceColumnNullMapping = value; }
		}

		public override object Value
		{
			get { return inner.Value; }
			set { inner.Value = value; }
		}

		public override void ResetDbType()
		{
			inner.ResetDbType();
		}
	}

	/// <summary>The parameters of an SQLiteCommand, kept in step with those of the Mono command.</summary>
	internal class SQLiteParameterCollection : DbParameterCollection
	{
		/// <summary>
		/// The collection is internal and seen from outside only as a DbParameterCollection, so
		/// there is no AddWithValue as on System.Data.SQLite's public SQLiteParameterCollection.
		/// </summary>
		readonly SqliteParameterCollection inner;
		readonly List<SQLiteParameter> list = new List<SQLiteParameter>();

		internal SQLiteParameterCollection(SqliteParameterCollection inner)
		{
			this.inner = inner;
		}

		public override int Count { get { return list.Count; } }
		public override object SyncRoot { get { return ((ICollection)list).SyncRoot; } }

		public override int Add(object value)
		{
			SQLiteParameter p = (SQLiteParameter)value;
			inner.Add(p.inner);
			list.Add(p);
			return list.Count - 1;
		}

		public override void AddRange(Array values)
		{
			foreach (object v in values)
				Add(v);
		}

		public override void Clear()
		{
			inner.Clear();
			list.Clear();
		}

		public override bool Contains(object value) { return list.Contains((SQLiteParameter)value); }
		public override bool Contains(string value) { return IndexOf(value) != -1; }
		public override void CopyTo(Array array, int index) { ((ICollection)list).CopyTo(array, index); }
		public override IEnumerator GetEnumerator() { return list.GetEnumerator(); }
		public override int IndexOf(object value) { return list.IndexOf((SQLiteParameter)value); }

		public override int IndexOf(string parameterName)
		{
			return list.FindIndex(p => p.ParameterName == parameterName);
		}

		public override void Insert(int index, object value)
		{
			SQLiteParameter p = (SQLiteParameter)value;
			inner.Insert(index, p.inner);
			list.Insert(index, p);
		}

		public override void Remove(object value)
		{
			RemoveAt(IndexOf(value));
		}

		public override void RemoveAt(int index)
		{
			inner.RemoveAt(index);
			list.RemoveAt(index);
		}

		public override void RemoveAt(string parameterName)
		{
			RemoveAt(IndexOf(parameterName));
		}

		protected override DbParameter GetParameter(int index) { return list[index]; }
		protected override DbParameter GetParameter(string parameterName) { return list[IndexOf(parameterName)]; }

		protected override void SetParameter(int index, DbParameter value)
		{
			SQLiteParameter p = (SQLiteParameter)value;
			inner[index] = p.inner;
			list[index] = p;
		}

		protected override void SetParameter(string parameterName, DbParameter value)
		{
			SetParameter(IndexOf(parameterName), value);
		}
	}
}
