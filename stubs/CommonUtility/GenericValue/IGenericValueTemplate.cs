// Part of the stand-in for the platform: the interfaces of the generic value templates (part 006
// implements them).
using System;
using System.Collections.Specialized;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.CommonUtility.GenericValue
{
    public interface IGenericValueTemplate : IGenericObject
    {
        string BaseType { get; set; }
    }

    public interface IEnumValueTemplate : IGenericValueTemplate
    {
        Guid TemplateGuid { get; set; }

        string GetSymbolicValue(long lValue);

        bool IsSymbolicValue(string stValue);

        int Count { get; }

        string GetIdentifierAt(int idx);

        string GetIdentifier(long lValue);

        long GetValue(int idx);

        long GetValue(string stIdentifier);

        string GetDisplayIdentifierAt(int idx);

        string GetDisplayIdentifier(string stIdentifier);

        string GetDisplayIdentifier(long lValue);

        StringDictionary LocalizationTable { get; set; }

        string TypeText { get; }

        bool Validate(string stValue, out string stMessage);

        bool CaseSensitive { set; }

        void Add(string stIdentifier, long lValue, string stDisplayKey);
    }

    public interface ISubrangeValueTemplate : IGenericValueTemplate
    {
        long LowerBound { get; set; }

        long UpperBound { get; set; }
    }

    public interface IIECValueTemplate : IGenericValueTemplate
    {
    }
}
