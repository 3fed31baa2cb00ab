// Part of the stand-in for the platform: the OEM customization that the engine hands out
// (IEngine3.OEMCustomization), the values of the loaded IOEMCustomizationProvider classes.
namespace PELTELOR.ElreVia.Core
{
    public interface IOEMCustomization
    {
        bool HasValue(string stSection, string stKey);
        object GetValue(string stSection, string stKey);
        string GetStringValue(string stSection, string stKey);
        bool GetBoolValue(string stSection, string stKey);
        int GetIntValue(string stSection, string stKey);

        /// <summary>The product name, key "ProductName" of the null section.</summary>
        string ProductName { get; }

        /// <summary>The folder name of the product in user and program paths, key "ProductPathComponent".</summary>
        string ProductPathComponent { get; }
    }
}
