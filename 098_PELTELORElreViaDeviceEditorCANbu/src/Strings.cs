using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    internal class Strings
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Strings()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    System.Resources.ResourceManager d =
                        new System.Resources.ResourceManager("PELTELOR.ElreVia.DeviceEditorCANbusDevice.Strings", typeof(Strings).Assembly);
                    resourceMan = d;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string ConfigConversionError
        {
            get { return ResourceManager.GetString("ConfigConversionError", resourceCulture); }
        }

        internal static string ConfigDowngrade
        {
            get { return ResourceManager.GetString("ConfigDowngrade", resourceCulture); }
        }

        internal static string DeleteData
        {
            get { return ResourceManager.GetString("DeleteData", resourceCulture); }
        }

        internal static string EDSImportObjectSkipped
        {
            get { return ResourceManager.GetString("EDSImportObjectSkipped", resourceCulture); }
        }

        internal static string ErrorNameAlreadyDefined
        {
            get { return ResourceManager.GetString("ErrorNameAlreadyDefined", resourceCulture); }
        }

        internal static string ErrorNotIdentfier
        {
            get { return ResourceManager.GetString("ErrorNotIdentfier", resourceCulture); }
        }

        internal static string GeneralConfigPage
        {
            get { return ResourceManager.GetString("GeneralConfigPage", resourceCulture); }
        }

        internal static string IndexAlreadyInUse
        {
            get { return ResourceManager.GetString("IndexAlreadyInUse", resourceCulture); }
        }

        internal static string IoRangeInputsDefault
        {
            get { return ResourceManager.GetString("IoRangeInputsDefault", resourceCulture); }
        }

        internal static string IoRangeOutputsDefault
        {
            get { return ResourceManager.GetString("IoRangeOutputsDefault", resourceCulture); }
        }

        internal static string ObjectDictionaryPage
        {
            get { return ResourceManager.GetString("ObjectDictionaryPage", resourceCulture); }
        }

        internal static string OD_HighLimit
        {
            get { return ResourceManager.GetString("OD_HighLimit", resourceCulture); }
        }

        internal static string OD_LowLimit
        {
            get { return ResourceManager.GetString("OD_LowLimit", resourceCulture); }
        }

        internal static string OD_Mappable
        {
            get { return ResourceManager.GetString("OD_Mappable", resourceCulture); }
        }

        internal static string ODAccessType
        {
            get { return ResourceManager.GetString("ODAccessType", resourceCulture); }
        }

        internal static string ODDatatype
        {
            get { return ResourceManager.GetString("ODDatatype", resourceCulture); }
        }

        internal static string ODDefaultValue
        {
            get { return ResourceManager.GetString("ODDefaultValue", resourceCulture); }
        }

        internal static string ODIndex
        {
            get { return ResourceManager.GetString("ODIndex", resourceCulture); }
        }

        internal static string ODName
        {
            get { return ResourceManager.GetString("ODName", resourceCulture); }
        }

        internal static string RxPDOPage
        {
            get { return ResourceManager.GetString("RxPDOPage", resourceCulture); }
        }

        internal static string SdoRangeDefault
        {
            get { return ResourceManager.GetString("SdoRangeDefault", resourceCulture); }
        }

        internal static string TreeTableColumnBitLength
        {
            get { return ResourceManager.GetString("TreeTableColumnBitLength", resourceCulture); }
        }

        internal static string TreetableColumnCount
        {
            get { return ResourceManager.GetString("TreetableColumnCount", resourceCulture); }
        }

        internal static string TreetableColumnDatatype
        {
            get { return ResourceManager.GetString("TreetableColumnDatatype", resourceCulture); }
        }

        internal static string TreetableColumnForceNewPdo
        {
            get { return ResourceManager.GetString("TreetableColumnForceNewPdo", resourceCulture); }
        }

        internal static string TreetableColumnIndex
        {
            get { return ResourceManager.GetString("TreetableColumnIndex", resourceCulture); }
        }

        internal static string TreetableColumnName
        {
            get { return ResourceManager.GetString("TreetableColumnName", resourceCulture); }
        }

        internal static string TreetableColumnRangeName
        {
            get { return ResourceManager.GetString("TreetableColumnRangeName", resourceCulture); }
        }

        internal static string TreeTableColumnSubIndex
        {
            get { return ResourceManager.GetString("TreeTableColumnSubIndex", resourceCulture); }
        }

        internal static string TxPDOPage
        {
            get { return ResourceManager.GetString("TxPDOPage", resourceCulture); }
        }

        internal static string WarningImportEDSFile
        {
            get { return ResourceManager.GetString("WarningImportEDSFile", resourceCulture); }
        }
    }
}

[System.Flags]
public enum ObjectProperties : int
{
    NONE = 0,
    READ_ACCESS = 1,
    WRITE_ACCESS = 2,
    FORMULA = 4,
    EXTERNAL_MEMORY = 8,
    REFUSE_SDO_ACCESS = 16
}
