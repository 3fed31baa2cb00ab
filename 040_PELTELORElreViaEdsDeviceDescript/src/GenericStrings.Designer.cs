namespace PELTELOR.ElreVia.EdsDeviceDescriptionConverter {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class GenericStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal GenericStrings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.EdsDeviceDescriptionConverter.GenericStrings", typeof(GenericStrings).Assembly);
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
        
        internal static string CANopenDCFDesc {
            get {
                return ResourceManager.GetString("CANopenDCFDesc", resourceCulture);
            }
        }
        
        internal static string CANopenEDSDesc {
            get {
                return ResourceManager.GetString("CANopenEDSDesc", resourceCulture);
            }
        }
        
        internal static string CANopenInvalidProductCode {
            get {
                return ResourceManager.GetString("CANopenInvalidProductCode", resourceCulture);
            }
        }
        
        internal static string CANopenInvalidVendorNumber {
            get {
                return ResourceManager.GetString("CANopenInvalidVendorNumber", resourceCulture);
            }
        }
        
        internal static string CANopenManagerDCFNotSupported {
            get {
                return ResourceManager.GetString("CANopenManagerDCFNotSupported", resourceCulture);
            }
        }
        
        internal static string CANopenNoProductCode {
            get {
                return ResourceManager.GetString("CANopenNoProductCode", resourceCulture);
            }
        }
        
        internal static string CANopenNoVendorNumber {
            get {
                return ResourceManager.GetString("CANopenNoVendorNumber", resourceCulture);
            }
        }
        
        internal static string DCFNotSupported {
            get {
                return ResourceManager.GetString("DCFNotSupported", resourceCulture);
            }
        }
        
        internal static string DeviceNetNotSupported {
            get {
                return ResourceManager.GetString("DeviceNetNotSupported", resourceCulture);
            }
        }
        
        internal static string EdsDeviceDescriptionConverter_Name {
            get {
                return ResourceManager.GetString("EdsDeviceDescriptionConverter_Name", resourceCulture);
            }
        }
        
        internal static string ErrorReadingCIPEDS {
            get {
                return ResourceManager.GetString("ErrorReadingCIPEDS", resourceCulture);
            }
        }
        
        internal static string EthernetIPModularNotSupported {
            get {
                return ResourceManager.GetString("EthernetIPModularNotSupported", resourceCulture);
            }
        }
        
        internal static string FileFilterWithDCF {
            get {
                return ResourceManager.GetString("FileFilterWithDCF", resourceCulture);
            }
        }
        
        internal static string FileFilterWithoutDCF {
            get {
                return ResourceManager.GetString("FileFilterWithoutDCF", resourceCulture);
            }
        }
        
        internal static string InvalidIdentificationPrompt {
            get {
                return ResourceManager.GetString("InvalidIdentificationPrompt", resourceCulture);
            }
        }
        
        internal static string NoEDSFile {
            get {
                return ResourceManager.GetString("NoEDSFile", resourceCulture);
            }
        }
    }
}
