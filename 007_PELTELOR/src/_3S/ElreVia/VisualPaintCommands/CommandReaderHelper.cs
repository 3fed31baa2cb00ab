/*
 * Turns a byte buffer of length-prefixed records into paint command objects. Initialize stores the
 * buffer, and both read methods throw InvalidOperationException if called before it. Both read
 * methods walk the buffer through AnalyzeInputCommandBuffer and differ only in the factory that
 * builds each command. The offline path also puts the commands into a stream made by the component
 * manager. Each record begins with a four-byte length that counts the prefix itself, followed by
 * the command payload.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
    /// <summary>
    /// Command Reader Helper
    /// </summary>
    [TypeGuid("{1FE8715E-840B-44A3-A057-EA1CF1969F79}")]
    public class CommandReaderHelper:ICommandReaderUtility
    {
        /// <summary>
        /// CommandReader
        /// </summary>
        IPaintCommandBuffer _InputBuffer;

        /// <summary>
        /// Read DWord
        /// </summary>
        /// <param name="arr">Array</param>
        /// <param name="iStartInd">Start index</param>
        /// <param name="bIntelByteorder">Intel byte order?</param>
        /// <returns>Result</returns>
        static uint ReadDword(byte[] arr, int iStartInd, bool bIntelByteorder)
        {
            // Builds the value least significant byte first, so bytes 10 00 00 00 give 16. For
            // non-Intel order the value is then passed to BitHelper.Swap.
            uint ret = (uint)((arr[iStartInd + 3] << 24) | (arr[iStartInd + 2] << 16) | (arr[iStartInd + 1] << 8) | (arr[iStartInd]));
            if (bIntelByteorder == false)
            {
                BitHelper.Swap(ref ret);
            }
            return ret;
        }

        private IVisualPaintCommand[] AnalyzeInputCommandBuffer(IVisualPaintCommandFactoryEx factory)
        {
            // CommandCount only sets the capacity and the loop limit, so the result can hold fewer
            // commands than it promises.
            LList<IVisualPaintCommand> arrCmds = new LList<IVisualPaintCommand>(_InputBuffer.CommandCount);
            int iArrayCount = 0;

            for (int iCount = 0; iCount < _InputBuffer.CommandCount; iCount++)
            {
                // Needs at least five bytes left. When fewer remain, the rest of the iterations do
                // nothing because the offset no longer moves.
                if (iArrayCount < (_InputBuffer.Data.Length -4))
                {
                    //read current length
                    uint uiCurLength = ReadDword(_InputBuffer.Data, iArrayCount, _InputBuffer.IntelByteOrder);
                    System.Diagnostics.Debug.Assert(uiCurLength >= 4);

                    // A length below 4, or one that runs past the end of the buffer, stops
                    // parsing. The commands read so far are still returned.
                    if (uiCurLength < 4 || uiCurLength > (uint)(_InputBuffer.Data.Length - iArrayCount))
                    {
                        break;
                    }

                    // The payload leaves out the prefix, so a record of length 4 gives an empty
                    // array.
                    byte[] dataWithoutLength = new byte[uiCurLength - 4];

                    Array.Copy(_InputBuffer.Data, iArrayCount + 4, dataWithoutLength, 0, uiCurLength - 4);
                    // The factory gets the payload without the prefix plus the full record length,
                    // prefix included.
                    arrCmds.Add(factory.CreateCommand(dataWithoutLength, _InputBuffer.IntelByteOrder, uiCurLength));

                    // Moves on by the whole record. For records of length 12 and 8, the offsets
                    // read are 0, 12 and 20.
                    iArrayCount += (int)uiCurLength;
                }
            }
            return arrCmds.ToArray();
        }


        #region ICommandReaderUtility Members
        /// <summary>
        /// Read online commands
        /// </summary>
        /// <returns>The comamnds</returns>
        public IVisualPaintCommand[] ReadOnlineCommands()
        {
            if (_InputBuffer==null) 
            {
                throw new InvalidOperationException("Not Initialized");
            }
            IVisualPaintCommandFactoryEx factory = new PaintCommandFactory();
            return AnalyzeInputCommandBuffer(factory);
        }

        /// <summary>
        /// Read offline commands
        /// </summary>
        /// <returns>The offline command stream</returns>
        public IOfflinePaintCommandStream ReadOfflineCommands()
        {
            if (_InputBuffer == null)
            {
                throw new InvalidOperationException("Not Initialized");
            }
            IOfflinePaintCommandStream paintCommandStream = (IOfflinePaintCommandStream)ComponentManager.Singleton.CreateInstance(Guids.OfflinePaintCommandStream);
            IAssignableOfflinePaintCommandStream assignablePCS = paintCommandStream as IAssignableOfflinePaintCommandStream;
            // If the created stream cannot take commands, it is returned empty and the buffer is
            // never parsed.
            if (assignablePCS == null) 
            {
                return paintCommandStream;
            }
            IVisualPaintCommandFactoryEx factory = new OfflinePaintCommandFactory();
            IVisualPaintCommand[] arrCmds = AnalyzeInputCommandBuffer(factory);
            assignablePCS.SetCommands(arrCmds);
            return paintCommandStream;
        }

        /// <summary>
        /// Intialize
        /// </summary>
        /// <param name="cmdBuffer">The command buffer</param>
        public void Initialize(IPaintCommandBuffer cmdBuffer)
        {
            _InputBuffer = cmdBuffer;
        }
        #endregion
    }
}
