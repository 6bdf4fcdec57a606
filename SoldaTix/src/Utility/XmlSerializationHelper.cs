/*
 * Opens a file and deserializes its XML as T with XmlSerializer; the using block closes the file
 * even when deserializing throws.
 */
using System.IO;
using System.Xml.Serialization;

namespace SoldaTix.Utility
{
    public static class XmlSerializationHelper
    {
        public static T Deserialize<T>(string fileNamePath)
        {
            using (var stream = File.OpenRead(fileNamePath))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
