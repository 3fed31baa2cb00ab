// Part of the stand-in for the platform: the interfaces of the generic values (part 006 implements them,
// part 117 keeps SFC attribute values in them).
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.CommonUtility.GenericValue
{
    public interface IGenericValue : IGenericObject
    {
        string TypeText { get; }

        string Value { get; set; }

        string Default { get; set; }

        string SymbolicValue { get; }

        bool Validate(string stValue, out string stMessage);

        bool Validate(out string stMessage);

        event GenericValueChangedEventHandler ValueChanged;

        event GenericValueChangedEventHandler DefaultChanged;
    }

    public interface IBoolValue : IGenericValue
    {
        bool TypedValue { get; set; }
    }

    public interface IStringValue : IGenericValue
    {
        string TypedValue { get; set; }

        int Length { get; }
    }

    public interface IBasedValue : IGenericValue
    {
        string BaseType { get; }
    }

    public interface IEnumValue : IBasedValue
    {
        IEnumValueTemplate Template { get; }

        long LongValue { get; set; }

        int Count { get; }

        string GetIdentifierAt(int idx);

        string GetIdentifier(long lValue);

        long GetValue(int idx);

        long GetValue(string stIdentifier);

        string GetDisplayIdentifierAt(int idx);

        string GetDisplayIdentifier(string stIdentifier);

        string GetDisplayIdentifier(long lValue);
    }

    public interface ISubrangeValue : IBasedValue
    {
        long LongValue { get; set; }

        long LowerBound { get; }

        long UpperBound { get; }
    }

    public interface IIECValue : IBasedValue
    {
    }
}
