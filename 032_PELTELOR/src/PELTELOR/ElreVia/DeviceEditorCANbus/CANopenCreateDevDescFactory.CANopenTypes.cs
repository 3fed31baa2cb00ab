/*
 * Registers the CANopen data types of a device description with a builder: three bounded integer
 * range types, a series of named struct types and three bitfield types, all in one private method.
 * Every type and component is declared through a string identifier. Types refer to one another
 * only through those identifiers: the heartbeat struct uses the node-ID range type, and the PDO
 * communication struct uses the PDO parameter bitfield. Each component is paired with a string
 * reference built from its identifier and a display text. The method keeps no state of its own,
 * and everything it creates goes through the builder passed in.
 */
using System;

using PELTELOR.ElreVia.FdtCommunicationManager;
using PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    public partial class CANopenCreateDevDescFactory : IFdtCreateDevDescFactory3
    {
        /// <summary>
        /// Fills builder with every type below in one pass, in the written order. It returns
        /// nothing and reads no fields, so its only effect is the calls it makes on builder. A null
        /// builder throws NullReferenceException at the first AddRangeType call, before any type is
        /// added.
        /// </summary>
        private void CreateCANopenTypes(IBuilder2 builder)
        {

            // Node-ID range on a USINT base, whose own span is 0 to 255. The bounds are passed as
            // strings, "1" to "127", so 0 and 128 to 255 fall outside the range. The heartbeat
            // struct further down uses this type through its identifier, so these bounds also
            // govern the heartbeat node-ID component.
            builder.AddRangeType(CANConstants.CAN_RANGETYPE_NODEID, "std:USINT", "1", "127", "1");
            // Range of 2 to 5 on a USINT base. It allows four values (2, 3, 4 and 5), and 0, 1 and
            // 6 to 255 lie outside it.
            builder.AddRangeType(CANConstants.CAN_RANGETYPE_NO_OF_ENTRIES, "std:USINT", "2", "5", "1");
            // Range of 0 to 64 on a USINT base, which allows 65 values. Unlike the two ranges
            // above, it includes zero.
            builder.AddRangeType(CANConstants.CAN_RANGETYPE_GRANULARITY, "std:USINT", "0", "64", "1");

            //Default SDO-Struct
            IBuilderStructType structType = builder.AddStructType(CANConstants.CAN_STRUCT_SDO);
            // typeRef is one variable shared by every block below and reassigned before each
            // AddComponent. Each component therefore gets whatever type was assigned last. Moving
            // or dropping an assignment silently gives a component the type of the field before
            // it.
            string typeRef = "std:UINT";
            // Declared outside the braced blocks and reassigned by each of the three bitfield
            // blocks at the end. Each AddBitfieldType result replaces the previous handle, so
            // components only go to the bitfield created most recently.
            IBuilderBitfieldType bitfield;
            {
                // In the SDO struct, as in the PDO parameter and multi-byte structs, the
                // identifier constant doubles as its own display text. The heartbeat, sync and
                // other protocol structs pass readable text instead. Every AddStringRef call in
                // this method passes null as its first argument.
                IBuilderStringRef nameStriRef = builder.AddStringRef(null, CANConstants.CAN_PARAMETER_SDO_INDEX, CANConstants.CAN_PARAMETER_SDO_INDEX);
                // Components are added in this call order: index (UINT, 0 to 65535), subindex,
                // value, size, abort flag, jump flag and line. The braces around each block scope
                // nameStriRef and comp, so each block declares them anew while structType and
                // typeRef carry over.
                IBuilderComponent comp = structType.AddComponent(CANConstants.CAN_PARAMETER_SDO_INDEX, typeRef, null, nameStriRef);
                // Subindex is USINT, one byte, 0 to 255, whereas the index above is a two-byte
                // UINT.
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_PARAMETER_SDO_SUBINDEX, CANConstants.CAN_PARAMETER_SDO_SUBINDEX);
                comp = structType.AddComponent(CANConstants.CAN_PARAMETER_SDO_SUBINDEX, typeRef, null, nameStriRef);
                // Value is UDINT, 32-bit unsigned, so values up to 4294967295 fit. The size that
                // follows is its own UINT component and is not derived from the value's type.
                typeRef = "std:UDINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_PARAMETER_SDO_VALUE, CANConstants.CAN_PARAMETER_SDO_VALUE);
                comp = structType.AddComponent(CANConstants.CAN_PARAMETER_SDO_VALUE, typeRef, null, nameStriRef);
                typeRef = "std:UINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_PARAMETER_SDO_SIZE, CANConstants.CAN_PARAMETER_SDO_SIZE);
                comp = structType.AddComponent(CANConstants.CAN_PARAMETER_SDO_SIZE, typeRef, null, nameStriRef);
                typeRef = "std:BOOL";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_PARAMETER_SDO_ABORTIFERROR, CANConstants.CAN_PARAMETER_SDO_ABORTIFERROR);
                comp = structType.AddComponent(CANConstants.CAN_PARAMETER_SDO_ABORTIFERROR, typeRef, null, nameStriRef);
                // std:BOOL is assigned again even though typeRef already holds it. This keeps the
                // jump flag BOOL even if this pair is reordered or a component is inserted between
                // them.
                typeRef = "std:BOOL";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_PARAMETER_SDO_JUMPTOLINE, CANConstants.CAN_PARAMETER_SDO_JUMPTOLINE);
                comp = structType.AddComponent(CANConstants.CAN_PARAMETER_SDO_JUMPTOLINE, typeRef, null, nameStriRef);
                // Line is UINT, so the largest line number it holds is 65535.
                typeRef = "std:UINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_PARAMETER_SDO_LINE, CANConstants.CAN_PARAMETER_SDO_LINE);
                comp = structType.AddComponent(CANConstants.CAN_PARAMETER_SDO_LINE, typeRef, null, nameStriRef);
            }

            //Default PDO-Struct
            {
                // Reuses structType for the PDO parameter struct. After this assignment the SDO
                // struct handle is no longer reachable in this method, so any further change to
                // the SDO struct has to be made before this line.
                structType = builder.AddStructType(CANConstants.CAN_STRUCT_PDO_PARAMETER);
                typeRef = "std:UINT";
                IBuilderStringRef nameStriRef = builder.AddStringRef(null, CANConstants.CAN_PARAMETER_PDO_INDEX, CANConstants.CAN_PARAMETER_PDO_INDEX);
                // Index and subindex repeat the SDO struct's UINT and USINT pairing, but under
                // PDO-specific identifiers.
                IBuilderComponent comp = structType.AddComponent(CANConstants.CAN_PARAMETER_PDO_INDEX, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_PARAMETER_PDO_SUBINDEX, CANConstants.CAN_PARAMETER_PDO_SUBINDEX);
                comp = structType.AddComponent(CANConstants.CAN_PARAMETER_PDO_SUBINDEX, typeRef, null, nameStriRef);
                // Start bit and end bit are both USINT, 0 to 255 each. Nothing here ties end bit
                // to start bit, so how the two values relate is left to whatever fills them.
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_PARAMETER_PDO_STARTBIT, CANConstants.CAN_PARAMETER_PDO_STARTBIT);
                comp = structType.AddComponent(CANConstants.CAN_PARAMETER_PDO_STARTBIT, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_PARAMETER_PDO_ENDBIT, CANConstants.CAN_PARAMETER_PDO_ENDBIT);
                comp = structType.AddComponent(CANConstants.CAN_PARAMETER_PDO_ENDBIT, typeRef, null, nameStriRef);
            }

            // Struct Heartbeat Producing/Consuming
            {
                // The heartbeat struct has two components, node ID and heartbeat time. Unlike the
                // structs above, it passes readable display texts rather than the raw identifiers.
                structType = builder.AddStructType(CANConstants.CAN_STRUCT_HEARTBEAT);
                // Node ID takes the range type registered at the top under CAN_RANGETYPE_NODEID
                // instead of a std type, so it carries the 1 to 127 bounds. The link is only the
                // shared identifier, so changing that constant changes both ends together.
                typeRef = CANConstants.CAN_RANGETYPE_NODEID;
                IBuilderStringRef nameStriRef = builder.AddStringRef(null, CANConstants.CAN_HEARTBEAT_CONSUMING_NODE_ID, "Node-ID");
                IBuilderComponent comp = structType.AddComponent(CANConstants.CAN_HEARTBEAT_CONSUMING_NODE_ID, typeRef, null, nameStriRef);
                // Heartbeat time is UINT, 0 to 65535, and is measured in the millisecond unit
                // attached next. For example, the maximum of 65535 ms is just over 65 seconds.
                typeRef = "std:UINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_HEARTBEAT_CONSUMING_HEARTBEATTIME, "Heartbeat-Time");
                comp = structType.AddComponent(CANConstants.CAN_HEARTBEAT_CONSUMING_HEARTBEATTIME, typeRef, null, nameStriRef);
                // SetUnit needs the component that AddComponent just returned, which is why comp
                // is read here. The unit's string reference uses the identifier unit_ms, and the
                // node-guarding block passes that same identifier again.
                comp.SetUnit(builder.AddStringRef(null, "unit_ms", "ms"));
            }

            // Struct Nodeguarding
            {
                // The node-guarding struct holds a guard time in milliseconds and a life-time
                // factor with no unit.
                structType = builder.AddStructType(CANConstants.CAN_STRUCT_NODEGUARDING);
                typeRef = "std:UINT";
                IBuilderStringRef nameStriRef = builder.AddStringRef(null, CANConstants.CAN_NODEGUARDING_GUARDTIME, "Guard Time");
                IBuilderComponent comp = structType.AddComponent(CANConstants.CAN_NODEGUARDING_GUARDTIME, typeRef, null, nameStriRef);
                // Attaches the ms unit to guard time right after AddComponent, before comp could
                // be overwritten. The life-time factor below gets no unit.
                comp.SetUnit(builder.AddStringRef(null, "unit_ms", "ms"));
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_NODEGUARDING_LIFETIMEFACTOR, "Life Time Factor");
                // The result is not assigned because no unit or other setting follows for the
                // factor. It is USINT, so 0 to 255.
                structType.AddComponent(CANConstants.CAN_NODEGUARDING_LIFETIMEFACTOR, typeRef, null, nameStriRef);
            }

            //Struct TimeStamp
            {
                // The time-stamp struct holds two BOOL enable flags and then a UDINT COBID. The
                // supported-functions bitfield below has a separate 29-bit time-stamp COBID flag,
                // and a 32-bit UDINT holds 29 bits with three to spare.
                structType = builder.AddStructType(CANConstants.CAN_STRUCT_TIMESTAMP);
                typeRef = "std:BOOL";
                IBuilderStringRef nameStriRef = builder.AddStringRef(null, CANConstants.CAN_TIMESTAMP_TIME_CONSUMING_ENABLE, "Time Consuming enabled");
                IBuilderComponent comp = structType.AddComponent(CANConstants.CAN_TIMESTAMP_TIME_CONSUMING_ENABLE, typeRef, null, nameStriRef);
                typeRef = "std:BOOL";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_TIMESTAMP_TIME_PRODUCING_ENABLE, "Time Producing enabled");
                comp = structType.AddComponent(CANConstants.CAN_TIMESTAMP_TIME_PRODUCING_ENABLE, typeRef, null, nameStriRef);
                typeRef = "std:UDINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_TIMESTAMP_TIME_PRODUCING_COBID, "Time Producing COBID");
                comp = structType.AddComponent(CANConstants.CAN_TIMESTAMP_TIME_PRODUCING_COBID, typeRef, null, nameStriRef);
            }

            //Struct Sync
            {
                // The sync struct holds a UDINT COBID and a UDINT cycle period. The period gets a
                // microsecond unit, not ms, so a stored 1000 means 1000 usec, which is one
                // millisecond.
                structType = builder.AddStructType(CANConstants.CAN_STRUCT_SYNC);
                typeRef = "std:UDINT";
                IBuilderStringRef nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SYNC_SYNCCOBID, "Sync-COBID");
                IBuilderComponent comp = structType.AddComponent(CANConstants.CAN_SYNC_SYNCCOBID, typeRef, null, nameStriRef);
                typeRef = "std:UDINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SYNC_COMMCYCLEPERIOD, "Communication Cycle Period");
                comp = structType.AddComponent(CANConstants.CAN_SYNC_COMMCYCLEPERIOD, typeRef, null, nameStriRef);
                // unit_usec is a different identifier from unit_ms, so this creates a separate
                // unit string reference rather than reusing the millisecond one.
                comp.SetUnit(builder.AddStringRef(null, "unit_usec", "usec"));
            }

            //Struct Emergency
            {
                // The emergency struct holds a BOOL enable flag and a UDINT COBID, with no unit on
                // either. Like the sync and time-stamp COBIDs, the COBID is 32 bits wide.
                structType = builder.AddStructType(CANConstants.CAN_STRUCT_EMERGENCY);
                typeRef = "std:BOOL";
                IBuilderStringRef nameStriRef = builder.AddStringRef(null, CANConstants.CAN_EMERGENCY_ENABLE, "Emergency enabled");
                IBuilderComponent comp = structType.AddComponent(CANConstants.CAN_EMERGENCY_ENABLE, typeRef, null, nameStriRef);
                typeRef = "std:UDINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_EMERGENCY_EMCYCOBID, "Emergency COBID");
                comp = structType.AddComponent(CANConstants.CAN_EMERGENCY_EMCYCOBID, typeRef, null, nameStriRef);
            }

            //Struct PDO-CommunicationParameter
            {
                // The PDO communication parameter struct has five components in call order. They
                // are COBID (UDINT), transmission type (USINT, 0 to 255), the availability
                // bitfield, and inhibit time and event timer (both UINT, with no unit attached).
                structType = builder.AddStructType(CANConstants.CAN_STRUCT_PDO_COMMUNICATION_PARAMETER);
                typeRef = "std:UDINT";
                IBuilderStringRef nameStriRef = builder.AddStringRef(null, CANConstants.CAN_PARAMETER_PDO_COBID, "COBID");
                IBuilderComponent comp = structType.AddComponent(CANConstants.CAN_PARAMETER_PDO_COBID, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_PARAMETER_PDO_TRANSMISSIONTYPE, "Transmission Type");
                comp = structType.AddComponent(CANConstants.CAN_PARAMETER_PDO_TRANSMISSIONTYPE, typeRef, null, nameStriRef);
                // This component's type is the PDO parameter bitfield, named by its identifier.
                // That bitfield is registered with AddBitfieldType near the end of this method,
                // after this struct. The only link between the two is the shared
                // CAN_BITFIELD_PDO_PARAMETER string, so both places have to keep using it.
                typeRef = CANConstants.CAN_BITFIELD_PDO_PARAMETER;
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_PARAMETER_PDO_PARAMETERAVAILABLE, "available PDO-Parameter");
                comp = structType.AddComponent(CANConstants.CAN_PARAMETER_PDO_PARAMETERAVAILABLE, typeRef, null, nameStriRef);
                // Inhibit time and event timer are plain UINT values, 0 to 65535. The bitfield
                // referenced above has one flag named after each of them.
                typeRef = "std:UINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_PARAMETER_PDO_INHIBITTIME, "Inhibit Time");
                comp = structType.AddComponent(CANConstants.CAN_PARAMETER_PDO_INHIBITTIME, typeRef, null, nameStriRef);
                typeRef = "std:UINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_PARAMETER_PDO_EVENTTIME, "Event Timer");
                comp = structType.AddComponent(CANConstants.CAN_PARAMETER_PDO_EVENTTIME, typeRef, null, nameStriRef);

            }

            //Struct PDO-Mapping
            {
                // The PDO mapping struct holds index (UINT), subindex (USINT) and object length
                // (USINT). These are the same index and subindex widths used by the SDO and PDO
                // parameter structs.
                structType = builder.AddStructType(CANConstants.CAN_STRUCT_PDO_MAPPING);
                typeRef = "std:UINT";
                IBuilderStringRef nameStriRef = builder.AddStringRef(null, CANConstants.CAN_PARAMETER_PDO_MAPPING_INDEX, "Index");
                IBuilderComponent comp = structType.AddComponent(CANConstants.CAN_PARAMETER_PDO_MAPPING_INDEX, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_PARAMETER_PDO_MAPPING_SUBINDEX, "Subindex");
                comp = structType.AddComponent(CANConstants.CAN_PARAMETER_PDO_MAPPING_SUBINDEX, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_PARAMETER_PDO_MAPPING_OBJECTLENGTH, "ObjectLength");
                // Object length is USINT, so at most 255.
                comp = structType.AddComponent(CANConstants.CAN_PARAMETER_PDO_MAPPING_OBJECTLENGTH, typeRef, null, nameStriRef);
            }

            // Struct for OD-Type signed24  
            {
                // The signed 24-bit type is built from 24 / 8 = 3 byte components, each SINT with
                // its own range of -128 to 127. The struct therefore holds the value as separate
                // bytes, not as one integer component.
                structType = builder.AddStructType(CANConstants.CAN_STRUCT_SIGNED24);
                typeRef = "std:SINT";
                // The byte components use CAN_STRUCT_BYTE1 to CAN_STRUCT_BYTE7 as both component
                // name and display text. Each multi-byte struct below passes these same
                // identifiers to AddStringRef again.
                IBuilderStringRef nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE1, CANConstants.CAN_STRUCT_BYTE1);
                IBuilderComponent comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE1, typeRef, null, nameStriRef);
                typeRef = "std:SINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE2, CANConstants.CAN_STRUCT_BYTE2);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE2, typeRef, null, nameStriRef);
                typeRef = "std:SINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE3, CANConstants.CAN_STRUCT_BYTE3);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE3, typeRef, null, nameStriRef);
            }

            //Struct for OD-Type unsigned24  
            {
                // Unsigned 24-bit counterpart, with the same three byte names but each USINT, 0 to
                // 255. The byte type is the only difference from the signed struct.
                structType = builder.AddStructType(CANConstants.CAN_STRUCT_UNSIGNED24);
                typeRef = "std:USINT";
                IBuilderStringRef nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE1, CANConstants.CAN_STRUCT_BYTE1);
                IBuilderComponent comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE1, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE2, CANConstants.CAN_STRUCT_BYTE2);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE2, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE3, CANConstants.CAN_STRUCT_BYTE3);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE3, typeRef, null, nameStriRef);
            }

            // Struct for OD-Type signed40 

            {
                // Signed 40-bit type built from 40 / 8 = 5 SINT bytes, BYTE1 to BYTE5.
                structType = builder.AddStructType(CANConstants.CAN_STRUCT_SIGNED40);
                typeRef = "std:SINT";
                IBuilderStringRef nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE1, CANConstants.CAN_STRUCT_BYTE1);
                IBuilderComponent comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE1, typeRef, null, nameStriRef);
                typeRef = "std:SINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE2, CANConstants.CAN_STRUCT_BYTE2);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE2, typeRef, null, nameStriRef);
                typeRef = "std:SINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE3, CANConstants.CAN_STRUCT_BYTE3);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE3, typeRef, null, nameStriRef);
                typeRef = "std:SINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE4, CANConstants.CAN_STRUCT_BYTE4);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE4, typeRef, null, nameStriRef);
                typeRef = "std:SINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE5, CANConstants.CAN_STRUCT_BYTE5);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE5, typeRef, null, nameStriRef);
            }
            //Struct for OD-Type unsigned40  
            {
                // Unsigned 40-bit type built from five USINT bytes. Adding a sixth byte here would
                // give the 48-bit layout further down.
                structType = builder.AddStructType(CANConstants.CAN_STRUCT_UNSIGNED40);
                typeRef = "std:USINT";
                IBuilderStringRef nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE1, CANConstants.CAN_STRUCT_BYTE1);
                IBuilderComponent comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE1, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE2, CANConstants.CAN_STRUCT_BYTE2);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE2, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE3, CANConstants.CAN_STRUCT_BYTE3);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE3, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE4, CANConstants.CAN_STRUCT_BYTE4);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE4, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE5, CANConstants.CAN_STRUCT_BYTE5);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE5, typeRef, null, nameStriRef);
            }

            //Struct for OD-Type signed48  
            {
                // Signed 48-bit type built from 48 / 8 = 6 SINT bytes. The first five match the
                // 40-bit struct, and BYTE6 is added.
                structType = builder.AddStructType(CANConstants.CAN_STRUCT_SIGNED48);
                typeRef = "std:SINT";
                IBuilderStringRef nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE1, CANConstants.CAN_STRUCT_BYTE1);
                IBuilderComponent comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE1, typeRef, null, nameStriRef);
                typeRef = "std:SINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE2, CANConstants.CAN_STRUCT_BYTE2);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE2, typeRef, null, nameStriRef);
                typeRef = "std:SINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE3, CANConstants.CAN_STRUCT_BYTE3);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE3, typeRef, null, nameStriRef);
                typeRef = "std:SINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE4, CANConstants.CAN_STRUCT_BYTE4);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE4, typeRef, null, nameStriRef);
                typeRef = "std:SINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE5, CANConstants.CAN_STRUCT_BYTE5);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE5, typeRef, null, nameStriRef);
                typeRef = "std:SINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE6, CANConstants.CAN_STRUCT_BYTE6);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE6, typeRef, null, nameStriRef);
            }
            //Struct for OD-Type unsigned48  
            {
                // Unsigned 48-bit type built from six USINT bytes, BYTE1 to BYTE6.
                structType = builder.AddStructType(CANConstants.CAN_STRUCT_UNSIGNED48);
                typeRef = "std:USINT";
                IBuilderStringRef nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE1, CANConstants.CAN_STRUCT_BYTE1);
                IBuilderComponent comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE1, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE2, CANConstants.CAN_STRUCT_BYTE2);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE2, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE3, CANConstants.CAN_STRUCT_BYTE3);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE3, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE4, CANConstants.CAN_STRUCT_BYTE4);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE4, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE5, CANConstants.CAN_STRUCT_BYTE5);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE5, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE6, CANConstants.CAN_STRUCT_BYTE6);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE6, typeRef, null, nameStriRef);
            }

            //Struct for OD-Type signed56  
            {
                // Signed 56-bit type built from 56 / 8 = 7 SINT bytes. Only this struct and its
                // unsigned twin use BYTE7.
                structType = builder.AddStructType(CANConstants.CAN_STRUCT_SIGNED56);
                typeRef = "std:SINT";
                IBuilderStringRef nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE1, CANConstants.CAN_STRUCT_BYTE1);
                IBuilderComponent comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE1, typeRef, null, nameStriRef);
                typeRef = "std:SINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE2, CANConstants.CAN_STRUCT_BYTE2);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE2, typeRef, null, nameStriRef);
                typeRef = "std:SINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE3, CANConstants.CAN_STRUCT_BYTE3);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE3, typeRef, null, nameStriRef);
                typeRef = "std:SINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE4, CANConstants.CAN_STRUCT_BYTE4);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE4, typeRef, null, nameStriRef);
                typeRef = "std:SINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE5, CANConstants.CAN_STRUCT_BYTE5);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE5, typeRef, null, nameStriRef);
                typeRef = "std:SINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE6, CANConstants.CAN_STRUCT_BYTE6);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE6, typeRef, null, nameStriRef);
                typeRef = "std:SINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE7, CANConstants.CAN_STRUCT_BYTE7);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE7, typeRef, null, nameStriRef);
            }
            //Struct for OD-Type unsigned56  
            {
                // Unsigned 56-bit type built from seven USINT bytes. In each signed/unsigned pair
                // the byte count is the bit width divided by eight, for example 56 / 8 = 7 here.
                structType = builder.AddStructType(CANConstants.CAN_STRUCT_UNSIGNED56);
                typeRef = "std:USINT";
                IBuilderStringRef nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE1, CANConstants.CAN_STRUCT_BYTE1);
                IBuilderComponent comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE1, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE2, CANConstants.CAN_STRUCT_BYTE2);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE2, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE3, CANConstants.CAN_STRUCT_BYTE3);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE3, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE4, CANConstants.CAN_STRUCT_BYTE4);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE4, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE5, CANConstants.CAN_STRUCT_BYTE5);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE5, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE6, CANConstants.CAN_STRUCT_BYTE6);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE6, typeRef, null, nameStriRef);
                typeRef = "std:USINT";
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_STRUCT_BYTE7, CANConstants.CAN_STRUCT_BYTE7);
                comp = structType.AddComponent(CANConstants.CAN_STRUCT_BYTE7, typeRef, null, nameStriRef);
            }

            //Bitfield SupportedFunctions
            {
                // The supported-functions bitfield sits on a DWORD base, 32 bits wide, and
                // receives 30 BOOL components. These are 12 protocol flags, 9 baud-rate flags, 2
                // simple-bootup flags, 4 PDO flags and 3 channel or messaging flags. If each BOOL
                // takes one bit, two bits of the DWORD remain.
                bitfield = builder.AddBitfieldType(CANConstants.CAN_BITFIELD_SUPPORTED_FUNCTIONS, "std:DWORD");
                IBuilderStringRef nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_NODEGUARDING_SUPPORTED, "Nodeguarding");
                // Bitfield components are added on the bitfield handle with std:BOOL passed
                // literally, not through typeRef. Their string references carry readable texts.
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_NODEGUARDING_SUPPORTED, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_HEARTBEATCONSUMING_SUPPORTED, "Heartbeat-Consuming");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_HEARTBEATCONSUMING_SUPPORTED, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_HEARTBEATPRODUCING_SUPPORTED, "Heartbeat-Producing");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_HEARTBEATPRODUCING_SUPPORTED, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_TIMESTAMP_SUPPORTED, "TimeStamp");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_TIMESTAMP_SUPPORTED, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_TIME29BITCOBID, "Time Stamp 29 Bit COBID");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_TIME29BITCOBID, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_TIMEHIGHRESOLUTION, "High Resolution Time Stamp");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_TIMEHIGHRESOLUTION, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_SYNC_SUPPORTED, "Sync");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_SYNC_SUPPORTED, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_SYNC29BITCOBID, "Sync 29 Bit COBID");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_SYNC29BITCOBID, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_SYNCWINDOWLENGTHAVAILABLE, "Sync Window Length");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_SYNCWINDOWLENGTHAVAILABLE, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_EMCY_SUPPORTED, "Emergency");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_EMCY_SUPPORTED, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_EMCY29BITCOBID, "29 Bit Emergency-COBID");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_EMCY29BITCOBID, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_INHIBITTIME_AVAILABLE, "Inhibit Time");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_INHIBITTIME_AVAILABLE, "std:BOOL", null, nameStriRef);
                // Nine baud-rate flags follow, each its own BOOL component, so any combination of
                // them can be set.
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_BAUDRATE_10, "Baudrate_10");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_BAUDRATE_10, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_BAUDRATE_20, "Baudrate_20");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_BAUDRATE_20, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_BAUDRATE_50, "Baudrate_50");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_BAUDRATE_50, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_BAUDRATE_100, "Baudrate_100");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_BAUDRATE_100, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_BAUDRATE_125, "Baudrate_125");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_BAUDRATE_125, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_BAUDRATE_250, "Baudrate_250");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_BAUDRATE_250, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_BAUDRATE_500, "Baudrate_500");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_BAUDRATE_500, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_BAUDRATE_800, "Baudrate_800");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_BAUDRATE_800, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_BAUDRATE_1000, "Baudrate_1000");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_BAUDRATE_1000, "std:BOOL", null, nameStriRef);
                // Simple boot-up master and slave are separate flags, so both, either or neither
                // can be set.
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_SIMPLEBOOTUPMASTER, "SimpleBootupMaster");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_SIMPLEBOOTUPMASTER, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_SIMPLEBOOTUPSLAVE, "SimpleBootupSlave");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_SIMPLEBOOTUPSLAVE, "std:BOOL", null, nameStriRef);
                // RX and TX PDOs and RX and TX PDO mapping are four independent flags, so mapping
                // can be marked for one direction only.
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_RXPDOS, "RXPDOS available");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_RXPDOS, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_TXPDOS, "TXPDOs available");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_TXPDOS, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_RXPDOMAPPING, "RXPDOMapping available");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_RXPDOMAPPING, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_TXPDOMAPPING, "TXPDOMapping available");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_TXPDOMAPPING, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_DYNAMICCHANNELSSUPPORTED, "DynamicChannelsSupported");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_DYNAMICCHANNELSSUPPORTED, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_GROUPMESSAGINGSUPPORTED, "GroupMessaging");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_GROUPMESSAGINGSUPPORTED, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_SUPPORTED_MULTIPLESDOCHANNELS, "MultipleSDOChannelsSupported");
                bitfield.AddComponent(CANConstants.CAN_SUPPORTED_MULTIPLESDOCHANNELS, "std:BOOL", null, nameStriRef);
            }

            //Bitfield PDOParameter
            {
                // The PDO parameter bitfield sits on a BYTE base, 8 bits, with two BOOL
                // components: inhibit time available and event timer available. This is the type
                // the PDO communication struct names earlier in this method.
                bitfield = builder.AddBitfieldType(CANConstants.CAN_BITFIELD_PDO_PARAMETER, "std:BYTE");
                IBuilderStringRef nameStriRef = builder.AddStringRef(null, CANConstants.CAN_PARAMETER_PDO_INHIBITTIMEAVAILABLE, "Inhibit Time available");
                bitfield.AddComponent(CANConstants.CAN_PARAMETER_PDO_INHIBITTIMEAVAILABLE, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_PARAMETER_PDO_EVENTTIMEAVAILABLE, "Event Timer available");
                bitfield.AddComponent(CANConstants.CAN_PARAMETER_PDO_EVENTTIMEAVAILABLE, "std:BOOL", null, nameStriRef);
            }

            //Bitfield General Options         
            {
                // The general-options bitfield sits on a BYTE base with five BOOL components, in
                // call order: write DCF, create all SDOs, optional device, not initialize and
                // reset node. If each takes one bit, three of the eight bits remain free.
                bitfield = builder.AddBitfieldType(CANConstants.CAN_BITFIELD_FLAGS_Options, "std:BYTE");
                IBuilderStringRef nameStriRef = builder.AddStringRef(null, CANConstants.CAN_GENERALOPTIONS_FLAG_DCF_WRITE, "Write DCF");
                bitfield.AddComponent(CANConstants.CAN_GENERALOPTIONS_FLAG_DCF_WRITE, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_GENERALOPTIONS_FLAG_CREATEALLSDOS, "Create all SDOs");
                bitfield.AddComponent(CANConstants.CAN_GENERALOPTIONS_FLAG_CREATEALLSDOS, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_GENERALOPTIONS_FLAG_OPTIONAL, "Optional Device");
                bitfield.AddComponent(CANConstants.CAN_GENERALOPTIONS_FLAG_OPTIONAL, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_GENERALOPTIONS_FLAG_NOTINITIALIZE, "Not initialize");
                bitfield.AddComponent(CANConstants.CAN_GENERALOPTIONS_FLAG_NOTINITIALIZE, "std:BOOL", null, nameStriRef);
                nameStriRef = builder.AddStringRef(null, CANConstants.CAN_GENERALOPTIONS_FLAG_RESETNODE, "Reset Node");
                bitfield.AddComponent(CANConstants.CAN_GENERALOPTIONS_FLAG_RESETNODE, "std:BOOL", null, nameStriRef);
            }
        }

    }
}
