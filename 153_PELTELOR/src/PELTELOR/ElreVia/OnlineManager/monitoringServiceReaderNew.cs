/*
 * Parses replies of the newer monitoring protocol (command group 0x9b, command 1) into
 * MonitoringReadResult values. It uses the address-info callback only to learn how many bytes each
 * value has. Sizes come from MonitoringServiceWriterNew.GetAddressInfoByteSize, the same rule the
 * writer uses, and values are returned without bit conversion. Because GetValues is an iterator,
 * ErrorCode is only final after the sequence has been enumerated to the end.
 */
namespace PELTELOR.ElreVia.OnlineManager
{
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Core.Online;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    internal class MonitoringServiceReaderNew : IMonitoringServiceReader
    {
        private MonitoringErrorCode m_errorCode;
        private Func<ushort, IAddressInfo> m_getAddressInfo;
        private bool m_bByteSupport;

        public MonitoringServiceReaderNew(Func<ushort, IAddressInfo> getAddressInfo, bool bByteSupport)
        {
            Debug.Assert(getAddressInfo != null);
            this.m_errorCode = MonitoringErrorCode.OK;
            this.m_getAddressInfo = getAddressInfo;
            this.m_bByteSupport = bByteSupport;
        }

        public IEnumerable<MonitoringReadResult> GetValues(IServiceReader reply)
        {
            Debug.Assert(reply != null);
            // Reset on every call. A wrong header sets Unknown but, unlike the old reader, the
            // tags are still parsed, and a later status tag can overwrite the code.
            this.m_errorCode = MonitoringErrorCode.OK;
            // Check header
            if ((reply.Header.CommandGroup != 0x9b) || (reply.Header.Command != 1))
            {
                this.m_errorCode = MonitoringErrorCode.Unknown;
            }
            
            foreach (IServiceTagReader tag in reply)
            {
                switch (tag.TagId)
                {
                    case 0x40 :
                        // The list continues only while more than 2 bytes are unread; a zero id
                        // ends it.
                        while (tag.UnreadContentSize > 2)
                        {
                            ushort usVarIdRaw = (ushort) tag.ReadShort();
                            if (usVarIdRaw == 0)
                            {
                                break;
                            }

                            yield return ReadValueOrError(usVarIdRaw, tag);
                        }
                        break;

                    case 0x41 :
                        // A status tag carries a 4-byte error code; a shorter tag sets Unknown.
                        if (tag.UnreadContentSize < 4)
                        {
                            this.m_errorCode = MonitoringErrorCode.Unknown;
                            break;
                        }
                        else
                        {
                            this.m_errorCode = (MonitoringErrorCode)tag.ReadInt();
                        }                        
                        break;

                    default :
                        this.m_errorCode = MonitoringErrorCode.Unknown;
                        break;
                }
            }
        }
        
        public int GetResultValueSize(IAddressInfo ai)
        {
            return MonitoringServiceWriterNew.GetAddressInfoByteSize(ai, this.m_bByteSupport);
        }

        private MonitoringReadResult ReadValueOrError(ushort usVarIdRaw, IServiceTagReader tag)
        {
            // If no byte follows the id, the result is Unknown with id 0.
            if (tag.UnreadContentSize < 1)
            {
                return new MonitoringReadResult(MonitoringErrorCode.Unknown, 0, null);
            }

            // Raw ids up to 0x3fff are values. Anything higher is an error entry whose low 14 bits
            // are the id: raw 0x4007 gives id 7, followed by a 4-byte error code.
            ushort usVarId = (ushort) (usVarIdRaw & 0x3fff);
            if (usVarIdRaw <= 0x3fff)
            {
                IAddressInfo ai = m_getAddressInfo(usVarId);
                // An unknown id is reported without consuming any value bytes, so the next read
                // starts right after the id.
                if (ai == null)
                {
                    return new MonitoringReadResult(MonitoringErrorCode.Unknown, usVarId, null);
                }

                int nSize = MonitoringServiceWriterNew.GetAddressInfoByteSize(ai, this.m_bByteSupport);

                byte[] value = tag.ReadBytes(nSize);
                if (value.Length != nSize)
                {
                    return new MonitoringReadResult(MonitoringErrorCode.Unknown, usVarId, value);
                }

                // Unlike old monitoring, conversion is done by compiler in TMC => no need to evaluate bit access
                return new MonitoringReadResult(MonitoringErrorCode.OK, usVarId, value);
            }
            
            // An error entry with fewer than 4 bytes left becomes Unknown.
            if (tag.UnreadContentSize >= 4)
            {
                uint dwErrorCode = tag.ReadUInt();
                return new MonitoringReadResult((MonitoringErrorCode)dwErrorCode, usVarId, null);
            }

            return new MonitoringReadResult(MonitoringErrorCode.Unknown, usVarId, null);
        }

        public MonitoringErrorCode ErrorCode
        {
            get
            {
                return this.m_errorCode;
            }
        }
    }
}
