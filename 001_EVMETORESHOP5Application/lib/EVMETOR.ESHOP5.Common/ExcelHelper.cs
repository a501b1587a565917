using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Writes rows to an Excel file: a header row with the column titles, then one row per item.
    /// </summary>
    public static class ExcelHelper
    {
        /// <summary>
        /// Writes an .xls file (Excel 97-2003), which holds at most 65535 rows under the header.
        /// </summary>
        /// <param name="rows">Objects whose properties are named by the columns' field, or
        /// dynamic rows (IDictionary&lt;string, object&gt;) keyed by it.</param>
        /// <param name="columns">The columns, in the order they are written.</param>
        /// <param name="formatters">Value formatters by column formatter name; may be empty.</param>
        /// <param name="styles">Excel number formats (e.g. "0.00", "yyyy-MM-dd") by column
        /// formatter name.</param>
        /// <param name="filePath">The file to create or overwrite; its folder must exist.</param>
        /// <param name="freezeHeader">true keeps the header row in view when scrolling.</param>
        public static void GenerateExcel<T>(IEnumerable<T> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, string filePath, bool freezeHeader)
        {
            Generate(new HSSFWorkbook(), rows, columns, formatters, styles, filePath, freezeHeader);
        }

        /// <summary>
        /// Writes an .xlsx file (Excel 2007 and later); the parameters are those of GenerateExcel.
        /// </summary>
        public static void GenerateExcelXLSX<T>(IEnumerable<T> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, string filePath, bool freezeHeader)
        {
            Generate(new XSSFWorkbook(), rows, columns, formatters, styles, filePath, freezeHeader);
        }

        /// <summary>
        /// A value passes through the formatter registered under its column's formatter name.
        /// Numbers are written as numbers and dates as dates, with the style of that name as cell
        /// format (dates without one get "yyyy-MM-dd HH:mm:ss"); anything else is written as text,
        /// and null leaves the cell empty.
        /// </summary>
        private static void Generate<T>(IWorkbook workbook, IEnumerable<T> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, string filePath, bool freezeHeader)
        {
            ISheet sheet = workbook.CreateSheet("Sheet1");
            IRow header = sheet.CreateRow(0);
            for (int i = 0; i < columns.Count; i++)
            {
                header.CreateCell(i).SetCellValue(columns[i].title);
                if (columns[i].width > 0)
                {
                    // Excel widths are in 1/256 of a character, about 7 pixels.
                    sheet.SetColumnWidth(i, columns[i].width * 256 / 7);
                }
            }
            if (freezeHeader)
            {
                sheet.CreateFreezePane(0, 1);
            }

            Dictionary<string, ICellStyle> cellStyles = new Dictionary<string, ICellStyle>();
            int rowIndex = 1;
            foreach (T row in rows)
            {
                IRow excelRow = sheet.CreateRow(rowIndex++);
                for (int i = 0; i < columns.Count; i++)
                {
                    ExcelColumn column = columns[i];
                    object value = GetValue(row, column.field);
                    ExcelColumnFormatter formatter;
                    if (column.formatter != null && formatters != null && formatters.TryGetValue(column.formatter, out formatter))
                    {
                        value = formatter(value);
                    }
                    if (value == null || value is DBNull)
                    {
                        continue;
                    }

                    string format = null;
                    if (column.formatter != null && styles != null)
                    {
                        styles.TryGetValue(column.formatter, out format);
                    }
                    ICell cell = excelRow.CreateCell(i);
                    TypeCode typeCode = Convert.GetTypeCode(value);
                    if (value is DateTime)
                    {
                        cell.SetCellValue((DateTime)value);
                        format = format ?? "yyyy-MM-dd HH:mm:ss";
                    }
                    else if (typeCode >= TypeCode.SByte && typeCode <= TypeCode.Decimal)
                    {
                        cell.SetCellValue(Convert.ToDouble(value));
                    }
                    else
                    {
                        cell.SetCellValue(value.ToString());
                    }
                    if (!string.IsNullOrEmpty(format))
                    {
                        ICellStyle cellStyle;
                        if (!cellStyles.TryGetValue(format, out cellStyle))
                        {
                            cellStyle = workbook.CreateCellStyle();
                            cellStyle.DataFormat = workbook.CreateDataFormat().GetFormat(format);
                            cellStyles.Add(format, cellStyle);
                        }
                        cell.CellStyle = cellStyle;
                    }
                }
            }

            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                workbook.Write(fs);
            }
        }

        private static object GetValue(object row, string field)
        {
            if (row == null)
            {
                return null;
            }
            IDictionary<string, object> dynamicRow = row as IDictionary<string, object>;
            if (dynamicRow != null)
            {
                object value;
                dynamicRow.TryGetValue(field, out value);
                return value;
            }
            PropertyInfo property = row.GetType().GetProperty(field);
            return property == null ? null : property.GetValue(row, null);
        }
    }
}
