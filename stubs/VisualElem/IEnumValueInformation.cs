// Part of the stand-in for the platform: the enumeration information of a basic type node (IEnumValueInformation,
// IEnumValue) of the visualization parts (064, 022, 073, 122 name them; no part defines them), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IEnumValueInformation
    {
        string LibraryId { get; }

        IEnumValue[] EnumValues { get; }
    }

    public interface IEnumValue
    {
        string ValueName { get; }

        string DisplayTextId { get; }
    }
}
