/*
 * Represents one row of a two-dimensional array under online monitoring, holding one online
 * variable per column keyed by column index. CreateInstance builds each variable name from a
 * column template by replacing its INDEX token with the row number and registers it with the
 * online manager. Resume, Suspend and Release then pass through to every variable in the row.
 */
namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.VisuFbAnalyzeTwoDimensionalArray
{
    using System.Collections.Generic;
    using System;


    using PELTELOR.ElreVia.VisualElem;
    using PELTELOR.ElreVia.VisuGenerated;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.LanguageModelUtilities;
    using PELTELOR.ElreVia.ConvertedIECCode;

    internal sealed class MonitoringRow
    {
        private int _iRowIndex;
        private Dictionary<int, IVisuOnlineVariable> _htOnlineVariables;
        private static ITokenBasedReplacer s_tokenBasedReplacer;

        private static readonly Guid TOKEN_BASED_REPLACER = new System.Guid("{5AD43649-7A58-4136-9D10-E30374E5B9C5}");

        static MonitoringRow()
        {
            // Created once when the type is first used and shared by all rows.
            s_tokenBasedReplacer = (ITokenBasedReplacer)ComponentManager.Singleton.CreateInstance(TOKEN_BASED_REPLACER);
        }
        /// <summary>
        /// Example: row 3, first column 2 and two templates give columns 2 and 3, each with the
        /// INDEX token replaced by "3". A null template array gives a row with no variables; column
        /// keys cannot repeat because they grow by one per template.
        /// </summary>
        internal static MonitoringRow CreateInstance(int iRowIndex, int iFirstColumnIndex, string[] stColumVariables, IVisuOnlineManager onlineManager, IVisualElementIEC owningElement, IGlobalContext globalContext)
        {
            MonitoringRow monitoringRow = new MonitoringRow();
            monitoringRow._iRowIndex = iRowIndex;
            monitoringRow._htOnlineVariables = new Dictionary<int,IVisuOnlineVariable>();

            if (stColumVariables != null)
            {
                string stRowIndex = Convert.ToString(iRowIndex);

                for (int i = 0; i < stColumVariables.Length; i++)
                {
                    int iColumnIndex = iFirstColumnIndex + i;
                    string stIECVariableName = s_tokenBasedReplacer.ReplaceTokenInString(stColumVariables[i], "INDEX", stRowIndex);
                    IVisuOnlineVariable onlineVariable = onlineManager.RegisterVariable(owningElement, stIECVariableName, globalContext);
                    monitoringRow._htOnlineVariables.Add(iColumnIndex, onlineVariable);
                }
            }
            return monitoringRow;
        }

        internal bool Resume(IGlobalContext globalContext)
        {
            bool bSuccess = true;
            // Every variable is tried even after a failure; the result is false if any of them
            // failed.
            foreach (IVisuOnlineVariable onlineVariable in _htOnlineVariables.Values)
            {
                if (!onlineVariable.Resume(globalContext))
                {
                    bSuccess = false;
                }
            }
            return bSuccess;
        }

        internal void Release(IGlobalContext globalContext)
        {
            foreach (IVisuOnlineVariable onlineVariable in _htOnlineVariables.Values)
            {
                onlineVariable.Release(globalContext);
            }
        }

        internal void Suspend(IGlobalContext globalContext)
        {
            foreach (IVisuOnlineVariable onlineVariable in _htOnlineVariables.Values)
            {
                onlineVariable.Suspend(globalContext);
            }
        }

        /// <summary>
        /// Returns null when the row has no variable for that column.
        /// </summary>
        internal IVisuOnlineVariable GetOnlineVariable(int iColumnIndex)
        {
            IVisuOnlineVariable onlineVariable = null;
            _htOnlineVariables.TryGetValue(iColumnIndex, out onlineVariable);
            return onlineVariable;
        }
    }
}
