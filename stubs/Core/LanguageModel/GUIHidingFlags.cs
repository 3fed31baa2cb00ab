// Part of the stand-in for the platform: where a signature or variable is hidden from the user interface.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    [Flags]
    public enum GUIHidingFlags
    {
        None = 0,
        HideInDesigner = 0x01,
        HideInHierarchy = 0x02,
        HideInTarget = 0x04,
        HideInDerivation = 0x08,
        HideInLibraryInfo = 0x10,
        GlobalStatic = 0x20,
        StInputAssistant = 0x40,
        Library = 0x80,
        /// <summary>Hidden from the list components (Intellisense) of the text editors.</summary>
        Intellisense = 0x100
    }
}
