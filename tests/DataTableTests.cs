/*
 * These tests check that DataRow values are read by index or column name, that unknown positions
 * read as null, that rows share the table's Columns list, that AddRow needs exactly one value per
 * column, and that Dispose empties both rows and columns.
 */
using System;
using System.Collections.Generic;
using Xunit;

public class DataTableTests
{
	static DataTable Table()
	{
		var t = new DataTable();
		t.Columns.AddRange(new[] { "id", "name" });
		t.AddRow(new object[] { 1, "one" });
		t.AddRow(new object[] { 2, "two" });
		return t;
	}

	[Fact]
	public void RowsAndValuesAreFoundByIndexAndName()
	{
		DataTable t = Table();
		Assert.Equal(2, t.Rows.Count);
		Assert.Equal(2, t[1][0]);
		Assert.Equal("one", t[0]["name"]);
		// Reading past the columns gives null, and writing there succeeds. Writing an unknown name
		// throws.
		Assert.Null(t[0][5]);
		Assert.Null(t[0]["missing"]);
		t[0]["name"] = "uno";
		t[0][5] = "extra";
		Assert.Equal("uno", t[0][1]);
		Assert.Equal("extra", t[0][5]);
		Assert.Throws<ApplicationException>(() => t[0]["missing"] = 3);
	}

	[Fact]
	public void RowsShareTheTablesColumns()
	{
		DataTable t = Table();
		t.Columns.Reverse();
		// Reversing the shared Columns makes "name" resolve to index 0, which holds 1.
		Assert.Equal(1, t[0]["name"]);
	}

	[Fact]
	public void ValueCountMustMatchTheColumns()
	{
		DataTable t = Table();
		Assert.Throws<IndexOutOfRangeException>(() => t.AddRow(new object[] { 3 }));
		Assert.Throws<IndexOutOfRangeException>(() => t.AddRow(new object[] { 3, "three", "x" }));
		t.AddRow(new DataRow(t.Columns));
		Assert.Equal(3, t.Rows.Count);
		t.Dispose();
		Assert.Empty(t.Rows);
		Assert.Empty(t.Columns);
	}
}
