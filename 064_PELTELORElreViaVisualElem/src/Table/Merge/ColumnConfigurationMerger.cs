/*
 * Works out which per-column table settings can survive a change of the variable a table refers
 * to, and turns them into actions that carry those settings over.
 * DeterminePreservableColumnConfiguration pairs previous and new column indices. It pairs by
 * overlapping index ranges when both variables have a base type, and by equal column name and type
 * when neither has one. It then reads each previous column's settings, and its template subelement
 * where a template is selected, into ColumnMergeAction and ColumnTemplateMergeAction objects.
 * ChangeSubelementKeys re-keys the owner's template subelements from source to target column keys,
 * MergeColumnConfiguration runs the actions against the owner, and ClearColumnConfiguration
 * removes the configuration of the first columns. The actions hold the configurations read during
 * determination, and MergeColumnConfiguration writes those rather than rereading the owner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualElem.Table.Merge
{
    /// <summary>
    /// Utility class to determine, which configuration elements might
    /// be preserved after changes of reference to a variable.
    /// </summary>
    internal sealed class ColumnConfigurationMerger
    {
        #region Fields
        /// <summary>
        /// Single shared instance, created on the first read of Instance; the class has no other
        /// field, so every method works only on its arguments.
        /// </summary>
        private static ColumnConfigurationMerger _instance;
        #endregion

        #region Construction
        private ColumnConfigurationMerger()
        {
        }

        /// <summary>
        /// Singleton instance of this class.
        /// </summary>
        internal static ColumnConfigurationMerger Instance
        {
            get 
            {
                if (_instance == null)
                {
                    _instance = new ColumnConfigurationMerger();
                }
                return _instance;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Get the subelement key of the template of a column.
        /// </summary>
        /// <param name="iColumnIndex">Zero-based column index.</param>
        /// <returns>The template key.</returns>
        internal static string GetTemplateKey(int iColumnIndex)
        {
            // Builds the subelement key of a column's template, e.g. index 2 gives
            // "Columns.Column.[2].Template"; MoveSubelements later splits keys of this form at the
            // brackets to read the index back.
            StringBuilder sb = new StringBuilder();
            sb.Append("Columns.Column.[").Append(iColumnIndex).Append("].Template");
            return sb.ToString();
        }

        /// <summary>
        /// Create an array of actions that must be executed to conserve eligible
        /// column configuration data after a change in the variable reference.
        /// </summary>
        /// <param name="owner">The owner of the column configuration.</param>
        /// <param name="prev">Information about previous variable.</param>
        /// <param name="curr">Information about new variable.</param>
        /// <returns>Array of actions or null.</returns>
        internal VisualElem.Table.VisualEditActions.IColumnAction[] DeterminePreservableColumnConfiguration(GenericVisualElem owner, DataVariableInformation prev, DataVariableInformation curr)
        {
            // Stays null when no column pair can be preserved, which ChangeSubelementKeys and
            // MergeColumnConfiguration both treat as nothing to do.
            VisualElem.Table.VisualEditActions.IColumnAction[] retVal = null;
            // The mappings are null when nothing matches and hold at least one entry otherwise, so
            // a non-null result of this method is never empty.
            ColumnMapping[] aMappings = DetermineDeterminePreservableColumns(prev, curr);
            if (aMappings != null)
            {
                int iMappingCount = aMappings.Length;
                List<VisualElem.Table.VisualEditActions.IColumnAction> lstActions = new List<VisualElem.Table.VisualEditActions.IColumnAction>();
                VisualElem.Table.VisualEditActions.ColumnConfiguration columnConfiguration = null;
                VisualElem.Table.VisualEditActions.ColumnReadAction colReadAction = null;
                ColumnTemplateReadAction templateReadAction = null;
                string stSubElementKey = null;
                GenericVisualElem subElement = null;
                // For each mapping the previous column's settings are read from the owner as they
                // stand when this method runs, and the actions keep what was read.
                for (int iMappingNo = 0; iMappingNo < iMappingCount; iMappingNo++)
                {
                    colReadAction = new VisualElem.Table.VisualEditActions.ColumnReadAction(aMappings[iMappingNo].PrevColIndex);
                    columnConfiguration = colReadAction.Execute(owner, null, null);
                    // The column action is added before any template action for the same mapping,
                    // so MergeColumnConfiguration writes a column's settings before its template.
                    lstActions.Add(new ColumnMergeAction(aMappings[iMappingNo].NewColIndex, columnConfiguration, aMappings[iMappingNo].CompletePreserve));
                    // The template is only looked at when the read configuration reports it
                    // selected, and then only if the owner has a subelement under the previous
                    // column's template key.
                    if (columnConfiguration.IsTemplateSelected())
                    {
                        stSubElementKey=GetTemplateKey(aMappings[iMappingNo].PrevColIndex);
                        subElement = owner.GetSubelement(stSubElementKey);
                        if (subElement != null)
                        {
                            templateReadAction = new ColumnTemplateReadAction(aMappings[iMappingNo].PrevColIndex);
                            // The subelement's parent path is set to its own key plus a dot only
                            // for the duration of the read and reset to an empty string right
                            // after it, so the subelement is not left with this path.
                            subElement.SetParentPath(stSubElementKey + ".");
                            columnConfiguration = templateReadAction.Execute(subElement, null, null);
                            subElement.SetParentPath(string.Empty);
                            // The template action keeps the previous index as source and the new
                            // index as target; the target key, e.g. "Columns.Column.[0].Template"
                            // for new index 0, is where ColumnTemplateMergeAction later looks the
                            // template up.
                            stSubElementKey=GetTemplateKey(aMappings[iMappingNo].NewColIndex);
                            lstActions.Add(new ColumnTemplateMergeAction(aMappings[iMappingNo].PrevColIndex, aMappings[iMappingNo].NewColIndex, columnConfiguration, stSubElementKey, aMappings[iMappingNo].CompletePreserve));
                        }
                    }
                }
                retVal = new VisualElem.Table.VisualEditActions.IColumnAction[lstActions.Count];
                lstActions.CopyTo(retVal);
            }
            return retVal;
        }

        /// <summary>
        /// Moves each template subelement named by a ColumnTemplateMergeAction from its
        /// source-column key to its target-column key in the owner's subelement table; other action
        /// types are ignored, and a null or empty array does nothing. Run it before
        /// MergeColumnConfiguration, since the template actions look the template up under the
        /// target key.
        /// </summary>
        internal void ChangeSubelementKeys(GenericVisualElem owner, VisualElem.Table.VisualEditActions.IColumnAction[] actions)
        {
            if (actions != null && actions.Length>0)
            {
                List<ColumnMapping> lstMapping = new List<ColumnMapping>();

                // First determine the templates to move.
                ColumnTemplateMergeAction actionTpl = null;
                for (int iActionNo=0;iActionNo<actions.Length;iActionNo++)
                {
                    if (actions[iActionNo] is ColumnTemplateMergeAction)
                    {
                        actionTpl = (ColumnTemplateMergeAction)actions[iActionNo];
                        // Only the two indices are needed for the move; the preserve flag given
                        // here is not read.
                        lstMapping.Add(new ColumnMapping(actionTpl.SourceIndex, actionTpl.TargetIndex, false));
                    }
                }

                // Now execute the moves.
                if (lstMapping.Count>0)
                {
                    string[] aPrevKeys = new string[lstMapping.Count];
                    string[] aNewKeys = new string[lstMapping.Count];
                    for (int iIndex=0;iIndex<lstMapping.Count;iIndex++)
                    {
                        aPrevKeys[iIndex] = GetTemplateKey(lstMapping[iIndex].PrevColIndex);
                        aNewKeys[iIndex] = GetTemplateKey(lstMapping[iIndex].NewColIndex);
                    }
                    // Passing int.MinValue for both column indices skips the step of
                    // MoveSubelements that keeps unmoved entries, so afterwards the table holds
                    // only the moved templates and every other subelement is removed.
                    MoveSubelements(owner.GetSubElementsHashtable(), int.MinValue, int.MinValue, aPrevKeys, aNewKeys);
                }
            }
        }

        /// <summary>
        /// Merge the configuration elements that should be preserved into the
        /// configuration.
        /// </summary>
        /// <param name="owner">The base visual element.</param>
        /// <param name="actions">The configuration actions.</param>
        /// <param name="newSubelements">Hashtable with new subelements.</param>
        internal void MergeColumnConfiguration(GenericVisualElem owner, VisualElem.Table.VisualEditActions.IColumnAction[] actions, System.Collections.Hashtable newSubelements)
        {
            // Runs the actions in array order, passing null as configuration because each merge
            // action writes the configuration it captured when it was built.
            if (actions != null && actions.Length>0)
            {
                for (int iIndex=0;iIndex<actions.Length;iIndex++)
                {
                    actions[iIndex].Execute(owner, null, newSubelements);
                }
            }
        }
        /// <summary>
        /// Removes the stored configuration of columns 0 to iColCount - 1, one ColumnClearAction
        /// per column; a count of zero or less removes nothing.
        /// </summary>
        internal void ClearColumnConfiguration(GenericVisualElem owner, int iColCount)
        {
            ColumnClearAction action = null;
            for (int iColIndex = 0; iColIndex < iColCount; iColIndex++)
            {
                action = new ColumnClearAction(iColIndex);
                action.Execute(owner, null, null);
            }
        }
        /// <summary>
        /// Rebuilds htSubElements in place. Entries under prevKeys are re-added under the matching
        /// newKeys with their InstanceName renamed. When both column indices are given, entries
        /// whose bracketed index lies outside the closed range between them are also kept under
        /// their old keys. Every other entry is removed, and if either key array is null nothing
        /// changes. The same Hashtable object is refilled rather than replaced, so its holder sees
        /// the result.
        /// </summary>
        internal void MoveSubelements(System.Collections.Hashtable htSubElements, int iSourceColIndex, int iTargetColIndex, object[] prevKeys, object[] newKeys)
        {
            if (prevKeys != null && newKeys != null)
            {
                // New entries are collected in a separate table first, because htSubElements must
                // not change while its keys are enumerated below.
                System.Collections.Hashtable htTemp = new System.Collections.Hashtable();
                // Keys are paired by position; surplus entries of the longer array are ignored.
                int iArrayCount = Math.Min(prevKeys.Length, newKeys.Length);
                object objSubelement = null;
                GenericVisualElem subElem = null;

                // Add moved elements with new keys.
                for (int iArrayNo=0;iArrayNo<iArrayCount;iArrayNo++)
                {
                    // A previous key that is absent, or whose value is not a GenericVisualElem, is
                    // skipped and so ends up removed.
                    if (htSubElements.ContainsKey(prevKeys[iArrayNo]))
                    {
                        objSubelement = htSubElements[prevKeys[iArrayNo]];
                        if (objSubelement is GenericVisualElem)
                        {
                            subElem = (GenericVisualElem)objSubelement;
                            subElem.InstanceName = newKeys[iArrayNo].ToString();
                            // Hashtable.Add throws ArgumentException if two previous keys map to
                            // the same new key.
                            htTemp.Add(newKeys[iArrayNo], subElem);
                        }
                    }
                }

                // The range is used only when both indices are real column indices; with
                // int.MinValue passed, the block below is skipped.
                int iMinIndex = Math.Min(iSourceColIndex, iTargetColIndex);
                int iMaxIndex = Math.Max(iSourceColIndex, iTargetColIndex);

                // Add other elements.
                if (iSourceColIndex != int.MinValue && iTargetColIndex != int.MinValue)
                {
                    string stInstanceName = null;
                    string[] aInstanceParts = null;
                    int iIndex = 0;
                    foreach (object key in htSubElements.Keys)
                    {
                        if (key is string)
                        {
                            stInstanceName = (string)key;
                            aInstanceParts = stInstanceName.Split(new char[] { '[', ']' });
                            // Splitting "Columns.Column.[3].Template" at '[' and ']' gives
                            // "Columns.Column.", "3" and ".Template", so part 1 is the column
                            // index; a key without brackets gives one part and is dropped.
                            if (aInstanceParts.Length > 2)
                            {
                                try
                                {
                                    iIndex = int.Parse(aInstanceParts[1]);
                                    // Example: with columns 1 and 4, entries with index 0 or 5 are
                                    // kept and indices 1 to 4 are dropped unless re-added as moved
                                    // keys. If a kept key was already added as a moved key, Add
                                    // throws, the catch skips it, and the moved entry wins.
                                    if (iIndex < iMinIndex || iIndex > iMaxIndex)
                                    {
                                        htTemp.Add(stInstanceName, htSubElements[stInstanceName]);
                                    }
                                }
                                catch
                                {
                                    // Elements with indexes that can not be parsed are not kept.
                                }
                            }
                        }
                    }
                }
                // The original table is emptied and refilled from htTemp, so any key not copied
                // into htTemp is gone afterwards.
                htSubElements.Clear();
                foreach (object key in htTemp.Keys)
                {
                    htSubElements.Add(key, htTemp[key]);
                }
            }
        }


        /// <summary>
        /// Determine the corrsponding indexes for the headerless tables.
        /// </summary>
        /// <param name="prev">The previous data variable descriptor.</param>
        /// <param name="curr">The current data variable descriptor.</param>
        /// <returns>Preservable column mappings.</returns>
        private ColumnMapping[] DetermineDeterminePreservableColumns(DataVariableInformation prev, DataVariableInformation curr)
        {
            ColumnMapping[] retVal = null;
            // Both variables must agree on having a base type; if only one has it, null is
            // returned and no column settings are preserved.
            if (prev.HasBaseType && curr.HasBaseType)
            {
                retVal = DetermineDeterminePreservableColumnsBase(prev,curr);
            }
            else if (!prev.HasBaseType && !curr.HasBaseType)
            {
                retVal = DetermineDeterminePreservableColumnsUserDef(prev,curr);
            }
            return retVal;
        }

        private ColumnMapping[] DetermineDeterminePreservableColumnsBase(DataVariableInformation prev, DataVariableInformation curr)
        {
            ColumnMapping[] retVal = null;
            // Pairs the columns whose absolute indices overlap. Example: previous first index 1
            // with 5 columns covers 1..5 and new first index 3 with 4 columns covers 3..6. The
            // common range is 3..5, which gives the zero-based pairs (2,0), (3,1) and (4,2).
            int iFirstCommonIndex = Math.Max(prev.FirstColumnIndex,curr.FirstColumnIndex);
            // A variable's last absolute index is its first index plus its count minus one; a
            // count of zero or no overlap makes first greater than last, and the result is null.
            int iLastCommonIndex = Math.Min(prev.FirstColumnIndex-1+prev.ColumnCount,curr.FirstColumnIndex+curr.ColumnCount-1);
            int iPrevIndex = 0;
            int iNewIndex = 0;
            bool bEqualDataType = false;
            if (iFirstCommonIndex <= iLastCommonIndex)
            {
                int iCommonCount = iLastCommonIndex-iFirstCommonIndex+1;
                retVal = new ColumnMapping[iCommonCount];
                iPrevIndex = iFirstCommonIndex - prev.FirstColumnIndex;
                iNewIndex = iFirstCommonIndex - curr.FirstColumnIndex;
                // True only when both variables start at the same first index, since only then the
                // zero-based offsets match for every pair; in the example above it is false, so
                // only the basic settings are carried over.
                bEqualDataType = iPrevIndex == iNewIndex;
                for (int iIndex=0;iIndex<iCommonCount;iIndex++)
                {
                    retVal[iIndex] = new ColumnMapping(iPrevIndex, iNewIndex, bEqualDataType);
                    iPrevIndex++;
                    iNewIndex++;
                }
            }
            return retVal;
        }
        private ColumnMapping[] DetermineDeterminePreservableColumnsUserDef(DataVariableInformation prev, DataVariableInformation curr)
        {
            ColumnMapping[] retVal = null;
            // Pairs columns by equal name and keeps a pair only if the TypeClass at the previous
            // position equals the one at the new position. Each kept pair allows complete
            // preservation. A column that changed position still maps, with differing indices;
            // names found in only one variable, or with a changed type, are dropped.
            Dictionary<string, int> htPreviousColumns = CreateColumnDictionary(prev);
            Dictionary<string, int> htNewColumns = CreateColumnDictionary(curr);
            List<ColumnMapping> lstMappings = new List<ColumnMapping>();
            int iPrevIndex = 0;
            int iNewIndex = 0;
            TypeClass[] aPrevTypes = prev.ColumnTypes;
            TypeClass[] aNewTypes = curr.ColumnTypes;
            foreach (string key in htNewColumns.Keys)
            {
                if (htPreviousColumns.ContainsKey(key))
                {
                    iNewIndex = htNewColumns[key];
                    iPrevIndex = htPreviousColumns[key];
                    // ColumnTypes is indexed by the same zero-based positions as ColumnNames.
                    if (aPrevTypes[iPrevIndex].Equals(aNewTypes[iNewIndex]))
                    {
                        lstMappings.Add(new ColumnMapping(iPrevIndex, iNewIndex, true));
                    }
                }
            }
            if (lstMappings.Count > 0)
            {
                retVal = new ColumnMapping[lstMappings.Count];
                lstMappings.CopyTo(retVal);
            }
            return retVal;
        }

        /// <summary>
        /// Create a dictionary with the column names of the data variable as the keys
        /// and the zero-based column index as the stored values.
        /// </summary>
        /// <param name="dataVarInfo">The data variable.</param>
        /// <returns>Column dictionary.</returns>
        private Dictionary<string, int> CreateColumnDictionary(DataVariableInformation dataVarInfo)
        {
            // Dictionary.Add throws ArgumentException if two columns share a name; a null or empty
            // name array gives an empty dictionary, so the name match then finds nothing.
            Dictionary<string, int> htColumnIndexes = new Dictionary<string, int>();

            string[] aColumnNames = dataVarInfo.ColumnNames;
            if (aColumnNames != null && aColumnNames.Length > 0)
            {
                for (int iColIndex = 0; iColIndex < aColumnNames.Length; iColIndex++)
                {
                    htColumnIndexes.Add(aColumnNames[iColIndex], iColIndex);
                }
            }
            return htColumnIndexes;
        }
        #endregion

        #region Inner of ColumnConfigurationMerger
        /// <summary>
        /// Maps a column index of a previous variable to a column index of a
        /// new variable. A column index is a zero-based index, so it ranges from 0 to
        /// n-1, where n is the size of the Columns array.
        /// </summary>
        private class ColumnMapping
        {
            #region Fields
            private int _iPrevColIndex;
            private int _iNewColIndex;
            private bool _bCompletePreserve;
            #endregion

            #region Construction
            /// <summary>
            /// Create a new column mapping.
            /// </summary>
            /// <param name="iPrevColIndex">Previous column index.</param>
            /// <param name="iNewColIndex">New column index.</param>
            /// <param name="bCompletePreserve">Whether the configuration ca be copied completely or only partially.</param>
            internal ColumnMapping(int iPrevColIndex, int iNewColIndex, bool bCompletePreserve)
            {
                _iPrevColIndex = iPrevColIndex;
                _iNewColIndex = iNewColIndex;
                _bCompletePreserve = bCompletePreserve;
            }
            #endregion

            #region Properties
            /// <summary>
            /// Zero-based column index of previous variable.
            /// </summary>
            internal int PrevColIndex
            {
                get 
                {
                    return _iPrevColIndex;
                }
            }

            /// <summary>
            /// Zero-based column index of new variable.
            /// </summary>
            internal int NewColIndex
            {
                get 
                { 
                    return _iNewColIndex;
                }
            }

            /// <summary>
            /// True when the merge actions may also copy the paths in their COMPLETE_SETTINGS sets;
            /// false limits them to BASIC_SETTINGS.
            /// </summary>
            internal bool CompletePreserve
            {
                get
                {
                    return _bCompletePreserve;
                }
            }
            #endregion
        }
        #endregion
    }
}
