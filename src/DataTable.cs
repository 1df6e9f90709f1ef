/*
 * Holds column names and rows of values; AddRow(object[]) builds a DataRow that shares this
 * table's Columns list, so later changes to Columns alter existing rows' name lookups.
 */
using System;
using System.Collections.Generic;

public class DataTable : IDisposable
{
	public DataTable()
	{
		this.Columns = new List<string>();
		this.Rows = new List<DataRow>();
	}

	public List<string> Columns { get; set; }
	public List<DataRow> Rows { get; set; }

	public DataRow this[int row]
	{
		get
		{
			return this.Rows[row];
		}
	}

	public void AddRow(object[] values)
	{
		// Every value needs a column, so value i is stored at index i and matches Columns[i].
		if (values.Length != this.Columns.Count)
			throw new IndexOutOfRangeException("The number of values in the row must match the number of column");

		DataRow row = new DataRow(this.Columns);

		for(int index = 0; index < values.Length; index++){
			row[index] = values[index];
		}

		this.AddRow(row);
	}

	public void AddRow(DataRow row)
	{
		this.Rows.Add(row);
	}

	public void Dispose()
	{
		this.Columns.Clear();
		this.Rows.Clear();
	}
}
