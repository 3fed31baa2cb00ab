using System;
using System.Linq;

namespace PELTELOR.ElreVia.VisualStyles
{
    /// <summary>
    /// Implementation for the simple IReferencedStyleEntry interface.
    /// </summary>
    internal class ReferencedStyleEntry : IReferencedStyleEntry
    {
        /// <summary>
        /// Name and type are kept exactly as given; neither is checked.
        /// </summary>
        internal ReferencedStyleEntry(string stStyleEntryName, VisualizationStyleEntryType type)
        {
            this._stStyleEntryName = stStyleEntryName;
            this._type = type;
        }

        #region IReferencedStyleEntry Members

        public string StyleEntryName
        {
            get { return this._stStyleEntryName; }
        }

        public VisualizationStyleEntryType Type
        {
            get { return this._type; }
        }

        #endregion

        private string _stStyleEntryName;
        private VisualizationStyleEntryType _type;
    }

    /// <summary>
    /// Implementation for the IReferencedStyleEntryWithValue interface. This class derives from the default implementation of IReferencedStyleEntry, which
    /// it within it contains.
    /// </summary>
    internal class ReferencedStyleEntryWithDefaultValue : ReferencedStyleEntry, IReferencedStyleEntryWithValue
    {
        /// <summary>
        /// Used when an element attribute supplies a default. defaultString keeps the attribute
        /// text the value was parsed from.
        /// </summary>
        internal ReferencedStyleEntryWithDefaultValue(string styleEntryName, VisualizationStyleEntryType type, object defaultValue, string defaultString)
            : base(styleEntryName, type)
        {
            this._defaultValue = defaultValue;
            this._defaultString = defaultString;
        }

        #region IReferencedStyleEntryWithValue Members

        public object DefaultValue
        {
            get { return this._defaultValue; }
        }

        public string DefaultValueAsString
        {
            get { return this._defaultString; }
        }

        #endregion

        private object _defaultValue;
        private string _defaultString;
    }

    /// <summary>
    /// This class is for internal use only. It is used to store information gathered about entry initializations.
    /// </summary>
    internal class InitStyleReference : ReferencedStyleEntryWithDefaultValue, IInitializationFromStyle
    {
        /// <summary>
        /// MemberPath is kept alongside the style entry name and default passed to the base.
        /// StyleEntriesVisualElementAttributesEvaluator passes the first field of an
        /// "initfromstyle" attribute as MemberPath.
        /// </summary>
        internal InitStyleReference(string MemberPath, VisualizationStyleEntryType type, string StyleEntryName, object defaultValue, string defaultString)
            : base(StyleEntryName, type, defaultValue, defaultString)
        {
            this._stMemberPath = MemberPath;
        }

        #region IInitializationFromStyle Members

        public string MemberPath
        {
            get { return this._stMemberPath; }
        }

        #endregion

        private string _stMemberPath;
    }
}
