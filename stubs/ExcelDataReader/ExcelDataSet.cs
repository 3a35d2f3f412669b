// Stand-in for the ExcelDataReader.DataSet package, which is not served here: reads every sheet
// of an IExcelDataReader into a DataSet, the first row naming the columns when asked.
using System.Data;

namespace ExcelDataReader
{
    public class ExcelDataTableConfiguration
    {
        public bool UseHeaderRow { get; set; }
    }

    public class ExcelDataSetConfiguration
    {
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
    }

    public static class ExcelDataReaderExtensions
    {
        public static DataSet AsDataSet(this IExcelDataReader reader, ExcelDataSetConfiguration configuration = null)
        {
            var dataSet = new DataSet();
            do
            {
                var useHeaderRow = configuration?.ConfigureDataTable?.Invoke(reader)?.UseHeaderRow == true;
                var table = new DataTable(reader.Name);
                var first = true;
                while (reader.Read())
                {
                    if (first)
                    {
                        for (var i = 0; i < reader.FieldCount; i++)
                        {
                            var name = useHeaderRow ? Convert.ToString(reader.GetValue(i)) : null;
                            // Every column is typed object here. The library's AsDataSet, by
                            // default, sets each column's type from the data it reads.
                            table.Columns.Add(string.IsNullOrEmpty(name) || table.Columns.Contains(name) ? $"Column{i}" : name, typeof(object));
                        }
                        first = false;
                        if (useHeaderRow)
                            continue;
                    }
                    var values = new object[table.Columns.Count];
                    for (var i = 0; i < values.Length && i < reader.FieldCount; i++)
                        values[i] = reader.GetValue(i) ?? DBNull.Value;
                    table.Rows.Add(values);
                }
                dataSet.Tables.Add(table);
            }
            while (reader.NextResult());
            return dataSet;
        }
    }
}
