using System;
using System.Data;
using System.IO;
using System.Linq;
using CSVReader;
using Xunit;

namespace CSVReader.Tests
{
    public class ImportTests
    {
        private static string WriteFile(string text)
        {
            var fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, text);
            return fileName;
        }

        private static string[] ColumnNames(DataTable table)
        {
            return table.Columns.Cast<DataColumn>().Select(column => column.ColumnName).ToArray();
        }

        [Fact]
        public void HeaderRowNamesColumnsAcrossAllDelimiters()
        {
            // The header mixes comma, semicolon and tab, and the quoted name keeps its comma, so
            // all three count as delimiters and quotes group a field.
            var table = new CsvImport(WriteFile("Name,Age;City\tNote\n\"Smith, John\",42;Paris\thi\n")).readCSV;

            Assert.Equal(new[] { "Name", "Age", "City", "Note" }, ColumnNames(table));
            Assert.Equal(new object[] { "Smith, John", "42", "Paris", "hi" }, table.Rows[0].ItemArray);
            Assert.Single(table.Rows);
        }

        [Fact]
        public void WithoutHeaderRowFirstLineIsData()
        {
            var table = new CsvImport(WriteFile("a,b\n1,2\n"), firstRowContainsFieldNames: false).readCSV;

            // Without a header row, columns are named Col0 and Col1 by position, and both lines
            // become rows.
            Assert.Equal(new[] { "Col0", "Col1" }, ColumnNames(table));
            Assert.Equal(new object[] { "a", "b" }, table.Rows[0].ItemArray);
            Assert.Equal(2, table.Rows.Count);
        }

        [Fact]
        public void FileTheParserCannotTakeIsSplitOnCommas()
        {
            // The quote opened on the second line is never closed. The test expects a plain comma
            // split: columns "Column 1" to "Column 3" sized to the widest line, the stray quote
            // kept in the cell, and all three lines, header included, as rows.
            var table = new CsvImport(WriteFile("a,b\n1,\"2,3\n4\n")).readCSV;

            Assert.Equal(new[] { "Column 1", "Column 2", "Column 3" }, ColumnNames(table));
            Assert.Equal(new object[] { "1", "\"2", "3" }, table.Rows[1].ItemArray);
            Assert.Equal(3, table.Rows.Count);
        }

        [Fact]
        public void EmptyOrMissingFileNameGivesEmptyTable()
        {
            var missing = CsvImport.NewDataTable(Path.Combine(Path.GetTempPath(), "no-such-file.csv"));

            Assert.Empty(CsvImport.NewDataTable("").Columns);
            Assert.Empty(missing.Columns);
            Assert.Empty(missing.Rows);
        }

        [Fact]
        public void ExcelImportReadsEverySheetAsText()
        {
            var import = new ExcelImport("book.xlsx");

            // Sheets keep workbook order, and the dictionary maps each name to its "$"-suffixed
            // form, as the stub's schema table lists it.
            Assert.Equal(new[] { "People", "Prices" }, import.readExcel.Tables.Cast<DataTable>().Select(table => table.TableName));
            Assert.Equal("Prices$", import.sheetNamesDictionary["Prices"]);
            var people = import.readExcel.Tables["People"];
            Assert.Equal(new[] { "Name", "Age" }, ColumnNames(people));
            Assert.Equal(new object[] { "Anna", "7" }, people.Rows[0].ItemArray);
            // An empty cell reaches the row as null, which the DataRow holds as DBNull.
            Assert.Equal(DBNull.Value, people.Rows[1]["Age"]);
            // The header cell 1.5 becomes a column name, and the number 2 reads back as the string
            // "2", since the stub stores every cell through ToString.
            Assert.Equal("2", import.readExcel.Tables["Prices"].Rows[0]["1.5"]);

            people.Rows[0]["Name"] = "changed";
            // Editing readExcel must leave originalExcel unchanged, so the two data sets hold
            // separate rows.
            Assert.Equal("Anna", import.originalExcel.Tables["People"].Rows[0]["Name"]);
        }

        [Fact]
        public void ExcelImportOfMissingFileThrowsDriverMessage()
        {
            // Assert.Throws matches the exact type, so ExcelImport must raise a plain Exception,
            // not a subclass, with its own message.
            var error = Assert.Throws<Exception>(() => new ExcelImport("no-such-book.xlsx"));

            Assert.StartsWith("Need to download", error.Message);
        }
    }
}
