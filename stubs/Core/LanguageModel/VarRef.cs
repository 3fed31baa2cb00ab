// Part of the stand-in for the platform: a variable of an application as the stand-in compiler resolves
// it from the layout of the application's compile context: its instance path, its type, and its place
// (data area, offset, size); where it was found in a POU's code, its place there and its access.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    internal class VarRef : IVarRef2
    {
        internal VarRef(Guid applicationGuid, CompileContext.DataSlot slot)
        {
            ApplicationGuid = applicationGuid;
            ICompiledType type = (slot.Type ?? slot.Variable.Type) as ICompiledType;
            WatchExpression = new VariableExpression(slot.InstancePath, type != null ? type.Class : TypeClass.Userdef, new DataLocation(slot.Area, slot.Offset, false));
            if (type is IStringType)
                WatchExpression = new StringVariableExpression(slot.InstancePath, type, WatchExpression.DataLocation(null));
            AddressInfo = new AbsoluteAddressInfo(slot.Area, slot.Offset, slot.Size);
            _stPlace = applicationGuid + " " + slot.Area + " " + slot.Offset + " " + slot.Size + " " + WatchExpression.Type.Class;
        }

        /// <summary>The variable's application, place and type class: every use of it in code is an equal var
        /// ref, as 153 shares one online variable among equal var refs.</summary>
        private readonly string _stPlace;

        public override bool Equals(object obj)
        {
            return obj is VarRef && ((VarRef)obj)._stPlace == _stPlace;
        }

        public override int GetHashCode()
        {
            return _stPlace.GetHashCode();
        }

        /// <summary>The variable where it stands in a POU's code (inline monitoring): its place there and
        /// whether it is read or written.</summary>
        internal VarRef(Guid applicationGuid, CompileContext.DataSlot slot, ISourcePosition position, Online.VarRefFlag flags)
            : this(applicationGuid, slot)
        {
            Position = position;
            _flags = flags;
        }

        private readonly Online.VarRefFlag _flags;

        public Guid ApplicationGuid { get; private set; }

        public IExpression WatchExpression { get; private set; }

        public IAddressInfo AddressInfo { get; private set; }

        /// <summary>A variable, no constant.</summary>
        public object ConstantValue
        {
            get { return null; }
        }

        /// <summary>Null where the variable was not found in code.</summary>
        public ISourcePosition Position { get; private set; }

        public bool GetFlag(Online.VarRefFlag vrflag)
        {
            return vrflag != Online.VarRefFlag.None && (_flags & vrflag) == vrflag;
        }

        public int SignatureId
        {
            get { return -1; }
        }

        /// <summary>A STRING(n) variable: its type keeps its length.</summary>
        private class StringVariableExpression : VariableExpression
        {
            internal StringVariableExpression(string stName, ICompiledType type, IDataLocation location)
                : base(stName, type.Class, location)
            {
                Type = type;
            }
        }

        /// <summary>Bytes at an offset of a data area.</summary>
        private class AbsoluteAddressInfo : IAbsoluteAddressInfo
        {
            internal AbsoluteAddressInfo(int nArea, int nOffset, int nSize)
            {
                Area = nArea;
                Offset = nOffset;
                Size = nSize;
            }

            public int Area { get; private set; }

            public int Offset { get; private set; }

            public byte BitOffset
            {
                get { return 255; }
            }

            public int Size { get; private set; }
        }
    }

    /// <summary>A name in a line of an object's text.</summary>
    internal class CodeSourcePosition : ISourcePosition
    {
        internal CodeSourcePosition(int nProjectHandle, Guid objectGuid, long nLineId, short nOffset, short nLength)
        {
            ProjectHandle = nProjectHandle;
            ObjectGuid = objectGuid;
            Position = nLineId;
            PositionOffset = nOffset;
            Length = nLength;
        }

        public long Position { get; private set; }

        public short PositionOffset { get; private set; }

        public short Length { get; private set; }

        public long PositionCombination
        {
            get { return PELTELOR.ElreVia.Utilities.PositionHelper.CombinePosition(Position, PositionOffset); }
        }

        public int ProjectHandle { get; private set; }

        public Guid ObjectGuid { get; private set; }
    }
}
