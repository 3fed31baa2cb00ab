// Part of the stand-in for the platform: the interface IAvailableHotkeysProvider of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IAvailableHotkeysProvider
    {
        HotkeyModifiers AvailableModifiers { get; }
        string[] AvailableKeys { get; }
        string GetLocalizedKeyName(string stCanonicalKeyName);
        int GetKeyCodeByCanonicalKeyName(string stCanonicalKeyName);
    }
}
