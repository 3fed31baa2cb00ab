// Part of the stand-in for the platform: a value of a device parameter (the parameter itself or an
// element of its structure), and the enumerations that give its allowed values.
using System.Collections;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDataElement
    {
        string Identifier { get; }
        string VisibleName { get; }
        string Description { get; }
        string Unit { get; }
        long GetBitSize();
        string UserComment { get; set; }

        bool HasSubElements { get; }
        bool IsRangeType { get; }
        bool IsEnumeration { get; }

        /// <summary>The current value of an enumeration element (null where it is none; set: takes that value).</summary>
        IEnumerationValue EnumerationValue { get; set; }

        /// <summary>The sub element of the identifier.</summary>
        IDataElement this[string stIdentifier] { get; }
        IDataElementCollection SubElements { get; }

        /// <summary>The values as IEC literals.</summary>
        string DefaultValue { get; }
        string Value { get; set; }
        string MinValue { get; }
        string MaxValue { get; }
        string BaseType { get; }

        /// <summary>The type as the device description names it (with its namespace).</summary>
        string GetTypeString();

        /// <summary>The I/O mapping of the element.</summary>
        IIoMapping IoMapping { get; }

        /// <summary>The custom items of the element's description.</summary>
        ICustomItemList CustomItems { get; }
    }

    public interface IDataElement2 : IDataElement
    {
        /// <summary>The element can be read and written online.</summary>
        bool CanWatch { get; }

        /// <summary>The element has a value of a base type (not a structure, array or bit field).</summary>
        bool HasBaseType { get; }

        /// <summary>A watch of the element's online value (null where it can't be watched).</summary>
        IOnlineVarRef CreateWatch();
    }

    public interface IDataElement3 : IDataElement2 { }
    public interface IDataElement4 : IDataElement3
    {
        /// <summary>Where the element starts in the data of its parameter, in bits.</summary>
        long GetBitOffset();

        /// <summary>Replaces the description of the element.</summary>
        void SetDescription(IStringRef description);

        /// <summary>Replaces the visible name of the element.</summary>
        void SetName(IStringRef name);
    }

    public interface IDataElement5 : IDataElement4
    {
        bool IsUnion { get; }
    }

    public interface IDataElement6 : IDataElement5 { }
    public interface IDataElement7 : IDataElement6 { }

    public interface IDataElement8 : IDataElement7
    {
        /// <summary>A watch of the element's online value.</summary>
        IOnlineVarRef CreateWatch(bool bClientControlled);
    }

    /// <summary>The IDataElement entries of a structured element, in their order.</summary>
    public interface IDataElementCollection : IEnumerable
    {
        int Count { get; }
        IDataElement this[int nIndex] { get; }
        bool Contains(string stIdentifier);

        /// <summary>The element of the identifier, null for none.</summary>
        IDataElement this[string stIdentifier] { get; }
    }

    public interface IEnumerationValue
    {
        string Identifier { get; }
        string VisibleName { get; }
        string Description { get; }
    }

    public interface IEnumerationDataElement : IDataElement
    {
        IEnumerationValue[] EnumerationValues { get; }

        /// <summary>The element's current value among EnumerationValues (set: takes that value).</summary>
        IEnumerationValue EnumerationValue { get; set; }

        /// <summary>The enumeration value whose value is the IEC literal, and its index (-1, null for none).</summary>
        IEnumerationValue GetEnumerationValue(string stValue, out int nIndex);

        /// <summary>The IEC literal of an enumeration value.</summary>
        string GetValueForEnumeration(IEnumerationValue enumValue);

        /// <summary>The index of the element's current value among EnumerationValues, -1 for none.</summary>
        int GetValueEnumerationIndex();
    }
}
