/*
 * Stores a row's values keyed by column index and looks them up by name through the column list it
 * shares with its table.
 */
using System;
using System.Collections.Generic;

public class DataRow : Dictionary<int, object>
{
	private List<string> _Columns;

	public DataRow(List<string> columns)
	{
		this._Columns = columns;
	}

	public new object this[int column]
	{
		get
		{
			if (this.ContainsKey(column))
				return base[column];
			return null;
		}
		set
		{
			if (ContainsKey(column))
				base[column] = value;
			else
				this.Add(column, value);
		}
	}

	public object this[string column]
	{
		get
		{
			// A name maps to the index of its first match in the column list; unknown names read
			// as null but throw when written.
			if (this._Columns.Contains(column))
				return this[this._Columns.IndexOf(column)];

			return null;
		}
		set
		{
			if (this._Columns.Contains(column))
				this[this._Columns.IndexOf(column)] = value;
			else
				throw new ApplicationException("Column name not found - " + column);
		}
	}
}
