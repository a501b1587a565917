using System;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace JalviNo.eShop.PosModel.common
{
    /// <summary>
    /// Turns DataTables into the text the POS API returns. POSControllerBase.ConvertTODTOrDS is
    /// the inverse.
    /// </summary>
    public static class DataTableConvertor
    {
        /// <summary>
        /// Base64 of the BinaryFormatter form of dt, which holds only System.Data and mscorlib
        /// types; "" for null. A table without a name is named "Table", since a DataTable can
        /// only be serialised with a name.
        /// </summary>
        public static string ToBinaryString(DataTable dt)
        {
            if (dt == null)
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(dt.TableName))
            {
                dt.TableName = "Table";
            }
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, dt);
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
