// Stand-in for the Jet OLE DB provider (System.Data.OleDb), which Mono does not implement:
// only the members OleDbMgr.OleDBMgr calls. Each call hands on to SQLite through Mono.Data.Sqlite;
// the code's Jet SQL is translated by JetSql, and SQLite's errors surface as OleDbException.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbConnection : IDisposable
	{
		private SqliteConnection _conn;
		// Readers left open by the caller are closed with the connection, as Jet does.
		private readonly List<OleDbDataReader> _readers = new List<OleDbDataReader>();

		public string ConnectionString { get; set; }

		public ConnectionState State
		{
			get { return _conn == null ? ConnectionState.Closed : ConnectionState.Open; }
		}

		/// <summary>
		/// Calling Open again on an open connection opens a second SQLite connection here, whereas
		/// System.Data.OleDb throws InvalidOperationException.
		/// </summary>
		public void Open()
		{
			string path = JetSql.DataSource(ConnectionString);
			// Jet opens only an existing database file; SQLite would create an empty one.
			if (!File.Exists(path)) throw new OleDbException("Could not find file '" + path + "'.", null);
			SqliteConnection conn = new SqliteConnection("Data Source=" + path + ";Version=3;Pooling=False;Default Timeout=10");
			try { conn.Open(); }
			catch (DbException e) { throw new OleDbException(e.Message, e); }
			_conn = conn;
		}

		public void Close()
		{
			foreach (OleDbDataReader reader in _readers.ToArray()) reader.Close();
			if (_conn != null) _conn.Close();
			_conn = null;
		}

		public void Dispose()
		{
			Close();
		}

		public OleDbCommand CreateCommand()
		{
			return new OleDbCommand(null, this);
		}

		public OleDbTransaction BeginTransaction()
		{
			return new OleDbTransaction(this, 0);
		}

		internal SqliteCommand NewCommand(string sql)
		{
			if (_conn == null) throw new InvalidOperationException("The connection is not open.");
			SqliteCommand cmd = _conn.CreateCommand();
			cmd.CommandText = sql;
			return cmd;
		}

		internal void Execute(string sql)
		{
			try { NewCommand(sql).ExecuteNonQuery(); }
			catch (DbException e) { throw new OleDbException(e.Message, e); }
		}

		internal void Track(OleDbDataReader reader, bool open)
		{
			if (open) _readers.Add(reader); else _readers.Remove(reader);
		}
	}

	public sealed class OleDbCommand : IDisposable
	{
		public OleDbCommand(string cmdText) : this(cmdText, null) { }

		public OleDbCommand(string cmdText, OleDbConnection connection)
		{
			CommandText = cmdText;
			Connection = connection;
			CommandType = CommandType.Text;
		}

		public CommandType CommandType { get; set; }
		public OleDbConnection Connection { get; set; }
		public string CommandText { get; set; }
		// SQLite runs every statement of a connection inside its open transaction.
		public OleDbTransaction Transaction { get; set; }

		/// <summary>
		/// Counts are clamped to 0 and summed over the translated statements, so this never returns
		/// the -1 that System.Data.OleDb gives for statements other than INSERT, UPDATE or DELETE.
		/// </summary>
		public int ExecuteNonQuery()
		{
			int count = 0;
			try
			{
				foreach (string sql in JetSql.Translate(CommandText))
					count += Math.Max(0, Connection.NewCommand(sql).ExecuteNonQuery());
			}
			catch (DbException e) { throw new OleDbException(e.Message, e); }
			return count;
		}

		public OleDbDataReader ExecuteReader()
		{
			string[] sql = JetSql.Translate(CommandText);
			try
			{
				for (int i = 0; i < sql.Length - 1; i++) Connection.NewCommand(sql[i]).ExecuteNonQuery();
				return new OleDbDataReader(Connection, Connection.NewCommand(sql[sql.Length - 1]).ExecuteReader());
			}
			catch (DbException e) { throw new OleDbException(e.Message, e); }
		}

		/// <summary>
		/// Dispose does nothing in this stub, while the real OleDbCommand releases its resources.
		/// </summary>
		public void Dispose() { }
	}

	public sealed class OleDbDataReader
	{
		private readonly OleDbConnection _conn;
		private readonly SqliteDataReader _reader;

		internal OleDbDataReader(OleDbConnection conn, SqliteDataReader reader)
		{
			_conn = conn;
			_reader = reader;
			_conn.Track(this, true);
		}

		public bool HasRows { get { return _reader.HasRows; } }
		internal int FieldCount { get { return _reader.FieldCount; } }

		public bool Read()
		{
			try { return _reader.Read(); }
			catch (DbException e) { throw new OleDbException(e.Message, e); }
		}

		public void Close()
		{
			_reader.Close();
			_conn.Track(this, false);
		}

		public bool IsDBNull(int ordinal) { return _reader.IsDBNull(ordinal); }
		public int GetOrdinal(string name) { return _reader.GetOrdinal(name); }
		internal string GetName(int ordinal) { return _reader.GetName(ordinal); }
		// INT gives Int32, DECIMAL Decimal, YESNO Boolean, text String, as from Jet.
		internal Type GetFieldType(int ordinal) { return _reader.GetFieldType(ordinal); }

		internal object GetValue(int ordinal)
		{
			if (_reader.IsDBNull(ordinal)) return DBNull.Value;
			// Decimals are parsed from the stored digits: DateTime ticks need all 18 of them,
			// more than the double that SqliteDataReader.GetValue goes through.
			if (GetFieldType(ordinal) == typeof(decimal)) return _reader.GetDecimal(ordinal);
			return _reader.GetValue(ordinal);
		}

		/// <summary>
		/// These getters convert whatever the column holds, whereas System.Data.OleDb does no
		/// conversion and throws InvalidCastException when the stored type does not match.
		/// </summary>
		public string GetString(int ordinal) { return Convert.ToString(GetValue(ordinal), Globalization.CultureInfo.InvariantCulture); }
		public bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }
		public decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }
		public int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }
		public DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal)); }
	}

	public sealed class OleDbDataAdapter
	{
		public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
		{
			SelectCommand = new OleDbCommand(selectCommandText, selectConnection);
		}

		public OleDbCommand SelectCommand { get; set; }

		public int Fill(DataSet dataSet)
		{
			OleDbDataReader reader = SelectCommand.ExecuteReader();
			try
			{
				DataTable table = dataSet.Tables.Add("Table");
				for (int i = 0; i < reader.FieldCount; i++)
					table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
				while (reader.Read())
				{
					object[] values = new object[reader.FieldCount];
					for (int i = 0; i < values.Length; i++) values[i] = reader.GetValue(i);
					table.Rows.Add(values);
				}
				return table.Rows.Count;
			}
			finally { reader.Close(); }
		}
	}

	public sealed class OleDbTransaction
	{
		private readonly OleDbConnection _conn;
		private readonly int _level;

		// Level 0 is the connection's transaction; a nested one (Begin) is a SQLite savepoint.
		internal OleDbTransaction(OleDbConnection conn, int level)
		{
			_conn = conn;
			_level = level;
			_conn.Execute(level == 0 ? "BEGIN" : "SAVEPOINT jet" + level);
		}

		public OleDbTransaction Begin()
		{
			return new OleDbTransaction(_conn, _level + 1);
		}

		public void Commit()
		{
			_conn.Execute(_level == 0 ? "COMMIT" : "RELEASE jet" + _level);
		}

		public void Rollback()
		{
			if (_level == 0) _conn.Execute("ROLLBACK");
			else { _conn.Execute("ROLLBACK TO jet" + _level); _conn.Execute("RELEASE jet" + _level); }
		}
	}

	public sealed class OleDbException : Runtime.InteropServices.ExternalException
	{
		internal OleDbException(string message, Exception inner) : base(message, inner) { }
	}
}
