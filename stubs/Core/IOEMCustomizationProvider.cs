// Part of the stand-in for the platform: the interface of an OEM customization provider, a plug-in
// class that brands the product (name, company, icon, About box) or sets other OEM values by section
// and key. The engine's OEMCustomization asks every loaded provider.
namespace PELTELOR.ElreVia.Core
{
    public interface IOEMCustomizationProvider
    {
        bool HasValue(string stSection, string stKey);
        object GetValue(string stSection, string stKey);
    }
}
