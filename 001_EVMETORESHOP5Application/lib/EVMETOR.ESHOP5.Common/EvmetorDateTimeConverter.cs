using System.Globalization;
using Newtonsoft.Json.Converters;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Writes and reads DateTime and DateTime? as "yyyy-MM-dd HH:mm:ss". A null value is written
    /// as null, and null or "" is read as null.
    /// </summary>
    public class EvmetorDateTimeConverter : IsoDateTimeConverter
    {
        public EvmetorDateTimeConverter()
        {
            DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
            Culture = CultureInfo.InvariantCulture;
        }
    }
}
