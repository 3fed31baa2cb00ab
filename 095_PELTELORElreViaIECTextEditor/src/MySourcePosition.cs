/*
 * Holds a source position as fixed values: project handle, object guid, combined position and
 * length, all set once in the constructor. Position and PositionOffset are split out of the
 * combined value by PositionHelper.SplitPosition each time they are read, while
 * PositionCombination returns the value unsplit.
 */
namespace PELTELOR.ElreVia.IECTextEditor
{
    using System;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Utilities;

    internal class MySourcePosition : ISourcePosition
    {
        int _nProjectHandle;
        Guid _objectGuid;
        /// <summary>
        /// Kept unsplit; both the Position and the PositionOffset properties are derived from this
        /// one value.
        /// </summary>
        long _nPosition;
        short _nLength;

        public MySourcePosition(int nProjectHandle, Guid objectGuid, long nPosition, short nLength)
        {
            _nProjectHandle = nProjectHandle;
            _objectGuid = objectGuid;
            _nPosition = nPosition;
            _nLength = nLength;
        }

        public short Length { get { return _nLength; } }

        public long Position
        {
            get
            {
                long nPos; short nPosOffset;
                PositionHelper.SplitPosition(_nPosition, out nPos, out nPosOffset);
                return nPos;
            }
        }

        public Guid ObjectGuid { get { return _objectGuid; } }

        public short PositionOffset
        {
            get
            {
                long nPos; short nPosOffset;
                PositionHelper.SplitPosition(_nPosition, out nPos, out nPosOffset);
                return nPosOffset;
            }
        }

        public long PositionCombination { get { return _nPosition; } }

        public int ProjectHandle { get { return _nProjectHandle; } }
    }
}
