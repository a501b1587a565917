using System;
using System.Globalization;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Lenient conversions of request and database values. Missing or unreadable values give
    /// "" or 0 instead of throwing.
    /// </summary>
    public static class SIConverter
    {
        /// <summary>
        /// The value as text (a JSON string value without quotes); null gives "".
        /// </summary>
        public static string TryStr(object value)
        {
            return value == null ? "" : value.ToString();
        }

        /// <summary>
        /// The value as a decimal, read with the invariant culture; null, DBNull and text that is
        /// not a number give 0.
        /// </summary>
        public static decimal TryDec(object value)
        {
            decimal result;
            decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            return result;
        }

        /// <summary>
        /// The value as an int, e.g. a DataRow cell; null, DBNull and text that is not an integer
        /// give 0.
        /// </summary>
        public static int TryInt(this object value)
        {
            return EVMETOR.Common.SIString.TryInt(value);
        }
    }
}
