using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace UidaiXml
{
    /// <summary>
    /// Serializer for one device manager message type. The messages travel as plain XML text with
    /// no declaration and no namespaces.
    /// </summary>
    public class UidaiSerializer
    : System.Xml.Serialization.XmlSerializer
    {
        public UidaiSerializer(Type type)
            : base(type)
        {
        }

        /// <summary>Writes the message as one line of XML text.</summary>
        public string SerializeSimple(object o)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.Encoding = new UTF8Encoding(false);
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);

            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                Serialize(writer, o, namespaces);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the message, or null when the text is not a message of this serializer's type.
        /// </summary>
        public object Deserialize(string s)
        {
            if (string.IsNullOrEmpty(s))
                return null;
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(s)))
                {
                    if (!CanDeserialize(reader))
                        return null;
                    return Deserialize(reader);
                }
            }
            catch (XmlException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}
