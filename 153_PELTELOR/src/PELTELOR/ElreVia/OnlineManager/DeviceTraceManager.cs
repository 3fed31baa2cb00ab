/*
 * Builds tagged service requests for an online device to create, configure, start, stop, read,
 * store, restore, list and delete trace packets, and turns the tagged replies back into packet,
 * variable and status objects. Each operation creates a service through the online device, adds
 * data or complex tags, executes it and walks the reply tags, passing any non-Ok error code to
 * OnlineUtility.ThrowResultException. CreatePacket runs a fixed sequence: create the packet, add
 * each variable against the returned packet handle, then complete the configuration. Sample data
 * is fetched by ReadPacket3, which repeats reads while the device reports remaining entries and
 * decodes each variable buffer with a value reader chosen from the variable's type class and size.
 * Besides the device and the factory, the only state is a 64-bit flag computed in the constructor,
 * which sets how wide the timestamps in status replies are.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;

using PELTELOR.ElreVia.Utilities;
using System.IO;


namespace PELTELOR.ElreVia.OnlineManager
{
    /// <summary>
    /// Holds no packet state of its own: packet and variable handles live on the ITraceMgrPacket
    /// and ITraceMgrVariable objects that callers pass in and that these methods fill.
    /// </summary>
    [TypeGuid( "{4611170C-E69B-434C-A029-1ACD3B5B31AB}" )]
    public class DeviceTraceManager: IDeviceTraceManager5
    {
        /// <summary>
        /// Every request goes through this device; several paths also cast it to IOnlineDevice10 to
        /// get the device object Guid.
        /// </summary>
        IOnlineDevice _onlineDevice;
        /// <summary>
        /// Creates the packet and variable objects that RetrievePacketConfig and ReadVariable fill
        /// from replies.
        /// </summary>
        ITraceObjectFactory _traceObjectFactory;
        /// <summary>
        /// True when the target keeps 64-bit integer types; ReadStatus then reads timestamps as 8
        /// bytes instead of 4.
        /// </summary>
        bool _bTargetSupports64Bit;

        
        /// <summary>
        /// Leaves the device, the factory and the 64-bit flag at their default values; no member
        /// shown assigns them later.
        /// </summary>
        public DeviceTraceManager()
        {
        }

        
        /// <summary>
        /// Both arguments are required, and the device must also implement IOnlineDevice10, because
        /// the cast that reads the device object Guid throws InvalidCastException otherwise.
        /// </summary>
        public DeviceTraceManager( IOnlineDevice onlineDevice, ITraceObjectFactory traceObjectFactory )
        {
            if ( onlineDevice == null )
            { 
                throw new ArgumentNullException("onlineDevice"); 
            }
            if ( traceObjectFactory == null )
            { 
                throw new ArgumentNullException("traceObjectFactory"); 
            }
            _onlineDevice = onlineDevice;
            _traceObjectFactory = traceObjectFactory;

            Guid devObjGuid = ((IOnlineDevice10)onlineDevice).DeviceObjectGuid;

            ITargetSettings targetSettings = TMH.GetTargetSettings(devObjGuid);
            // Example: lint-data-types true and int64-as-int32 false give true; if either setting
            // has the other value, status timestamps are read as 32-bit values.
            _bTargetSupports64Bit =
                targetSettings.GetBoolValue( "codegenerator\\lint-data-types", true ) &&
                !targetSettings.GetBoolValue( "codegenerator\\int64-as-int32", false );
        }


        /// <summary>
        /// Writes one variable's address description into the given complex tag: first the address
        /// flags, then the address tags chosen by the first matching branch below, then the name,
        /// type class and size that every branch shares. ReadVariableInfo and ReadVariable read
        /// these tags back.
        /// </summary>
        void AddVariableInfo( IComplexNodeWriter writer, string stName, ITraceMgrInfo tmi )
        {
            IDataNodeWriter dataTag = writer.AddDataTag( (ushort)CT.eVarAddressFlags, ContentAlignment.Align40 );
            dataTag.Write( (uint)tmi.afAddressFlags );
            // Direct with AreaExt is tested first, so it wins when MonitoringServices or
            // BoolMonitor2 are also set; the 16-bit area is padded before the 32-bit offset
            // follows.
            if ( ( ( tmi.afAddressFlags & AddressFlags.Direct ) != 0 ) && ( ( tmi.afAddressFlags & AddressFlags.AreaExt ) != 0 ) ) //+V3.3.0.0 SP6
            {
                dataTag = writer.AddDataTag( (ushort)CT.eAreaNo, ContentAlignment.Align40 ); //+V3.3.0.0 SP6
                dataTag.Write( tmi.usArea ); //+V3.3.0.0 SP6
                dataTag.AlignWithFillByte( 0 ); //+V3.3.0.0 SP6
                dataTag = writer.AddDataTag( (ushort)CT.eOffset, ContentAlignment.Align40 ); //+V3.3.0.0 SP6
                dataTag.Write( tmi.uiOffset ); //+V3.3.0.0 SP6
            }
            else if ( tmi.afAddressFlags == AddressFlags.AbsoluteMemory )
            {
                dataTag = writer.AddDataTag( (ushort)CT.eVarAddress, ContentAlignment.Align40 );
                dataTag.Write( tmi.uiAddress );
            }
            else if ( tmi.afAddressFlags == AddressFlags.Module ) //V3.0.0.9
            {
                // Module addresses are sent as four 32-bit tags: parameter id, module type,
                // instance and offset.
                dataTag = writer.AddDataTag( (ushort)CT.eParameterId, ContentAlignment.Align40 ); //V3.0.0.9 //+V3.3.0.0 SP6
                dataTag.Write( tmi.uiParameterId ); //+V3.3.0.0 SP6
                dataTag = writer.AddDataTag( (ushort)CT.eModuleType, ContentAlignment.Align40 ); //V3.0.0.9 //+V3.3.0.0 SP6
                dataTag.Write( tmi.uiModuleType ); //V3.0.0.9 //+V3.3.0.0 SP6
                dataTag = writer.AddDataTag( (ushort)CT.eModuleInstance, ContentAlignment.Align40 ); //V3.0.0.9 //+V3.3.0.0 SP6
                dataTag.Write( tmi.uiInstance ); //V3.0.0.9 //+V3.3.0.0 SP6
                dataTag = writer.AddDataTag( (ushort)CT.eOffset, ContentAlignment.Align40 ); //V3.0.0.9 //+V3.3.0.0 SP6
                dataTag.Write( tmi.uiOffset ); //V3.0.0.9 //+V3.3.0.0 SP6
            }
            else if ( tmi.afAddressFlags != AddressFlags.Direct ) //+V3.3.0.0 SP6
            {
                if ( tmi.afAddressFlags == AddressFlags.MemberOfFB) //V3.5.3.0
                {
                    // For function block members, uiAddress carries the type code and only its low
                    // 16 bits are sent; ReadVariable widens the 16-bit value back into uiAddress.
                    dataTag = writer.AddDataTag((ushort)CT.eFBArea, ContentAlignment.Align40);
                    dataTag.Write(tmi.usArea);
                    dataTag.AlignWithFillByte(0);
                    dataTag = writer.AddDataTag((ushort)CT.eFBInstance, ContentAlignment.Align40);
                    dataTag.Write(tmi.uiInstance);
                    dataTag = writer.AddDataTag((ushort)CT.eFBTypeCode, ContentAlignment.Align40);
                    dataTag.Write( (UInt16)tmi.uiAddress );
                    dataTag.AlignWithFillByte(0); 
                    dataTag = writer.AddDataTag((ushort)CT.eFBOffset, ContentAlignment.Align40);
                    dataTag.Write(tmi.uiOffset);
                }
                else if ( ( ( tmi.afAddressFlags & AddressFlags.Direct ) != 0 ) && ( ( tmi.afAddressFlags & AddressFlags.MonitoringServices ) != 0 ) ) // V3.2.0.0 15A //+V3.3.0.0 SP6
                {
                    // These casts require tmi to also implement ITraceMgrInfo2 here, or
                    // ITraceMgrInfo3 in the next branch; otherwise an InvalidCastException is
                    // thrown.
                    var aut = (ITraceMgrInfo2)tmi;
                    dataTag = writer.AddDataTag( (ushort)CT.eMonitoringService, ContentAlignment.Align40); // V3.2.0.0 15A
                    dataTag.Write( aut.MonitoringService );
                }
                else if ( ( ( tmi.afAddressFlags & AddressFlags.Direct ) != 0 ) && ( ( tmi.afAddressFlags & AddressFlags.BoolMonitor2 ) != 0 ) ) // V3.2.0.0 15B
                {
                    var aut = (ITraceMgrInfo3)tmi;
                    byte[] cb = aut.Monitoring2ByteCode.ToArr();  
                    // The byte code length goes first as a 32-bit tag, then the byte code itself,
                    // padded to the tag alignment.
                    dataTag = writer.AddDataTag( (ushort)CT.eMonitoring2Length, ContentAlignment.Align40 );       
                    dataTag.Write( (UInt32)cb.Length );
                    dataTag = writer.AddDataTag( (ushort)CT.eMonitoring2Code, ContentAlignment.Align40 );       
                    dataTag.Write( cb );
                    dataTag.AlignWithFillByte( 0 );
                }
            }

            // Names are sent as ASCII, and the fill byte pads the string tag to the alignment.
            dataTag = writer.AddDataTag( (ushort)CT.eVarAddressName, ContentAlignment.Align40 );
            dataTag.Write( stName, Encoding.ASCII );
            dataTag.AlignWithFillByte( 0 );

            dataTag = writer.AddDataTag( (ushort)CT.eContentType, ContentAlignment.Align40 ); //V2.3.0.0 //+V3.3.0.0 SP6
            dataTag.Write( (uint)tmi.tcTypeClass ); //V2.3.0.0 //+V3.3.0.0 SP6

            dataTag = writer.AddDataTag( (ushort)CT.eDataSize, ContentAlignment.Align40 ); //V2.3.0.0 //+V3.3.0.0 SP6
            dataTag.Write( tmi.uiSize ); //V2.3.0.0 //+V3.3.0.0 SP6
        }


        /// <summary>
        /// Appends a packet's trigger description to the create request as one complex tag. Packets
        /// flagged AlwaysOn get no trigger tag at all.
        /// </summary>
        public void AddTrigger( ITaggedServiceWriter sw, ITraceMgrPacket tracePacket )
        {
            if ( ( tracePacket.tfTriggerFlags & TriggerFlags.AlwaysOn ) != 0 )
            {
                return;
            }

            IComplexNodeWriter triggerWriter = sw.AddComplexTag( (ushort)CT.eVariableTrigger );

            IDataNodeWriter dataTag = null;
            var tmp3 = tracePacket as ITraceMgrPacket3;
            // A trigger level literal is sent only when the packet is an ITraceMgrPacket3 with a
            // non-blank level and the device implements IOnlineDevice10; in every other case the
            // trigger carries no level tag.
            if ( ( tmp3 != null ) && ( tmp3.TriggerLevel.Trim() != string.Empty ) && ( _onlineDevice is IOnlineDevice10 ) ) 
            {
                var gdDevObj = ((IOnlineDevice10)_onlineDevice).DeviceObjectGuid;
                // The literal is converted in the context of the packet's application, so an
                // unknown application name stops the creation before anything is executed on the
                // device.
                Guid gdApp = TMH.GetApplicationGuid(gdDevObj, tmp3.stApplicationName);
                if (gdApp == Guid.Empty)
                {
                    var strMsg = string.Format( Strings.ErrInvalidAppName_1, tmp3.stApplicationName );
                    throw new OnlineManagerException( strMsg );
                }
                // A null result means the text could not be converted for the trigger variable's
                // type class; IsTriggerLevelValid applies the same test.
                byte[] rawTriggerLevel = TMH.ConvertLiteralToRaw(tmp3.TriggerLevel, tmp3.tmiTrigger.tcTypeClass, gdApp);
                if (rawTriggerLevel == null)
                {
                    var strMsg = string.Format(Strings.ErrInvalidTriggerLevel_1, tmp3.TriggerLevel);
                    throw new OnlineManagerException(strMsg);
                }
                dataTag = triggerWriter.AddDataTag((ushort)CT.eLiteral, ContentAlignment.Align40);
                
                dataTag.Write(rawTriggerLevel);
                dataTag.AlignWithFillByte(0);
            } 

            dataTag = triggerWriter.AddDataTag( (ushort)CT.eTriggerEdge, ContentAlignment.Align40 );
            // The edge enum is narrowed to one byte and padded to the tag alignment.
            dataTag.Write( (byte)tracePacket.teTriggerEdge );
            dataTag.AlignWithFillByte( 0 );

            // Without PreTrigger the trigger position byte is sent. With PreTrigger the
            // post-trigger sample count is sent instead, but only for ITraceMgrPacket3 packets, so
            // other packet objects send neither tag.
            if ( ( tracePacket.tfTriggerFlags & TriggerFlags.PreTrigger ) == 0 )
            {
                dataTag = triggerWriter.AddDataTag( (ushort)CT.eTriggerPos, ContentAlignment.Align40 );
                dataTag.Write( tracePacket.byTriggerPosition );
                dataTag.AlignWithFillByte( 0 );
            }
            else
            {
                if ( tmp3 != null )
                {
                    dataTag = triggerWriter.AddDataTag( (ushort)CT.ePostTriggerSamples, ContentAlignment.Align40 );
                    dataTag.Write( tmp3.uiPostTriggerSamples );
                }
            }

            dataTag = triggerWriter.AddDataTag( (ushort)CT.eTriggerFlags, ContentAlignment.Align40 );
            dataTag.Write( (uint)tracePacket.tfTriggerFlags );


            // The trigger variable goes last, in its own nested complex tag.
            IComplexNodeWriter traceVarInfo = triggerWriter.AddComplexTag( (ushort)CT.eTriggerVar );
            AddVariableInfo( traceVarInfo, tracePacket.stTriggerVariable, tracePacket.tmiTrigger );
        }


        /// <summary>
        /// Creates the packet on the device and completes its configuration in one call. On success
        /// the handle from the device is stored in tracePacket.nPacketHandle, and each variable
        /// receives its own handle.
        /// </summary>
        public void CreatePacket( ITraceMgrPacket tracePacket )
        {
            // Reset first, so a caller sees -1 after any exception thrown before the device
            // returns a handle.
            tracePacket.nPacketHandle = -1;
            
            ITaggedServiceWriter sw = _onlineDevice.CreateService( (ushort)Service.eService, (ushort)ES.eTC2_CreateCmd ); 

            // Packet name, comment, application and task are each sent as padded ASCII strings,
            // followed by the cycle divider, the buffer size and the flags as 32-bit tags.
            IDataNodeWriter dataTag = sw.AddDataTag( (ushort)CT.ePacketName, ContentAlignment.Align40 );
            dataTag.Write( tracePacket.stPacketName, Encoding.ASCII );
            dataTag.AlignWithFillByte( 0 );

            dataTag = sw.AddDataTag( (ushort)CT.ePacketComment, ContentAlignment.Align40 );
            dataTag.Write( tracePacket.stComment, Encoding.ASCII );
            dataTag.AlignWithFillByte( 0 );

            dataTag = sw.AddDataTag( (ushort)CT.ePacketApp, ContentAlignment.Align40 );
            dataTag.Write( tracePacket.stApplicationName, Encoding.ASCII );
            dataTag.AlignWithFillByte( 0 );

            dataTag = sw.AddDataTag( (ushort)CT.ePacketTask, ContentAlignment.Align40 );
            dataTag.Write( tracePacket.stTaskName, Encoding.ASCII );
            dataTag.AlignWithFillByte( 0 );

            dataTag = sw.AddDataTag( (ushort)CT.ePacketCycle, ContentAlignment.Align40 );
            dataTag.Write( tracePacket.uiEveryNCycles );

            dataTag = sw.AddDataTag( (ushort)CT.ePacketSize, ContentAlignment.Align40 );
            dataTag.Write( tracePacket.uiBufferEntries );

            dataTag = sw.AddDataTag( (ushort)CT.ePacketFlags, ContentAlignment.Align40 );
            dataTag.Write( (uint)tracePacket.pfPacketFlags );
 
            // The trigger goes after the packet flags and before the optional condition.
            this.AddTrigger( sw, tracePacket ); //F54630 
 
            //for Conditional Trace 
            if ( ( tracePacket.pfPacketFlags & PacketFlags.ConditionalTrace ) != 0 ) //J54930
            {
                // The condition variable is described only for ConditionalTrace packets, using the
                // same address layout as the trace variables.
                IComplexNodeWriter conditionInfo = sw.AddComplexTag( (ushort)CT.ePacketCondition ); //J54930
                this.AddVariableInfo( conditionInfo, tracePacket.stCondition, tracePacket.tmiCondition ); //J54930
            }

            // Reply tags are handled in arrival order. An Ok error code does not end the loop; the
            // packet handle tag starts the follow-up requests and returns.
            IServiceReader result = _onlineDevice.ExecuteService( sw );
            foreach ( IServiceTagReader rd in result )
            {
                switch ( (CT)rd.TagId )
                {
                    case CT.eErrorCode:   //V2.3.0.0 
                        ERROR errCode = (ERROR)rd.ReadShort();
                        if ( errCode != ERROR.Ok )
                        {
                            OnlineUtility.ThrowResultException( errCode );
                        }
                        break;
                    case CT.ePacketHandle: //V2.3.0.0 
                        tracePacket.nPacketHandle = rd.ReadInt();

                        // Each variable is added in a separate request against the new handle, in
                        // the order of tracePacket.Variables. The configuration is completed only
                        // after the last variable.
                        foreach ( ITraceMgrVariable traceVariable in tracePacket.Variables )  //V2.3.0.0 
                        {
                            this.AddVaraible( tracePacket.nPacketHandle, traceVariable ); //V2.3.0.0 
                        }

                        this.CompletePacket( tracePacket.nPacketHandle ); //V2.3.0.0 

                        return; //V2.3.0.0 
                }
            }
            // Reached when the reply has no packet handle tag, even if it held an Ok error code.
            OnlineUtility.ThrowResultException( ERROR.Failed );
        }


        /// <summary>
        /// Adds one variable to a packet and stores the handle that the device assigns. The
        /// variable's address, display settings and warning limits are all written into one
        /// eTraceVariable complex tag.
        /// </summary>
        void AddVaraible( int nPacketHandle, ITraceMgrVariable traceVariable )
        {
            // The handle stays -1 if the reply has only an Ok error code, or no relevant tag at
            // all.
            traceVariable.nHandle = -1;

            ITaggedServiceWriter sw = _onlineDevice.CreateService( (ushort)Service.eService, (ushort)ES.eTC2_Add ); //V2.3.0.0 

            IDataNodeWriter dataTag = sw.AddDataTag( (ushort)CT.ePacketHandle, ContentAlignment.Align40 ); //V2.3.0.0 
            dataTag.Write( nPacketHandle ); //V2.3.0.0 

            IComplexNodeWriter varInfo = sw.AddComplexTag( (ushort)CT.eTraceVariable ); //V2.3.0.0 
            this.AddVariableInfo( varInfo, traceVariable.stVariableName, traceVariable.tmiVariableInfo );

            // Graph type and color are appended to the same complex tag after the address tags
            // written by AddVariableInfo.
            dataTag = varInfo.AddDataTag( (ushort)CT.eVariableGraphType, ContentAlignment.Align40 ); //V2.3.0.0 
            dataTag.Write( traceVariable.nGraphType ); //V2.3.0.0 

            dataTag = varInfo.AddDataTag( (ushort)CT.eVariableGraphColor, ContentAlignment.Align40 ); //V2.3.0.0 
            dataTag.Write( traceVariable.nGraphColor ); //V2.3.0.0 

            // Boolean flags are sent as a byte, 1 for true and 0 for false; ReadVariable treats
            // any nonzero byte as true.
            byte bActivateMinWarning = 0; //V2.3.0.0 
            if ( traceVariable.bActivateMinWarning )
            {
                bActivateMinWarning = 1; //V2.3.0.0 
            }
            dataTag = varInfo.AddDataTag( (ushort)CT.eVariableMinWarning, ContentAlignment.Align40 ); //V2.3.0.0                     
            dataTag.Write( bActivateMinWarning ); //V2.3.0.0 
            dataTag.AlignWithFillByte( 0 );

            byte bActivateMaxWarning = 0; //V2.3.0.0 
            if ( traceVariable.bActivateMaxWarning )
            {
                bActivateMaxWarning = 1; //V2.3.0.0 
            }
            dataTag = varInfo.AddDataTag( (ushort)CT.eVariableMaxWarning, ContentAlignment.Align40 ); //V2.3.0.0 
            dataTag.Write( bActivateMaxWarning ); //V2.3.0.0 
            dataTag.AlignWithFillByte( 0 );

            // The Y axis uses a tag id from the Custom set and is narrowed to one byte; for
            // example, nYAxis 257 is sent as 1.
            dataTag = varInfo.AddDataTag( (ushort)Custom.eVariableYAxis, ContentAlignment.Align40 ); //F54775 #OEM 
            dataTag.Write( (byte)traceVariable.nYAxis ); //F54775 #OEM
            dataTag.AlignWithFillByte( 0 ); //F54775 #OEM

            // The warning limits are passed through Int64Union: m_float is assigned and m_uint0 is
            // written as a 32-bit tag, and ReadVariable makes the reverse assignment.
            Int64Union i = Int64Union.Empty(); //V2.3.0.0 
            i.m_float = traceVariable.fMinWarningArea; //V2.3.0.0 

            dataTag = varInfo.AddDataTag( (ushort)CT.eVariableMinValue, ContentAlignment.Align40 );//V2.3.0.0 
            dataTag.Write( i.m_uint0 ); //V2.3.0.0 

            dataTag = varInfo.AddDataTag( (ushort)CT.eVariableMinColor, ContentAlignment.Align40 ); //V2.3.0.0 
            dataTag.Write( traceVariable.nMinColor ); //V2.3.0.0 

            i.m_float = traceVariable.fMaxWarningArea; //V2.3.0.0 
            dataTag = varInfo.AddDataTag( (ushort)CT.eVariableMaxValue, ContentAlignment.Align40 ); //V2.3.0.0 
            dataTag.Write( i.m_uint0 ); //V2.3.0.0 
 
            dataTag = varInfo.AddDataTag( (ushort)CT.eVariableMaxColor, ContentAlignment.Align40 ); //V2.3.0.0 
            dataTag.Write( traceVariable.nMaxColor ); //V2.3.0.0 

            // A handle tag ends the method at once. An error code other than Ok goes to
            // ThrowResultException. If neither tag is present, the method returns with the handle
            // left at -1.
            IServiceReader result = _onlineDevice.ExecuteService( sw ); //V2.3.0.0 
            foreach ( IServiceTagReader rd in result ) //V2.3.0.0 
            {
                switch ( (CT)rd.TagId ) //V2.3.0.0 
                {
                    case CT.eVarHandle: //V2.3.0.0 
                    traceVariable.nHandle = rd.ReadInt(); //V2.3.0.0 
                    return;
                    case CT.eErrorCode: //V2.3.0.0 
                    ERROR errCode = (ERROR)rd.ReadShort(); //V2.3.0.0 
                    if ( errCode == ERROR.Ok ) //V2.3.0.0 
                    {//V2.3.0.0 
                        return; //V2.3.0.0 
                    }
                    OnlineUtility.ThrowResultException( errCode );
                    break;
                }
            }
        }


        /// <summary>
        /// Sends the start command for a packet handle. It returns on an Ok error code, passes any
        /// other code to ThrowResultException, and returns silently when the reply has no error
        /// code tag.
        /// </summary>
        public void StartPacket( int nPacketHandle )
        {
            ITaggedServiceWriter sw = _onlineDevice.CreateService( (ushort)Service.eService, (ushort)ES.eTC2_Start );

            IDataNodeWriter dataTag = sw.AddDataTag( (ushort)CT.ePacketHandle, ContentAlignment.Align40 );
            dataTag.Write( nPacketHandle );

            IServiceReader res = _onlineDevice.ExecuteService( sw );
            foreach ( IServiceTagReader rd in res )
            {
                switch ( (CT)rd.TagId )
                {
                    case CT.eErrorCode:
                        ERROR errCode = (ERROR)rd.ReadShort();
                        if ( errCode == ERROR.Ok )
                        {
                            return;
                        }
                        OnlineUtility.ThrowResultException( errCode );
                        break;
                }
            }
        }


        /// <summary>
        /// Same request and reply pattern as StartPacket, with the stop command.
        /// </summary>
        public void StopPacket( int nPacketHandle )
        {
            ITaggedServiceWriter sw = _onlineDevice.CreateService( (ushort)Service.eService, (ushort)ES.eTC2_Stop );

            IDataNodeWriter dataTag = sw.AddDataTag( (ushort)CT.ePacketHandle, ContentAlignment.Align40 );
            dataTag.Write( nPacketHandle );

            IServiceReader res = _onlineDevice.ExecuteService( sw );
            foreach ( IServiceTagReader rd in res )
            {
                switch ( (CT)rd.TagId )
                {
                    case CT.eErrorCode:
                        ERROR errCode = (ERROR)rd.ReadShort();
                        if ( errCode == ERROR.Ok )
                        {
                            return;
                        }
                        OnlineUtility.ThrowResultException( errCode );
                        break;
                }
            }
        }


        /// <summary>
        /// Final step of CreatePacket, after all variables are added; same reply pattern as
        /// StartPacket.
        /// </summary>
        void CompletePacket( int nPacketHandle )
        {
            ITaggedServiceWriter sw = _onlineDevice.CreateService( (ushort)Service.eService, (ushort)ES.eTC2_ConfigComplete ); //V2.3.0.0 

            IDataNodeWriter dataTag = sw.AddDataTag( (ushort)CT.ePacketHandle, ContentAlignment.Align40 ); //V2.3.0.0 
            dataTag.Write( nPacketHandle ); //V2.3.0.0 

            IServiceReader res = _onlineDevice.ExecuteService( sw ); //V2.3.0.0 
            foreach ( IServiceTagReader rd in res ) //V2.3.0.0 
            {
                switch ( (CT)rd.TagId ) //V2.3.0.0 
                {
                    case CT.eErrorCode: //V2.3.0.0 
                        ERROR errCode = (ERROR)rd.ReadShort(); //V2.3.0.0 
                        if ( errCode == ERROR.Ok ) //V2.3.0.0 
                        { //V2.3.0.0 
                            return; //V2.3.0.0 
                        }
                        OnlineUtility.ThrowResultException( errCode );
                        break;
                }
            }
        }


        /// <summary>
        /// Fills the status object from the children of one eTraceStatus tag. Child tags not listed
        /// below are skipped, and fields without a tag keep their previous values.
        /// </summary>
        void ReadStatus( IServiceTagReader tagParam, ITraceMgrStatus tms )
        {
            UInt32 uiDate;  
            foreach ( IServiceTagReader rd in tagParam )
            {
                switch ( (CT)rd.TagId )
                {
                    case CT.ePacketState:
                        tms.psPacketState = (PacketState)rd.ReadUInt();
                        break;
                    case CT.eTraceStartTimestamp:
                        // The timestamp width follows the target setting read in the constructor:
                        // 8 bytes when 64-bit types are kept, otherwise 4 bytes widened into the
                        // ulong field.
                        if ( this._bTargetSupports64Bit ) //V2.3.9.8 
                        {
                            tms.ulTraceStartTimeStamp = rd.ReadULong(); //V2.3.9.8 
                        }
                        else
                        {
                            tms.ulTraceStartTimeStamp = rd.ReadUInt(); //V2.3.9.8 
                        }
                        break;
                    case CT.eTriggerState:
                        tms.tsTriggerState = (TriggerState)rd.ReadUInt();
                        break;
                    case CT.eTriggerTimestamp:
                        if ( this._bTargetSupports64Bit ) //V2.3.9.8 
                        {
                            tms.ulTriggerTimeStamp = rd.ReadULong(); //V2.3.9.8
                        }
                        else
                        {
                            tms.ulTriggerTimeStamp = rd.ReadUInt(); //V2.3.9.8
                        }
                        break;
                    case CT.eTriggerTimestampDate:// Neuer Zeitstempel //V2.3.0.0                             // eVariableTrigger -> eTriggerTimestampDate 
                        uiDate = rd.ReadUInt();
                        // The value counts seconds from the Unix epoch in UTC. Multiplying by
                        // 10,000,000 gives 100 ns ticks, and the arithmetic is done in long
                        // because 1000L widens uiDate. Example: 60 becomes 600,000,000 ticks, one
                        // minute after the epoch.
                        DateTime convert = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        convert = convert.Add(new TimeSpan((uiDate * 1000L * 1000L * 10L))); //100 ns ticks

                        tms.dtTriggerStartDate = convert;
                        break;
                }
            }
        }


        #region -- IDeviceTraceManager Members --


        /// <summary>
        /// Shorthand for creating a service under Service.eService; within this class only
        /// ReadPacketInternal uses it.
        /// </summary>
        ITaggedServiceWriter CreateService( UInt16 usCmd )
        {
            return _onlineDevice.CreateService( (ushort)Service.eService, usCmd );
        }

        /// <summary>
        /// Throwing variant of ReadPacket2: a false result is turned into a NotInitialized error.
        /// </summary>
        public void ReadPacket( ITraceMgrPacket tmp)
        {
            if ( !this.ReadPacket2( tmp ) )      //V2.3.9.0 
            { //V2.3.0.0 
               OnlineUtility.ThrowResultException( ERROR.NotInitialized ); //V2.3.0.0 
            } //V2.3.0.0 
         }


        public bool ReadPacket2(ITraceMgrPacket tmp) //V2.3.0.0 
        {
            // Reads with a packet start timestamp of 0.
            return this.ReadPacket3(tmp, 0); //V3.2.0.0 SP4 Patch 1, V3.3.0.0 SP5
        }


        //V3.2.0.0 SP4 Patch 1; Adapted for CmpTrace V3.6.0.0
        public bool ReadPacket3(ITraceMgrPacket tmp, ulong ulPacketTimeStamp) //J54737
        {
            // Clears every variable's buffers once and then reads. Follow-up reads append to the
            // same buffers, so after success they hold every entry fetched in this call. Each
            // variable must implement ITraceMgrVariable3, or the cast throws.
            foreach ( ITraceMgrVariable traceVariable in tmp.Variables ) //V2.3.0.0 
            { //V2.3.0.0 V2.3.9.6 
                var tmv3 = (ITraceMgrVariable3)traceVariable;
 
                tmv3.TimeStampBuffer.Clear();
                tmv3.ValueBuffer.Clear();
            } //V2.3.9.6 

            // The first request carries no record handle and no last timestamp; those are sent
            // only on follow-ups.
            ReadResult rr = ReadPacketInternal(tmp, ulPacketTimeStamp, null, null);

            //+V3.3.0.0 SP6
            for ( int n = 100 ; ( n > 0 ) && ( ( rr.result == ERROR.Ok ) || ( rr.result == ERROR.EntriesRemaining ) ) && rr.bEntriesRemaining ; --n )
            { 
                // At most 100 follow-up reads, each resuming from the last timestamp and record
                // handle of the previous read. The loop ends early when a read reports no
                // remaining entries or returns an error other than Ok or EntriesRemaining.
                rr = ReadPacketInternal( tmp, ulPacketTimeStamp, rr.uiLastTimeStamp, rr.nRecordHandle ); 
            }

            // Entries still remaining after 100 follow-ups are reported as an EntriesRemaining
            // error.
            if ( rr.bEntriesRemaining )
            {
                OnlineUtility.ThrowResultException( ERROR.EntriesRemaining );
                return false;
            }

            // Outcome mapping: Ok gives true, NotInitialized gives false, and any other code goes
            // to ThrowResultException. A disconnected device yields Ok with empty buffers, so the
            // result is true.
            if ( rr.result == ERROR.Ok )
            {
                return true;
            }

            if ( rr.result == ERROR.NotInitialized )
            {
                return false;
            }

            OnlineUtility.ThrowResultException( rr.result );
            return false;
            //-V3.3.0.0 SP6
        }

        /// <summary>
        /// Asks the device to store a packet under a file name sent as ASCII; same reply pattern as
        /// StartPacket.
        /// </summary>
        public void StorePacket( int nPacketHandle, string stFilename )
        {
            ITaggedServiceWriter sw = _onlineDevice.CreateService( (ushort)Service.eService, (ushort)ES.eTC2_StorePacket );

          IDataNodeWriter dataTag = sw.AddDataTag( (ushort)CT.ePacketHandle, ContentAlignment.Align40 ); //J54730,J54731 
            dataTag.Write( nPacketHandle );

            dataTag = sw.AddDataTag( (ushort)CT.ePacketStoreFileName, ContentAlignment.Align40 ); //J54730,J54731 
            dataTag.Write( stFilename, Encoding.ASCII );
            dataTag.AlignWithFillByte( 0 );

            IServiceReader res = _onlineDevice.ExecuteService( sw ); //J54730

            foreach ( IServiceTagReader rd in res ) //J54730
            {
                switch ( (CT)rd.TagId ) //J54730
                {
                    case CT.eErrorCode: //J54730
                        ERROR errCode = (ERROR)rd.ReadShort(); 
                        if ( errCode == ERROR.Ok ) //J54730
                        { //J54730
                            return; //J54730
                        }
                        OnlineUtility.ThrowResultException( errCode ); 
                      break; 
                } 
            }
        }


        /// <summary>
        /// Returns the handle from the reply, or 0 when the reply holds no handle tag and no error.
        /// A non-Ok error code goes to ThrowResultException wherever it appears in the reply.
        /// </summary>
        public Int32 RestorePacket( string stFilename )
        {
            ITaggedServiceWriter sw = _onlineDevice.CreateService( (ushort)Service.eService, (ushort)ES.eTC2_RestorePacket );

            IDataNodeWriter dataTag = sw.AddDataTag( (ushort)CT.ePacketStoreFileName, ContentAlignment.Align40 ); //J54736 ,J54731
            dataTag.Write( stFilename, Encoding.ASCII );
            dataTag.AlignWithFillByte( 0 );

            IServiceReader res = _onlineDevice.ExecuteService( sw );

            Int32 nPacketHandle = 0;
            foreach ( IServiceTagReader rd in res )
            {
                switch ( (CT)rd.TagId )
                {
                    case CT.ePacketHandle: 
                        nPacketHandle = rd.ReadInt(); 
                        break;
                    case CT.eErrorCode: 
                        ERROR errCode = (ERROR)rd.ReadShort(); 
                        if ( errCode != ERROR.Ok )
                        {
                            OnlineUtility.ThrowResultException( errCode ); 
                        }
                      break; 
                } 
            }

            return nPacketHandle;
        }


        /// <summary>
        /// Reads a packet configuration from a device file by name. Unlike ReadPacketConfig(int),
        /// it leaves nPacketHandle as the factory created it.
        /// </summary>
        public ITraceMgrPacket GetConfigFromFile(string stFilename)
        {
            ITaggedServiceWriter sw = _onlineDevice.CreateService((ushort)Service.eService, (ushort)ES.eTC2_RetrieveFromFile);
            var dataTag = sw.AddDataTag((ushort)CT.ePacketStoreFileName, ContentAlignment.Align40);
            dataTag.Write(stFilename, Encoding.ASCII);
            dataTag.AlignWithFillByte(0);
            var res = _onlineDevice.ExecuteService(sw);
            return this.RetrievePacketConfig(res);
        }


        /// <summary>
        /// Outcome of one read request. When bEntriesRemaining is true, ReadPacket3 sends another
        /// request that resumes from nRecordHandle and uiLastTimeStamp.
        /// </summary>
        struct ReadResult
        {
            public ERROR result;

            /// <summary>
            /// Set, if there are more entries to read for this <see cref="ITraceMgrVariable3"/>.
            /// These are to be retrieved by <see cref="ReadPacket"/>.
            /// This flag is only valid if <see cref="result"/> == <see cref="ERROR.Ok"/>.
            /// </summary>
            public bool bEntriesRemaining;

            /// <summary>
            /// Only valid if <see cref="bEntriesRemaining"/> == <c>true</c>.
            /// </summary>
            public int nRecordHandle;

            /// <summary>
            /// Only valid if <see cref="bEntriesRemaining"/> == <c>true</c>.
            /// </summary>
            public UInt32 uiLastTimeStamp;

            /// <summary>
            /// The error default constructor that is shorter to code that manual member assignments with the constructor parameters in the right order.
            /// </summary>
            public ReadResult(ERROR res_)
            {
                // Used for every final result, Ok included, so the read loop stops.
                result = res_;

                bEntriesRemaining = false;
                nRecordHandle = -1;
                uiLastTimeStamp = 0;
            }


            /// <summary>
            /// The Ok default constructor that is shorter to code that manual member assignments with the constructor parameters in the right order.
            /// </summary>
            public ReadResult(int nRecordHandle_, UInt32 uiLastTimeStamp_)
            { 
                // Used only when the reply announced remaining entries, so the read loop
                // continues.
                result = ERROR.Ok;

                bEntriesRemaining = true;
                nRecordHandle = nRecordHandle_;
                uiLastTimeStamp = uiLastTimeStamp_;
            }
        };

        /// <summary>
        /// Read-only, forward-only Stream over the content of one reply tag, which lets a
        /// BinaryReader decode a variable buffer. Length is the tag's content size and Position is
        /// the number of bytes already consumed; for example, content size 21 with 5 bytes unread
        /// gives Position 16.
        /// </summary>
        class TagReaderStream : System.IO.Stream
        {
            IServiceTagReader m_tr;

            public TagReaderStream( IServiceTagReader tr )
            {
                if ( tr == null )
                {
                    throw new ArgumentNullException( "TagReaderStream" );
                }
                m_tr = tr;
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            public override void Flush() { }
            public override long Length { get { return m_tr.ContentSize; } }
            public override long Position 
            { 
                get { return m_tr.ContentSize - m_tr.UnreadContentSize; } 
                set { throw new NotSupportedException( "Seeking not supported" ); } 
            }
            public override int Read( byte[] buffer, int offset, int count )
            {
                // Returns as many bytes as ReadBytes gave back for count, and the caller takes
                // that as the number read. Disposing the stream does not dispose the tag reader.
                byte[] bytes = m_tr.ReadBytes( count );
                bytes.CopyTo( buffer, offset );
                return bytes.Length;
            }
            public override long Seek( long offset, SeekOrigin origin )
            {
                throw new NotSupportedException( "Seeking not supported" );
            }
            public override void SetLength( long value )
            {
                throw new NotSupportedException( "Seeking not supported" );
            }
            public override void Write( byte[] buffer, int offset, int count )
            {
                throw new NotSupportedException( "Writing not supported" );
            }
        }


        /// <summary>
        /// Decodes one sample value from the buffer stream; each implementation consumes exactly
        /// the bytes of its type.
        /// </summary>
        interface IValReader
        {
            object Read( System.IO.BinaryReader binReader );
        }


        /// <summary>
        /// Bit access settings shared by the integer readers. When bit access is on, a reader
        /// returns the result of BitHelper.GetBit for the value and offset instead of the value
        /// itself.
        /// </summary>
        class ValReaderBase
        {
            protected bool m_bBitAccess;
            protected int m_nBitOffset;

            public ValReaderBase( bool bBitAccess, int nBitOffset )
            {
                m_bBitAccess = bBitAccess;
                m_nBitOffset = nBitOffset;
            }
        }

        /// <summary>
        /// Each integer reader reads its width through BinaryReader, which decodes little-endian,
        /// and boxes either the value or the selected bit.
        /// </summary>
        class SByteReader : ValReaderBase, IValReader
        {
            public SByteReader( bool bBitAccess, int nBitOffset ) : base( bBitAccess, nBitOffset ) { }

            public object Read( System.IO.BinaryReader binReader )
            {
                sbyte val = binReader.ReadSByte();
                return m_bBitAccess ? BitHelper.GetBit( val, m_nBitOffset ) : (object)val;
            }
        }


        class ByteReader : ValReaderBase, IValReader
        {
            public ByteReader( bool bBitAccess, int nBitOffset ) : base( bBitAccess, nBitOffset ) { }

            public object Read( System.IO.BinaryReader binReader )
            {
                byte val = binReader.ReadByte();
                return m_bBitAccess ? BitHelper.GetBit( val, m_nBitOffset ) : (object)val;
            }
        }


        class ShortReader : ValReaderBase, IValReader
        {
            public ShortReader( bool bBitAccess, int nBitOffset ) : base( bBitAccess, nBitOffset ) { }

            public object Read( System.IO.BinaryReader binReader )
            {
                short val = binReader.ReadInt16();
                return m_bBitAccess ? BitHelper.GetBit( val, m_nBitOffset ) : (object)val;
            }
        }


        class UShortReader : ValReaderBase, IValReader
        {
            public UShortReader( bool bBitAccess, int nBitOffset ) : base( bBitAccess, nBitOffset ) { }

            public object Read( System.IO.BinaryReader binReader )
            {
                ushort val = binReader.ReadUInt16();
                return m_bBitAccess ? BitHelper.GetBit( val, m_nBitOffset ) : (object)val;
            }
        }


        /// <summary>
        /// The float and double readers have no bit settings and always return the whole value.
        /// </summary>
        class FloatReader : IValReader
        {
            public object Read( System.IO.BinaryReader binReader )
            {
                return binReader.ReadSingle();
            }
        }


        class DoubleReader : IValReader
        {
            public object Read( System.IO.BinaryReader binReader )
            {
                return binReader.ReadDouble();
            }
        }


        class IntReader : ValReaderBase, IValReader
        {
            public IntReader( bool bBitAccess, int nBitOffset ) : base( bBitAccess, nBitOffset ) { }

            public object Read( System.IO.BinaryReader binReader )
            {
                int val = binReader.ReadInt32();
                return m_bBitAccess ? BitHelper.GetBit( val, m_nBitOffset ) : (object)val;
            }
        }


        class UIntReader : ValReaderBase, IValReader
        {
            public UIntReader( bool bBitAccess, int nBitOffset ) : base( bBitAccess, nBitOffset ) { }

            public object Read( System.IO.BinaryReader binReader )
            {
                uint val = binReader.ReadUInt32();
                return m_bBitAccess ? BitHelper.GetBit( val, m_nBitOffset ) : (object)val;
            }
        }


        class LongReader : ValReaderBase, IValReader
        {
            public LongReader( bool bBitAccess, int nBitOffset ) : base( bBitAccess, nBitOffset ) { }

            public object Read( System.IO.BinaryReader binReader )
            {
                long val = binReader.ReadInt64();
                return m_bBitAccess ? BitHelper.GetBit( val, m_nBitOffset ) : (object)val;
            }
        }


        class ULongReader : ValReaderBase, IValReader
        {
            public ULongReader( bool bBitAccess, int nBitOffset ) : base( bBitAccess, nBitOffset ) { }

            public object Read( System.IO.BinaryReader binReader )
            {
                ulong val = binReader.ReadUInt64();
                return m_bBitAccess ? BitHelper.GetBit( val, m_nBitOffset ) : (object)val;
            }
        }


        /// <summary>
        /// Sends one read request for a packet and hands the returned sample buffers to the
        /// matching variables. In the reply, a variable handle tag selects the variable for the
        /// next buffer, the trace status tag fills tmp.tmsStatus, and eEntriesRemaining asks for
        /// another round.
        /// </summary>
        private ReadResult ReadPacketInternal( ITraceMgrPacket tmp, ulong ulPacketTimeStamp, uint? uiLastTimeStamp, int? nRecordHandle )
        {
            // A disconnected device is not treated as an error here: Ok is returned without a
            // request, and the buffers stay as they are.
            if ( !_onlineDevice.IsConnected ) //V3.2.0.0
            {
                return new ReadResult( ERROR.Ok );
            }

            ITaggedServiceWriter sw = this.CreateService( (ushort)ES.eTC2_ReadCmd ); //V2.3.0.0 

            IDataNodeWriter dataTag = sw.AddDataTag( (ushort)CT.ePacketHandle, ContentAlignment.Align40 ); //V2.3.0.0 
            dataTag.Write( tmp.nPacketHandle ); //V2.3.0.0 

            dataTag = sw.AddDataTag( (ushort)CT.ePacketStartTimestamp, ContentAlignment.Align40 );
            // Only the low 32 bits of the start timestamp are sent; for example, 0x100000005 is
            // sent as 5.
            dataTag.Write( (uint)ulPacketTimeStamp );

            // Follow-up requests name the variable handle and the last timestamp already received,
            // so the device can continue from there.
            if ( nRecordHandle != null ) //+V3.3.0.0 SP6
            {
                dataTag = sw.AddDataTag( (ushort)CT.eVarHandle, ContentAlignment.Align40 ); //+V3.3.0.0 SP6
                dataTag.Write( nRecordHandle.Value ); //+V3.3.0.0 SP6
            }
            
            if ( uiLastTimeStamp != null ) //+V3.3.0.0 SP6
            {
                dataTag = sw.AddDataTag( (ushort)CT.eLastReadValueStamp, ContentAlignment.Align40 ); //+V3.3.0.0 SP6
                dataTag.Write( uiLastTimeStamp.Value ); //+V3.3.0.0 SP6
            }

            IServiceReader res = _onlineDevice.ExecuteService( sw );
            int nVarHandle = -1; //V2.3.0.0 
            bool bHaveReadTraceManagerState = false; //V2.3.0.0 

            ERROR err = ERROR.Ok; //F54611

            // bReadAgain is set only by an eEntriesRemaining tag, and uiNewLastTimeStamp only by a
            // stored buffer.
            bool bReadAgain = false; //V3.3.0.0 SP6
            uint uiNewLastTimeStamp = 0; //V3.3.0.0 SP6

            foreach ( IServiceTagReader rd in res )
            {
                switch ( (CT)rd.TagId ) //V2.3.0.0 
                {
                    case CT.eVarHandle: //V2.3.0.0 
                        // Remembers the handle for the buffers that follow; a later handle tag
                        // replaces it.
                        nVarHandle = rd.ReadInt(); //V2.3.0.0 
                        break;

                    case CT.eTraceStatus: 
                        ReadStatus( rd, tmp.tmsStatus ); 
                        bHaveReadTraceManagerState = true; //V2.3.0.0 
                        break;

                    case CT.eErrorCode:
                        err = (ERROR)rd.ReadShort();
                        break;

                    case CT.eVariableBuffer: //V2.3.0.0 
                        // A buffer that arrives before both a handle tag and a status tag marks
                        // the reply as failed, and the loop stops after this tag.
                        if ( ( nVarHandle == -1 ) || !bHaveReadTraceManagerState ) //V2.3.0.0 
                        { //F54611
                            err = ERROR.Failed;
                        }
                        foreach ( ITraceMgrVariable traceVariable in tmp.Variables ) //V2.3.0.0 
                        { //V2.3.0.0 
                            // The buffer goes to the first variable whose handle matches; a buffer
                            // for a handle that no variable has is not read.
                            if ( traceVariable.nHandle == nVarHandle ) //V2.3.0.0 V2.3.9.6 
                            { //V2.3.0.0

                                var var3 = (ITraceMgrVariable3)traceVariable;

                                this.ReadBuffer( rd, var3.tmiVariableInfo, var3.TimeStampBuffer, var3.ValueBuffer ); //V2.3.9.6 

                                //+V3.3.0.0 SP6
                                int nCount = var3.TimeStampBuffer.Count;
                                if ( nCount > 0 )
                                {
                                    // The timestamp of the last stored sample becomes the resume
                                    // point, cut to 32 bits. Because buffers are appended, it may
                                    // come from an earlier round.
                                    uiNewLastTimeStamp = (uint)var3.TimeStampBuffer[nCount - 1];
                                }
                                //-V3.3.0.0 SP6

                                break;
                            } //V2.3.0.0 
                        } //V2.3.0.0 

                        break;

                    case CT.eEntriesRemaining: //F54611
                        //+V3.3.0.0 SP6
                        if ( ( nVarHandle == -1 ) || !bHaveReadTraceManagerState )
                        { 
                            err = ERROR.Failed;
                        }
                        else
                        { 
                            ERROR errEntriesRemaining = (ERROR)rd.ReadShort(); 
                            if ( errEntriesRemaining == ERROR.EntriesRemaining )
                            { 
                                bReadAgain = true; 
                            } 
                        }
                        //-V3.3.0.0 SP6

                        break;
                }

                // Any code other than Ok stops tag processing, including EntriesRemaining sent as
                // an error code, so later tags are ignored.
                if ( err != ERROR.Ok ) //F54611
                {
                    break;
                }
            }

            //+V3.3.0.0 SP6
            if ( ( ( err == ERROR.Ok ) || ( err == ERROR.EntriesRemaining ) ) && bReadAgain )
            {
                // Resumes from the last handle tag seen and the last stored timestamp. Without
                // bReadAgain, an EntriesRemaining error code is returned as a plain result, and
                // ReadPacket3 passes it to ThrowResultException.
                return new ReadResult( nVarHandle, uiNewLastTimeStamp );
            }
            //-V3.3.0.0 SP6

            return new ReadResult( err );
        }


        /// <summary>
        /// Decodes a buffer tag as records of a 32-bit timestamp followed by one value, and appends
        /// each pair to ts and vs. An unsupported type or size raises a Failed error before any
        /// byte is read.
        /// </summary>
        void ReadBuffer( IServiceTagReader tag, ITraceMgrInfo tmiVariableInfo, List<ulong> ts, List<object> vs )
        {
            var reader = CreateReader( tmiVariableInfo );
            if ( reader == null )
            {
                OnlineUtility.ThrowResultException( ERROR.Failed );
            }

            using ( var stream = new TagReaderStream( tag ) )
            using ( var binReader = new System.IO.BinaryReader( stream ) )
            {
                // Example with a 4-byte value and Length 21: the records end at positions 8 and
                // 16, and 16 is not below 16, so two records are read.
                while ( stream.Position < ( stream.Length - 5 ) ) //Last value is 4 byte timestamp + 1 Byte rest which is not read.
                {
                    ts.Add( binReader.ReadUInt32() );
                    vs.Add( reader.Read( binReader ) );
                }
            }
        }

        /// <summary>
        /// Create a type specific value reader.
        /// </summary>
        IValReader CreateReader( ITraceMgrInfo tmiVariableInfo )
        {
            // Size and bit settings come from the variable info, and a negative nBitOffset means
            // whole-value access.
            TypeClass tc = tmiVariableInfo.tcTypeClass;
            UInt32 uiSize = tmiVariableInfo.uiSize;
            int nBitOffset = tmiVariableInfo.nBitOffset;
            bool bBitAccess = tmiVariableInfo.nBitOffset >= 0;

            //+V3.3.0.0 SP6
            if ( ( tmiVariableInfo.afAddressFlags & AddressFlags.BoolMonitor2 ) != 0 )
            {
                // With BoolMonitor2, a bit-addressed variable is read as one whole byte instead:
                // bit access is dropped and the size is forced to 1, so an unsigned type yields a
                // ByteReader.
                if ( bBitAccess )
                {
                    nBitOffset = -1;
                    bBitAccess = false;
                    uiSize = 1;
                }
            }
            //-V3.3.0.0 SP6

            switch ( tc )
            {
                // REAL and LREAL are chosen by type class alone, without regard to size or bit
                // settings.
                case TypeClass.REAL: return new FloatReader();         
                case TypeClass.LREAL: return new DoubleReader();
            }
            // Other type classes split on signedness and then on size in bytes, and sizes other
            // than 1, 2, 4 and 8 fall through to null. Example: unsigned, size 4, nBitOffset 3
            // gives a UIntReader that returns bit 3.
            switch ( TH.IsSignedInteger( tc ) )
            {
                case true:
                    switch ( uiSize )
                    {
                        case 1: return new SByteReader( bBitAccess, nBitOffset );
                        case 2: return new ShortReader( bBitAccess, nBitOffset );
                        case 4: return new IntReader( bBitAccess, nBitOffset );
                        case 8: return new LongReader( bBitAccess, nBitOffset );
                    }
                    break;

                case false:
                    switch ( uiSize )
                    {
                        case 1: return new ByteReader( bBitAccess, nBitOffset );
                        case 2: return new UShortReader( bBitAccess, nBitOffset );
                        case 4: return new UIntReader( bBitAccess, nBitOffset );
                        case 8: return new ULongReader( bBitAccess, nBitOffset );
                    }
                    break;
            }
            return null;
        }


        /// <summary>
        /// Returns the packet names the device lists, in reply order. Only packet entries are read;
        /// error codes are not checked here.
        /// </summary>
        public List<string> ReadPacketList()
        {
            List<string> list = new List<string>();

            ITaggedServiceWriter sw = _onlineDevice.CreateService( (ushort)Service.eService, (ushort)ES.eTC2_ListCmd );

            IServiceReader resultReader = _onlineDevice.ExecuteService( sw );

            foreach ( IServiceTagReader tagParam in resultReader )
            {
                switch ( (CT)tagParam.TagId )
                {
                    case CT.eListCmdPacket:
                        foreach ( IServiceTagReader rd in tagParam )
                        {
                            switch ( (CT)rd.TagId )
                            {
                                case CT.ePacketName:
                                    string stPacketName = rd.ReadString( Encoding.ASCII );
                                    list.Add( stPacketName );
                                    break;
                            }
                        }
                        break;
                }
            }
            return list;
        }


        /// <summary>
        /// Returns the handle only if its tag comes before an Ok error code in the reply. It
        /// returns -1 when the Ok code comes first or when no error code arrives.
        /// </summary>
        private int OpenPacket( string stPacketName )
        {
            ITaggedServiceWriter sw = _onlineDevice.CreateService( (ushort)Service.eService, (ushort)ES.eTC2_OpenCmd );

            IDataNodeWriter dataTag = sw.AddDataTag( (ushort)CT.ePacketName, ContentAlignment.Align40 );
            dataTag.Write( stPacketName, Encoding.ASCII );
            dataTag.AlignWithFillByte( 0 );

            int nPacketHandle = -1;

            IServiceReader res = _onlineDevice.ExecuteService( sw );

            foreach ( IServiceTagReader rd in res )
            {
                switch ( (CT)rd.TagId )
                {
                    case CT.ePacketHandle:
                        nPacketHandle = rd.ReadInt();
                        break;
                    case CT.eErrorCode: 
                        ERROR errCode = (ERROR)rd.ReadShort(); 
                        if ( errCode == ERROR.Ok )
                        {
                            return nPacketHandle;
                        }
                        OnlineUtility.ThrowResultException( errCode );
                      break; 
                } 
            }
            return -1;
        }


        /// <summary>
        /// Same request and reply pattern as StartPacket, with the close command.
        /// </summary>
        private void ClosePacket( int nPacketHandle )
        {
            ITaggedServiceWriter sw = _onlineDevice.CreateService( (ushort)Service.eService, (ushort)ES.eTC2_CloseCmd );

            IDataNodeWriter dataTag = sw.AddDataTag( (ushort)CT.ePacketHandle, ContentAlignment.Align40 );
            dataTag.Write( nPacketHandle );

            IServiceReader res = _onlineDevice.ExecuteService( sw );

            foreach ( IServiceTagReader rd in res )
            {
                switch ( (CT)rd.TagId )
                {
                    case CT.eErrorCode:
                        ERROR errCode = (ERROR)rd.ReadShort();
                        if ( errCode == ERROR.Ok )
                        {
                            return;
                        }
                        OnlineUtility.ThrowResultException( errCode );
                        break;
                }
            }
        }

        /// <summary>
        /// Same request and reply pattern as StartPacket, with the reset trigger command.
        /// </summary>
        public void ResetTrigger(int nPacketHandle)
        {
            ITaggedServiceWriter sw = _onlineDevice.CreateService((ushort)Service.eService, (ushort)ES.eTC2_ResetTrigger);

            IDataNodeWriter dataTag = sw.AddDataTag((ushort)CT.ePacketHandle, ContentAlignment.Align40);
            dataTag.Write(nPacketHandle);

            IServiceReader res = _onlineDevice.ExecuteService(sw);

            foreach (IServiceTagReader rd in res)
            {
                switch ((CT)rd.TagId)
                {
                    case CT.eErrorCode:
                        ERROR errCode = (ERROR)rd.ReadShort();
                        if (errCode == ERROR.Ok)
                        {
                            return;
                        }
                        OnlineUtility.ThrowResultException(errCode);
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the packet by name, deletes it by handle, and closes the handle in the finally
        /// block, so the close request is sent even when the delete throws. If opening throws,
        /// close is sent with -1.
        /// </summary>
        public void DeletePacket( string stPacketName )
        {
            int nPacketHandle = -1;
            try
            {
                nPacketHandle = this.OpenPacket( stPacketName );
                this.DeletePacket( nPacketHandle );
            }
            finally
            {
                this.ClosePacket( nPacketHandle );
            }
        }


        /// <summary>
        /// Same request and reply pattern as StartPacket, with the delete command.
        /// </summary>
        private void DeletePacket( int nPacketHandle )
        {
            ITaggedServiceWriter sw = _onlineDevice.CreateService( (ushort)Service.eService, (ushort)ES.eTC2_DeleteCmd );

            IDataNodeWriter dataTag = sw.AddDataTag( (ushort)CT.ePacketHandle, ContentAlignment.Align40 );
            dataTag.Write( nPacketHandle );

            IServiceReader res = _onlineDevice.ExecuteService( sw );

            foreach ( IServiceTagReader rd in res )
            {
                switch ( (CT)rd.TagId )
                {
                    case CT.eErrorCode:
                        ERROR errCode = (ERROR)rd.ReadShort();
                        if ( errCode == ERROR.Ok )
                        {
                            return;
                        }
                        OnlineUtility.ThrowResultException( errCode );
                        break;
                }
            }
        }


        /// <summary>
        /// Returns null when opening gives -1. Otherwise the handle is closed again after the read
        /// whether or not the read throws, and the returned packet still holds that handle.
        /// </summary>
        public ITraceMgrPacket ReadPacketConfig( string stPacketName )
        {
            int nPacketHandle = this.OpenPacket( stPacketName );
            if ( nPacketHandle == -1 )
            {
                return null;
            }

            ITraceMgrPacket tmp = null;
            try
            {
                tmp = this.ReadPacketConfig( nPacketHandle );
            }
            finally
            {
                this.ClosePacket( nPacketHandle );
            }
            return tmp;
        }


        /// <summary>
        /// Fetches the configuration of an already open packet and stores the handle on the result.
        /// </summary>
        public ITraceMgrPacket ReadPacketConfig( int nPacketHandle )
        {
            ITaggedServiceWriter sw = _onlineDevice.CreateService( (ushort)Service.eService, (ushort)ES.eTC2_GetConfig );

            IDataNodeWriter dataTag = sw.AddDataTag( (ushort)CT.ePacketHandle, ContentAlignment.Align40 );
            dataTag.Write( nPacketHandle );

            IServiceReader res = _onlineDevice.ExecuteService( sw );

            var tmp = this.RetrievePacketConfig( res );
            tmp.nPacketHandle = nPacketHandle; 
            return tmp;
        }


        /// <summary>
        /// Builds a new packet from a configuration reply through the factory. It collects the
        /// variables in reply order and keeps the raw trigger level for conversion at the end.
        /// </summary>
        ITraceMgrPacket RetrievePacketConfig( IServiceReader resultReader )
        {
            ITraceMgrPacket tmp = _traceObjectFactory.CreateTraceMgrPacket();
            LList<ITraceMgrVariable> list = new LList<ITraceMgrVariable>();
            // Starts empty, so a reply without a trigger tag yields an empty level string.
            byte[] triggerLevel = new byte[ 0 ];
            foreach ( IServiceTagReader tagParam in resultReader )
            {
                switch ( (CT)tagParam.TagId )
                {
                    case CT.ePacketName:
                        tmp.stPacketName = tagParam.ReadString( Encoding.ASCII );
                        break;
                    case CT.ePacketApp:
                        tmp.stApplicationName = tagParam.ReadString( Encoding.ASCII );
                        break;
                    case CT.ePacketTask:
                        tmp.stTaskName = tagParam.ReadString( Encoding.ASCII );
                        break;
                    case CT.ePacketComment:
                        tmp.stComment = tagParam.ReadString( Encoding.ASCII );
                        break;
                    case CT.ePacketCycle:
                        tmp.uiEveryNCycles = tagParam.ReadUInt();
                        break;
                    case CT.ePacketSize:
                        tmp.uiBufferEntries = tagParam.ReadUInt();
                        break;
                    case CT.ePacketFlags:
                        tmp.pfPacketFlags = (PacketFlags)tagParam.ReadUInt();
                        break;
                    case CT.eVariableTrigger:
                        triggerLevel = ReadTrigger( tagParam, tmp );
                        break;
                    case CT.ePacketCondition: //J54930
                        string stCondFormula = ReadVariableInfo( tagParam, tmp.tmiCondition ); //J54930
                        tmp.stCondition = stCondFormula; //J54930
                        break; //J54930
                    case CT.eTraceVariable:
                        // A null variable from ReadVariable is reported as Failed.
                        ITraceMgrVariable traceVariable = ReadVariable( tagParam );
                        if ( traceVariable == null )
                        {
                            OnlineUtility.ThrowResultException( ERROR.Failed );
                        }
                        list.Add( traceVariable );
                        break;
                    case CT.eErrorCode:   //V2.3.0.0                         old ES.eTC2_StateCmd = 0x0003
                        ERROR errCode = (ERROR)tagParam.ReadShort();
                        // An Ok error code returns the packet at once, so the trigger level
                        // conversion and the Variables assignment below run only for replies that
                        // end without an Ok error code. Other codes go to ThrowResultException.
                        if ( errCode == ERROR.Ok )
                        {
                            return tmp; //F54459 
                        }
                        OnlineUtility.ThrowResultException( errCode );
                        break;
                }
            }

            // Only packets that implement ITraceMgrPacket2 get a textual trigger level. The device
            // object Guid is used for the byte order, and it is Guid.Empty for devices without
            // IOnlineDevice10.
            var tmp2 = tmp as ITraceMgrPacket2;
            if (tmp2 != null)
            {
                Guid gdDevObj;
                if (_onlineDevice is IOnlineDevice10)
                {
                    gdDevObj = ((IOnlineDevice10)_onlineDevice).DeviceObjectGuid;
                }
                else
                {
                    gdDevObj = Guid.Empty;
                }
                tmp2.TriggerLevel = CvtTriggerLevel(triggerLevel, tmp2.tmiTrigger.tcTypeClass, gdDevObj);
            }

            // The collected variables are copied into a new array, so the packet gets them in
            // reply order.
            var arTV = new ITraceMgrVariable[list.Count]; //F54581
            list.CopyTo(arTV); //F54581
            tmp.Variables = arTV; //F54581

            return tmp;
        }


        /// <summary>
        /// Convert a raw value to the "literal" representation in the specified type.
        /// </summary>
        /// <param name="rawTriggerLevel">The raw data</param>
        /// <param name="tc">The target type</param>
        /// <param name="gdDevObj">The device object used to determine the byte order</param>
        /// <returns>The IEC literal representation</returns>
        static string CvtTriggerLevel( byte[] rawTriggerLevel, TypeClass tc, Guid gdDevObj )
        {
            // A missing level, VOID or POINTER_TO gives an empty string instead of an error.
            if ( rawTriggerLevel.Length == 0 ||
                tc == TypeClass.VOID ||
                tc == TypeClass.POINTER_TO )
            {
                return "";
            }

            ICompiledType type = TMH.GetTypeFromClass(tc);
            // A type class with no compiled type, or with an UNKNOWN one, also yields an empty
            // string.
            if ( type == null ||
                type.Class == TypeClass.UNKNOWN )
            {
                return "";
            }
            
            ILanguageModelManager2 lmMan_3 = (ILanguageModelManager2)SystemInstances.LanguageModelMgr;
            // ConvertRaw below needs the target byte order, so a missing byte order is an error.
            ByteOrder? bo = TMH.GetTargetByteOrder(gdDevObj);
            if ( bo == null )
            {
                throw new OnlineManagerException( Strings.ErrNoTargetByteOrder );
            }
            
            int size = type.Size( null );

            // The raw data may be longer than the type, and only the first Size bytes are used.
            // Example: 4 raw bytes for a 2-byte type use bytes 0 and 1, while 4 raw bytes for an
            // 8-byte type throw with the values 4, 8 and the type name.
            if ( size > rawTriggerLevel.Length )
            {
                string strMsg = string.Format( Strings.ErrInvalidTriggerLevelSize_3, rawTriggerLevel.Length, size, type.ToString() );
                throw new OnlineManagerException( strMsg );
            }

            object val = lmMan_3.ConvertRaw( 
                SubArray( rawTriggerLevel, 0, size ),
                type,
                Guid.Empty,
                bo.Value );

            // The converted value is turned into IEC literal text by the language model's
            // converter.
            IConverterToIEC conv = lmMan_3.GetConverterToIEC( true, true, DisplayMode.eCompatible );
            var strTrigLev = conv.GetLiteralText( val, tc );
            return strTrigLev;
        }


        /// <summary>
        /// Copies iLen elements starting at iStart into a new array. iStart must index an existing
        /// element, so an empty source array is always rejected, even with iLen 0; CvtTriggerLevel
        /// checks for empty input before calling. Example: length 4, start 1, count 3 copies
        /// elements 1 to 3, while start 2 with count 3 throws.
        /// </summary>
        static T[] SubArray<T>( T[] ts, int iStart, int iLen )
        { 
            if ( ts == null )
            {
                throw new ArgumentNullException("SubArray");
            }
            if ( ( iStart < 0 ) || ( iStart >= ts.Length ) || ( iLen < 0 ) || ( iStart + iLen > ts.Length ) )
            { 
                throw new ArgumentException("SubArray"); 
            }
            T[] tsRes = new T[iLen];
            for ( int i = 0 ; i != iLen ; ++i )
            {
                tsRes[i] = ts[i + iStart];
            }
            return tsRes;
        }


        /// <summary>
        /// Creates a variable through the factory and fills it from the children of an
        /// eTraceVariable tag, reversing what AddVaraible and AddVariableInfo write; tags not
        /// listed are skipped. Several tags share one field: eAreaNo and eFBArea both set usArea,
        /// eModuleInstance and eFBInstance set uiInstance, and eVarAddress and eFBTypeCode set
        /// uiAddress.
        /// </summary>
        ITraceMgrVariable ReadVariable( IServiceTagReader tagParam )
        {
            Int64Union i = Int64Union.Empty();
            ITraceMgrVariable var = _traceObjectFactory.CreateTraceMgrVariable();
            foreach ( IServiceTagReader rd in tagParam )
            {
                switch ( (CT)rd.TagId )
                {
                    case CT.eVarHandle:
                        var.nHandle = rd.ReadInt();
                        break;
                    case CT.eVarAddressName:
                        var.stVariableName = rd.ReadString( Encoding.ASCII );
                        break;
                    case CT.eVariableGraphType:
                        var.nGraphType = rd.ReadInt();
                        break;
                    case CT.eVariableGraphColor:
                        var.nGraphColor = rd.ReadInt();
                        break;
                    case CT.eVariableMinWarning:
                        byte bActivateMinWarning = rd.ReadByte();
                        if ( bActivateMinWarning != 0 )
                        {
                            var.bActivateMinWarning = true;
                        }
                        else
                        {
                            var.bActivateMinWarning = false;
                        }
                        break;
                    case CT.eVariableMinValue:
                        // This reverses the Int64Union step in AddVaraible: m_uint0 is assigned
                        // from the tag and m_float is read back.
                        i.m_uint0 = rd.ReadUInt();
                        var.fMinWarningArea = i.m_float;
                        break;
                    case CT.eVariableMinColor:
                        var.nMinColor = rd.ReadInt();
                        break;
                    case CT.eVariableMaxWarning:
                        byte bActivateMaxWarning = rd.ReadByte();
                        if ( bActivateMaxWarning != 0 )
                        {
                            var.bActivateMaxWarning = true;
                        }
                        else
                        {
                            var.bActivateMaxWarning = false;
                        }
                        break;
                    case CT.eVariableMaxValue:
                        i.m_uint0 = rd.ReadUInt();
                        var.fMaxWarningArea = i.m_float;
                        break;
                    case CT.eVariableMaxColor:
                        var.nMaxColor = rd.ReadInt();
                        break;
                    // The Y axis tag id comes from the Custom set and is cast to CT so the switch
                    // can match it.
                    case (CT)Custom.eVariableYAxis: //F54774 #OEM
                        var.nYAxis = (int)rd.ReadByte(); //F54774 #OEM
                        break; //F54774 #OEM
                    case CT.eVarAddressFlags:
                        var.tmiVariableInfo.afAddressFlags = (AddressFlags)rd.ReadUInt();
                        break;
                    case CT.eVarAddress:
                        var.tmiVariableInfo.uiAddress = rd.ReadUInt();
                        break;
                    case CT.eAreaNo:
                        var.tmiVariableInfo.usArea = rd.ReadUShort(); //V2.3.0.0 
                        break;
                    case CT.eOffset:
                        var.tmiVariableInfo.uiOffset = rd.ReadUInt(); //V2.3.0.0 
                        break;
                    case CT.eFBArea:
                        var.tmiVariableInfo.usArea = rd.ReadUShort();
                        break;
                    case CT.eFBTypeCode: //V3.5.0.0 #178
                        // The 16-bit function block type code is widened into uiAddress, matching
                        // the low 16 bits that AddVariableInfo sends.
                        var.tmiVariableInfo.uiAddress = (UInt32)rd.ReadUShort();
                        break;  
                    case CT.eFBOffset:
                        var.tmiVariableInfo.uiOffset = rd.ReadUInt();
                        break;
                    case CT.eFBInstance:
                        var.tmiVariableInfo.uiInstance = rd.ReadUInt();
                        break; 
                    case CT.eContentType:
                        var.tmiVariableInfo.tcTypeClass = (TypeClass)rd.ReadInt(); //V2.3.0.0 
                        break;
                    case CT.eDataSize:
                        var.tmiVariableInfo.uiSize = rd.ReadUInt(); //V2.3.0.0 
                        break;
                    case CT.eParameterId:
                        var.tmiVariableInfo.uiParameterId = rd.ReadUInt();
                        break;
                    case CT.eModuleType:
                        var.tmiVariableInfo.uiModuleType = rd.ReadUInt();
                        break;
                    case CT.eModuleInstance:
                        var.tmiVariableInfo.uiInstance = rd.ReadUInt();
                        break;
                }
            }
            return var;
        }


        /// <summary>
        /// Fills the packet's trigger fields from the children of an eVariableTrigger tag. It
        /// returns the raw trigger level bytes, or an empty array when no eLiteral tag is present,
        /// and RetrievePacketConfig converts those bytes to text afterwards.
        /// </summary>
        static byte[] ReadTrigger( IServiceTagReader tagParam, ITraceMgrPacket tracePacket )
        {
            byte[] triggerLevel = new byte[0];
            foreach ( IServiceTagReader rd in tagParam )
            {
                switch ( (CT)rd.TagId )
                {
                    case CT.eLiteral:
                        triggerLevel = rd.ReadBytes();
                        break;
                    case CT.eTriggerEdge:
                        tracePacket.teTriggerEdge = (TriggerEdge)rd.ReadByte();
            
                        break;
                    case CT.eTriggerPos:
                        tracePacket.byTriggerPosition = rd.ReadByte();
                        break;
                    case CT.ePostTriggerSamples: //J54846
                        // The sample count is always read from the tag, but it is stored only on
                        // ITraceMgrPacket3 packets.
                        var uiPostTriggerSamples = rd.ReadUInt(); //J54846
                        var tmp3 = tracePacket as ITraceMgrPacket3;
                        if (tmp3 != null)
                        {
                            tmp3.uiPostTriggerSamples = uiPostTriggerSamples; //J54846
                        }
                        break; //J54846
                    case CT.eTriggerFlags:
                        tracePacket.tfTriggerFlags = (TriggerFlags)rd.ReadUInt();
                        break;
                    case CT.eTriggerVar:
                      string strTrigVar = ReadVariableInfo( rd, tracePacket.tmiTrigger );
            tracePacket.stTriggerVariable = strTrigVar;
                        break;
                }
            }
            return triggerLevel;
        }


        /// <summary>
        /// Fills a trigger or condition info object and returns the variable name, or an empty
        /// string if no name tag is present. Only the flag, area, offset, address, name, type and
        /// size tags are read; module and function block tags are skipped here.
        /// </summary>
        static string ReadVariableInfo( IServiceTagReader tagParam, ITraceMgrInfo tmi )
        {
            string stVariableName = string.Empty;
            foreach ( IServiceTagReader rd in tagParam )
            {
                switch ( (CT)rd.TagId )
                {
                    case CT.eVarAddressFlags:
                        tmi.afAddressFlags = (AddressFlags)rd.ReadUInt();
                        break;
                    case CT.eAreaNo:
                        // The area is read as a signed short and cast to 16 unsigned bits, which
                        // keeps the same bit pattern.
                        tmi.usArea = (UInt16)rd.ReadShort(); //V2.3.0.0 
                        break;
                    case CT.eOffset:
                        tmi.uiOffset = rd.ReadUInt(); //V2.3.0.0 
                        break;
                    case CT.eVarAddress:
                        tmi.uiAddress = rd.ReadUInt();
                        break;
                    case CT.eVarAddressName:
                        stVariableName = rd.ReadString( Encoding.ASCII );
                        break;
                    case CT.eContentType:
                        tmi.tcTypeClass = (TypeClass)rd.ReadInt(); //V2.3.0.0 
                        break;
                    case CT.eDataSize:
                        tmi.uiSize = rd.ReadUInt(); //V2.3.0.0 
                        break;
                }
            }
            return stVariableName;
        }


        public bool IsTriggerLevelValid( string stTriggerLevel, TypeClass tcTrigger, Guid gdApp )
        {
            // A level counts as valid when the conversion yields a non-null raw value, the same
            // test AddTrigger applies before sending.
            return TMH.ConvertLiteralToRaw(stTriggerLevel, tcTrigger, gdApp) != null;
        }


        public byte[] GetTriggerLevelRaw(string stTriggerLevel, TypeClass tcTrigger, Guid gdApp)
        {
            // Returns the conversion result unchanged, including null when the text cannot be
            // converted.
            return TMH.ConvertLiteralToRaw(stTriggerLevel, tcTrigger, gdApp);
        }
        #endregion
    }
}
