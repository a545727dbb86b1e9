/*
 * Turns BioBase objects into XML strings and back. Serialization writes UTF-8 into a memory
 * stream; deserialization strips CRLF pairs and reads through the namespace-ignoring
 * BioBXmlReader.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace BioBXml
{
    /// <remarks/>
    public class BioBSerializer
    : System.Xml.Serialization.XmlSerializer
    {
        /// <remarks/>
        public BioBSerializer()
            : base(typeof(BioBase))
        {
        }

        /// <remarks/>
        public string Serialize(object o)
        {
            MemoryStream ms = new MemoryStream();
            // The parameterless UTF8Encoding emits no byte-order mark, so no BOM character leads
            // the returned string.
            UTF8Encoding encoding = new UTF8Encoding();
            XmlTextWriter writer = new XmlTextWriter(ms, encoding);
            // Serialize flushes the writer, so ms holds the whole document.
            Serialize(writer, o);
            return encoding.GetString(ms.ToArray());
        }

        /// <remarks/>
        public object Deserialize(string s)
        {
            // Only CRLF pairs are removed; a lone LF or CR stays.
            s = s.Replace("\r\n", "");

            StringReader sr = new StringReader(s);
            BioBXmlReader xr = new BioBXmlReader(sr);
            return Deserialize(xr);
        }
    }
}
