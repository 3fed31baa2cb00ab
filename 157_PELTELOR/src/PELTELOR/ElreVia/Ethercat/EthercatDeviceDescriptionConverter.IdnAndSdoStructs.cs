/*
 * Defines, through an IBuilder3, two command record types and the byte enumerations their
 * transition field uses: one record is keyed by a SERCOS IDN, the other by a CAN SDO index and
 * subindex. Both methods repeat one step per field: register a string ref whose id and text are
 * the same constant, add a typed component to the struct, and usually attach that ref as the
 * description too. Each struct's transition component names a localTypes enum that the same method
 * adds afterwards, so the two names must match exactly. The methods share nothing but the builder
 * passed in.
 */
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder;

namespace PELTELOR.ElreVia.Ethercat
{
	public partial class EthercatDeviceDescriptionConverter : IDeviceDescriptionConverter4, 
		IDeviceDescriptionConverter3, 
		IDeviceDescriptionConverter2, IDeviceDescriptionConverter, IDeviceDescriptionConverterMessages
	{
		/// <summary>
		/// Builds the IDN struct with eight components: IDN, value, size, two flags, line,
		/// transition and channel. It then adds the six-member SoE transition enum.
		/// </summary>
		private void CreateIdnStructs(IBuilder3 builder)
		{
			// Scratch variables, reassigned before each component is added; each ref is created
			// just before the AddComponent call that uses it.
			string sType;
			IBuilderStringRef sttNameStrRef;

			// SoEInitCmd
			IBuilderStructType stSoeInitCmd = builder.AddStructType(ETCConstants.SERCOS_STRUCT_IDN);

			// A null default value leaves the component without an initial value. The same ref
			// serves as both the display name and the description.
			sType = "std:UINT";
			sttNameStrRef = builder.AddStringRef(null, ETCConstants.SERCOS_PARAMETER_SOE_IDN, ETCConstants.SERCOS_PARAMETER_SOE_IDN);
			stSoeInitCmd.AddComponent(
				ETCConstants.SERCOS_PARAMETER_SOE_IDN,
				sType,
				null,
				sttNameStrRef
				).SetDescription(sttNameStrRef);

			// The value field is UDINT while IDN and size are UINT, so the value is wider than the
			// fields around it.
			sType = "std:UDINT";
			sttNameStrRef = builder.AddStringRef(null, ETCConstants.SERCOS_PARAMETER_SOE_VALUE, ETCConstants.SERCOS_PARAMETER_SOE_VALUE);
			stSoeInitCmd.AddComponent(
				ETCConstants.SERCOS_PARAMETER_SOE_VALUE,
				sType,
				null,
				sttNameStrRef
				).SetDescription(sttNameStrRef);

			sType = "std:UINT";
			sttNameStrRef = builder.AddStringRef(null, ETCConstants.SERCOS_PARAMETER_SOE_SIZE, ETCConstants.SERCOS_PARAMETER_SOE_SIZE);
			stSoeInitCmd.AddComponent(
				ETCConstants.SERCOS_PARAMETER_SOE_SIZE,
				sType,
				null,
				sttNameStrRef
				).SetDescription(sttNameStrRef);

			// Both flag components are BOOL with no default. They differ only in the constant used
			// as the component name and the string ref id.
			sType = "std:BOOL";
			sttNameStrRef = builder.AddStringRef(null, ETCConstants.SERCOS_PARAMETER_SOE_ABORTIFERROR, ETCConstants.SERCOS_PARAMETER_SOE_ABORTIFERROR);
			stSoeInitCmd.AddComponent(
				ETCConstants.SERCOS_PARAMETER_SOE_ABORTIFERROR,
				sType,
				null,
				sttNameStrRef
				).SetDescription(sttNameStrRef);

			sType = "std:BOOL";
			sttNameStrRef = builder.AddStringRef(null, ETCConstants.SERCOS_PARAMETER_SOE_JUMPTOLINE, ETCConstants.SERCOS_PARAMETER_SOE_JUMPTOLINE);
			stSoeInitCmd.AddComponent(
				ETCConstants.SERCOS_PARAMETER_SOE_JUMPTOLINE,
				sType,
				null,
				sttNameStrRef
				).SetDescription(sttNameStrRef);

			// The line field is UINT, like IDN and size.
			sType = "std:UINT";
			sttNameStrRef = builder.AddStringRef(null, ETCConstants.SERCOS_PARAMETER_SOE_LINE, ETCConstants.SERCOS_PARAMETER_SOE_LINE);
			stSoeInitCmd.AddComponent(
				ETCConstants.SERCOS_PARAMETER_SOE_LINE,
				sType,
				null,
				sttNameStrRef
				).SetDescription(sttNameStrRef);

			// Refers by name to the enum created at the end of this method. The "localTypes:"
			// suffix must stay identical to the name given to AddEnumType, misspelling included.
			sType = "localTypes:SoEInitCmdTransistion";
			// Default value "0" matches the first enum member, PS, so a new entry starts at that
			// transition.
			IBuilderValueType dvTransitionPS = builder.CreateValueType(PREFIX_STD_BYTE);
			dvTransitionPS.SetDefaultValue("0");
			sttNameStrRef = builder.AddStringRef(null, ETCConstants.SERCOS_PARAMETER_SOE_TRANSITION, ETCConstants.SERCOS_PARAMETER_SOE_TRANSITION);
			// Unlike the earlier components, transition and channel get no SetDescription call, so
			// they carry only the name ref.
			stSoeInitCmd.AddComponent(
				ETCConstants.SERCOS_PARAMETER_SOE_TRANSITION,
				sType,
				dvTransitionPS,
				sttNameStrRef
				);

			// The channel is a WORD with default "0"; it is the only component in the IDN struct
			// that has no counterpart in the SDO struct.
			sType = "std:WORD";
			IBuilderValueType dvChannel = builder.CreateValueType(PREFIX_STD_WORD);
			dvChannel.SetDefaultValue("0");
			sttNameStrRef = builder.AddStringRef(null, ETCConstants.SERCOS_PARAMETER_SOE_CHN, ETCConstants.SERCOS_PARAMETER_SOE_CHN);
			stSoeInitCmd.AddComponent(
					ETCConstants.SERCOS_PARAMETER_SOE_CHN,
					sType,
					dvChannel,
					sttNameStrRef
					);
			// SoETransitonPS
			IBuilderValueType dCoE_plcOpenState = builder.CreateValueType("std:byte");
			// The enum's base is "std:byte"; each member gets its own value object holding its
			// number.
			IBuilderEnumType enCoE_PlcOpenState = builder.AddEnumType("SoEInitCmdTransistion", "std:byte");
			dCoE_plcOpenState.SetDefaultValue("0");
			// Each member's string ref id is unique, while its text is the short code, e.g. "PS".
			IBuilderStringRef sCoE_plcOpenState = builder.AddStringRef(null, "SoEInitCmdTransistionPS", "PS");
			enCoE_PlcOpenState.AddEnum("SoETransitionPS", dCoE_plcOpenState, sCoE_plcOpenState);

			// A fresh value object is created for every member instead of reusing the previous
			// one, so each member keeps its own number. The numbers run 0 to 5 in the order added.
			dCoE_plcOpenState = builder.CreateValueType("std:byte");
			dCoE_plcOpenState.SetDefaultValue("1");
			sCoE_plcOpenState = builder.AddStringRef(null, "SoEInitCmdTransistionSO", "SO");
			enCoE_PlcOpenState.AddEnum("SoETransitionSO", dCoE_plcOpenState, sCoE_plcOpenState);

			dCoE_plcOpenState = builder.CreateValueType("std:byte");
			dCoE_plcOpenState.SetDefaultValue("2");
			sCoE_plcOpenState = builder.AddStringRef(null, "SoEInitCmdTransistionSP", "SP");
			enCoE_PlcOpenState.AddEnum("SoETransitionSP", dCoE_plcOpenState, sCoE_plcOpenState);

			dCoE_plcOpenState = builder.CreateValueType("std:byte");
			dCoE_plcOpenState.SetDefaultValue("3");
			sCoE_plcOpenState = builder.AddStringRef(null, "SoEInitCmdTransistionOP", "OP");
			enCoE_PlcOpenState.AddEnum("SoETransitionOP", dCoE_plcOpenState, sCoE_plcOpenState);

			dCoE_plcOpenState = builder.CreateValueType("std:byte");
			dCoE_plcOpenState.SetDefaultValue("4");
			sCoE_plcOpenState = builder.AddStringRef(null, "SoEInitCmdTransistionOS", "OS");
			enCoE_PlcOpenState.AddEnum("SoETransitionOS", dCoE_plcOpenState, sCoE_plcOpenState);

			// IP = 5 is the sixth member and exists only in this SoE enum; the CoE enum stops at
			// OS = 4.
			dCoE_plcOpenState = builder.CreateValueType("std:byte");
			dCoE_plcOpenState.SetDefaultValue("5");
			sCoE_plcOpenState = builder.AddStringRef(null, "SoEInitCmdTransistionIP", "IP");
			enCoE_PlcOpenState.AddEnum("SoETransitionIP", dCoE_plcOpenState, sCoE_plcOpenState);
		}

		/// <summary>
		/// Builds the SDO struct and its five-member CoE transition enum. When bWithDependOnSlot is
		/// true, it appends two extra BOOL components at the end.
		/// </summary>
		private void CreateSdoStructs(IBuilder3 builder, bool bWithDependOnSlot)
		{
			string sType;
			IBuilderStringRef sttNameStrRef;

			// CoEInitCmd
			IBuilderStructType stCiaInitCmd = builder.AddStructType(ETCConstants.CAN_STRUCT_SDO);

			// Index is UINT and subindex (below) is USINT, so together they address one object
			// entry.
			sType = "std:UINT";
			sttNameStrRef = builder.AddStringRef(null, ETCConstants.CAN_PARAMETER_SDO_INDEX, ETCConstants.CAN_PARAMETER_SDO_INDEX);
			stCiaInitCmd.AddComponent(
				ETCConstants.CAN_PARAMETER_SDO_INDEX,
				sType,
				null,
				sttNameStrRef
				).SetDescription(sttNameStrRef);

			sType = "std:USINT";
			sttNameStrRef = builder.AddStringRef(null, ETCConstants.CAN_PARAMETER_SDO_SUBINDEX, ETCConstants.CAN_PARAMETER_SDO_SUBINDEX);
			stCiaInitCmd.AddComponent(
				ETCConstants.CAN_PARAMETER_SDO_SUBINDEX,
				sType,
				null,
				sttNameStrRef
				).SetDescription(sttNameStrRef);

			// As in the IDN struct, value is UDINT while size is UINT.
			sType = "std:UDINT";
			sttNameStrRef = builder.AddStringRef(null, ETCConstants.CAN_PARAMETER_SDO_VALUE, ETCConstants.CAN_PARAMETER_SDO_VALUE);
			stCiaInitCmd.AddComponent(
				ETCConstants.CAN_PARAMETER_SDO_VALUE,
				sType,
				null,
				sttNameStrRef
				).SetDescription(sttNameStrRef);

			sType = "std:UINT";
			sttNameStrRef = builder.AddStringRef(null, ETCConstants.CAN_PARAMETER_SDO_SIZE, ETCConstants.CAN_PARAMETER_SDO_SIZE);
			stCiaInitCmd.AddComponent(
				ETCConstants.CAN_PARAMETER_SDO_SIZE,
				sType,
				null,
				sttNameStrRef
				).SetDescription(sttNameStrRef);

			// The abort, jump and line components mirror the IDN struct's ones, only named by the
			// CAN constants.
			sType = "std:BOOL";
			sttNameStrRef = builder.AddStringRef(null, ETCConstants.CAN_PARAMETER_SDO_ABORTIFERROR, ETCConstants.CAN_PARAMETER_SDO_ABORTIFERROR);
			stCiaInitCmd.AddComponent(
				ETCConstants.CAN_PARAMETER_SDO_ABORTIFERROR,
				sType,
				null,
				sttNameStrRef
				).SetDescription(sttNameStrRef);

			sType = "std:BOOL";
			sttNameStrRef = builder.AddStringRef(null, ETCConstants.CAN_PARAMETER_SDO_JUMPTOLINE, ETCConstants.CAN_PARAMETER_SDO_JUMPTOLINE);
			stCiaInitCmd.AddComponent(
				ETCConstants.CAN_PARAMETER_SDO_JUMPTOLINE,
				sType,
				null,
				sttNameStrRef
				).SetDescription(sttNameStrRef);

			sType = "std:UINT";
			sttNameStrRef = builder.AddStringRef(null, ETCConstants.CAN_PARAMETER_SDO_LINE, ETCConstants.CAN_PARAMETER_SDO_LINE);
			stCiaInitCmd.AddComponent(
				ETCConstants.CAN_PARAMETER_SDO_LINE,
				sType,
				null,
				sttNameStrRef
				).SetDescription(sttNameStrRef);

			// Points at the CoE enum added below; the name must equal the string passed to
			// AddEnumType at the enum.
			sType = "localTypes:CoEInitCmdTransistion";
			// Default "0" corresponds to the PS member.
			IBuilderValueType dvTransitionPS = builder.CreateValueType(PREFIX_STD_BYTE);
			dvTransitionPS.SetDefaultValue("0");
			sttNameStrRef = builder.AddStringRef(null, ETCConstants.CAN_PARAMETER_SDO_TRANSITION, ETCConstants.CAN_PARAMETER_SDO_TRANSITION);
			stCiaInitCmd.AddComponent(
				ETCConstants.CAN_PARAMETER_SDO_TRANSITION,
				sType,
				dvTransitionPS,
				sttNameStrRef
				);
			// CoETransitionPS
			IBuilderValueType dCoE_plcOpenState = builder.CreateValueType("std:byte");
			// Same pattern as the SoE enum, but under different type and member names, so both
			// enums can exist in one builder.
			IBuilderEnumType enCoE_PlcOpenState = builder.AddEnumType("CoEInitCmdTransistion", "std:byte");
			dCoE_plcOpenState.SetDefaultValue("0");
			IBuilderStringRef sCoE_plcOpenState = builder.AddStringRef(null, "CoEInitCmdTransistionPS", "PS");
			enCoE_PlcOpenState.AddEnum("CoETransitionPS", dCoE_plcOpenState, sCoE_plcOpenState);

			dCoE_plcOpenState = builder.CreateValueType("std:byte");
			dCoE_plcOpenState.SetDefaultValue("1");
			sCoE_plcOpenState = builder.AddStringRef(null, "CoEInitCmdTransistionSO", "SO");
			enCoE_PlcOpenState.AddEnum("CoETransitionSO", dCoE_plcOpenState, sCoE_plcOpenState);

			dCoE_plcOpenState = builder.CreateValueType("std:byte");
			dCoE_plcOpenState.SetDefaultValue("2");
			sCoE_plcOpenState = builder.AddStringRef(null, "CoEInitCmdTransistionSP", "SP");
			enCoE_PlcOpenState.AddEnum("CoETransitionSP", dCoE_plcOpenState, sCoE_plcOpenState);

			dCoE_plcOpenState = builder.CreateValueType("std:byte");
			dCoE_plcOpenState.SetDefaultValue("3");
			sCoE_plcOpenState = builder.AddStringRef(null, "CoEInitCmdTransistionOP", "OP");
			enCoE_PlcOpenState.AddEnum("CoETransitionOP", dCoE_plcOpenState, sCoE_plcOpenState);

			// OS = 4 is the last CoE member; no IP member is added here.
			dCoE_plcOpenState = builder.CreateValueType("std:byte");
			dCoE_plcOpenState.SetDefaultValue("4");
			sCoE_plcOpenState = builder.AddStringRef(null, "CoEInitCmdTransistionOS", "OS");
			enCoE_PlcOpenState.AddEnum("CoETransitionOS", dCoE_plcOpenState, sCoE_plcOpenState);
			// Complete Access
			sType = "std:BOOL";
			// Complete access is added after the enum is built but still on the SDO struct. It
			// follows transition in component order, and without the flag it is the last
			// component.
			sttNameStrRef = builder.AddStringRef(null, ETCConstants.CAN_PARAMETER_SDO_COMPLETE, ETCConstants.CAN_PARAMETER_SDO_COMPLETE);
			stCiaInitCmd.AddComponent(
				ETCConstants.CAN_PARAMETER_SDO_COMPLETE,
				sType,
				null,
				sttNameStrRef
				).SetDescription(sttNameStrRef);
			// EtherCAT
			if (bWithDependOnSlot)
			{
				// The slot-dependency pair is added only when bWithDependOnSlot is true. With
				// false, the struct has nine components; with true, eleven.
				sType = "std:BOOL";
				sttNameStrRef = builder.AddStringRef(null, ETCConstants.ETC_PARAMETER_PDO_DEPENDONSLOT, ETCConstants.ETC_PARAMETER_PDO_DEPENDONSLOT);
				stCiaInitCmd.AddComponent(
					ETCConstants.ETC_PARAMETER_PDO_DEPENDONSLOT,
					sType,
					null,
					sttNameStrRef
					).SetDescription(sttNameStrRef);

				// sType is not reassigned here and still holds "std:BOOL" from the previous
				// component. Moving this block or inserting another type assignment before it
				// would change this component's type.
				sttNameStrRef = builder.AddStringRef(null, ETCConstants.ETC_PARAMETER_PDO_DEPENDONSLOTGROUP, ETCConstants.ETC_PARAMETER_PDO_DEPENDONSLOTGROUP);
				stCiaInitCmd.AddComponent(
					ETCConstants.ETC_PARAMETER_PDO_DEPENDONSLOTGROUP,
					sType,
					null,
					sttNameStrRef
					).SetDescription(sttNameStrRef);
			}
		}
	}
}
