namespace BrivoVik.BioBaseDotNet.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BrivoVik.BioBaseDotNet.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attempted to set value for a read-only BelvevexCapture.BioBase.DeviceProperty.
        /// </summary>
        internal static string AttemptToSetReadOnlyProperty {
            get {
                return ResourceManager.GetString("AttemptToSetReadOnlyProperty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bad XML returned by BioB_GetDevicesInfo.
        /// </summary>
        internal static string BadDevicesInfoXml {
            get {
                return ResourceManager.GetString("BadDevicesInfoXml", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to BioB device, specified by DeviceNode, contains a BadFullDeviceXml attribute.
        /// </summary>
        internal static string BadFullDeviceXml {
            get {
                return ResourceManager.GetString("BadFullDeviceXml", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Badly-formed device properties xml.
        /// </summary>
        internal static string BadPropertiesXml {
            get {
                return ResourceManager.GetString("BadPropertiesXml", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Call to BioBase API failed..
        /// </summary>
        internal static string BioBaseCallFailed {
            get {
                return ResourceManager.GetString("BioBaseCallFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to BioBase SDK is not installed or is missing.
        /// </summary>
        internal static string BioBMissing {
            get {
                return ResourceManager.GetString("BioBMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to BelvevexIris BioBase SDK allocation error, which was likely caused by a lack of contiguous memory. A complete restart may be required..
        /// </summary>
        internal static string BelvevexIrisAllocationError {
            get {
                return ResourceManager.GetString("BelvevexIrisAllocationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid input to BelvevexIris BioBase SDK method..
        /// </summary>
        internal static string BelvevexIrisInvalidInput {
            get {
                return ResourceManager.GetString("BelvevexIrisInvalidInput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device category must be set before device can be properly opened and used.
        /// </summary>
        internal static string DeviceCategoryMustBeSet {
            get {
                return ResourceManager.GetString("DeviceCategoryMustBeSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DeviceCategory is not supported by the device.
        /// </summary>
        internal static string DeviceCategoryNotSupported {
            get {
                return ResourceManager.GetString("DeviceCategoryNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attempted to use a device that was not open. Open the device before using: &apos;{0}&apos;.
        /// </summary>
        internal static string DeviceNotOpen {
            get {
                return ResourceManager.GetString("DeviceNotOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is not a valid device property name..
        /// </summary>
        internal static string DevicePropertyNameInvalid {
            get {
                return ResourceManager.GetString("DevicePropertyNameInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is a device property that cannot be changed..
        /// </summary>
        internal static string DevicePropertyReadOnly {
            get {
                return ResourceManager.GetString("DevicePropertyReadOnly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is not a valid value for device property {1}..
        /// </summary>
        internal static string DevicePropertyValueInvalid {
            get {
                return ResourceManager.GetString("DevicePropertyValueInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Property value not available. Could be an unsupported device property, or BioB has access to device but not properties, try to re-open the device..
        /// </summary>
        internal static string PropertyNotAvailable {
            get {
                return ResourceManager.GetString("PropertyNotAvailable", resourceCulture);
            }
        }
    }
}
