// Part of the stand-in for the platform: where a variable lies on the device, as the compiler gives it
// (an absolute area and offset, a bit in it, ...).
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IAddressInfo
    {
        /// <summary>The size of the variable in bytes.</summary>
        int Size { get; }
    }

    /// <summary>At an offset of a data area (a bit of a byte where BitOffset isn't 255).</summary>
    public interface IAbsoluteAddressInfo : IAddressInfo
    {
        int Area { get; }

        int Offset { get; }

        /// <summary>The bit in the byte at Offset, 255 where the variable is no bit.</summary>
        byte BitOffset { get; }
    }

    /// <summary>A bit of the value at another address.</summary>
    public interface IBitAddressInfo : IAddressInfo
    {
        IAddressInfo Base { get; }

        int BitOffset { get; }
    }

    /// <summary>An address that is computed on the device (not a plain offset).</summary>
    public interface IComplexAddressInfo : IAddressInfo { }

    public interface ICompoAddressInfo : IComplexAddressInfo { }

    public interface IDeRefAccessInfo : IComplexAddressInfo { }

    public interface IDeRefAccessInfo2 : IDeRefAccessInfo { }

    public interface IStackRelativeAddressInfo : IComplexAddressInfo { }

    public interface IStackRelativeAddressInfo2 : IStackRelativeAddressInfo { }

    public interface IArrayAccessAddressInfo : IComplexAddressInfo { }

    public interface IArrayAccessAddressInfo2 : IArrayAccessAddressInfo { }

    public interface IOperatorAddressInfo : IComplexAddressInfo { }

    public interface ISignedConstantAddressInfo : IComplexAddressInfo { }

    public interface IFunctionAddressInfo : IComplexAddressInfo { }

    public interface IPropertyAddressInfo : IComplexAddressInfo { }

    public interface IPropertyAddressInfoExtended : IComplexAddressInfo { }

    /// <summary>Makes address infos (the compile utilities' factory).</summary>
    public interface IAddressInfoCreator { }
}
