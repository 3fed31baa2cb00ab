/*
 * Builds request services for the newer monitoring protocol in the Monitoring2 command group,
 * where each variable is described by bytecode generated through ByteCmdCreator. The calls must
 * come in this order: CreateService, optionally WriteAppHeader, BeginExpressions, any number of
 * Add expression calls, then EndExpressions. After that, GetServiceWriter returns the finished
 * writer. BeginExpressions opens one data tag for the whole list, and the Add methods append raw
 * fields to it, throwing EndOfBufferException when the next entry would not fit. Read entries pack
 * the value size into the top two bits of the variable id.
 */
namespace PELTELOR.ElreVia.OnlineManager
{
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Core.Online;
    using PELTELOR.ElreVia.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    internal class MonitoringServiceWriterNew : IMonitoringServiceWriter
    {
        /// <summary>
        /// Set by CreateService; BeginExpressions uses it to pick the list tag.
        /// </summary>
        private EMonitoringServiceCmd m_cmd;
        private IOnlineDevice m_onlDev;
        private ITaggedServiceWriter m_sw;
        private bool m_bByteSupport;
        private int m_iPointerSizeBytes;
        private Version m_vRTI;
        private ByteOrder m_byteOrderTarget;

        /// <summary>
        /// The open expression list between BeginExpressions and EndExpressions. It is null
        /// otherwise, and then the Add methods and EndExpressions throw InvalidOperationException.
        /// </summary>
        private IDataNodeWriter m_taglist;

        public MonitoringServiceWriterNew(
            IOnlineDevice onlDev, bool bByteSupport, 
            int iPointerSizeBytes, Version vRuntimIdentification,
            TargetByteOrder byteOrderTarget)
        {
            Debug.Assert(onlDev != null);
            this.m_onlDev = onlDev;
            this.m_sw = null;
            this.m_bByteSupport = bByteSupport;
            this.m_iPointerSizeBytes = iPointerSizeBytes;
            this.m_vRTI = vRuntimIdentification;
            this.m_byteOrderTarget = MonH.TargetByteOrderToByteOrder(byteOrderTarget);
            this.m_taglist = null;
        }

        public void CreateService(EMonitoringServiceCmd cmd)
        {
            this.m_cmd = cmd;
            // Replaces any earlier service writer. WriteAppHeader and BeginExpressions need this
            // call first, since m_sw starts out null.
            this.m_sw = this.m_onlDev.CreateService(
                (uint) CommandGroups.Monitoring2,
                (int) TranslateCmd(cmd));
        }

        private static Monitoring2Commands TranslateCmd(EMonitoringServiceCmd cmd)
        {
            switch (cmd)
            {
                case EMonitoringServiceCmd.ERead:
                    return Monitoring2Commands.Read;
                case EMonitoringServiceCmd.EWrite:
                    return Monitoring2Commands.Write;
                case EMonitoringServiceCmd.EForce:
                    return Monitoring2Commands.Force;
            }

            // An unknown command falls back to Read once the debug assertion has fired.
            Debug.Fail("Internal error");
            return Monitoring2Commands.Read;
        }

        public void WriteAppHeader(int iSessionId, Guid gdDataId)
        {
            IDataNodeWriter dataNode =
                this.m_sw.AddDataTag(
                    (int)Monitoring2Tags.AppHeader,
                    new ContentAlignment(4, 0));
            // The header payload is the session id as 4 bytes, followed by the 16 bytes of the
            // GUID.
            dataNode.Write((uint)iSessionId);
            dataNode.Write(gdDataId.ToByteArray());
        }

        public void BeginExpressions()
        {
            Monitoring2Tags tags;
            switch (this.m_cmd)
            {
                case EMonitoringServiceCmd.EWrite:
                case EMonitoringServiceCmd.EForce:
                    // Write and force share one list tag; the command code inside each entry tells
                    // them apart.
                    tags = Monitoring2Tags.WFExpList;
                    break;
                default:
                    tags = Monitoring2Tags.ReadExpList;
                    break;
            }

            this.m_taglist = m_sw.AddDataTag(
                (int)tags, 
                new ContentAlignment(4, 0));
        }

        /// <summary>
        /// Creates the read bytecode for the given address info
        /// </summary>
        /// <param name="ai">Address info to read</param>
        /// <param name="stErrorMsg">Outputs the error message in case of an error</param>
        /// <returns>Byte code array, or null in case of an error</returns>
        public byte[] CreateReadByteCode(IAddressInfo ai, out string stErrorMsg)
        {
            // The first argument is 8 with byte support and 16 without. The bytecode is returned
            // as a new array, or null on failure with stErrorMsg set by ByteCode.
            ByteCmdCreator bcc = new ByteCmdCreator(this.m_bByteSupport ? 8 : 16, this.m_iPointerSizeBytes, this.m_vRTI, this.m_byteOrderTarget);
            
            if (!ByteCode.CreateReadByteCode(bcc, ai, out stErrorMsg))
            {
                return null;
            }

            var collection = bcc.ByteCode;
            var bytes = new byte[collection.Count];
            collection.CopyTo(bytes, 0);
            return bytes;
        }

        public bool AddReadExpression(IAddressInfo ai, ushort usVarId, out string stErrorMsg)
        {
            if (this.m_taglist == null)
            {
                throw new InvalidOperationException();
            }

            // Ids are limited to 14 bits because CreateIdWithSize puts the size flags into the top
            // two bits.
            if (usVarId > 16383)
            {
                throw new ArgumentException("usVarId");
            }

            ByteCmdCreator bcc = new ByteCmdCreator(this.m_bByteSupport ? 8 : 16, this.m_iPointerSizeBytes, this.m_vRTI, this.m_byteOrderTarget);
            
            if (!ByteCode.CreateReadByteCode(bcc, ai, out stErrorMsg))
            {
                return false;
            }

            var collection = bcc.ByteCode;
            ushort id = CreateIdWithSize(usVarId, GetAddressInfoByteSize(ai, this.m_bByteSupport));
            // The id stays at or below 16383 only when the flags are 0, meaning the size is not 1,
            // 2 or 4. Only then is the exact size sent.
            bool bExtendedVarSize = id <= 16383; // Larger values reserved for error codes
            // Entry layout is id (2 bytes), optional uint size (4), bytecode length (2), then the
            // bytecode. Example: an 8-byte value with 10 bytes of bytecode needs 4 + 10 + 4 = 18
            // bytes, and three more bytes must remain free in the tag.
            int cmdSize = 4 + collection.Count + (bExtendedVarSize ? 4 : 0);
            if (cmdSize + 3 > this.m_taglist.AvailableBytes)
            {
                throw new EndOfBufferException("");                
            }

            this.m_taglist.Write(id);
            if (bExtendedVarSize)
            {
                // Avoid writing this extended part for the simple cases to stay backwards compatible
                this.m_taglist.Write((uint)MonH.GetByteSize(ai, this.m_bByteSupport));
            }

            this.m_taglist.Write((ushort)collection.Count);
            this.m_taglist.Write(Fun.ToArr(collection));

            return true;
        }

        /// <summary>
        /// Bit addresses count as one byte and all other address infos use MonH.GetByteSize.
        /// MonitoringServiceReaderNew reads exactly this many bytes per value, so both sides agree.
        /// </summary>
        public static int GetAddressInfoByteSize(IAddressInfo ai, bool bByteSupport)
        {
            if (ai is IBitAddressInfo)
            {
                return 1;
            }

            return MonH.GetByteSize(ai, bByteSupport);
        }

        /// <summary>
        /// Core implementation for AddWriteExpression and AddForceExpression - uses the service node writer directly
        /// Writes raw bytes rather than appending raw bytes as a complex node (old monitoring)
        /// </summary>
        private bool AddWriteForceAddressInfo(
            IMonitoringExpression var, bool bForce, out string stErrorMsg)
        {
            if (this.m_taglist == null)
            {
                throw new InvalidOperationException();
            }

            bool isWrite = !bForce;
            // The unforce sentinels are recognised by reference rather than by value, and they
            // need no prepared raw value.
            bool isUnforce = bForce && ReferenceEquals(var.PreparedValue, PreparedValues.Unforce);
            bool isUnforceAndRestore = bForce && ReferenceEquals(var.PreparedValue, PreparedValues.UnforceAndRestore);

            if (!isUnforce && !isUnforceAndRestore && var.PreparedRawValue == null)
            {
                throw new ArgumentException("Cannot write/force without a prepared value");
            }

            ByteCmdCreator bcc = new ByteCmdCreator(this.m_bByteSupport ? 8 : 16, this.m_iPointerSizeBytes, this.m_vRTI, this.m_byteOrderTarget);

            if (
                (!bForce && !ByteCode.CreateWriteByteCode(bcc, var.VarRef.AddressInfo, out stErrorMsg))
                || (bForce && !ByteCode.CreateForceByteCode(bcc, var.VarRef.AddressInfo, out stErrorMsg)))
            {
                return false;
            }

            var collection = bcc.ByteCode;
            byte[] rawValue = var.PreparedRawValue;
            if (isUnforce || isUnforceAndRestore)
            {
                int necessarySize = GetAddressInfoByteSize(var.VarRef.AddressInfo, this.m_bByteSupport);
                rawValue = new byte[necessarySize];
            }
            Debug.Assert(rawValue != null);

            // Layout is command (2 bytes), value length as uint (4), value, bytecode length (2),
            // then the bytecode. Example: a 4-byte value with 12 bytes of bytecode needs 24 bytes,
            // plus three spare.
            int cmdSize = 6 + rawValue.Length + 2 + collection.Count;
            if (cmdSize + 3 > this.m_taglist.AvailableBytes)
            {
                throw new EndOfBufferException("");
            }

            // Command codes are 0 for write, 1 for unforce, 2 for unforce and restore, and 3 for
            // force with a value.
            ushort usCmd;
            if (isWrite) { usCmd = 0; }
            else if (isUnforce) { usCmd = 1; }
            else if (isUnforceAndRestore) { usCmd = 2; }
            else { usCmd = 3; }
            this.m_taglist.Write(usCmd);
            this.m_taglist.Write((uint)rawValue.Length);
            this.m_taglist.Write(rawValue);
            this.m_taglist.Write((ushort)collection.Count);
            this.m_taglist.Write(Fun.ToArr(collection));

            stErrorMsg = "";
            return true;
        }

        public bool AddWriteExpression(IMonitoringExpression var, out string stErrorMsg)
        {
            return this.AddWriteForceAddressInfo(var, false, out stErrorMsg);
        }

        public bool AddForceExpression(IMonitoringExpression var, out string stErrorMsg)
        {
            return this.AddWriteForceAddressInfo(var, true, out stErrorMsg);
        }

        /// <summary>
        /// Maps a size of 1 byte to flag 1, 2 bytes to 2, 4 bytes to 3 and any other size to 0, and
        /// places the flag in the top two bits of the id. Example: id 5 with size 2 gives 5 | (2
        /// &lt;&lt; 14) = 0x8005.
        /// </summary>
        private static ushort CreateIdWithSize(ushort usVarId, int iSize)
        {            
            Debug.Assert((usVarId <= 16383) && (iSize > 0));

            ushort flags = 0;
            switch (iSize)
            {
                case 1:
                    flags = 1;
                    break;
                case 2:
                    flags = 2;
                    break;
                case 4:
                    flags = 3;
                    break;
                default:
                    flags = 0;
                    break;
            }

            return (ushort) (usVarId & 16383 | (flags << 14));
        }

        public void EndExpressions()
        {
            if (this.m_taglist == null)
            {
                throw new InvalidOperationException();
            }

            // Pads the list with zero bytes to its alignment and closes it, so a second call
            // throws until BeginExpressions runs again.
            this.m_taglist.AlignWithFillByte(0);
            this.m_taglist = null;
        }

        public ITaggedServiceWriter GetServiceWriter()
        {
            // Null until CreateService has run.
            return this.m_sw;
        }

        public bool EmbedFlowExpression(IComplexNodeWriter cnode, IFlowVarRef flowvarref, int iId, bool bWrite)
        {
            string stErrorMsg;
            // Places the bytecode in data tag 0x18 of the given complex node rather than in the
            // expression list. The error message from bytecode generation is dropped and only
            // false is returned.
            ByteCmdCreator bcc = new ByteCmdCreator(this.m_bByteSupport ? 8 : 16, this.m_iPointerSizeBytes, this.m_vRTI, this.m_byteOrderTarget);
            
            if ((bWrite && !ByteCode.CreateWriteByteCode(bcc, flowvarref.AddressInfo, out stErrorMsg))
                || (!bWrite && !ByteCode.CreateReadByteCode(bcc, flowvarref.AddressInfo, out stErrorMsg)))
            {
                return false;
            }

            var collection = bcc.ByteCode;

            IDataNodeWriter node = cnode.AddDataTag(0x18, new ContentAlignment(4, 0));
            node.Write((ushort)collection.Count);
            node.Write(Fun.ToArr(collection));
            node.AlignWithFillByte(0);

            return true;
        }

        /// <summary>
        /// Creates the read byte code for the given address info
        /// </summary>
        /// <returns>The byte code, or an empty collection in case of an error</returns>
        public static IList<byte> CreateReadByteCode(IAddressInfo ai, bool bByteSupport, int nPointerSizeBytes, Version vRuntimIdentification, TargetByteOrder byteOrderTarget, out string stErrorMsg)
        {
            // On failure this overload returns an empty array, where the instance overload returns
            // null. On success it returns the creator's own ByteCode list.
            ByteCmdCreator temporaryByteCmdCreator = new ByteCmdCreator(bByteSupport ? 8 : 16, nPointerSizeBytes, vRuntimIdentification, MonH.TargetByteOrderToByteOrder(byteOrderTarget));
            if (!ByteCode.CreateReadByteCode(temporaryByteCmdCreator, ai, out stErrorMsg))
            {
                return new byte[0];
            }

            return temporaryByteCmdCreator.ByteCode;
        }
    }
}
