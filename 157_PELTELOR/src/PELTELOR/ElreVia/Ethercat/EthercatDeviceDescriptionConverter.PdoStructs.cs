/*
 * Builds, through a device description builder, the struct types that describe EtherCAT process
 * data objects: an entry struct with unsigned location fields and two slot-dependency flags, an
 * info struct with four string fields, and a PDO struct with counts, an index, flags, sync values
 * and a name. Every component's label is a string reference registered under LANG_E, with one
 * constant passed as both identifier and text. So each reference is created before the
 * AddComponent call that takes it. All results live only in the builder: the method returns
 * nothing and keeps nothing beyond its locals.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder;

namespace PELTELOR.ElreVia.Ethercat
{
    public partial class EthercatDeviceDescriptionConverter : IDeviceDescriptionConverter4
    {
        /// <summary>
        /// Changes the builder only through AddStringRef, AddStructType, AddComponent and
        /// SetDescription. Each handle it gets back is held in a local just long enough to attach
        /// components or labels, so calling it twice would ask the builder to add every type and
        /// string again.
        /// </summary>
        void CreatePdoStructs(IBuilder3 builder)
        {
            // The returned reference is not stored, because AddStructType below takes only the
            // name constant and no string reference.
            builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_PDO_ENTRY, ETCConstants.ETC_PARAMETER_PDO_ENTRY); // entry
            // Each reference passes the same constant as both its second and third argument, so
            // the visible label equals the key. Changing one of these constants changes both at
            // once.
            IBuilderStringRef strRefPdoEntry_Index = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_ENTRY_INDEX, ETCConstants.ETC_PARAMETER_ENTRY_INDEX); // entry: strRefPdoEntry_Index
            IBuilderStringRef strRefPdoEntry_SubIndex = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_ENTRY_SUBINDEX, ETCConstants.ETC_PARAMETER_ENTRY_SUBINDEX); // entry: strRefPdoEntry_SubIndex
            IBuilderStringRef strRefPdoEntry_Size = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_ENTRY_SIZE, ETCConstants.ETC_PARAMETER_ENTRY_SIZE); // entry: strRefPdoEntry_Size
            IBuilderStringRef strRefPdoEntry_Offset = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_ENTRY_OFFSET, ETCConstants.ETC_PARAMETER_ENTRY_OFFSET); // entry: strRefPdoEntry_Offset
            IBuilderStringRef strRefPdoEntry_Dependonslot = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOT, ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOT); // entry: strRefPdoEntry_Dependonslot
            IBuilderStringRef strRefPdoEntry_Dependonslotgroup = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOTGROUP, ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOTGROUP); // entry: strRefPdoEntry_Dependonslotgroup
            IBuilderStringRef strRefPdoInfo_Name = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_ENTRY_NAME, ETCConstants.ETC_PARAMETER_ENTRY_NAME); // entry: strRefPdoInfo_Name
            IBuilderStringRef strRefPdoEntry_DataType = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_ENTRY_DATATYPE, ETCConstants.ETC_PARAMETER_ENTRY_DATATYPE); // entry: strRefPdoEntry_DataType
            IBuilderStringRef strRefPdoEntry_Default = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_ENTRY_DEFAULT, ETCConstants.ETC_PARAMETER_ENTRY_DEFAULT); // entry: strRefPdoEntry_Default
            IBuilderStringRef strRefPdoEntry_Comment = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_ENTRY_COMMENT, ETCConstants.ETC_PARAMETER_ENTRY_COMMENT); // entry: strRefPdoEntry_Comment

            // entry
            IBuilderStructType structPdoEntry = builder.AddStructType(ETCConstants.ETC_PARAMETER_PDO_ENTRY); // entry
	        // The info struct is created next to the entry struct but gets its components only
	        // after all entry components are added, starting with the name component further down.
	        IBuilderStructType structPdoInfo = builder.AddStructType(ETCConstants.ETC_PARAMETER_PDO_INFO);

            // entry
            IBuilderComponent builderCompIndex = structPdoEntry.AddComponent(ETCConstants.ETC_PARAMETER_ENTRY_INDEX, PREFIX_STD_UINT, null, strRefPdoEntry_Index); // entry: ETCConstants.ETC_PARAMETER_ENTRY_INDEX
            builderCompIndex.SetDescription(strRefPdoEntry_Index);
            IBuilderComponent builderCompSubIndex = structPdoEntry.AddComponent(ETCConstants.ETC_PARAMETER_ENTRY_SUBINDEX, PREFIX_STD_UINT, null, strRefPdoEntry_SubIndex); // entry: ETCConstants.ETC_PARAMETER_ENTRY_SUBINDEX
            builderCompSubIndex.SetDescription(strRefPdoEntry_SubIndex);
            // Size and offset share the unsigned prefix with index and subindex, so all four
            // location fields of an entry use one numeric kind.
            IBuilderComponent builderCompSize = structPdoEntry.AddComponent(ETCConstants.ETC_PARAMETER_ENTRY_SIZE, PREFIX_STD_UINT, null, strRefPdoEntry_Size); // entry: ETCConstants.ETC_PARAMETER_ENTRY_SIZE
            builderCompSize.SetDescription(strRefPdoEntry_Size);
            IBuilderComponent builderCompOffset = structPdoEntry.AddComponent(ETCConstants.ETC_PARAMETER_ENTRY_OFFSET, PREFIX_STD_UINT, null, strRefPdoEntry_Offset); // entry: ETCConstants.ETC_PARAMETER_ENTRY_OFFSET
            builderCompOffset.SetDescription(strRefPdoEntry_Offset);
            // These two flags are named with the PDO-level constants, the same names the PDO
            // struct uses at the end, while their labels come from the entry-level references
            // created above.
            IBuilderComponent builderDependonslot = structPdoEntry.AddComponent(ETCConstants.ETC_PARAMETER_PDO_DEPENDONSLOT, PREFIX_STD_BOOL, null, strRefPdoEntry_Dependonslot); // entry: ETCConstants.ETC_PARAMETER_PDO_DEPENDONSLOT
            builderDependonslot.SetDescription(strRefPdoEntry_Dependonslot);
            IBuilderComponent builderDependonslotgroup = structPdoEntry.AddComponent(ETCConstants.ETC_PARAMETER_PDO_DEPENDONSLOTGROUP, PREFIX_STD_BOOL, null, strRefPdoEntry_Dependonslotgroup); // entry: ETCConstants.ETC_PARAMETER_PDO_DEPENDONSLOTGROUP
            builderDependonslotgroup.SetDescription(strRefPdoEntry_Dependonslotgroup);
	        // From here on, components go into the info struct rather than the entry struct, and
	        // all four of them are string-typed.
	        IBuilderComponent builderPdoInfoName = structPdoInfo.AddComponent(ETCConstants.ETC_PARAMETER_ENTRY_NAME, PREFIX_STD_STRING, null, strRefPdoInfo_Name); // entry: ETCConstants.ETC_PARAMETER_ENTRY_NAME
	        builderPdoInfoName.SetDescription(strRefPdoInfo_Name);
	        IBuilderComponent builderCompDataType = structPdoInfo.AddComponent(ETCConstants.ETC_PARAMETER_ENTRY_DATATYPE, PREFIX_STD_STRING, null, strRefPdoEntry_DataType); // entry: ETCConstants.ETC_PARAMETER_ENTRY_DATATYPE
            builderCompDataType.SetDescription(strRefPdoEntry_DataType);
            IBuilderComponent builderCompDefault = structPdoInfo.AddComponent(ETCConstants.ETC_PARAMETER_ENTRY_DEFAULT, PREFIX_STD_STRING, null, strRefPdoEntry_Default); // entry: ETCConstants.ETC_PARAMETER_ENTRY_DEFAULT
            builderCompDefault.SetDescription(strRefPdoEntry_Default);
            IBuilderComponent builderCompComment = structPdoInfo.AddComponent(ETCConstants.ETC_PARAMETER_ENTRY_COMMENT, PREFIX_STD_STRING, null, strRefPdoEntry_Comment); // entry: ETCConstants.ETC_PARAMETER_ENTRY_COMMENT
            builderCompComment.SetDescription(strRefPdoEntry_Comment);
            // String references for the PDO struct are registered only after both earlier structs
            // are filled. Each must still exist before the AddComponent call below that receives
            // it.
            IBuilderStringRef strRefPdo_NumberOfExcludes = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_PDO_NUMBEROFEXCLUDES, ETCConstants.ETC_PARAMETER_PDO_NUMBEROFEXCLUDES);
            IBuilderStringRef strRefPdo_NumberOfEntries = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_PDO_NUMBEROFENTRIES, ETCConstants.ETC_PARAMETER_PDO_NUMBEROFENTRIES);
            IBuilderStringRef strRefPdo_Index = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_PDO_INDEX, ETCConstants.ETC_PARAMETER_PDO_INDEX);
            IBuilderStringRef strRefPdo_Name = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_PDO_NAME, ETCConstants.ETC_PARAMETER_PDO_NAME);
            IBuilderStringRef strRefPdo_Fixed = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_PDO_FIXED, ETCConstants.ETC_PARAMETER_PDO_FIXED);
            IBuilderStringRef strRefPdo_Mandatory = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_PDO_MANDATORY, ETCConstants.ETC_PARAMETER_PDO_MANDATORY);
            IBuilderStringRef strRefPdo_Virtual = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_PDO_VIRTUAL, ETCConstants.ETC_PARAMETER_PDO_VIRTUAL);
            IBuilderStringRef strRefPdo_Sm = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_PDO_SM, ETCConstants.ETC_PARAMETER_PDO_SM);
            IBuilderStringRef strRefPdo_Su = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_PDO_SU, ETCConstants.ETC_PARAMETER_PDO_SU);
            // These two reuse the entry-level dependonslot keys already registered near the top,
            // so AddStringRef receives those keys a second time within this method.
            IBuilderStringRef strRefPdo_Dependonslot = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOT, ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOT);
            IBuilderStringRef strRefPdo_Dependonslotgroup = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOTGROUP, ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOTGROUP);

            // The PDO struct uses signed int for the two counts, sm and su, unsigned for the
            // index, and bool for the fixed, mandatory and virtual flags. Unlike the two structs
            // above, none of these components gets a SetDescription call; each has only the
            // reference passed to AddComponent.
            IBuilderStructType structPdo = builder.AddStructType(ETCConstants.ETC_PARAMETER_PDO_TYPE_RXTX);
            structPdo.AddComponent(ETCConstants.ETC_PARAMETER_PDO_NUMBEROFEXCLUDES, PREFIX_STD_INT, null, strRefPdo_NumberOfExcludes);
            structPdo.AddComponent(ETCConstants.ETC_PARAMETER_PDO_NUMBEROFENTRIES, PREFIX_STD_INT, null, strRefPdo_NumberOfEntries);
            structPdo.AddComponent(ETCConstants.ETC_PARAMETER_PDO_INDEX, PREFIX_STD_UINT, null, strRefPdo_Index);
            structPdo.AddComponent(ETCConstants.ETC_PARAMETER_PDO_FIXED, PREFIX_STD_BOOL, null, strRefPdo_Fixed);
            structPdo.AddComponent(ETCConstants.ETC_PARAMETER_PDO_MANDATORY, PREFIX_STD_BOOL, null, strRefPdo_Mandatory);
            structPdo.AddComponent(ETCConstants.ETC_PARAMETER_PDO_VIRTUAL, PREFIX_STD_BOOL, null, strRefPdo_Virtual);
            structPdo.AddComponent(ETCConstants.ETC_PARAMETER_PDO_SM, PREFIX_STD_INT, null, strRefPdo_Sm);
            structPdo.AddComponent(ETCConstants.ETC_PARAMETER_PDO_SU, PREFIX_STD_INT, null, strRefPdo_Su);
            // The name is added after the numeric and flag components rather than beside the
            // index, so it comes late in the order of this struct's components.
            structPdo.AddComponent(ETCConstants.ETC_PARAMETER_PDO_NAME, PREFIX_STD_STRING, null, strRefPdo_Name);
            // The last two components carry the same name constants as the entry struct's flags,
            // so a PDO and each of its entries expose the slot-dependency flags under identical
            // names.
            structPdo.AddComponent(ETCConstants.ETC_PARAMETER_PDO_DEPENDONSLOT, PREFIX_STD_BOOL, null, strRefPdo_Dependonslot);
            structPdo.AddComponent(ETCConstants.ETC_PARAMETER_PDO_DEPENDONSLOTGROUP, PREFIX_STD_BOOL, null, strRefPdo_Dependonslotgroup);
        }
    }
}
