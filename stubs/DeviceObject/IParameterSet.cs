// Part of the stand-in for the platform: the parameters of a device or of a connector, and their
// sections.
using System.Collections;

namespace PELTELOR.ElreVia.DeviceObject
{
    /// <summary>The IParameter entries, in their order.</summary>
    public interface IParameterSet : IEnumerable
    {
        int Count { get; }

        IParameter this[int nIndex] { get; }

        /// <summary>The parameter of the id, null where the set has none.</summary>
        IParameter GetParameter(long lParameterId);

        bool Contains(long lParameterId);

        /// <summary>Removes the parameter of the id (with its values and mappings), nothing where the set has none.</summary>
        void RemoveParameter(long lParameterId);

        /// <summary>A new top-level parameter of the id, name and type ("std:UINT", "std:ARRAY[0..9] OF WORD"); one of the id is replaced.</summary>
        IParameter AddParameter(long lParameterId, string stName, AccessRight onlineAccess, AccessRight offlineAccess, ChannelType channelType, string stType);
    }

    /// <summary>A named group of parameters, possibly inside another section.</summary>
    public interface IParameterSection
    {
        string Name { get; }

        string Description { get; }

        /// <summary>The enclosing section, null at the top.</summary>
        IParameterSection Section { get; }
    }

    public interface IParameter : IDataElement
    {
        long Id { get; }

        AccessRight GetAccessRight(bool bOnline);

        /// <summary>Downloaded with the I/O configuration.</summary>
        bool Download { get; }

        ChannelType ChannelType { get; }

        /// <summary>The name of the parameter's data type.</summary>
        string GetTypeString();

        /// <summary>The section of the parameter, null for none.</summary>
        IParameterSection Section { get; }

        /// <summary>The custom items of the parameter (kept with the device).</summary>
        ICustomItemList CustomItems { get; }
    }

    public interface IParameter2 : IParameter
    {
        DiagType DiagType { get; }
    }

    public interface IParameter3 : IParameter2 { }
    public interface IParameter4 : IParameter3
    {
        /// <summary>Whether the parameter is downloaded with the I/O configuration (Download).</summary>
        void SetDownload(bool bDownload);
    }
    public interface IParameter5 : IParameter4
    {
        /// <summary>Whether the channel is mapped (updated) even where no variable is mapped to it.</summary>
        bool AlwaysMapping { get; set; }
    }

    public interface IParameter6 : IParameter5
    {
        /// <summary>The IEC type of the parameter.</summary>
        string IecType { get; }
    }

    public interface IParameter7 : IParameter6 { }
    public interface IParameter8 : IParameter7 { }
    public interface IParameter9 : IParameter8 { }

    public interface IParameter10 : IParameter9
    {
        /// <summary>The parameter type named in the device description.</summary>
        string ParamType { get; }

        /// <summary>Replaces the visible name.</summary>
        void SetName(IStringRef name);

        void SetDescription(IStringRef description);

        /// <summary>Puts the parameter into the section (null: top).</summary>
        void MoveToSection(IParameterSection section);
    }

    public interface IParameter11 : IParameter10 { }
    public interface IParameter12 : IParameter11
    {
        /// <summary>The parameter is a system record that a trace records (the trace editor, part 143, asks).</summary>
        bool TraceSystemRecord { get; }
    }

    public interface IParameter13 : IParameter12
    {
        /// <summary>A value that the device's driver reads with the parameter (an IEC literal, empty for none).</summary>
        string DriverSpecific { get; set; }
    }
}
