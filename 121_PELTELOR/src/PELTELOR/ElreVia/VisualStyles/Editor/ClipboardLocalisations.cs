/*
 * Clipboard payload for localization texts. ClipboardLocalizations wraps an array of
 * ClipboardLocalizationEntry, and each entry pairs a key with a map from language to localized
 * text. The DefaultSerialization attributes name the stored fields. The parameterless constructors
 * leave every field null until the fields are filled in.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
    // StyleEditor clipboard support
    [TypeGuid( "{19701F2E-B90C-48B8-99A5-E4AD12F8B6A2}" )]
    [StorageVersion( "3.5.0.0" )]
    public class ClipboardLocalizations : GenericObject2
    {
        public ClipboardLocalizations()
        {
        }

        public ClipboardLocalizations( IEnumerable<ClipboardLocalizationEntry> entries )
        {
            _entries = Fun.ToArr( entries );
        }

        [StorageVersion( "3.5.0.0" )]
        [DefaultSerialization( "Entries" )]
        ClipboardLocalizationEntry [] _entries;

        public IEnumerable<ClipboardLocalizationEntry> Entries
        {
            // Null for an instance built with the parameterless constructor until its field is
            // filled.
            get { return _entries; }
        }
    }

    [TypeGuid( "{6DDE2737-46BC-4561-8746-2DD38E8B47AD}" )]
    [StorageVersion( "3.5.0.0" )]
    public class ClipboardLocalizationEntry : GenericObject2
    {
        public ClipboardLocalizationEntry()
        {
        }

        public ClipboardLocalizationEntry( string key, Dictionary<string, string> dictLang2Localization )
        {
            _key = key;
            // The dictionary is kept by reference, so later changes the caller makes to it show
            // through Language2Localizations.
            _dictLang2Localization = dictLang2Localization;
        }

        [StorageVersion( "3.5.0.0" )]
        [DefaultSerialization( "Key" )]
        string _key;

        [StorageVersion( "3.5.0.0" )]
        [DefaultSerialization( "Localizations" )]
        Dictionary<string, string> _dictLang2Localization;

        public string Key
        {
            get { return _key; }
        }

        public Dictionary<string, string> Language2Localizations
        {
            get { return _dictLang2Localization; }
        }
    }
}
