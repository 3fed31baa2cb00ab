/*
 * Event-argument types for the style editor. Each captures its values in the constructor and
 * exposes them read-only. The two localization argument types share their key through
 * StyleLanguageEventArgsBase. StyleLanguageKeyModifiedEventArgs derives directly from EventArgs
 * and carries both the old key and the new key.
 */
using System;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
    #region event handling 

    internal class StyleEntryModifedEventArgs : EventArgs
    {
        private StyleEntryModificationType _modification;
        private long _lEntryId;
        /// <summary>
        /// Typed as object, so handlers must cast it according to the kind of modification.
        /// </summary>
        private object _newValue;

        /// <summary>
        /// The arguments are stored as given; none of them is checked.
        /// </summary>
        internal StyleEntryModifedEventArgs( long entryId, StyleEntryModificationType modification, object value )
        {
            _lEntryId = entryId;
            _modification = modification;
            _newValue = value;
        }

        internal StyleEntryModificationType Modification
        {
            get { return _modification; }
        }

        public long EntryId
        {
            get { return _lEntryId; }
        }

        public object Value
        {
            get { return _newValue; }
        }
    }

    internal class StyleControlStylesNodeRenamedEventArgs : EventArgs
    {
        private StyleControlStylesNode _node;
        private string _stNewName;
        /// <summary>
        /// An index passed through unchanged from whoever raises the event.
        /// </summary>
        private int _tokenIndex;

        internal StyleControlStylesNodeRenamedEventArgs( StyleControlStylesNode node, string stNewName, int iTokenIndex )
        {
            _node = node;
            _stNewName = stNewName;
            _tokenIndex = iTokenIndex;
        }

        internal StyleControlStylesNode Node
        {
            get { return _node; }
        }

        internal string NewName
        {
            get { return _stNewName; }
        }

        internal int TokenIndex
        {
            get { return _tokenIndex; }
        }
    }

    /// <summary>
    /// Abstract base holding a single key. In this document, the localization-modified and
    /// localization-added arguments derive from it.
    /// </summary>
    internal abstract class StyleLanguageEventArgsBase : EventArgs
    {
        string _key;

        internal StyleLanguageEventArgsBase( string key )
        {
            _key = key;
        }

        internal string Key
        {
            get { return _key; }
        }
    }

    /// <summary>
    /// Does not derive from StyleLanguageEventArgsBase. It exposes OldKey and NewKey instead of a
    /// single Key.
    /// </summary>
    internal class StyleLanguageKeyModifiedEventArgs : EventArgs
    {
        private string _oldKey;
        private string _newKey;

        internal StyleLanguageKeyModifiedEventArgs( string oldKey, string newKey )
        {
            _oldKey = oldKey;
            _newKey = newKey;
        }

        internal string OldKey
        {
            get { return _oldKey; }
        }

        internal string NewKey
        {
            get { return _newKey; }
        }
    }

    internal class StyleLanguageLocalizationModifiedEventArgs : StyleLanguageEventArgsBase
    {
        string _newLocalization;
        int _langIndex;

        /// <summary>
        /// The key goes to the base class, and this class keeps only the new text and the language
        /// index.
        /// </summary>
        internal StyleLanguageLocalizationModifiedEventArgs(
            string key,
            string newLocalization,
            int langIndex )
            : base( key )
        {
            _newLocalization = newLocalization;
            _langIndex = langIndex;
        }

        internal string NewLocalization
        {
            get { return _newLocalization; }
        }

        internal int LanguageIndex
        {
            get { return _langIndex; }
        }
    }

    internal class StyleLanguageLocalizationAddedEventArgs : StyleLanguageEventArgsBase
    {
        /// <summary>
        /// Kept by reference, so changes made to the array after construction are visible through
        /// LanguageTexts.
        /// </summary>
        string [] _languageTexts;

        internal StyleLanguageLocalizationAddedEventArgs( string key, string [] languageTexts )
            : base( key )
        {
            _languageTexts = languageTexts;
        }

        internal string [] LanguageTexts
        {
            get { return _languageTexts; }
        }
    }

    #endregion
}
