namespace PELTELOR.ElreVia.ProfinetIO {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Strings() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.ProfinetIO.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string DiagColumn_AlarmType {
            get {
                return ResourceManager.GetString("DiagColumn_AlarmType", resourceCulture);
            }
        }
        
        internal static string DiagColumn_Message {
            get {
                return ResourceManager.GetString("DiagColumn_Message", resourceCulture);
            }
        }
        
        internal static string DiagColumn_Sequence {
            get {
                return ResourceManager.GetString("DiagColumn_Sequence", resourceCulture);
            }
        }
        
        internal static string DiagColumn_Time {
            get {
                return ResourceManager.GetString("DiagColumn_Time", resourceCulture);
            }
        }
        
        internal static string ErrorCreateSddXmlFiles {
            get {
                return ResourceManager.GetString("ErrorCreateSddXmlFiles", resourceCulture);
            }
        }
        
        internal static string ErrorDevdescNotFound {
            get {
                return ResourceManager.GetString("ErrorDevdescNotFound", resourceCulture);
            }
        }
        
        internal static string ErrorGsdml2SddConverterMethodNotFound {
            get {
                return ResourceManager.GetString("ErrorGsdml2SddConverterMethodNotFound", resourceCulture);
            }
        }
        
        internal static string ErrorScanIdentNr {
            get {
                return ResourceManager.GetString("ErrorScanIdentNr", resourceCulture);
            }
        }
        
        internal static string ErrorServiceUnknown {
            get {
                return ResourceManager.GetString("ErrorServiceUnknown", resourceCulture);
            }
        }
        
        internal static string ErrorStationNameEmpty {
            get {
                return ResourceManager.GetString("ErrorStationNameEmpty", resourceCulture);
            }
        }
        
        internal static string IOxS_PSInput {
            get {
                return ResourceManager.GetString("IOxS_PSInput", resourceCulture);
            }
        }
        
        internal static string IOxS_PSOutput {
            get {
                return ResourceManager.GetString("IOxS_PSOutput", resourceCulture);
            }
        }
        
        internal static string IPAddressInUse {
            get {
                return ResourceManager.GetString("IPAddressInUse", resourceCulture);
            }
        }
        
        internal static string IPSettingAreEqual {
            get {
                return ResourceManager.GetString("IPSettingAreEqual", resourceCulture);
            }
        }
        
        internal static string MessageStationNameDefault {
            get {
                return ResourceManager.GetString("MessageStationNameDefault", resourceCulture);
            }
        }
        
        internal static string No_Gateway {
            get {
                return ResourceManager.GetString("No_Gateway", resourceCulture);
            }
        }
        
        internal static string PNIOSlaveUsrPrm_BitLengthColumn {
            get {
                return ResourceManager.GetString("PNIOSlaveUsrPrm_BitLengthColumn", resourceCulture);
            }
        }
        
        internal static string PNIOSlaveUsrPrm_BitOffsetColumn {
            get {
                return ResourceManager.GetString("PNIOSlaveUsrPrm_BitOffsetColumn", resourceCulture);
            }
        }
        
        internal static string PNIOSlaveUsrPrm_ByteOffsetColumn {
            get {
                return ResourceManager.GetString("PNIOSlaveUsrPrm_ByteOffsetColumn", resourceCulture);
            }
        }
        
        internal static string PNIOSlaveUsrPrm_DataTypeColumn {
            get {
                return ResourceManager.GetString("PNIOSlaveUsrPrm_DataTypeColumn", resourceCulture);
            }
        }
        
        internal static string PNIOSlaveUsrPrm_DefaultValueColumn {
            get {
                return ResourceManager.GetString("PNIOSlaveUsrPrm_DefaultValueColumn", resourceCulture);
            }
        }
        
        internal static string PNIOSlaveUsrPrm_ParameterColumn {
            get {
                return ResourceManager.GetString("PNIOSlaveUsrPrm_ParameterColumn", resourceCulture);
            }
        }
        
        internal static string PNIOSlaveUsrPrm_ValueColumn {
            get {
                return ResourceManager.GetString("PNIOSlaveUsrPrm_ValueColumn", resourceCulture);
            }
        }
        
        internal static string PNIOSlaveUsrPrm_ValueRangeColumn {
            get {
                return ResourceManager.GetString("PNIOSlaveUsrPrm_ValueRangeColumn", resourceCulture);
            }
        }
        
        internal static string ScanGetIMData_InvalidDataError {
            get {
                return ResourceManager.GetString("ScanGetIMData_InvalidDataError", resourceCulture);
            }
        }
        
        internal static string ScanGetIMData_StackError {
            get {
                return ResourceManager.GetString("ScanGetIMData_StackError", resourceCulture);
            }
        }
        
        internal static string ScanIMFailedNoDevdesc {
            get {
                return ResourceManager.GetString("ScanIMFailedNoDevdesc", resourceCulture);
            }
        }
        
        internal static string ScanIdentNrValidIP {
            get {
                return ResourceManager.GetString("ScanIdentNrValidIP", resourceCulture);
            }
        }
        
        internal static string ScanInvalidIP {
            get {
                return ResourceManager.GetString("ScanInvalidIP", resourceCulture);
            }
        }
        
        internal static string ScanInvalidStationname {
            get {
                return ResourceManager.GetString("ScanInvalidStationname", resourceCulture);
            }
        }
        
        internal static string ScanInvalidSubnetMask {
            get {
                return ResourceManager.GetString("ScanInvalidSubnetMask", resourceCulture);
            }
        }
        
        internal static string ScanNoDevdescInstalled {
            get {
                return ResourceManager.GetString("ScanNoDevdescInstalled", resourceCulture);
            }
        }
        
        internal static string ScanNoFreeIPAddresse {
            get {
                return ResourceManager.GetString("ScanNoFreeIPAddresse", resourceCulture);
            }
        }
        
        internal static string ScanReadIdentNrFailed {
            get {
                return ResourceManager.GetString("ScanReadIdentNrFailed", resourceCulture);
            }
        }
        
        internal static string ScanValidIPRequired {
            get {
                return ResourceManager.GetString("ScanValidIPRequired", resourceCulture);
            }
        }
        
        internal static string ScanValidStationnameRequired {
            get {
                return ResourceManager.GetString("ScanValidStationnameRequired", resourceCulture);
            }
        }
        
        internal static string ScanVendorAndDeviceIDMismatch {
            get {
                return ResourceManager.GetString("ScanVendorAndDeviceIDMismatch", resourceCulture);
            }
        }
        
        internal static System.Drawing.Icon InputChannelSmall {
            get {
                object obj = ResourceManager.GetObject("InputChannelSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OutputChannelSmall {
            get {
                object obj = ResourceManager.GetObject("OutputChannelSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon ParameterSmall {
            get {
                object obj = ResourceManager.GetObject("ParameterSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon StructuredParameterSmall {
            get {
                object obj = ResourceManager.GetObject("StructuredParameterSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon ManualAddress {
            get {
                object obj = ResourceManager.GetObject("ManualAddress", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
    }
}
