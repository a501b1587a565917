using System.Globalization;
using Newtonsoft.Json.Converters;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Writes and reads DateTime and DateTime? as the date only, "yyyy-MM-dd". A null value is
    /// written as null, and null or "" is read as null.
    /// </summary>
    public class EvmetorDateTimeYMDConverter : IsoDateTimeConverter
    {
        public EvmetorDateTimeYMDConverter()
        {
            DateTimeFormat = "yyyy-MM-dd";
            Culture = CultureInfo.InvariantCulture;
        }
    }
}
