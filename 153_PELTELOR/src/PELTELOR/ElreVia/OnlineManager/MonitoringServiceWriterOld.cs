/*
 * Builds request services for the older monitoring protocol, where each expression is written as
 * an address-info structure by the IAddressInfoWriter that AddressInfoWriterCollection returns.
 * CreateService opens a Container complex tag, and the app header and all expressions go into that
 * one container, so BeginExpressions and EndExpressions have nothing to do. Each read entry gets
 * its own data tag, which is removed again when the address info type is unknown or unsupported,
 * or the buffer overflows. Write and force entries pass the prepared raw value to the address info
 * writer, and force entries also pass a flag word.
 */
namespace PELTELOR.ElreVia.OnlineManager
{
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Core.Online;
    using PELTELOR.ElreVia.Utilities;
    using System;
    using System.Diagnostics;

    internal class MonitoringServiceWriterOld : IMonitoringServiceWriter
    {
        public enum ECmd
        {
            ERead,
            EWrite,
            EForce
        }

        private IOnlineDevice m_onlDev;
        private ITaggedServiceWriter m_sw;
        /// <summary>
        /// The container that CreateService creates; the header and every Add call write into it,
        /// so CreateService must come first.
        /// </summary>
        private IComplexNodeWriter m_tagList;
        private bool m_bComplexMonitoringSupported;
        private bool m_bByteSupport;

        public MonitoringServiceWriterOld(IOnlineDevice onlDev, bool bByteSupport)
        {
            Debug.Assert(onlDev != null);
            this.m_onlDev = onlDev;
            this.m_sw = null;
            this.m_tagList = null;
            IOnlineDevice5 onlDev2 = onlDev as IOnlineDevice5;
            // Devices that do not implement IOnlineDevice5 are treated as lacking extended data
            // support.
            this.m_bComplexMonitoringSupported = (onlDev2 != null) && onlDev2.HasProperty(TargetProperties.ExtendedDataSupport);
            this.m_bByteSupport = bByteSupport;
        }

        public void CreateService(EMonitoringServiceCmd cmd)
        {
            this.m_sw = this.m_onlDev.CreateService(
                (uint) CommandGroups.Monitoring,
                (int) TranslateCmd(cmd));
            // The container is opened right away, so WriteAppHeader places its header inside it.
            this.m_tagList = this.m_sw.AddComplexTag((int) MonitoringTags.Container);
        }

        private static MonitoringCommands TranslateCmd(EMonitoringServiceCmd cmd)
        {
            switch (cmd) 
            {
                case EMonitoringServiceCmd.ERead:
                    return MonitoringCommands.MonitoringListOnce;
                case EMonitoringServiceCmd.EWrite:
                    return MonitoringCommands.WriteVariables;
                case EMonitoringServiceCmd.EForce:
                    return MonitoringCommands.ForceVariables;
            }

            // An unknown command falls back to MonitoringListOnce after the debug assertion fires.
            Debug.Fail("Internal error");
            return MonitoringCommands.MonitoringListOnce;
        }

        public void WriteAppHeader(int iSessionId, Guid gdDataId)
        {
            IDataNodeWriter dataNode =
                this.m_tagList.AddDataTag(
                    (int) MonitoringTags.AppHeader, 
                    new ContentAlignment(4, 0));
            dataNode.Write((uint) iSessionId);
            dataNode.Write(gdDataId.ToByteArray());
        }

        /// <summary>
        /// Expressions go straight into the container opened by CreateService, so there is nothing
        /// to open here.
        /// </summary>
        public void BeginExpressions()
        {
        }

        public bool AddReadExpression(IAddressInfo ai, ushort usVarId, out string stErrorMsg)
        {
            int tagIndex = -1;
            // Ids are limited to 15 bits, because the old reader treats the top bit of a returned
            // id as an error flag.
            if (usVarId > 32767)
            {
                throw new ArgumentException("usVarId");
            }

            try 
            {
                IDataNodeWriter dataNode =
                    this.m_tagList.AddDataTag(
                        0x14, 
                        new ContentAlignment(4, 0));
                // The index of the new tag is kept so the failure paths below can remove the
                // half-written entry.
                tagIndex = this.m_tagList.Count - 1;
                dataNode.Write(usVarId);
                // The entry starts with the variable id and the address info's Size, both as
                // 2-byte values. The address writer below adds the address structure to the
                // container.
                dataNode.Write((ushort) ai.Size);
                IAddressInfoWriter addressInfoWriter = AddressInfoWriterCollection.GetAddressInfoWriter(ai);
                if (addressInfoWriter == null)
                {
                    stErrorMsg = string.Format("Unknown type of addressInfo '{0}'", ai.GetType().FullName);
                    this.m_tagList.RemoveAt(tagIndex);
                    return false;
                }

                // With extended data support, every type the collection knows is accepted; without
                // it, the writer must first confirm support.
                if (!this.m_bComplexMonitoringSupported && !addressInfoWriter.IsSupported(ai, false))
                {
                    stErrorMsg = string.Format("Cannot monitor the given expression of type '{0}'", ai.GetType().FullName);
                    this.m_tagList.RemoveAt(tagIndex);
                    return false;
                }

                return addressInfoWriter.WriteAddressInfo(
                    this.m_tagList,
                    this.m_bByteSupport,
                    ai,
                    usVarId,
                    null,
                    null, 
                    out stErrorMsg);
            }
            catch (EndOfBufferException)
            {
                // The tag is removed only if it was created, and the exception is rethrown to the
                // caller.
                if (tagIndex >= 0)
                {
                    this.m_tagList.RemoveAt(tagIndex);
                }
                throw;
            }
        }

