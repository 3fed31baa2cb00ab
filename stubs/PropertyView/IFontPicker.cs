// Part of the stand-in for the platform: the interface IFontPicker of the property view (part 046's FontPicker
// implements it, 064's font selection control uses it; no part defines it).
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.PropertyView
{
    public interface IFontPicker
    {
        /// <summary>Puts the named fonts in the list; null offers only explicit fonts.</summary>
        void Initialize(IEnumerable<INamedFontDescription> availableFonts);

        IFontDescription ExplicitFontSelection { get; set; }

        INamedFontDescription NamedFontSelection { get; set; }

        event EventHandler SelectedFontChanged;
    }
}
