// Part of the stand-in for the platform: the localized strings of a device description.
namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IStringTable
    {
    }

    public interface IStringTable2 : IStringTable
    {
    }

    public static class StringTableExtensions
    {
        /// <summary>The string of the section and key; true where found. The string tables of the stand-in
        /// repository (part 154) keep the descriptions' identifiers without sections, so no section is found.</summary>
        public static bool ResolveString(this IStringTable2 table, string stSection, string stKey, string stDefault, ref string stValue)
        {
            return false;
        }
    }

    public interface IStringTable3 : IStringTable2
    {
    }

    public interface IStringTable4 : IStringTable3
    {
        /// <summary>The string of the section and key in the language.</summary>
        bool ResolveString(string stSection, string stLanguage, string stKey, string stDefault, ref string stValue);
    }
}
