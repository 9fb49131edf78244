// Stands in for the ExcelDataReader 2.x API (namespace Excel: ExcelReaderFactory, IExcelDataReader
// with IsFirstRowAsColumnNames, AsDataSet, Close); ExcelDataReader 3.x reads the workbook.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Excel
{
    /// <summary>
    /// Wraps a 3.x reader behind the 2.x interface: AsDataSet rewinds it and walks every sheet,
    /// adding object-typed columns as rows widen and, with IsFirstRowAsColumnNames, naming them
    /// from the first row, with blanks numbered and repeats suffixed by their index.
    /// </summary>
    public interface IExcelDataReader : IDisposable
    {
        bool IsFirstRowAsColumnNames { get; set; }
        DataSet AsDataSet();
        void Close();
    }

    public static class ExcelReaderFactory
    {
        /// <summary>A reader of the binary (.xls) format.</summary>
        public static IExcelDataReader CreateBinaryReader(Stream fileStream)
        {
            return new ExcelReader(ExcelDataReader.ExcelReaderFactory.CreateBinaryReader(fileStream));
        }

        /// <summary>A reader of the Open XML (.xlsx) format.</summary>
        public static IExcelDataReader CreateOpenXmlReader(Stream fileStream)
        {
            return new ExcelReader(ExcelDataReader.ExcelReaderFactory.CreateOpenXmlReader(fileStream));
        }
    }

    internal class ExcelReader : IExcelDataReader
    {
        private readonly ExcelDataReader.IExcelDataReader reader;

        public ExcelReader(ExcelDataReader.IExcelDataReader reader)
        {
            this.reader = reader;
        }

        public bool IsFirstRowAsColumnNames { get; set; }

        /// <summary>One table per worksheet, named after it; cells keep the types the workbook gives.</summary>
        public DataSet AsDataSet()
        {
            var ds = new DataSet();
            reader.Reset();
            do
            {
                var dt = new DataTable(reader.Name);
                bool header = IsFirstRowAsColumnNames;
                while (reader.Read())
                {
                    while (dt.Columns.Count < reader.FieldCount)
                        dt.Columns.Add("Column" + dt.Columns.Count, typeof(object));
                    if (header)
                    {
                        var names = new HashSet<string>();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            var v = reader.GetValue(i);
                            var name = v == null || string.IsNullOrWhiteSpace(v.ToString()) ? "Column" + i : v.ToString();
                            if (!names.Add(name)) name = name + "_" + i;
                            dt.Columns[i].ColumnName = name;
                        }
                        header = false;
                        continue;
                    }
                    var row = dt.NewRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                        row[i] = reader.GetValue(i) ?? DBNull.Value;
                    dt.Rows.Add(row);
                }
                ds.Tables.Add(dt);
            } while (reader.NextResult());
            return ds;
        }

        public void Close()
        {
            reader.Close();
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
