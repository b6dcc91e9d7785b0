// Stand-in for the ExcelDataReader.DataSet package (not served here): only the members the project calls.

using System.Data;

namespace ExcelDataReader
{
    public class ExcelDataSetConfiguration
    {
        /// <summary>Called once per sheet to get that sheet's table settings.</summary>
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
    }

    public class ExcelDataTableConfiguration
    {
        /// <summary>Take the column names from the first row instead of using it as data.</summary>
        public bool UseHeaderRow { get; set; }
    }

    public static class ExcelDataReaderExtensions
    {
        /// <summary>
        /// Reads every sheet into a table named after the sheet. Columns are named from the header row
        /// when asked (a blank name becomes "Column" + index, a repeated one gets "_1", "_2", ...),
        /// otherwise "Column0", "Column1", ...; cells keep the values the reader gives.
        /// </summary>
        public static DataSet AsDataSet(this IExcelDataReader self, ExcelDataSetConfiguration configuration = null)
        {
            var result = new DataSet();
            self.Reset();
            do
            {
                var tableConfiguration = configuration?.ConfigureDataTable?.Invoke(self) ?? new ExcelDataTableConfiguration();
                var table = new DataTable(self.Name);
                var isFirstRow = true;
                while (self.Read())
                {
                    if (isFirstRow)
                    {
                        isFirstRow = false;
                        for (var i = 0; i < self.FieldCount; i++)
                        {
                            var name = tableConfiguration.UseHeaderRow ? Convert.ToString(self.GetValue(i)) : null;
                            if (string.IsNullOrWhiteSpace(name))
                                name = "Column" + i;
                            var uniqueName = name;
                            for (var n = 1; table.Columns.Contains(uniqueName); n++)
                                uniqueName = name + "_" + n;
                            table.Columns.Add(uniqueName, typeof(object));
                        }
                        if (tableConfiguration.UseHeaderRow)
                            continue;
                    }
                    var values = new object[table.Columns.Count];
                    for (var i = 0; i < values.Length && i < self.FieldCount; i++)
                        values[i] = self.GetValue(i);
                    table.Rows.Add(values);
                }
                result.Tables.Add(table);
            }
            while (self.NextResult());
            return result;
        }
    }
}
