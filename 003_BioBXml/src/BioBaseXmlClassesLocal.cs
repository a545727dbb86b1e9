using System.Xml.Serialization;

namespace BioBXml {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class BioBase {

        private ApiPropertiesType apiPropertiesField;

        private DeviceIdentifierListTypeDevice[] deviceIdentifierListField;

        private DevicePropertiesType devicePropertiesField;

        private OutputDataType outputDataField;

        private string versionField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ApiPropertiesType ApiProperties {
            get {
                return this.apiPropertiesField;
            }
            set {
                this.apiPropertiesField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Device", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public DeviceIdentifierListTypeDevice[] DeviceIdentifierList {
            get {
                return this.deviceIdentifierListField;
            }
            set {
                this.deviceIdentifierListField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DevicePropertiesType DeviceProperties {
            get {
                return this.devicePropertiesField;
            }
            set {
                this.devicePropertiesField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public OutputDataType OutputData {
            get {
                return this.outputDataField;
            }
            set {
                this.outputDataField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }

    }
}
