// Part of the stand-in for the platform: a parameter set that parameters and sections are added to and
// removed from (the connector editors size their I/O parameters with it), and the string references
// that name them.
namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IParameterSet2 : IParameterSet
    {
        IStringTable StringTable { get; }

        /// <summary>A new parameter of the id and type ("std:WORD", "std:ARRAY[0..9] OF WORD") in the section (null: top).</summary>
        IParameter AddParameter(long lParameterId, IStringRef name, IStringRef description, AccessRight onlineAccess, AccessRight offlineAccess, ChannelType channelType, string stType, IParameterSection section);

        IParameterSection[] GetTopLevelSections();

        /// <summary>A new top-level section (nIndex -1: at the end).</summary>
        IParameterSection AddParameterSection(IStringRef name, IStringRef description, int nIndex);

        /// <summary>Removes a top level section (the CIP editor, part 008, drops a connection's section).</summary>
        void RemoveParameterSection(IParameterSection section);
    }

    public interface IParameterSection2 : IParameterSection
    {
        /// <summary>The sections inside this one.</summary>
        IParameterSection2[] SubSections { get; }

        /// <summary>A new section inside this one (nIndex -1: at the end).</summary>
        IParameterSection2 AddSubSection(IStringRef name, IStringRef description, int nIndex);

        /// <summary>Removes a section inside this one.</summary>
        void RemoveSubSection(IParameterSection section);
    }

    public interface IParameterSection3 : IParameterSection2
    {
        void SetDescription(IStringRef description);

        /// <summary>Renames the section.</summary>
        void SetName(IStringRef name);
    }

    /// <summary>A string of a string table (namespace, identifier) with the text used where the table has none.</summary>
    public interface IStringRef
    {
        string Namespace { get; }
        string Identifier { get; }
        string Default { get; }
    }
}
