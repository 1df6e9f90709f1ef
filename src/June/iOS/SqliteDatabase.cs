/*
 * Wraps SQL text and a SqliteDatabase connection, forwarding execution to the connection's
 * ExecuteNonQuery and ExecuteQuery, and declares the SqliteException type.
 */
using System;

namespace June.iOS
{
	public class SqliteException : System.Exception
	{
		public SqliteException(string message) : base(message)
		{
		}
	}

	public class SqliteCommand : IDisposable
	{
		public SqliteDatabase Connection;
		public string CommandText;

		public SqliteCommand()
		{
		}

		public SqliteCommand(string commandText) : this()
		{
			this.CommandText = commandText;
		}

		public SqliteCommand(string commandText, SqliteDatabase connection) : this(commandText)
		{
			this.Connection = connection;
		}

		/// <summary>
		/// Connection must be set before any execute call, because it is used without a null check.
		/// </summary>
		public int ExecuteNonQuery()
		{
			return Connection.ExecuteNonQuery(CommandText);
		}

		public object ExecuteScalar()
		{
			DataTable results = Connection.ExecuteQuery(CommandText);
			// Returns the first column of the first row, looked up by its name; a null or empty
			// result gives null.
			return results != null && results.Rows.Count > 0 && results.Columns.Count > 0 ? results[0][results.Columns[0]] : null;
		}

		public DataTable ExecuteReader()
		{
			return Connection.ExecuteQuery(CommandText);
		}

		public void Dispose()
		{
			CommandText = null;
			// The connection is not owned by this command and is left open for its owner.
			Connection = null;
		}
	}
}
