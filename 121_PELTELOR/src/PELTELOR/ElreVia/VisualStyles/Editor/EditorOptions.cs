/*
 * Persists per-user editor state in the option storage under one subkey of the current-user root.
 * That state is the style view mode, the last tab index, and per-file selection, focus,
 * localization and visualization profile choices. Every accessor re-resolves that subkey through
 * UserRootKey, and each per-file setter reads the whole map stored under its value name, changes
 * one file's entry and writes the map back. Selections and focus positions are kept as
 * colon-separated strings built by KeyIntAsStringTuple and the entry classes below, whose TryParse
 * methods return null instead of throwing, so unparsable values read back as missing.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.VisualElemRepository;
using Core = PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
    static class EditorOptions
    {
        /// <summary>
        /// Subkey name under the current-user root; every value written by this class lives beneath
        /// it.
        /// </summary>
        const string SUB_KEY = "{6D6E805E-0EF4-4F5F-99B6-D88F26697A4C}";

        /// <summary>
        /// Fetches the current-user root from the shared option storage and calls CreateSubKey on
        /// each access, so no key object is cached and a getter that checks HasValue and then
        /// indexes resolves the key twice.
        /// </summary>
        static IOptionKey UserRootKey
        {
            get
            {
                IOptionStorage os = Core.SystemInstances.OptionStorage;
                IOptionKey rootOpt = os.GetRootKey( OptionRoot.HKCU );
                IOptionKey userRoot = rootOpt.CreateSubKey( SUB_KEY );
                return userRoot;
            }
        }

        const string LAST_USED_STYLESVIEWTYPE = "LastUsedStylesViewType";
        internal static StyleControlStylesModelType LastUsedStylesViewType
        {
            get
            {
                // The stored value is read only when the key reports an int under this name;
                // otherwise Hierarchical is the default. The setter writes the enum as int, which
                // is what lets this cast round-trip.
                if( UserRootKey.HasValue( LAST_USED_STYLESVIEWTYPE, typeof( int ) ) )
                    return (StyleControlStylesModelType)UserRootKey[LAST_USED_STYLESVIEWTYPE];
                else
                    return StyleControlStylesModelType.Hierarchical;
            }
            set
            {
                UserRootKey[LAST_USED_STYLESVIEWTYPE] = (int)value;
            }
        }

        const string LAST_SELECTED_TAB_INDEX = "LastSelectedTabIndex";
        internal static int LastSelectedTabIndex
        {
            get
            {
                // Falls back to 0 when nothing is stored. The index is not range-checked here;
                // StyleControl_Load checks it against the current tab count before using it.
                if( UserRootKey.HasValue( LAST_SELECTED_TAB_INDEX, typeof( int ) ) )
                    return (int)UserRootKey[LAST_SELECTED_TAB_INDEX];
                else
                    return 0;
            }

            set
            {
                UserRootKey[LAST_SELECTED_TAB_INDEX] = value;
            }
        }

        const string LAST_SELECTED_ENTRIES = "LastSelectedEntries";
        /// <summary>
        /// Entries are stored as a map from file name to an array of SelectionEntry strings.
        /// Strings that fail to parse are dropped rather than failing the whole list, and a missing
        /// map or file yields an empty array, so the result is never null.
        /// </summary>
        internal static IEnumerable<SelectionEntry> GetSelectedEntries( string stFileName )
        {
            if( UserRootKey.HasValue( LAST_SELECTED_ENTRIES, typeof( Dictionary<string, string[]> ) ) )
            {
                Dictionary<string, string[]> selections = (Dictionary<string, string[]>)UserRootKey[ LAST_SELECTED_ENTRIES ];
                string[] entries;
                if( selections.TryGetValue( stFileName, out entries ) )
                {
                    List<SelectionEntry> rc = new List<SelectionEntry>();
                    foreach( string st in entries )
                    {
                        SelectionEntry se = SelectionEntry.TryParse( st );
                        if( se != null )
                            rc.Add( se );
                    }
                    return rc;
                }
            }
            return new SelectionEntry[ 0 ];
        }

        /// <summary>
        /// Read-modify-write: the existing map is loaded or a new one made, only this file's array
        /// is replaced, and the whole map is written back, leaving other files' selections intact.
        /// An empty selection stores an empty array rather than removing the file.
        /// </summary>
        internal static void SetSelectedEntries( string fileName, IEnumerable< SelectionEntry > selection )
        {
            Dictionary<string, string[]> selections;
            if( UserRootKey.HasValue( LAST_SELECTED_ENTRIES, typeof( Dictionary<string, string[]> ) ) )
            {
                selections = (Dictionary<string, string[]>)UserRootKey[ LAST_SELECTED_ENTRIES ];
            }
            else
            {
                selections = new Dictionary<string, string[]>();
            }

            List<string> selected = new List<string>();
            foreach( SelectionEntry se in selection )
                selected.Add( se.ToString() );
            selections[ fileName ] = selected.ToArray();
            UserRootKey[ LAST_SELECTED_ENTRIES ] = selections;
        }

        const string LAST_FOCUSED_ENTRIES = "LastFocusedEntries";
        /// <summary>
        /// Returns null when there is no map, no entry for the file, or the stored string does not
        /// parse as a FocusEntry.
        /// </summary>
        internal static FocusEntry GetFocusedEntry( string fileName )
        {
            if( UserRootKey.HasValue( LAST_FOCUSED_ENTRIES, typeof( Dictionary<string, string> ) ) )
            {
                Dictionary<string, string> focusEntries = (Dictionary<string, string>)UserRootKey[ LAST_FOCUSED_ENTRIES ];
                string st;
                if( focusEntries.TryGetValue( fileName, out st ) )
                {
                    return FocusEntry.TryParse( st );
                }
            }
            return null;
        }

        internal static void SetFocusedEntry( string fileName, FocusEntry focus )
        {
            Dictionary<string, string> focusEntries;
            if( UserRootKey.HasValue( LAST_FOCUSED_ENTRIES, typeof( Dictionary<string, string> ) ) )
            {
                focusEntries = (Dictionary < string, string > )UserRootKey[ LAST_FOCUSED_ENTRIES ];
            }
            else
            {
                focusEntries = new Dictionary<string, string>();
            }

            // A null focus removes the file's entry instead of storing a value, so a later
            // GetFocusedEntry returns null for that file.
            if( focus != null)
                focusEntries[ fileName ] = focus.ToString();
            else
                focusEntries.Remove( fileName );

            UserRootKey[ LAST_FOCUSED_ENTRIES ] = focusEntries;
        }
        
        const string LAST_SELECTED_LOCALIZATIONS = "LastSelectedLocalizations";
        const string LAST_FOCUSED_LOCALIZATIONS = "LastFocusedLocalizations";
        /// <summary>
        /// Unlike selection entries, localization keys are stored as plain strings with no
        /// formatting or parsing; the enumeration is copied into an array before being placed in
        /// the map.
        /// </summary>
        internal static void SetSelectedLocalizations( string fileName, IEnumerable< string > selection )
        {
            Dictionary<string, string[]> selections;
            if( UserRootKey.HasValue( LAST_SELECTED_LOCALIZATIONS, typeof( Dictionary<string, string[]> ) ) )
            {
                selections = (Dictionary<string, string[]>)UserRootKey[ LAST_SELECTED_LOCALIZATIONS ];
            }
            else
            {
                selections = new Dictionary<string, string[]>();
            }

            List<string> selected = new List<string>( selection );
            selections[ fileName ] = selected.ToArray();
            UserRootKey[ LAST_SELECTED_LOCALIZATIONS ] = selections;
        }

        /// <summary>
        /// Returns the array as read from the map, or an empty array when the map or the file is
        /// missing; never null.
        /// </summary>
        internal static IEnumerable< string > GetSelectedLocalizations( string fileName )
        {
            if( UserRootKey.HasValue( LAST_SELECTED_LOCALIZATIONS, typeof( Dictionary<string, string[]> ) ) )
            {
                Dictionary<string, string[]> selections = (Dictionary<string, string[]>)UserRootKey[ LAST_SELECTED_LOCALIZATIONS ];
                string[] entries;
                if( selections.TryGetValue( fileName, out entries ) )
                {
                    return entries;
                }
            }

            return new string[0];
        }

        /// <summary>
        /// A null keyIfFocus clears the file's focus; otherwise key and column are stored as one
        /// string, e.g. key "Title" with columnIndex 2 becomes "Title:2".
        /// </summary>
        internal static void SetFocusedLocalization( string fileName, string keyIfFocus, int columnIndex )
        {
            Dictionary<string, string> focusedLocalizations;
            if( UserRootKey.HasValue( LAST_FOCUSED_LOCALIZATIONS, typeof( Dictionary<string, string> ) ) )
            {
                focusedLocalizations = (Dictionary<string, string>)UserRootKey[ LAST_FOCUSED_LOCALIZATIONS ];
            }
            else
            {
                focusedLocalizations = new Dictionary<string, string>();
            }

            if( keyIfFocus != null )
                focusedLocalizations[ fileName ] = new FocusLocalization( keyIfFocus, columnIndex ).ToString();
            else
                focusedLocalizations.Remove( fileName );
            UserRootKey[ LAST_FOCUSED_LOCALIZATIONS ] = focusedLocalizations;
        }

        /// <summary>
        /// Returns null when nothing is stored for the file or the string fails to parse as key and
        /// column.
        /// </summary>
        internal static FocusLocalization GetFocusedLocalization( string fileName )
        {
            if( UserRootKey.HasValue( LAST_FOCUSED_LOCALIZATIONS, typeof( Dictionary<string, string> ) ) )
            {
                Dictionary<string, string> focusedLocalizations = (Dictionary<string, string>)UserRootKey[ LAST_FOCUSED_LOCALIZATIONS ];
                string stFocus;
                if( focusedLocalizations.TryGetValue( fileName, out stFocus ) )
                {
                    return FocusLocalization.TryParse( stFocus );
                }
            }
            return null;
        }

        const string LAST_USED_VISUPROFILE = "LastUsedVisuProfile";
        /// <summary>
        /// A stored profile name for the path is resolved with Utilities.FindVisuProfileByName and
        /// that result is returned as is, so the fallback below is not reached once a name has been
        /// stored for the path.
        /// </summary>
        internal static IRepositoryProfile GetLastUsedVisualizationProfile( string path )
        {
            if( UserRootKey.HasValue( LAST_USED_VISUPROFILE, typeof( Dictionary<string, string> ) ) )
            {
                Dictionary<string, string> profileMap = (Dictionary<string, string>)UserRootKey[ LAST_USED_VISUPROFILE ];
                string profileName;
                if( profileMap.TryGetValue( path, out profileName ) )
                {
                    return Utilities.FindVisuProfileByName( profileName );
                }
            }
            // With no stored name the newest profile is used, but only when the profile manager
            // implements IVisualizationProfileManager4 and the profile found implements
            // IVisualizationProfile2; every other case returns null.
            PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationProfileManager4 visuMgr4 = Common.VisuProfileMgr as PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationProfileManager4;
            PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationProfile profile = visuMgr4 != null ? visuMgr4.FindNewestProfile() : null;
            PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationProfile2 profile2 = profile as PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationProfile2;
            if( profile2 != null )
                return profile2.RepositoryProfile;
            return null;
        }

        /// <summary>
        /// Same read-modify-write pattern as the other setters; the name is stored without checking
        /// that a profile with that name exists.
        /// </summary>
        internal static void SetLastUsedVisualizationProfile( string path, string name )
        {
            Dictionary<string, string> profileMap;
            if( UserRootKey.HasValue( LAST_USED_VISUPROFILE, typeof( Dictionary<string, string> ) ) )
            {
                profileMap = (Dictionary<string, string>)UserRootKey[ LAST_USED_VISUPROFILE ];
            }
            else
            {
                profileMap = new Dictionary<string, string>();
            }
            profileMap[ path ] = name;
            UserRootKey[ LAST_USED_VISUPROFILE ] = profileMap;
        }

    }

    /// <summary>
    /// Pairs a string with an int and writes them as "string:int", e.g. ("Root/Fill", 3) becomes
    /// "Root/Fill:3". It is the shared text format for selection entries and focused localizations.
    /// </summary>
    class KeyIntAsStringTuple
    {
        string _st;
        int _int;

        internal KeyIntAsStringTuple( string st, int intValue )
        {
            _st = st;
            _int = intValue;
        }

        internal string StringValue
        {
            get
            {
                return _st;
            }
        }

        internal int IntValue
        {
            get
            {
                return _int;
            }
        }

        public override string ToString()
        {
            return _st + ":" + _int.ToString();
        }

        /// <summary>
        /// Splits on every colon but uses only the first two parts, so trailing parts are ignored
        /// and the base of a three-part FocusEntry string can be read with the same code. A null
        /// string or a non-numeric second part throws inside the try and yields null; "Fill:3:1"
        /// parses to ("Fill", 3).
        /// </summary>
        internal static KeyIntAsStringTuple TryParse( string st )
        {
            try
            {
            string[] parts = st.Split( new char[] { ':' } );
            if( parts.Length >= 2 )
                return new KeyIntAsStringTuple( parts[ 0 ], int.Parse( parts[ 1 ] ) );
            return null;
            }
            catch
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Wraps a style entry path and its VisualizationStyleEntryType, holding the type as the
    /// tuple's int so the text form is "path:typeNumber".
    /// </summary>
    class SelectionEntry
    {
        KeyIntAsStringTuple _dataTuple;

        internal SelectionEntry( string path, VisualizationStyleEntryType type )
        {
            _dataTuple = new KeyIntAsStringTuple( path, (int)type );
        }

        internal string Path
        {
            get
            {
                return _dataTuple.StringValue;
            }
        }

        internal VisualizationStyleEntryType Type
        {
            get
            {
                return (VisualizationStyleEntryType)_dataTuple.IntValue;
            }
        }

        public override string ToString()
        {
            return _dataTuple.ToString();
        }

        /// <summary>
        /// Delegates parsing to KeyIntAsStringTuple and casts the int back to the enum type;
        /// returns null when the tuple does not parse.
        /// </summary>
        internal static SelectionEntry TryParse( string st )
        {
            try
            {
            KeyIntAsStringTuple dataTuple = KeyIntAsStringTuple.TryParse( st );
            if( dataTuple != null  )
                return new SelectionEntry( dataTuple.StringValue, (VisualizationStyleEntryType)dataTuple.IntValue );
            return null;
            }
            catch
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Extends a selection entry with a column index appended as a third part: path "Fill", type 2
    /// and column 4 give "Fill:2:4".
    /// </summary>
    class FocusEntry : SelectionEntry
    {
        int _columnIndex;

        internal FocusEntry( string path, VisualizationStyleEntryType type, int columnIndex )
            : base( path, type )
        {
            _columnIndex = columnIndex;
        }

        internal int ColumnIndex
        {
            get
            {
                return _columnIndex;
            }
        }

        public override string ToString()
        {
            return base.ToString() + ":" + _columnIndex.ToString();
        }

        /// <summary>
        /// Requires at least three colon-separated parts, reuses SelectionEntry.TryParse for the
        /// first two and parses the third as the column; "Fill:2:4" yields path "Fill", type cast
        /// from 2, column 4, while a two-part string returns null.
        /// </summary>
        internal static FocusEntry TryParse( string st )
        {
            try
            {
            string[] parts = st.Split( new char[] { ':' } );
            if( parts.Length >= 3 )
            {
                SelectionEntry baseEntry = SelectionEntry.TryParse( st );
                if( baseEntry != null )
                    return new FocusEntry( baseEntry.Path, baseEntry.Type, int.Parse( parts[ 2 ] ) );
            }
            return null;
            }
            catch
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Holds a localization key with the column it was focused in, written through the same
    /// "key:column" tuple format.
    /// </summary>
    class FocusLocalization
    {
        KeyIntAsStringTuple _dataTuple;
        internal FocusLocalization( string key, int columnIndex )
        {
            _dataTuple = new KeyIntAsStringTuple( key, columnIndex );
        }

        internal string Key
        {
            get
            {
                return _dataTuple.StringValue;
            }
        }

        internal int ColumnIndex
        {
            get
            {
                return _dataTuple.IntValue;
            }
        }

        public override string ToString()
        {
            return _dataTuple.ToString();
        }

        internal static FocusLocalization TryParse( string st )
        {
            try
            {
            KeyIntAsStringTuple dataTuple = KeyIntAsStringTuple.TryParse( st );
            if( dataTuple != null )
                return new FocusLocalization( dataTuple.StringValue, dataTuple.IntValue );
            return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
