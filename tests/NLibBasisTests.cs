/*
 * Tests two library helpers. The first, DataSetFunction, turns a DataTable into CSV lines: a
 * header line, then one line per row. The second, FilePathFunction, lists the files under a
 * folder, including its subfolders, as paths relative to that folder.
 */
using System;
using System.Data;
using System.IO;
using NLibBasis;
using Xunit;

public class NLibBasisTests
{
	[Fact]
	public void CsvIsTheCaptionLineThenALineARow()
	{
		DataTable table = new DataTable();
		// Only "name" gets a caption, and "count" keeps its default caption, which is the column
		// name, so the header reads "Name,count".
		table.Columns.Add("name").Caption = "Name";
		table.Columns.Add("count", typeof(int));
		table.Rows.Add("a", 1);
		table.Rows.Add("b", 2);

		Assert.Equal(new[] { "Name,count", "a,1", "b,2" }, DataSetFunction.GetCsvFromDatTable(table));
	}

	[Fact]
	public void CsvQuotesCommasAndQuotesAndLeavesNullEmpty()
	{
		DataTable table = new DataTable();
		table.Columns.Add("a");
		table.Columns.Add("b");
		table.Columns.Add("c");
		table.Rows.Add("x,y", "say \"hi\"", DBNull.Value);

		// Index 1 skips the header line. The comma forces quoting, inner quotes are doubled, and
		// DBNull leaves nothing after the last comma.
		Assert.Equal("\"x,y\",\"say \"\"hi\"\"\",", DataSetFunction.GetCsvFromDatTable(table)[1]);
	}

	[Fact]
	public void FileListTakesInSubfolders()
	{
		string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(root, "sub", "deeper"));
		File.WriteAllText(Path.Combine(root, "a.txt"), "");
		File.WriteAllText(Path.Combine(root, "sub", "b.txt"), "");
		File.WriteAllText(Path.Combine(root, "sub", "deeper", "c.txt"), "");
		try
		{
			// The expected paths use backslashes whatever the platform separator is. The root is
			// passed with a trailing separator.
			Assert.Equal(new[] { "a.txt", "sub\\b.txt", "sub\\deeper\\c.txt" },
				FilePathFunction.GetSubFolderFileList(root + Path.DirectorySeparatorChar));
		}
		finally
		{
			Directory.Delete(root, true);
		}
	}

	[Fact]
	public void FileListOfAMissingFolderIsEmpty()
	{
		// A folder that does not exist gives an empty list rather than an exception.
		Assert.Empty(FilePathFunction.GetSubFolderFileList(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar));
	}
}
