/*
 * Reads an XML file from app storage read-only and deserializes it into T with XmlSerializer,
 * disposing the reader and the file stream before returning the result.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Windows.Storage;

namespace Microsoft.WirelessDisplay.SharedLibrary.Helper
{
    /// <summary>
    /// XML helper
    /// </summary>
    public static class XMLResourceHelper
    {
        public static async Task<T> FromXml<T>(StorageFile xmlFile)
        {
            T result;

            using (var xmlStream = await xmlFile.OpenAsync(FileAccessMode.Read))
            {
                var reader = new XmlSerializer(typeof(T));
                using (XmlReader xmlReader = XmlReader.Create(xmlStream.AsStreamForRead()))
                {
                    result = (T)reader.Deserialize(xmlReader);
                }
            }

            return result;
        }
    }
}
