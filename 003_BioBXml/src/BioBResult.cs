/*
 * Supplies a reader that reports every node's namespace as empty, and adds a schema-location
 * attribute to the BioBase root, which has no namespace.
 */
using System.Xml.Serialization;
using System.IO;

namespace BioBXml
{
    class BioBXmlReader : System.Xml.XmlTextReader
    {
        public BioBXmlReader(System.IO.TextReader tr) : base(tr)
        {
        }
        public override string NamespaceURI
        {
            get
            {
                // Always empty, so namespaced input still matches the namespace-free serializer
                // mappings.
                return string.Empty;
            }
        }
    }

    public partial class BioBase
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(Namespace="http://www.w3.org/2001/XMLSchema-instance", AttributeName="noNamespaceSchemaLocation")]
        public string ns = "BioBase.xsd"; // schema-location
    }
}
