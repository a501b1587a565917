using System;
using Newtonsoft.Json;

namespace JalviNo.eShop.FrameWorkLib.Serializing
{
    /// <summary>
    /// IJsonSerializer on Newtonsoft.Json: a top-level JSON string reads as a string, and DataTable
    /// members read from arrays of row objects (Newtonsoft's DataTableConverter).
    /// </summary>
    public class NewtonsoftJsonSerializer : IJsonSerializer
    {
        public object Deserialize(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            return JsonConvert.DeserializeObject(json, type);
        }
    }
}
