/*
 * Opens a .docx read-only, from a byte array or a file path, and collects its custom document
 * properties into a name-to-text dictionary. Both public entry points wrap their input in a stream
 * and pass it to the private Stream overload, which does the Open XML reading and closes the
 * document before returning.
 */
using System.Collections.Generic;
using System.IO;
using DocumentFormat.OpenXml.CustomProperties;
using DocumentFormat.OpenXml.Packaging;

namespace TankTest.BAL.ReportGenerator
{
    /// <summary>
    /// Reads the custom file properties of a Word document (see TankTest.Document.Constants).
    /// </summary>
    public static class FileProperties
    {
        public static Dictionary<string, string> GetCustomProperties(byte[] docx)
        {
            using (MemoryStream stream = new MemoryStream(docx))
            {
                return GetCustomProperties(stream);
            }
        }

        /// <summary>
        /// Returns null when the document lacks the property.
        /// </summary>
        public static string GetCustomProperty(string path, string name)
        {
            string value;
            using (FileStream stream = File.OpenRead(path))
            {
                // TryGetValue leaves value null when the name is absent, which gives the null
                // result; the whole property set is still read for one name.
                GetCustomProperties(stream).TryGetValue(name, out value);
            }
            return value;
        }

        private static Dictionary<string, string> GetCustomProperties(Stream stream)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            using (WordprocessingDocument document = WordprocessingDocument.Open(stream, false))
            {
                // A document without a custom properties part yields an empty dictionary, not
                // null.
                if (document.CustomFilePropertiesPart != null)
                {
                    foreach (CustomDocumentProperty property in document.CustomFilePropertiesPart.Properties.Elements<CustomDocumentProperty>())
                    {
                        // Assigning by indexer means a duplicate name keeps its last value instead
                        // of throwing; InnerText returns the value as text whatever its typed
                        // child element is.
                        properties[property.Name.Value] = property.InnerText;
                    }
                }
            }
            return properties;
        }
    }
}
