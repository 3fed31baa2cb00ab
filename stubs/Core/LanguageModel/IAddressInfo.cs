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
    public interface IComplexAddressInfo : IAddressInfo
    {
        /// <summary>The watch that reads the computed value, null where the online manager makes it.</summary>
        Online.IOnlineVarRef VarRefProxy { get; }
    }

    /// <summary>A component at an offset of the value at another address.</summary>
    public interface ICompoAddressInfo : IComplexAddressInfo
    {
        IAddressInfo Base { get; }

        int Offset { get; }
    }

    /// <summary>The value that the pointer at another address points to.</summary>
    public interface IDeRefAccessInfo : IComplexAddressInfo
    {
        /// <summary>The address of the pointer.</summary>
        IAddressInfo Base { get; }
    }

    public interface IDeRefAccessInfo2 : IDeRefAccessInfo
    {
        IAddressInfo Base { get; }

        int Offset { get; }
    }

    /// <summary>A variable in the frame of a POU on the stack.</summary>
    public interface IStackRelativeAddressInfo : IComplexAddressInfo
    {
        int AreaCode { get; }

        int OffsetCode { get; }

        int SizeCode { get; }

        int Offset { get; }
    }

    public interface IStackRelativeAddressInfo2 : IStackRelativeAddressInfo
    {
        bool StackRelative { get; }
    }

    /// <summary>The bounds of an array's dimension.</summary>
    public interface IArrayBounds
    {
        long LowerBound { get; }

        long UpperBound { get; }
    }

    /// <summary>An element of an array whose indexes are read from other addresses.</summary>
    public interface IArrayAccessAddressInfo : IComplexAddressInfo { }

    public interface IArrayAccessAddressInfo2 : IArrayAccessAddressInfo
    {
        IAddressInfo Base { get; }

        /// <summary>The size of an element.</summary>
        int BaseSize { get; }

        IArrayBounds[] Bounds { get; }

        IAddressInfo[] Indexes { get; }
    }

    /// <summary>An operator applied to the values at other addresses.</summary>
    public interface IOperatorAddressInfo : IComplexAddressInfo
    {
        Operator Operator { get; }

        IAddressInfo[] Operands { get; }
    }

    /// <summary>A constant operand of an address calculation.</summary>
    public interface ISignedConstantAddressInfo : IComplexAddressInfo
    {
        long Value { get; }
    }

    /// <summary>The result of a function called on the device.</summary>
    public interface IFunctionAddressInfo : IComplexAddressInfo
    {
        short FunctionPointerArea { get; }

        int FunctionPointerOffset { get; }

        int ImplementationStyle { get; }

        int SignatureSize { get; }

        int InputParameterCount { get; }

        int[] InputParameterOffsets { get; }

        IAddressInfo[] InputParameterAddressInfos { get; }

        int ResultOffset { get; }

        int ResultSize { get; }

        IType ResultCompiledType { get; }
    }

    /// <summary>A property read (or written) by calling its get (set) method.</summary>
    public interface IPropertyAddressInfo : IComplexAddressInfo
    {
        int AreaInstance { get; }

        int OffsetInstance { get; }

        int AreaProperty { get; }

        int OffsetGet { get; }

        int OffsetSet { get; }
    }

    public interface IPropertyAddressInfoExtended : IComplexAddressInfo
    {
        IAddressInfo InfoInstance { get; }

        bool InterfaceCall { get; }

        int VFTableOffsetGet { get; }

        int VFTableOffsetSet { get; }
    }

    /// <summary>Makes address infos (the compile utilities' factory).</summary>
    public interface IAddressInfoCreator
    {
        /// <summary>The address of the expression in the instance, null with a message where it has none.</summary>
        IAddressInfo GetAddressInfo(string stInstancePath, IExpression expression, out string stMessage);
    }
}
