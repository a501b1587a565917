using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Dynamic;
using System.Reflection;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Conversions between lists, DataTables and dynamic rows, and raw SQL into a DataTable.
    /// </summary>
    public static class DataExtensions
    {
        /// <summary>
        /// One column per public property of T (nullable types as their underlying type) and one
        /// row per item; null values become DBNull.
        /// </summary>
        public static DataTable ToDataTable<T>(this IEnumerable<T> list)
        {
            PropertyInfo[] properties = typeof(T).GetProperties();
            DataTable dt = new DataTable();
            foreach (PropertyInfo property in properties)
            {
                dt.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
            }
            foreach (T item in list)
            {
                DataRow row = dt.NewRow();
                foreach (PropertyInfo property in properties)
                {
                    row[property.Name] = property.GetValue(item, null) ?? DBNull.Value;
                }
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// The row as a dynamic object with one member per column (DBNull becomes null). It also
        /// reads as IDictionary&lt;string, object&gt; and serializes to JSON as an object.
        /// </summary>
        public static ExpandoObject ToDynamicObject(this DataRow row)
        {
            ExpandoObject result = new ExpandoObject();
            IDictionary<string, object> members = result;
            foreach (DataColumn column in row.Table.Columns)
            {
                object value = row[column];
                members[column.ColumnName] = value is DBNull ? null : value;
            }
            return result;
        }

        /// <summary>
        /// Runs sql on the context's SQL Server connection and returns its first result set.
        /// </summary>
        public static DataTable SqlQueryForDatatable(this Database db, string sql, CommandType commandType, params SqlParameter[] parameters)
        {
            DataTable dt = new DataTable();
            using (SqlCommand cmd = (SqlCommand)db.Connection.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.CommandType = commandType;
                cmd.Parameters.AddRange(parameters);
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dt);
                }
            }
            return dt;
        }
    }
}
