/*
 * Converts objects to and from XML with XmlSerializer, either through a file or through a string.
 * Writing serializes by the object's runtime type and reading by the requested T, so data should
 * be read back as the type it was written as. The file methods let exceptions propagate, while the
 * string methods log them and return an empty string or default(T).
 */
using NLog;
using System;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

namespace JalreRia.Helpers
{
    internal class DeSerializer
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A null object writes nothing and leaves any existing file untouched. The serializer
        /// output is loaded into an XmlDocument, and XmlDocument.Save writes the file.
        /// </summary>
        public void SerializeObject<T>(T serializableObject, string fileName)
        {
            if (serializableObject == null)
            {
                return;
            }

            XmlDocument xmlDocument = new XmlDocument();
            XmlSerializer serializer = new XmlSerializer(serializableObject.GetType());

            using (MemoryStream stream = new MemoryStream())
            {
                serializer.Serialize(stream, serializableObject);
                stream.Position = 0;
                xmlDocument.Load(stream);
                xmlDocument.Save(fileName);
                stream.Close();
            }
        }

        /// <summary>
        /// A null or empty file name returns default(T); a missing file or malformed XML throws to
        /// the caller. The whole file is parsed into a DOM first, and its OuterXml is then
        /// deserialized.
        /// </summary>
        public T DeSerializeObject<T>(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return default(T);
            }

            T tServiceObject = default(T);

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(fileName);

            using (StringReader stringReader = new StringReader(xmlDocument.OuterXml))
            {
                XmlSerializer reader = new XmlSerializer(typeof(T));
                // With XmlResolver set to null, the reader does not resolve external references
                // while deserializing.
                using (XmlReader xmlReader = new XmlTextReader(stringReader) { XmlResolver = null })
                {
                    tServiceObject = (T)reader.Deserialize(xmlReader);
                    xmlReader.Close();
                }

                stringReader.Close();
            }

            return tServiceObject;
        }

        /// <summary>
        /// An empty result means either a null input or a serialization failure; the failure is
        /// logged.
        /// </summary>
        public string SerializeObjectToXmlString<T>(T serializableObject)
        {
            if (serializableObject == null)
            {
                return "";
            }
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                XmlSerializer serializer = new XmlSerializer(serializableObject.GetType());

                using (MemoryStream stream = new MemoryStream())
                {
                    serializer.Serialize(stream, serializableObject);
                    stream.Position = 0;
                    xmlDocument.Load(stream);
                    stream.Close();
                    return xmlDocument.OuterXml;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("SerializeObject error: " + ex.ToString());
            }
            return "";
        }

        /// <summary>
        /// Failures are logged together with the full input string and yield default(T), the same
        /// result as null or empty input.
        /// </summary>
        public T DeSerializeObjectFromXmlString<T>(String xmlString)
        {
            if (String.IsNullOrEmpty(xmlString))
            {
                return default(T);
            }

            T tServiceObject = default(T);
            try
            {
                using (StringReader stringReader = new StringReader(xmlString))
                {
                    XmlSerializer reader = new XmlSerializer(typeof(T));
                    using (XmlReader xmlReader = new XmlTextReader(stringReader) { XmlResolver = null })
                    {
                        tServiceObject = (T)reader.Deserialize(xmlReader);
                        xmlReader.Close();
                    }
                    stringReader.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("DeSerializeObject error: " + ex.ToString()+"xmlString: "+xmlString);
            }
            return tServiceObject;
        }
    }
}
