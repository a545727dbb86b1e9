namespace BrivoVik.BioBaseDotNet {
    using System.Collections.Generic;
    using System.Xml;
    /// <summary>
    /// The DeviceProperties class describes properties unique to a device
    /// that has been opened with an instance of either a FingerDevice or
    /// IrisDevice class. When a device is first opened, a FingerDelevice
    /// or IrisDevice object is created. This object encapsultaed a
    /// device specific DeviceProperties object.
    /// </summary>
    public class DeviceProperties {
        // Member variables
        private BioDevice m_Device;

        internal XmlDocument            m_PropertiesXmlDocument   = new XmlDocument();
        private Dictionary<string, DeviceProperty>  m_PropertyDictionary    = new Dictionary<string, DeviceProperty>();

        ///////////////////////////////////////////////////////////////////////
        // Constructor, Dispose
        ///////////////////////////////////////////////////////////////////////

        internal DeviceProperties(BioDevice device) {
            m_Device        = device;
            // Setting the resolver to null stops LoadXml from fetching any external DTD or entity
            // the device XML refers to, so parsing never reaches outside the given string.
            m_PropertiesXmlDocument.XmlResolver = null;
        }

        ///////////////////////////////////////////////////////////////////////
        // Loads of Properties
        ///////////////////////////////////////////////////////////////////////

        internal void LoadProperties(string propertiesXml) {
            try {
                // Each call reloads the shared document, so PropertiesXml and GetPropertyValue
                // always reflect the most recent XML passed in, not a merge of earlier loads.
                m_PropertiesXmlDocument.LoadXml(propertiesXml);

                string xpath = @"DeviceProperties/Property";
                XmlNodeList propertyNodeList = m_PropertiesXmlDocument.SelectNodes( xpath );

                // Zero matches means the XML uses the nested BioBase/DeviceProperties layout
                // instead of a flat list of Property elements, so parsing moves to the
                // child-element form.
                if (propertyNodeList.Count == 0) {
                  // Handle a property list that is not encapsulated within a <DeviceProperties>...</DeviceProperties>
                  // element, and is somply a sequence of <Property>...</Property> segments.  This would imply
                  // legacy native code, that does not perform such encapsulation.
                  this.LoadNestedProperties( propertiesXml );
                } else {
                  foreach( XmlNode propertyNode in propertyNodeList ) {
                      XmlAttribute readOnlyAttrib	= propertyNode.Attributes["ReadOnly"];
                      // A missing ReadOnly attribute means writable; a present one must be exactly
                      // "true" or "false" in any case, or bool.Parse throws FormatException, which
                      // the XmlException handler does not catch.
                      bool         readOnly		= (readOnlyAttrib != null) ? bool.Parse(readOnlyAttrib.Value) : false;
                      // Name and Value are required; a Property element lacking either throws
                      // NullReferenceException, which also escapes the XmlException handler.
                      string       name			= propertyNode.Attributes["Name"].Value;
                      string       value			= propertyNode.Attributes["Value"].Value;

                      this.LoadProperty( name, readOnly, value );
                  }
                }
            } catch( XmlException x) {
                // Only malformed XML is wrapped here; errors thrown while converting values pass
                // through unchanged.
                throw new BioBaseException(Properties.Resources.BadFullDeviceXml, x);
            }
        }

        private void LoadNestedProperties(string propertiesXml) {
            try {
                // This parses the same string a second time; parsing would already have failed in
                // LoadProperties if the text were not well formed.
                m_PropertiesXmlDocument.LoadXml(propertiesXml);

                string xpath = @"BioBase/DeviceProperties";
                XmlNodeList propertyNodeList = m_PropertiesXmlDocument.SelectNodes( xpath );

                // Anything other than exactly one BioBase/DeviceProperties node loads nothing and
                // does not throw, so an unrecognised layout leaves the dictionary unchanged.
                if (propertyNodeList.Count == 1) {
                  // Treat modes as children of the form:
                  //    <FIELD_NAME ReadOnly='Boolean'>
                  //      VALUE
                  //    </FIELD_NAME>
                  XmlNode parentNode = propertyNodeList[0];

                  // Every child element counts as a property, keyed by its element name. Comments,
                  // text and other nodes among them are skipped.
                  foreach( XmlNode propertyNode in parentNode.ChildNodes ) {
                      if (propertyNode.NodeType != XmlNodeType.Element) {
                          continue;
                      }
                      XmlAttribute readOnlyAttrib	= propertyNode.Attributes["ReadOnly"];
                      bool         readOnly		= (readOnlyAttrib != null) ? bool.Parse(readOnlyAttrib.Value) : false;
                      string       name			= propertyNode.Name;
                      // Surrounding whitespace is trimmed so an indented value such as "\n    1A\n
                      // " is stored as "1A".
                      string       value			= propertyNode.InnerText.Trim(new char[] { ' ', '\r', '\n', '\t' });

                      this.LoadProperty( name, readOnly, value );
                  }
                }
            } catch( XmlException x) {
                throw new BioBaseException(Properties.Resources.BadFullDeviceXml, x);
            }
        }
        
        private void LoadProperty(string name, bool readOnly, string value) {
            DeviceProperty deviceProperty;
            // Names are matched case-sensitively with the default string comparer, so "Gain" and
            // "gain" become separate entries.
            if (this.m_PropertyDictionary.TryGetValue(name, out deviceProperty)) {
                // Once a property has been changed, reloading never overwrites its value. The one
                // exception is when the incoming definition turns a writable property into a
                // read-only one.
                if (deviceProperty.Modified) {
                    // A device has dynamically defined a read-only property... Replace it.
                    if (deviceProperty.ReadOnly == false && readOnly == true) {
                        this.m_PropertyDictionary.Remove(name);
                        // A new object replaces the old one, so a caller still holding the earlier
                        // DeviceProperty will not see the read-only flag or the new value.
                        deviceProperty = new DeviceProperty(name, readOnly, m_Device);
                        deviceProperty.SetCurrentValueNoUpdate(value);
                        this.m_PropertyDictionary.Add(name, deviceProperty);
                        return;
                    } else {
                        // All non-(readonly)-definition attempts fail silently.  This method MAY get
                        // called AT MOST twice:  The first being when a backend property list 
                        // streams-in the rendered D2D document.  The second being when a user explicity
                        // reads the properties.
                        return;
                    }
                } else {
                    // An unmodified property takes the new value but keeps its original ReadOnly
                    // flag, even if the incoming definition says otherwise.
                    deviceProperty.SetCurrentValueNoUpdate(value);
                    return;
                }
            } else {
                deviceProperty = new DeviceProperty(name, readOnly, m_Device);
                deviceProperty.SetCurrentValueNoUpdate(value);
                this.m_PropertyDictionary.Add(name, deviceProperty);
            }
        }

        /// <summary>
        /// String containing XML describing the current device's properties
        /// when the PropertiesXml property is read.
        /// </summary>
        public string PropertiesXml {
            // The raw XML last loaded, returned without any edits made through DeviceProperty
            // objects.
            get { return m_PropertiesXmlDocument.InnerXml; }
        }

        /// <summary>
        /// Returns all the properties of the device as a key-value mapping.
        /// </summary>
        public Dictionary<string, DeviceProperty> PropertyDictionary {
            // The live dictionary is returned, so changes a caller makes to it affect this
            // instance directly.
            get { return m_PropertyDictionary; }
        }
        /// <summary>
        /// Pull a single property from the full Device XML.
        /// </summary>
        /// <remarks>
        /// Because there is some kludgeyness in the underpinnings, the full
        /// property list is silently (at the point of device opening) materialized
        /// into a two-level DOM, where only the bottommost level encodes
        /// Property value.
        ///
        /// Ideally, this accessor would navigate across this two-level structure.
        /// </remarks>
        public string GetPropertyValue(string propertyName) {
            //
            // Determine root element name
            //
            string propertyValue = string.Empty;
            // This looks only in the nested layout. With a flat Property list the lookup finds
            // nothing and returns an empty string.
            string xpath         = @"BioBase/DeviceProperties";

            XmlNodeList propertyNodeList = m_PropertiesXmlDocument.SelectNodes( xpath );

            if (propertyNodeList.Count == 1) {
                // There are multiple element types at this level.
                // In C# syntax, we want to select m_PropertiesXmlDocument.<Root>.<DeviceProperties>...
                XmlNode deviceProperties = propertyNodeList[0];
                // propertyName is treated as an XPath expression. A name that is not valid XPath
                // throws XPathException, which is not caught here.
                XmlNode property = deviceProperties.SelectSingleNode(propertyName);
                if (property != null) {
                    propertyValue = property.InnerText.Trim(new char[] { ' ', '\r', '\n', '\t' });
                }
            }

            return propertyValue;
        }

        /// <summary>
        /// Parses the named property as hexadecimal and returns 0 when it is missing or the nested
        /// layout is absent. For example, "1A" returns 26.
        /// </summary>
        public int GetPropertyValueInt(string propertyName) {
            //
            // Determine root element name
            //
            string xpath         = @"BioBase/DeviceProperties";
            string propertyValue = string.Empty;
            int    propertyValInt = 0;

            XmlNodeList propertyNodeList = m_PropertiesXmlDocument.SelectNodes( xpath );

            if (propertyNodeList.Count == 1) {
                // There are multiple element types at this level.
                // In C# syntax, we want to select m_PropertiesXmlDocument.<Root>.<DeviceProperties>...
                XmlNode deviceProperties = propertyNodeList[0];
                XmlNode property = deviceProperties.SelectSingleNode(propertyName);
                if (property != null) {
                    propertyValue = property.InnerText.Trim(new char[] { ' ', '\r', '\n', '\t' });
                    // The data is hex.
                    propertyValInt = System.Convert.ToInt32(propertyValue, 16);
                }
            }

            return propertyValInt;
        }
    }

    /// <summary>
    /// The DeviceProperties class describes properties unique to a device
    /// that has been opened with an instance of either a FingerDevice.
    /// When a device is first opened, a FingerDelevice
    /// object is created. This object encapsultaed a
    /// device specific DeviceProperties object.
    /// </summary>
    public class FingerDeviceProperties : DeviceProperties {
        // Constructors
        internal FingerDeviceProperties(BioDevice device) : base(device) {
        }			
    }

    /// <summary>
    /// The DeviceProperties class describes properties unique to a device
    /// that has been opened with an instance of either a IrisDevice.
    /// When a device is first opened, a IrisDevice
    /// object is created. This object encapsultaed a
    /// device specific DeviceProperties object.
    /// </summary>
    public class IrisDeviceProperties : DeviceProperties {
        // Constructors
        internal IrisDeviceProperties(BioDevice device) : base(device) {
        }			
    }

    public class FacialCaptureDeviceProperties : DeviceProperties
    {
        internal FacialCaptureDeviceProperties(BioDevice device)
            : base(device)
        {
        }
    }
}
