/*
 * Writes a column configuration, captured when the action was built, into the owner under the
 * column root node of a target index, copying only listed settings. A read path is copied when it
 * is in BASIC_SETTINGS, or in COMPLETE_SETTINGS when the action allows complete preservation; all
 * other paths are skipped.
 */
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualElem.Table.Merge
{
    /// <summary>
    /// Represents an action to execute a merge (write) of column settings into
    /// the GenericVisualElem.
    /// </summary>
    sealed class ColumnMergeAction : VisualElem.Table.VisualEditActions.AbstractColumnAction
    {
        #region Private static fields
        /// <summary>
        /// Column-relative paths that are always copied; they begin with a dot because they are
        /// appended to the column root path. The Hashtables serve as sets, so only the keys matter
        /// and the values are null.
        /// </summary>
        private static readonly System.Collections.Hashtable BASIC_SETTINGS;
        private static readonly System.Collections.Hashtable COMPLETE_SETTINGS;
        #endregion
        #region Fields
        private int _iTargetIndex;
        private bool _bCompletePreserve;
        /// <summary>
        /// Configuration captured at construction; Execute writes this one and ignores its
        /// columnConfiguration argument.
        /// </summary>
        private VisualElem.Table.VisualEditActions.ColumnConfiguration _columnConfiguration;
        #endregion

        #region Construction
        static ColumnMergeAction()
        {
            BASIC_SETTINGS = new Hashtable();

            BASIC_SETTINGS.Add(".Width", null);
            BASIC_SETTINGS.Add(".Selected", null);
            BASIC_SETTINGS.Add(".UseTemplate", null);
            BASIC_SETTINGS.Add(".UseTextAlignmentInTitle", null);
            BASIC_SETTINGS.Add(".TextAlignment", null);

            COMPLETE_SETTINGS = new Hashtable();

            COMPLETE_SETTINGS.Add(".m_sColumnVariable", null);
            COMPLETE_SETTINGS.Add(".Title.pstColumnTitle", null);
        }

        internal ColumnMergeAction(int iTargetIndex,
            VisualElem.Table.VisualEditActions.ColumnConfiguration columnConfiguration, bool bCompletePreserve)
        {
            _iTargetIndex = iTargetIndex;
            _columnConfiguration = columnConfiguration;
            _bCompletePreserve = bCompletePreserve;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Execute the merge action by writing the column configuration into the
        /// target.
        /// </summary>
        /// <param name="owner">The owner of the column configuration.</param>
        /// <param name="columnConfiguration">The column configuration.</param>
        /// <param name="newSubelements">Hashtable with new subelements.</param>
        /// <returns>Always null.</returns>
        public override VisualEditActions.ColumnConfiguration Execute(GenericVisualElem owner, VisualElem.Table.VisualEditActions.ColumnConfiguration columnConfiguration, System.Collections.Hashtable newSubelements)
        {
            // Get root tree node of target column.
            ITypeNode typeNodeColumn = GetColumnRootNode(owner, _iTargetIndex);
            // If no column root node exists for the target index, for instance because no root
            // node carries the TableColumns attribute, nothing is written.
            if (typeNodeColumn != null)
            {
                string stRootPath = typeNodeColumn.CompletePath;
                WriteColumnConfiguration(stRootPath, owner, _columnConfiguration);
            }
            return null;
        }

        /// <summary>
        /// Exact, case-sensitive match of the read path against the sets, e.g. ".Width" always
        /// passes and ".Title.pstColumnTitle" passes only with complete preservation.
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
        /// <param name="stColumnRootPath">Root of the column's path configuration entries.</param>
        /// <param name="owner">The owner.</param>
        /// <param name="columnConfiguration">The column configuration data.</param>
        private void WriteColumnConfiguration(string stColumnRootPath, GenericVisualElem owner, VisualElem.Table.VisualEditActions.ColumnConfiguration columnConfiguration)
        {
            // This private method has the same signature as the base class's
            // WriteColumnConfiguration and is the one Execute calls here; unlike the base version
            // it filters each path through IsTransferrableSetting.
            ICollection paths = columnConfiguration.GetPaths();
            object objValue = null;
            string stPath = null;
            System.Text.StringBuilder sb = null;
            IVisualElemMember member = null;
            foreach (object key in paths)
            {
                if (key is string)
                {
                    stPath = (string)key;
                    if (IsTransferrableSetting(stPath))
                    {
                        objValue = columnConfiguration.GetValue(stPath);
                        sb = new System.Text.StringBuilder();
                        // The member path is the root node's complete path directly followed by
                        // the dotted setting path, e.g. root path P and ".Width" give P +
                        // ".Width".
                        sb.Append(stColumnRootPath).Append(stPath);
                        member = owner.GetVisualElemMember(sb.ToString(), true, objValue);
                        // A member that cannot be obtained is skipped without error.
                        if (member != null)
                        {
                            member.Value = objValue;
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            return string.Format("ColumnMergeAction: Write column {0}", _iTargetIndex);
        }
        #endregion

    }
}
