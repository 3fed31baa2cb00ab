/*
 * Parses replies of the older monitoring protocol (command group 0x83, command 1) into one
 * MonitoringReadResult per variable, and keeps the overall error code of the reply. GetValues
 * walks the reply tags and looks up each variable's address info through the supplied callback. It
 * reads as many bytes as MonH.GetByteSize gives, then reduces single-bit variables to 0 or 1 in
 * the first byte through EvaluateBitAccess. Because GetValues is an iterator, ErrorCode only
 * reflects the reply once the sequence has been fully enumerated.
 */
namespace PELTELOR.ElreVia.OnlineManager
{
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Core.Online;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    internal class MonitoringServiceReaderOld : IMonitoringServiceReader
    {
        /// <summary>
        /// Later tags overwrite earlier ones, so the last status tag seen wins.
        /// </summary>
        private MonitoringErrorCode m_errorCode;
        private Func<ushort, IAddressInfo> m_getAddressInfo;
        private bool m_bByteSupport;
        private ByteOrder m_byteOrderTarget;

        public MonitoringServiceReaderOld(Func<ushort, IAddressInfo> getAddressInfo, bool bByteSupport, TargetByteOrder byteOrderTarget)
        {
            Debug.Assert(getAddressInfo != null);
            this.m_errorCode = MonitoringErrorCode.OK;
            this.m_getAddressInfo = getAddressInfo;
            this.m_bByteSupport = bByteSupport;
            this.m_byteOrderTarget = MonH.TargetByteOrderToByteOrder(byteOrderTarget);
        }

        public IEnumerable<MonitoringReadResult> GetValues(IServiceReader reply)
        {
            Debug.Assert(reply != null);
            // A reply with another group or command yields no results at all and only sets
            // ErrorCode to Unknown.
            if ((reply.Header.CommandGroup != 0x83) || (reply.Header.Command != 1))
            {
                this.m_errorCode = MonitoringErrorCode.Unknown;
                yield break;
            }

            foreach (IServiceTagReader tag in reply)
            {
                if (tag.TagId == 1)
                {
                    this.m_errorCode = MonitoringErrorCode.OK;
                    // Each entry starts with a 2-byte id. A zero id, or fewer than two unread
                    // bytes, ends the list in this tag.
                    while (tag.UnreadContentSize >= 2)
                    {
                        ushort usVarIdRaw = (ushort)tag.ReadShort();
                        if (usVarIdRaw == 0)
                        {
                            break;
                        }

                        // The top bit flags an error entry and the low 15 bits are the id: raw
                        // 0x8005 gives id 5, with the error code taken from value[0].
                        ushort usVarId = (ushort)(usVarIdRaw & 0x7fff);
                        IAddressInfo ai = m_getAddressInfo(usVarId);
                        if (ai == null)
                        {
                            // An unknown id stops parsing of this tag, because without its size
                            // the following bytes cannot be split.
                            break;
                        }

                        int nSize = MonH.GetByteSize(ai, this.m_bByteSupport);

                        byte[] value = tag.ReadBytes(nSize);
                        if (value.Length != nSize)
                        {
                            // A short read yields Unknown together with the bytes that were
                            // actually available.
                            yield return new MonitoringReadResult(MonitoringErrorCode.Unknown, usVarId, value);
                        }
                        else if (!EvaluateBitAccess(ai, value, this.m_bByteSupport, this.m_byteOrderTarget))
                        {
                            yield return new MonitoringReadResult(MonitoringErrorCode.Unknown, usVarId, value);
                        }
                        else
                        {
                            // Bit conversion has already rewritten value in place by the time
                            // value[0] is read here as the error code.
                            MonitoringErrorCode errorcode = (usVarIdRaw < 0x8000) ? 
                                MonitoringErrorCode.OK : (MonitoringErrorCode) value[0];
                            yield return new MonitoringReadResult(errorcode, usVarId, value);
                        }
                    }
                }
                else if ((tag.TagId == 0xff7f) && (tag.UnreadContentSize == 2))
                {
                    // A status tag must hold exactly two bytes; any other tag falls to the branch
                    // below and sets Unknown.
                    this.m_errorCode = (MonitoringErrorCode) tag.ReadShort();
                    
                }
                else
                {
                    this.m_errorCode = MonitoringErrorCode.Unknown;
                }
            }
        }

        /// <summary>
        /// Rewrites value in place so that a single-bit variable ends up as 0 or 1 in value[0].
        /// Non-bit address infos pass through unchanged and return true. It returns false only when
        /// a bit address points past the read buffer. Example: a parameter with BitOffset 13 uses
        /// bit 5 of value[0], so 0x20 becomes 1.
        /// </summary>
        public static bool EvaluateBitAccess(IAddressInfo ai, byte[] value, bool bByteSupport, ByteOrder boTarget)
        {
            if ((ai is IParameterAddressInfo) && (((IParameterAddressInfo) ai).BitSize == 1))
            {
                int bitOffset = ((IParameterAddressInfo) ai).BitOffset % 8;
                value[0] = (byte) ((value[0] >> bitOffset) & 1);
                return true;
            }

            // An absolute bit offset of 0xff means no bit access, so the whole value is kept.
            if ((ai is IAbsoluteAddressInfo) && (((IAbsoluteAddressInfo) ai).BitOffset != 0xff))
            {
                ConvertAbsoluteBitValue(bByteSupport, (IAbsoluteAddressInfo) ai, value);
                return true;
            }

            return !(ai is IBitAddressInfo) || ConvertBitAddressValue(boTarget, (IBitAddressInfo) ai, value);
        }

        public MonitoringErrorCode ErrorCode
        {
            get
            {
                return this.m_errorCode;
            }
        }

        public int GetResultValueSize(IAddressInfo ai)
        {
            return MonH.GetByteSize(ai, this.m_bByteSupport);
        }

        private static void ConvertAbsoluteBitValue(bool bByteSupport, IAbsoluteAddressInfo aiAbs, byte[] value)
        {
            // Without byte support values are read as two bytes, so offsets 8 to 15 come from
            // value[1]: BitOffset 10 gives (value[1] >> 2) & 1. value[1] is then cleared, so the
            // buffer holds only the bit.
            if (!bByteSupport)
            {
                Debug.Assert((aiAbs.BitOffset < 0x10), "Invalid bit offset");
                if (aiAbs.BitOffset > 7)
                {
                    value[0] = (byte) ((value[1] >> (aiAbs.BitOffset - 8)) & 1);
                }
                else
                {
                    value[0] = (byte)((value[0] >> aiAbs.BitOffset) & 1);
                }
                value[1] = 0;
                return;
            }

            Debug.Assert((aiAbs.BitOffset < 8), "Invalid bit offset");
            value[0] = (byte) ((value[0] >> aiAbs.BitOffset) & 1);
        }

        private static bool ConvertBitAddressValue(ByteOrder bo, IBitAddressInfo aiBit, byte[] value)
        {
            // The bytes are reversed in place first, so the byte index below is counted on the
            // reversed order. Example: BitOffset 11 on a 4-byte value picks byte 1, bit 3. An
            // index past the buffer returns false, which GetValues reports as Unknown.
            if ((bo == ByteOrder.LittleEndian) && !(aiBit.Base is ICompoAddressInfo))
            {
                Reverse<byte>(value);
            }

            int index = aiBit.BitOffset / 8;
            int bitInByte = aiBit.BitOffset % 8;
            if (index < value.Length)
            {
                value[0] = (byte) ((value[index] >> bitInByte) & 1);
                return true;
            }

            return false;
        }

        /// <summary>
        /// in-place reverse
        /// </summary>
        private static void Reverse<T>(T[] ts)
        {
            // Swaps pairs from both ends toward the middle; arrays of length 0 or 1 are left as
            // they are.
            for (int i = 0, j = ts.Length - 1; i < j; i++,j--)
            {
                T temp = ts[i];
                ts[i] = ts[j];
                ts[j] = temp;
            }            
        }
    }
}
