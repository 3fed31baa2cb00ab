/*
 * Rewrites a column's template subelement from a captured template configuration. The subelement
 * found under the target template key is first reset by deleting its members, then each listed
 * setting is written under that key. Paths in BASIC_SETTINGS are always written, those in
 * COMPLETE_SETTINGS only when complete preservation is allowed. Source and target indices are kept
 * so that ChangeSubelementKeys can move the template subelement from the source column's key to
 * the target's before Execute looks it up.
 */
using System.Collections;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualElem.Table.Merge
{
    /// <summary>
    /// Represents an action to execute a merge (write) of column template settings into
    /// the GenericVisualElem.
    /// </summary>
    sealed class ColumnTemplateMergeAction : VisualElem.Table.VisualEditActions.AbstractColumnAction
    {
        #region Private static fields
        /// <summary>
        /// Template-relative paths that are always copied; unlike the column action's paths they
        /// have no leading dot, because the template key plus a dot is put in front of them. The
        /// Hashtables serve as sets with null values.
        /// </summary>
        private static readonly System.Collections.Hashtable BASIC_SETTINGS;
        /// <summary>
        /// Paths copied only with complete preservation, which is granted for columns matched by
        /// name and type, and for base-type variables that start at the same first index.
        /// </summary>
        private static readonly System.Collections.Hashtable COMPLETE_SETTINGS;
        #endregion
        #region Fields
        /// <summary>
        /// Read only through SourceIndex by ChangeSubelementKeys; Execute locates the template by
        /// the template key instead.
        /// </summary>
        private int _iSourceIndex;
        private int _iTargetIndex;
        private bool _bCompletePreserve;
        private VisualElem.Table.VisualEditActions.ColumnConfiguration _columnConfiguration;
        /// <summary>
        /// Key of the target column's template subelement, e.g. "Columns.Column.[0].Template"; it
        /// is both the lookup key in the owner and, with a dot added, the prefix of every written
        /// path.
        /// </summary>
        private string _stTemplateKey;
        #endregion

        #region Construction
        static ColumnTemplateMergeAction()
        {
            BASIC_SETTINGS = new Hashtable();

            BASIC_SETTINGS.Add("m_pStaticTextProperties..Font", null);
            BASIC_SETTINGS.Add("m_pStaticTextProperties..HorizontalAlignment", null);
            BASIC_SETTINGS.Add("m_pStaticTextProperties..VerticalAlignment", null);
            BASIC_SETTINGS.Add("m_StaticColors.AlarmColors.dwFillColor", null);
            BASIC_SETTINGS.Add("m_StaticColors.AlarmColors.dwFrameColor", null);
            BASIC_SETTINGS.Add("m_StaticColors.NormalColors.dwFillColor", null);
            BASIC_SETTINGS.Add("m_StaticColors.NormalColors.dwFrameColor", null);
            BASIC_SETTINGS.Add("m_StaticElementLook.dwFillFlags", null);
            BASIC_SETTINGS.Add("m_StaticElementLook.dwFrameFlags", null);
            BASIC_SETTINGS.Add("m_StaticElementLook.iLineWidth", null);
            BASIC_SETTINGS.Add("m_StaticTexts.pstText", null);
            BASIC_SETTINGS.Add("m_StaticTexts.pstToolTip", null);
            BASIC_SETTINGS.Add("m_StaticType", null);

            COMPLETE_SETTINGS = new Hashtable();

            COMPLETE_SETTINGS.Add("m_pColorVariables..ColorVars.AlarmColors.dwFillColor", null);
            COMPLETE_SETTINGS.Add("m_pColorVariables..ColorVars.AlarmColors.dwFrameColor", null);
            COMPLETE_SETTINGS.Add("m_pColorVariables..ColorVars.NormalColors.dwFillColor", null);
            COMPLETE_SETTINGS.Add("m_pColorVariables..ColorVars.NormalColors.dwFrameColor", null);
            COMPLETE_SETTINGS.Add("m_pColorVariables..ToggleColor", null);
            COMPLETE_SETTINGS.Add("m_pDynamicText..stTextIndex", null);
            COMPLETE_SETTINGS.Add("m_pDynamicText..stTextList", null);
            COMPLETE_SETTINGS.Add("m_pDynamicText..stTooltipIndex", null);
            COMPLETE_SETTINGS.Add("m_pLookVariables..LookVars.dwFillFlags", null);
            COMPLETE_SETTINGS.Add("m_pLookVariables..LookVars.dwFrameFlags", null);
            COMPLETE_SETTINGS.Add("m_pLookVariables..LookVars.iLineWidth", null);
            COMPLETE_SETTINGS.Add("m_pStateVariables..State.bInvisible", null);
            COMPLETE_SETTINGS.Add("m_pTextChanges..pVarText", null);
            COMPLETE_SETTINGS.Add("m_pTextChanges..pVarTooltip", null);
            COMPLETE_SETTINGS.Add("m_pTextPropChanges..FontProperties.CharSet", null);
            COMPLETE_SETTINGS.Add("m_pTextPropChanges..FontProperties.Color", null);
            COMPLETE_SETTINGS.Add("m_pTextPropChanges..FontProperties.Flags", null);
            COMPLETE_SETTINGS.Add("m_pTextPropChanges..FontProperties.Height", null);
            COMPLETE_SETTINGS.Add("m_pTextPropChanges..FontProperties.Name", null);
        }

        internal ColumnTemplateMergeAction(int iSourceIndex, int iTargetIndex,
            VisualElem.Table.VisualEditActions.ColumnConfiguration columnConfiguration,
        string stTemplateKey, bool bCompletePreserve)
        {
            _iSourceIndex = iSourceIndex;
            _iTargetIndex = iTargetIndex;
            _columnConfiguration = columnConfiguration;
            _stTemplateKey = stTemplateKey;
            _bCompletePreserve = bCompletePreserve;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Execute the merge action by writing the column configuration into the
        /// target.
        /// </summary>
        /// <param name="owner">The owner of the template elements.</param>
        /// <param name="columnConfiguration">The column configuration.</param>
        /// <param name="newSubelements">Hashtable with new subelements.</param>
        /// <returns>Always null.</returns>
        public override VisualEditActions.ColumnConfiguration Execute(GenericVisualElem owner, VisualElem.Table.VisualEditActions.ColumnConfiguration columnConfiguration, System.Collections.Hashtable newSubelements)
        {
            // A null owner or a missing template subelement leaves everything unchanged; the
            // subelement is found under the target key only once ChangeSubelementKeys has moved it
            // there or if one already exists.
            if (owner != null)
            {
                GenericVisualElem subElement = owner.GetSubelement(_stTemplateKey);
                if (subElement != null)
                {
                    // Set template to default state.
                    subElement.DeleteVisualElemMembers();

                    // Write column template values.
                    string stTemplatePath = _stTemplateKey + ".";
                    // Because the members were deleted first, a template setting not in the
                    // allowed sets stays absent after this write instead of keeping its old value.
                    WriteColumnConfiguration(subElement, stTemplatePath, _columnConfiguration);
                }
            }
            return null;
        }

        /// <summary>
        /// Exact path match, e.g. "m_StaticType" always passes and "m_pDynamicText..stTextList"
        /// passes only with complete preservation.
        /// </summary>
        private bool IsTransferrableSetting(string stTruncatedPath)
        {
            bool retVal = BASIC_SETTINGS.ContainsKey(stTruncatedPath);
            if (!retVal && _bCompletePreserve)
            {
                retVal = COMPLETE_SETTINGS.ContainsKey(stTruncatedPath);
            }
            return retVal;
        }

        /// <summary>
        /// Write the column configuration into the visual element.
        /// </summary>
        /// <param name="subElement">The subelement, where the variables are stored.</param>
        /// <param name="stColumnRootPath">Root of the column's path configuration entries.</param>
        /// <param name="columnConfiguration">The column configuration data.</param>
        private void WriteColumnConfiguration(GenericVisualElem subElement, string stColumnRootPath, VisualElem.Table.VisualEditActions.ColumnConfiguration columnConfiguration)
        {
            // Works like the column action's writer, but writes into the template subelement
            // instead of the owner and filters paths through this class's own sets.
            ICollection paths = columnConfiguration.GetPaths();
            object objValue = null;
            string stPath = null;
            StringBuilder sb = null;
            IVisualElemMember member = null;
            foreach (object key in paths)
            {
                if (key is string)
                {
                    stPath = (string)key;
                    if (IsTransferrableSetting(stPath))
                    {
                        objValue = columnConfiguration.GetValue(stPath);
                        sb = new StringBuilder();
                        // Example: template key "Columns.Column.[0].Template" with the dot added
                        // and path "m_StaticType" give the member path
                        // "Columns.Column.[0].Template.m_StaticType".
                        sb.Append(stColumnRootPath).Append(stPath);
                        member = subElement.GetVisualElemMember(sb.ToString(), true, objValue);
                        if (member != null)
                        {
                            member.Value = objValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ChangeSubelementKeys reads SourceIndex and TargetIndex to build the old and new template
        /// keys for the move.
        /// </summary>
        internal int SourceIndex
        {
            get { return _iSourceIndex; }
        }
        internal int TargetIndex
        {
            get { return _iTargetIndex; }
        }

        public override string ToString()
        {
            return string.Format("ColumnTemplateMergeAction: Write column {0}", _iTargetIndex);
        }
        #endregion

    }
}
