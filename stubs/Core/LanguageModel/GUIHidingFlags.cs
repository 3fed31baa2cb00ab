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
        Intellisense = 0x100,
        // The library manager editor's reasons to hide a signature or variable (abstract methods and
        // properties, data types, properties, non-editable instances) and its sets of them.
        HF_AMETHOD = 0x200,
        HF_APROPERTY = 0x400,
        HF_DATATYPE = 0x800,
        HF_PROPERTY = 0x1000,
        HF_NODEDITFB = 0x2000,
        HF_NODEDIT = 0x4000,
        LIB = Library,
        InputsOutputsTab = HF_NODEDIT,
        AllReasonable = HF_AMETHOD | HF_APROPERTY | HF_NODEDITFB,
        All = HF_AMETHOD | HF_APROPERTY | HF_DATATYPE | HF_PROPERTY | HF_NODEDITFB | HF_NODEDIT
    }
}
