/*
 * Loads delimited text files and Excel workbooks into ADO.NET tables. CsvImport parses with
 * TextFieldParser on comma, tab or semicolon, and on any exception hands the file to
 * CSVImportByReadingLines, which splits each raw line on commas and sizes the columns to the
 * widest line. ExcelImport opens the workbook over OLE DB, reads each table that the schema lists
 * as TABLE into its own DataTable, and keeps a deep copy alongside a map from cleaned sheet names
 * to provider table names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using System.Data.OleDb;
using Microsoft.VisualBasic.FileIO;

namespace CSVReader
{
    public class CsvImport
    {
        public DataTable readCSV;

        public CsvImport(string fileName, bool firstRowContainsFieldNames = true)
        {
            readCSV = NewDataTable(fileName, firstRowContainsFieldNames);
        }

        public static DataTable NewDataTable(string fileName, bool firstRowContainsFieldNames = true)
        {
            var result = new DataTable();
            // An empty file name returns a table with no columns and no rows, without touching the
            // file system.
            if (fileName == "")
            {
                return result;
            }

            var delimiters = new[] { ",", "\t", ";" };

            try
            {
                using (var parser = new TextFieldParser(fileName))
                {
                    parser.SetDelimiters(delimiters);

                    if (!parser.EndOfData)
                    {
                        var values = parser.ReadFields();
                        // The first record fixes the column count. With headers, its values become
                        // column names, and a duplicate name makes Columns.Add throw, which sends
                        // the whole read to the fallback. Without headers, the columns are named
                        // Col0, Col1 and so on.
                        for (var i = 0; i < values.Count(); i++)
                        {
                            if (firstRowContainsFieldNames)
                                result.Columns.Add(values[i]);
                            else
                                result.Columns.Add("Col" + i);
                        }

                        //its not header so read agian as data
                        if (!firstRowContainsFieldNames)
                            result.Rows.Add(values);
                    }

                    // A record with more fields than the first one makes Rows.Add throw, and the
                    // catch below then restarts the read from scratch.
                    while (!parser.EndOfData)
                        result.Rows.Add(parser.ReadFields());

                }
            }
            catch
            {
                // The fallback rereads the file from its start and ignores
                // firstRowContainsFieldNames, so a header line becomes an ordinary data row.
                result = new CSVImportByReadingLines(fileName).readCSV;
            }

            return result;
        }
    }


    public class CSVImportByReadingLines
    {
        public DataTable readCSV;

        public CSVImportByReadingLines(string fileName)
        {
            readCSV = NewDataTable(fileName);
        }


        public static DataTable NewDataTable(string fileName)
        {
            DataTable csvData = new DataTable();

            // A file that does not exist yields an empty table with no columns.
            if (File.Exists(fileName))
            {

                string line;
                string[] ColumnValues;
                // Tracks the widest line so that unused trailing columns can be dropped
                // afterwards. For example, lines of 3 and 5 fields leave Column 1 to Column 5, and
                // the shorter row gets nulls in the last two.
                int maxValueCount = 0;
                //must same as the file column count , otherwise add will error out
                for (int i = 0; i < 500; i++)
                {
                    int j = i + 1;
                    csvData.Columns.Add(new DataColumn("Column " + j, typeof(string)));
                }

                using (StreamReader sr = new StreamReader(fileName))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        // A plain split on commas, so commas inside quoted fields break the field
                        // apart and the quotes stay in the values.
                        ColumnValues = line.Split(',');
                        if (ColumnValues.Length > maxValueCount) maxValueCount = ColumnValues.Length;
                        // Adds columns when a line is wider than the table. A 502-field line first
                        // adds Column 501 and Column 502.
                        for (int j = csvData.Columns.Count; j < ColumnValues.Length; j++)
                            csvData.Columns.Add(new DataColumn("Column " + (j + 1), typeof(string)));
                        csvData.Rows.Add(ColumnValues);
                    }
                }

                //remve unnecessary column at last
                for (int i = csvData.Columns.Count; i > maxValueCount; i--)
                {
                    // Trims from the end down to maxValueCount. An empty file leaves it at 0, so
                    // all 500 pre-created columns are removed.
                    csvData.Columns.RemoveAt(i - 1);
                }
            }
            return csvData;
        }

    }

    public class ExcelImport
    {
        public DataSet readExcel;
        /// <summary>
        /// Filled by DataSet.Copy in the constructor, so edits to readExcel do not reach it.
        /// </summary>
        public DataSet originalExcel;
        /// <summary>
        /// Keys are sheet names with every '$' removed; values are the raw provider names used in
        /// the SELECT.
        /// </summary>
        public Dictionary<string, string> sheetNamesDictionary = new Dictionary<string, string>();

        public ExcelImport(string fileName, bool firstRowContainsFieldNames = true)
        {
            readExcel = NewDataSet(fileName, firstRowContainsFieldNames);
            originalExcel = readExcel.Copy();
        }

        private DataSet NewDataSet(string fileName, bool firstRowContainsFieldNames)
        {
            var result = new DataSet();
                // HDR follows the flag. IMEX=1 with ImportMixedTypes=Text asks the provider to
                // return mixed-type columns as text.
                string excelConnectionString = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + fileName +
                                   ";Extended Properties=\"Excel 12.0;IMEX=1;HDR=" + (firstRowContainsFieldNames ? "YES" : "NO") + ";TypeGuessRows=0;ImportMixedTypes=Text\"";

            using (OleDbConnection connection = new OleDbConnection(excelConnectionString))
            {
                try
                {
                    // Any open failure is rethrown with a message about installing the provider,
                    // and the original exception is kept as the inner exception.
                    connection.Open();
                }
                catch (Exception e)
                {
                    throw new Exception("Need to download 2007 Office System Driver: Data Connectivity Components (free) or Microsoft Access Database Engine 2010 Redistributable (free) in order to proceed.\nDownload link: https://www.microsoft.com/en-us/download/details.aspx?id=23734\n" +
                "Or download from here: https://www.microsoft.com/en-us/download/details.aspx?id=13255", e);
                }
                // The restriction array keeps only schema rows of type TABLE, and each of them
                // supplies a TABLE_NAME.
                DataTable dt = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new Object[] { null, null, null, "TABLE" });
                using (OleDbCommand command = connection.CreateCommand())
                {
                    foreach (DataRow dR in dt.Rows)
                    {
                        // Brackets let names with spaces or '$' be queried.
                        command.CommandText = "SELECT * FROM [" + dR["TABLE_NAME"].ToString() + "] ";
                        OleDbDataAdapter dataAdapter = new OleDbDataAdapter(command);
                        DataTable table = new DataTable();
                        try
                        {
                            dataAdapter.Fill(table);
                            }
                        catch (Exception e)
                        {
                        throw new Exception("Error reading data from file. Check whether the file format is supported.", e);
                    }
                    
                    try
                        {
                            // Two sheets whose names match after removing '$' make the dictionary
                            // or Tables.Add throw, which the catch below reports by sheet name.
                            table.TableName = dR["TABLE_NAME"].ToString().Replace("$", "");
                            sheetNamesDictionary.Add(dR["TABLE_NAME"].ToString().Replace("$", ""), dR["TABLE_NAME"].ToString());
                            result.Tables.Add(table);
                        }
                        catch
                        {
                            throw new Exception("Error in preparing data table from excel sheets: " + dR["TABLE_NAME"].ToString().Replace("$", ""));
                        }

                    }

                }
            }

            return result;

        }
    }
}
