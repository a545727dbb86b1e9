using System.Xml.Serialization;

namespace BioBXml
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class ApiPropertiesType
    {
        private string apiField;
        private string fileField;
        private string productField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Api
        {
            get
            {
                return this.apiField;
            }
            set
            {
                this.apiField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string File
        {
            get
            {
                return this.fileField;
            }
            set
            {
                this.fileField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Product
        {
            get
            {
                return this.productField;
            }
            set
            {
                this.productField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class BeeperType
    {
        private int patternField;

        private bool patternFieldSpecified;

        private int volumeField;

        private bool volumeFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Pattern
        {
            get
            {
                return this.patternField;
            }
            set
            {
                this.patternField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PatternSpecified
        {
            get
            {
                return this.patternFieldSpecified;
            }
            set
            {
                this.patternFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Volume
        {
            get
            {
                return this.volumeField;
            }
            set
            {
                this.volumeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VolumeSpecified
        {
            get
            {
                return this.volumeFieldSpecified;
            }
            set
            {
                this.volumeFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class OutputDataType
    {
        private LedType[] statusLedsField;
 
        private BeeperType beeperField;

        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Led", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public LedType[] StatusLeds
        {
            get
            {
                return this.statusLedsField;
            }
            set
            {
                this.statusLedsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public BeeperType Beeper
        {
            get
            {
                return this.beeperField;
            }
            set
            {
                this.beeperField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class DevicePropertiesType
    {
        private System.Xml.XmlElement[] anyField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return this.anyField;
            }
            set
            {
                this.anyField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class DeviceIdentifierListTypeDevice
    {
        private BiometricModality modalityField;
        private string modelNameField;
        private string serNumField;
        private string interfaceField;
        private string deviceIdField;
        private string visualizersField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public BiometricModality Modality
        {
            get
            {
                return this.modalityField;
            }
            set
            {
                this.modalityField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ModelName
        {
            get
            {
                return this.modelNameField;
            }
            set
            {
                this.modelNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string SerNum
        {
            get
            {
                return this.serNumField;
            }
            set
            {
                this.serNumField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Interface
        {
            get
            {
                return this.interfaceField;
            }
            set
            {
                this.interfaceField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DeviceId
        {
            get
            {
                return this.deviceIdField;
            }
            set
            {
                this.deviceIdField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Visualizers
        {
            get
            {
                return this.visualizersField;
            }
            set
            {
                this.visualizersField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    public enum BiometricModality
    {

        /// <remarks/>
        Unknown,

        /// <remarks/>
        FingerHand,

        /// <remarks/>
        Face,

        /// <remarks/>
        Iris,

        /// <remarks/>
        Finger,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    public enum LedType
    {

        /// <remarks/>
        NONE,

        /// <remarks/>
        S1_RED_B1,

        /// <remarks/>
        S1_RED_B2,

        /// <remarks/>
        S2_RED_B1,

        /// <remarks/>
        S2_RED_B2,

        /// <remarks/>
        S3_RED_B1,

        /// <remarks/>
        S3_RED_B2,

        /// <remarks/>
        S4_RED_B1,

        /// <remarks/>
        S4_RED_B2,

        /// <remarks/>
        S1_GREEN_B1,

        /// <remarks/>
        S1_GREEN_B2,

        /// <remarks/>
        S2_GREEN_B1,

        /// <remarks/>
        S2_GREEN_B2,

        /// <remarks/>
        S3_GREEN_B1,

        /// <remarks/>
        S3_GREEN_B2,

        /// <remarks/>
        S4_GREEN_B1,

        /// <remarks/>
        S4_GREEN_B2,

        /// <remarks/>
        I1_GREEN_B1,

        /// <remarks/>
        I1_GREEN_B2,

        /// <remarks/>
        I2_GREEN_B1,

        /// <remarks/>
        I2_GREEN_B2,

        /// <remarks/>
        I3_GREEN_B1,

        /// <remarks/>
        I3_GREEN_B2,

        /// <remarks/>
        I4_GREEN_B1,

        /// <remarks/>
        I4_GREEN_B2,

        /// <remarks/>
        FlatLED1,

        /// <remarks/>
        FlatLED2,

        /// <remarks/>
        FlatLED3,

        /// <remarks/>
        FlatLED4,

        /// <remarks/>
        FlatLED5,

        /// <remarks/>
        FlatLED6,

        /// <remarks/>
        FlatLED7,

        /// <remarks/>
        FlatLED8,

        /// <remarks/>
        GreenThumb,

        /// <remarks/>
        GreenIndex,

        /// <remarks/>
        GreenMiddle,

        /// <remarks/>
        GreenRing,
    }
}
