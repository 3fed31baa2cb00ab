// Part of the stand-in for the platform: the interface IHotkeysConfiguration of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IHotkeysConfiguration
    {
        System.Collections.Generic.ICollection<IHotkeyInput> ConfiguredHotkeys { get; }
        string GetContentString(ref long nPosition, ref int nLength, bool bWord);
        IHotkeyInput GetHotkey(long lId);
        string GetPositionText(long nPosition);
        void Initialize(long lIdsStart, long lIdRangeMask);
    }
}
