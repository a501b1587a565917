using System;

namespace JalviNo.eShop.FrameWorkLib.Serializing
{
    /// <summary>
    /// Reads the JSON bodies that POS terminals post.
    /// </summary>
    public interface IJsonSerializer
    {
        /// <summary>
        /// The object of type type that json holds, or null when json is empty.
        /// </summary>
        object Deserialize(string json, Type type);
    }
}
