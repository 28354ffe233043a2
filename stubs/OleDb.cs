// Stand-in for System.Data.OleDb with the Microsoft.ACE.OLEDB.12.0 Excel driver, which works on Windows only.
// It reads the workbook named by the connection string's Data Source with ExcelDataReader, as the
// connection string asks (IMEX=1): every cell as text; HDR=YES names the columns from the first row,
// HDR=NO names them F1..Fn (as does HDR=YES for an empty or repeated name).
using System.Data.Common;
using System.IO;
using System.Text;
using ExcelDataReader;

namespace System.Data.OleDb
{
    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    public class OleDbConnection : IDisposable
    {
        private readonly string fileName;
        private readonly bool header;
        internal DataSet sheets;

        public OleDbConnection(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            fileName = builder["Data Source"].ToString();
            header = builder["Extended Properties"].ToString().Contains("HDR=YES");
        }

        public void Open()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            sheets = new DataSet();
            using (var stream = File.OpenRead(fileName))
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    var sheet = sheets.Tables.Add(reader.Name);
                    for (var i = 1; i <= reader.FieldCount; i++)
                        sheet.Columns.Add("F" + i);

                    if (header && reader.Read())
                        for (var i = 0; i < reader.FieldCount; i++)
                        {
                            var name = reader.GetValue(i)?.ToString();
                            if (!string.IsNullOrEmpty(name) && !sheet.Columns.Contains(name))
                                sheet.Columns[i].ColumnName = name;
                        }

                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        for (var i = 0; i < values.Length; i++)
                            values[i] = reader.GetValue(i)?.ToString();
                        sheet.Rows.Add(values);
                    }
                }
                while (reader.NextResult());
            }
        }

        /// <summary>
        /// This stub ignores both the schema Guid and the restrictions, and returns only a
        /// TABLE_NAME column with one row per sheet plus "$". The real OleDbConnection returns the
        /// rowset the Guid names, with more columns, filtered by the restrictions.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            var result = new DataTable();
            result.Columns.Add("TABLE_NAME");
            foreach (DataTable sheet in sheets.Tables)
                result.Rows.Add(sheet.TableName + "$");
            return result;
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand { Connection = this };
        }

        public void Dispose()
        {
            sheets = null;
        }
    }

    public class OleDbCommand : IDisposable
    {
        public string CommandText { get; set; }
        internal OleDbConnection Connection;

        public void Dispose()
        {
        }
    }

    public class OleDbDataAdapter
    {
        private readonly OleDbCommand command;

        public OleDbDataAdapter(OleDbCommand command)
        {
            this.command = command;
        }

        // Fills the table with the sheet named between the brackets of "SELECT * FROM [Sheet1$]".
        public int Fill(DataTable table)
        {
            // This stub runs no SQL. It takes only the text between the first "[" and "]" of
            // CommandText and ignores the rest of the query, whereas the real adapter executes the
            // command through the provider.
            var start = command.CommandText.IndexOf('[') + 1;
            var name = command.CommandText.Substring(start, command.CommandText.IndexOf(']') - start);
            var sheet = name.EndsWith("$") ? command.Connection.sheets.Tables[name.Remove(name.Length - 1)] : null;
            if (sheet == null)
                throw new ArgumentException("The workbook has no sheet " + name);
            table.Merge(sheet);
            return sheet.Rows.Count;
        }
    }
}
