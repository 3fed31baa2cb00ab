// Part of the stand-in for the platform: a variable of an application as the stand-in compiler resolves
// it from the layout of the application's compile context: its instance path, its type, and its place
// (data area, offset, size).
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    internal class VarRef : IVarRef2
    {
        internal VarRef(Guid applicationGuid, CompileContext.DataSlot slot)
        {
            ApplicationGuid = applicationGuid;
            ICompiledType type = slot.Variable.Type as ICompiledType;
            WatchExpression = new VariableExpression(slot.InstancePath, type != null ? type.Class : TypeClass.Userdef, new DataLocation(CompileContext.DATA_AREA, slot.Offset, false));
            AddressInfo = new AbsoluteAddressInfo(CompileContext.DATA_AREA, slot.Offset, slot.Size);
        }

        public Guid ApplicationGuid { get; private set; }

        public IExpression WatchExpression { get; private set; }

        public IAddressInfo AddressInfo { get; private set; }

        /// <summary>A variable, no constant.</summary>
        public object ConstantValue
        {
            get { return null; }
        }

        public ISourcePosition Position
        {
            get { return null; }
        }

        public bool GetFlag(Online.VarRefFlag vrflag)
        {
            return false;
        }

        public int SignatureId
        {
            get { return -1; }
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
}
