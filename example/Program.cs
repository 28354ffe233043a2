// Reads the file given on the command line and prints its tables:
// dotnet run --project example -- FILE [noheader]
using System;
using System.Data;
using System.IO;
using System.Linq;
using CSVReader;

var file = args[0];
var header = !(args.Length > 1 && args[1] == "noheader");
if (new[] { ".xls", ".xlsx", ".xlsb" }.Contains(Path.GetExtension(file).ToLowerInvariant()))
{
    foreach (DataTable table in new ExcelImport(file, header).readExcel.Tables)
    {
        Console.WriteLine(table.TableName);
        PrintRows(table);
    }
}
else
{
    PrintRows(new CsvImport(file, header).readCSV);
}

static void PrintRows(DataTable table)
{
    Console.WriteLine(string.Join("\t", table.Columns.Cast<DataColumn>().Select(column => column.ColumnName)));
    foreach (DataRow row in table.Rows)
        Console.WriteLine(string.Join("\t", row.ItemArray));
}