        public bool AddWriteExpression(IMonitoringExpression var, out string stErrorMsg)
        {
            IAddressInfo addressInfo = var.VarRef.AddressInfo;
            IAddressInfoWriter addressInfoWriter = AddressInfoWriterCollection.GetAddressInfoWriter(addressInfo);
            if (addressInfoWriter == null)
            {
                stErrorMsg = string.Format("Unknown type of addressInfo '{0}' for expression '{1}'", addressInfo.GetType().FullName, var.VarRef.WatchExpression.ToString());
                return false;
            }

            if (!addressInfoWriter.CanWrite)
            {
                stErrorMsg = string.Format("AddressInfo of type '{0}' for expression '{1}' cannot be written", addressInfo.GetType().FullName, var.VarRef.WatchExpression.ToString());
                return false;
            }

            // A raw value shorter than the necessary size is accepted; only a longer one is
            // rejected.
            int necessaryWriteSize = addressInfoWriter.GetNecessaryWriteSize(this.m_bByteSupport, addressInfo);
            byte[] preparedRawValue = var.PreparedRawValue;
            if (preparedRawValue.Length > necessaryWriteSize)
            {
                stErrorMsg = string.Format("Size of raw value ({0}) exceeds the size of the address info ({1}) of expression '{2}'", preparedRawValue.Length, necessaryWriteSize, var.VarRef.WatchExpression.ToString());
                return false;
            }

            // Write entries pass a null id and no force flags.
            return addressInfoWriter.WriteAddressInfo(
                this.m_tagList,
                this.m_bByteSupport,
                addressInfo,
                null,
                preparedRawValue,
                null, 
                out stErrorMsg);
        }
       
        public bool AddForceExpression(IMonitoringExpression var, out string stErrorMsg)
        {
            Debug.Assert(var.PreparedValue != null);
            IAddressInfo addressInfo = var.VarRef.AddressInfo;
            IAddressInfoWriter addressInfoWriter = AddressInfoWriterCollection.GetAddressInfoWriter(addressInfo);
            if (addressInfoWriter == null)
            {
                stErrorMsg = string.Format("Unknown type of addressInfo '{0}' for expression '{1}'", addressInfo.GetType().FullName, var.VarRef.WatchExpression.ToString());
                return false;
            }

            if (!addressInfoWriter.CanForce)
            {
                stErrorMsg = string.Format("AddressInfo of type '{0}' for expression '{1}' cannot be forced", addressInfo.GetType().FullName, var.VarRef.WatchExpression.ToString());
                return false;
            }

            // The flag word is 0 for unforce, 1 for unforce and restore, and 0xffff for force with
            // the prepared value.
            ushort usForceFlags;
            if (ReferenceEquals(var.PreparedValue, PreparedValues.Unforce))
            {
                usForceFlags = 0;
            }
            else if (ReferenceEquals(var.PreparedValue, PreparedValues.UnforceAndRestore))
            {
                usForceFlags = 1;
            }
            else
            {
                usForceFlags = 0xffff;
            }

            int necessaryWriteSize = addressInfoWriter.GetNecessaryWriteSize(this.m_bByteSupport, addressInfo);
            byte[] buffer;
            // Unforce sends a zero-filled buffer of exactly the necessary size, so the check below
            // can only fail for a real force. Example: an 8-byte raw value against a necessary
            // size of 4.
            if ((usForceFlags == 0) || (usForceFlags == 1))
            {
                buffer = new byte[necessaryWriteSize];
            }
            else
            {
                buffer = var.PreparedRawValue;
            }

            if (buffer.Length > necessaryWriteSize)
            {
                stErrorMsg = string.Format("Size of raw value ({0}) exceeds the size of the address info ({1}) of expression '{2}'", buffer.Length, necessaryWriteSize, var.VarRef.WatchExpression.ToString());
                return false;
            }

            return addressInfoWriter.WriteAddressInfo(
                this.m_tagList,
                this.m_bByteSupport,
                addressInfo,
                null,
                buffer,
                usForceFlags, 
                out stErrorMsg);
        }

        public void EndExpressions()
        {
        }

        public ITaggedServiceWriter GetServiceWriter()
        {
            return this.m_sw;
        }

        /// <summary>
        /// Writes the flow variable's address info into the given complex node, with iId as its id.
        /// An unknown address info type returns false, and the error message is dropped.
        /// </summary>
        public bool EmbedFlowExpression(IComplexNodeWriter cnode, IFlowVarRef flowvarref, int iId, bool bWrite)
        {
            IAddressInfoWriter addressInfoWriter = AddressInfoWriterCollection.GetAddressInfoWriter(flowvarref.AddressInfo);
            if (addressInfoWriter != null)
            {
                string stErrorMsg;
                return addressInfoWriter.WriteAddressInfo(cnode, this.m_bByteSupport, flowvarref.AddressInfo, iId, null, null, out stErrorMsg);
            }

            return false;
        }
    }
}
