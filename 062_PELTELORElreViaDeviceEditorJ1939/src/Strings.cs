/*
 * Exposes the J1939 editor texts as static properties that read Strings.resx through one shared
 * ResourceManager. Every getter passes resourceCulture, so setting Culture switches the language
 * of all later lookups. The texts serve as grid property names, help texts and categories for
 * ConfigParameterGroup, and as labels and column headers in the Add dialogs.
 */
using System.Globalization;
using System.Resources;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    /// <summary>
    /// The texts of the J1939 editors (Strings.resx).
    /// </summary>
    internal class Strings
    {
        /// <summary>
        /// Created on the first ResourceManager access and reused afterwards.
        /// </summary>
        private static ResourceManager resourceMan;
        /// <summary>
        /// Null by default, which makes GetString use the thread's current UI culture.
        /// </summary>
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // The base name must equal the embedded resource's manifest name; if it does not,
                // GetString throws a MissingManifestResourceException.
                if (resourceMan == null)
                    resourceMan = new ResourceManager("PELTELOR.ElreVia.DeviceEditorJ1939.Strings", typeof(Strings).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            // The field is static, so the value set here applies to every thread and every editor.
            set { resourceCulture = value; }
        }

        internal static string BitPosition
        {
            // Each key is a literal that must match the resx entry name exactly. An entry that is
            // missing makes GetString return null.
            get { return ResourceManager.GetString("BitPosition", resourceCulture); }
        }

        internal static string BitPositionDescription
        {
            get { return ResourceManager.GetString("BitPositionDescription", resourceCulture); }
        }

        internal static string BitSizeDescription
        {
            get { return ResourceManager.GetString("BitSizeDescription", resourceCulture); }
        }

        internal static string Broadcast
        {
            get { return ResourceManager.GetString("Broadcast", resourceCulture); }
        }

        internal static string ByteOrder
        {
            get { return ResourceManager.GetString("ByteOrder", resourceCulture); }
        }

        internal static string ByteOrderBigEnd
        {
            get { return ResourceManager.GetString("ByteOrderBigEnd", resourceCulture); }
        }

        internal static string ByteOrderDescription
        {
            get { return ResourceManager.GetString("ByteOrderDescription", resourceCulture); }
        }

        internal static string ByteOrderLittleEnd
        {
            get { return ResourceManager.GetString("ByteOrderLittleEnd", resourceCulture); }
        }

        internal static string BytePosition
        {
            get { return ResourceManager.GetString("BytePosition", resourceCulture); }
        }

        internal static string BytePositionDescription
        {
            get { return ResourceManager.GetString("BytePositionDescription", resourceCulture); }
        }

        internal static string ConversionCategory
        {
            get { return ResourceManager.GetString("ConversionCategory", resourceCulture); }
        }

        internal static string CycleTime
        {
            // Display name of the cycle time grid property, which edits a uint limited to 0
            // through int.MaxValue.
            get { return ResourceManager.GetString("CycleTime", resourceCulture); }
        }

        internal static string CycleTimeDescription
        {
            get { return ResourceManager.GetString("CycleTimeDescription", resourceCulture); }
        }

        internal static string DataType
        {
            get { return ResourceManager.GetString("DataType", resourceCulture); }
        }

        internal static string DataTypeDecription
        {
            // The key is spelled as it stands here, so renaming it on only one side, the code or
            // the resx, makes this getter return null.
            get { return ResourceManager.GetString("DataTypeDecription", resourceCulture); }
        }

        internal static string DatabasePageName
        {
            get { return ResourceManager.GetString("DatabasePageName", resourceCulture); }
        }

        internal static string Description
        {
            // Serves as the description column header and user-page label in both Add dialogs, and
            // as the grid name of DESCRIPTION_ID.
            get { return ResourceManager.GetString("Description", resourceCulture); }
        }

        internal static string DescriptionDescription
        {
            // Help text of the multi-line description grid property.
            get { return ResourceManager.GetString("DescriptionDescription", resourceCulture); }
        }

        internal static string DestinationAddress
        {
            // Name of the destination property, limited to 0 through 255. It is visible only on
            // unhidden Tx groups of type P2P.
            get { return ResourceManager.GetString("DestinationAddress", resourceCulture); }
        }

        internal static string DestinationAddressDescription
        {
            get { return ResourceManager.GetString("DestinationAddressDescription", resourceCulture); }
        }

        internal static string DeviceGeneralPageName
        {
            get { return ResourceManager.GetString("DeviceGeneralPageName", resourceCulture); }
        }

        internal static string DeviceRxSignalsPageName
        {
            get { return ResourceManager.GetString("DeviceRxSignalsPageName", resourceCulture); }
        }

        internal static string DeviceTxSignalsPageName
        {
            get { return ResourceManager.GetString("DeviceTxSignalsPageName", resourceCulture); }
        }

        internal static string Double
        {
            get { return ResourceManager.GetString("Double", resourceCulture); }
        }

        internal static string EnableColumn
        {
            get { return ResourceManager.GetString("EnableColumn", resourceCulture); }
        }

        internal static string EnableConv
        {
            get { return ResourceManager.GetString("EnableConv", resourceCulture); }
        }

        internal static string EnableConvDescription
        {
            get { return ResourceManager.GetString("EnableConvDescription", resourceCulture); }
        }

        internal static string ErrorEmptyText
        {
            get { return ResourceManager.GetString("ErrorEmptyText", resourceCulture); }
        }

        internal static string ErrorNoDoubleValue
        {
            get { return ResourceManager.GetString("ErrorNoDoubleValue", resourceCulture); }
        }

        internal static string ErrorWrongPGType
        {
            get { return ResourceManager.GetString("ErrorWrongPGType", resourceCulture); }
        }

        internal static string Float
        {
            get { return ResourceManager.GetString("Float", resourceCulture); }
        }

        internal static string GeneralCategory
        {
            // Category of the name and description grid properties.
            get { return ResourceManager.GetString("GeneralCategory", resourceCulture); }
        }

        internal static string IECDataType
        {
            get { return ResourceManager.GetString("IECDataType", resourceCulture); }
        }

        internal static string IECDataTypeDescription
        {
            get { return ResourceManager.GetString("IECDataTypeDescription", resourceCulture); }
        }

        internal static string IndustryGroup0
        {
            get { return ResourceManager.GetString("IndustryGroup0", resourceCulture); }
        }

        internal static string IndustryGroup1
        {
            get { return ResourceManager.GetString("IndustryGroup1", resourceCulture); }
        }

        internal static string IndustryGroup2
        {
            get { return ResourceManager.GetString("IndustryGroup2", resourceCulture); }
        }

        internal static string IndustryGroup3
        {
            get { return ResourceManager.GetString("IndustryGroup3", resourceCulture); }
        }

        internal static string IndustryGroup4
        {
            get { return ResourceManager.GetString("IndustryGroup4", resourceCulture); }
        }

        internal static string IndustryGroup5
        {
            get { return ResourceManager.GetString("IndustryGroup5", resourceCulture); }
        }

        internal static string IndustryGroup67
        {
            get { return ResourceManager.GetString("IndustryGroup67", resourceCulture); }
        }

        internal static string Length
        {
            // Label of the PG dialog's user-page box bound to Length.
            get { return ResourceManager.GetString("Length", resourceCulture); }
        }

        internal static string LengthBits
        {
            // Label of the signal dialog's user-page box bound to BitSize.
            get { return ResourceManager.GetString("LengthBits", resourceCulture); }
        }

        internal static string MaxValue
        {
            get { return ResourceManager.GetString("MaxValue", resourceCulture); }
        }

        internal static string MaxValueDescription
        {
            get { return ResourceManager.GetString("MaxValueDescription", resourceCulture); }
        }

        internal static string MinValue
        {
            get { return ResourceManager.GetString("MinValue", resourceCulture); }
        }

        internal static string MinValueDescription
        {
            get { return ResourceManager.GetString("MinValueDescription", resourceCulture); }
        }

        internal static string Name
        {
            // Serves as the grid name of NAME_ID and as a label or column header in both Add
            // dialogs.
            get { return ResourceManager.GetString("Name", resourceCulture); }
        }

        internal static string Offset
        {
            get { return ResourceManager.GetString("Offset", resourceCulture); }
        }

        internal static string OffsetDescription
        {
            get { return ResourceManager.GetString("OffsetDescription", resourceCulture); }
        }

        internal static string PGNSPNColumn
        {
            get { return ResourceManager.GetString("PGNSPNColumn", resourceCulture); }
        }

        internal static string PGNameDescription
        {
            // Help text of the group's name property; signals use SignalNameDescription instead.
            get { return ResourceManager.GetString("PGNameDescription", resourceCulture); }
        }

        internal static string PGTypeColumn
        {
            get { return ResourceManager.GetString("PGTypeColumn", resourceCulture); }
        }

        internal static string Peer2Peer
        {
            get { return ResourceManager.GetString("Peer2Peer", resourceCulture); }
        }

        internal static string Priority
        {
            // Name of the priority grid property, whose range is 0 through 7. The PG dialog's user
            // page uses a fixed "Priority" label instead of this text.
            get { return ResourceManager.GetString("Priority", resourceCulture); }
        }

        internal static string PriorityDescription
        {
            get { return ResourceManager.GetString("PriorityDescription", resourceCulture); }
        }

        internal static string SPN
        {
            // Serves as the signal dialog's first column header, 80 pixels wide, and as the label
            // of its SPN box.
            get { return ResourceManager.GetString("SPN", resourceCulture); }
        }

        internal static string SPNDescription
        {
            get { return ResourceManager.GetString("SPNDescription", resourceCulture); }
        }

        internal static string Scaling
        {
            get { return ResourceManager.GetString("Scaling", resourceCulture); }
        }

        internal static string ScalingDescription
        {
            get { return ResourceManager.GetString("ScalingDescription", resourceCulture); }
        }

        internal static string SignalNameDescription
        {
            get { return ResourceManager.GetString("SignalNameDescription", resourceCulture); }
        }

        internal static string Signed
        {
            get { return ResourceManager.GetString("Signed", resourceCulture); }
        }

        internal static string SourceAddress
        {
            // Name of the source address property, limited to 0 through 255. It is visible only on
            // Rx groups of type P2P.
            get { return ResourceManager.GetString("SourceAddress", resourceCulture); }
        }

        internal static string SourceAddressDescription
        {
            get { return ResourceManager.GetString("SourceAddressDescription", resourceCulture); }
        }

        internal static string TransmissionCategory
        {
            // Category of the priority, transmission mode, cycle time, destination and source
            // address properties.
            get { return ResourceManager.GetString("TransmissionCategory", resourceCulture); }
        }

        internal static string TransmissionMode
        {
            // Display name of the transmission mode property, which is edited through a drop-down
            // of the four mode texts below.
            get { return ResourceManager.GetString("TransmissionMode", resourceCulture); }
        }

        internal static string TransmissionModeCoS
        {
            // The drop-down lists CoS, Triggered, Cyclic and OnRequest in the same order as the
            // TransmissionMode enum values 0 to 3.
            get { return ResourceManager.GetString("TransmissionModeCoS", resourceCulture); }
        }

        internal static string TransmissionModeCyclic
        {
            get { return ResourceManager.GetString("TransmissionModeCyclic", resourceCulture); }
        }

        internal static string TransmissionModeDescription
        {
            get { return ResourceManager.GetString("TransmissionModeDescription", resourceCulture); }
        }

        internal static string TransmissionModeOnRequest
        {
            get { return ResourceManager.GetString("TransmissionModeOnRequest", resourceCulture); }
        }

        internal static string TransmissionModeTriggered
        {
            get { return ResourceManager.GetString("TransmissionModeTriggered", resourceCulture); }
        }

        internal static string Unit
        {
            get { return ResourceManager.GetString("Unit", resourceCulture); }
        }

        internal static string UnitDescription
        {
            get { return ResourceManager.GetString("UnitDescription", resourceCulture); }
        }

        internal static string Unsigned
        {
            get { return ResourceManager.GetString("Unsigned", resourceCulture); }
        }
    }
}
