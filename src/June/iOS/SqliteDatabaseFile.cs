/*
 * Wraps one SQLite connection to a file under the persistent data folder, opened in the
 * constructor with pooling off and held until Dispose. Every call goes through Run, which rethrows
 * the library's SqliteException as the game's own SqliteException with the same message.
 */
using System;
using System.IO;
using UnityEngine;
using Sql = Microsoft.Data.Sqlite;

namespace June.iOS
{
	/// <summary>
	/// A SQLite database file in the data folder. Errors come out as SqliteException.
	/// </summary>
	public class SqliteDatabase : IDisposable
	{
		private Sql.SqliteConnection m_Connection;

		public SqliteDatabase(string fileName)
		{
			Run(() =>
			{
				// With pooling off, Dispose closes the file instead of keeping the connection in a
				// pool.
				m_Connection = new Sql.SqliteConnection(new Sql.SqliteConnectionStringBuilder { DataSource = Path.Combine(Application.persistentDataPath, fileName), Pooling = false }.ToString());
				m_Connection.Open();
				return 0;
			});
		}

		public int ExecuteNonQuery(string query)
		{
			return Run(() =>
			{
				using (Sql.SqliteCommand command = new Sql.SqliteCommand(query, m_Connection))
				{
					return command.ExecuteNonQuery();
				}
			});
		}

		/// <summary>
		/// The rows of a query, with the column names; SQL NULL reads as null.
		/// </summary>
		public DataTable ExecuteQuery(string query)
		{
			return Run(() =>
			{
				DataTable table = new DataTable();
				using (Sql.SqliteCommand command = new Sql.SqliteCommand(query, m_Connection))
				using (Sql.SqliteDataReader reader = command.ExecuteReader())
				{
					// Columns are added before any row is read, so a query that returns no rows
					// still gives its column names.
					for (int i = 0; i < reader.FieldCount; i++)
					{
						table.Columns.Add(reader.GetName(i));
					}
					while (reader.Read())
					{
						object[] values = new object[reader.FieldCount];
						for (int i = 0; i < values.Length; i++)
						{
							values[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
						}
						table.AddRow(values);
					}
				}
				return table;
			});
		}

		public void Dispose()
		{
			if (m_Connection != null)
			{
				m_Connection.Dispose();
				// Clearing the field makes a second Dispose do nothing.
				m_Connection = null;
			}
		}

		private static T Run<T>(Func<T> action)
		{
			try
			{
				return action();
			}
			catch (Sql.SqliteException e)
			{
				throw new SqliteException(e.Message);
			}
		}
	}
}
