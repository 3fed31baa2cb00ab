/*
 * Keeps online monitoring for the window of rows currently of interest in a two-dimensional array,
 * creating one MonitoringRow per row from the array description's column templates.
 * SetCurrentRange compares the stored bounds with the new ones, releasing rows that leave the
 * window and creating rows that enter it. Resume, Suspend and Release apply to all rows held, and
 * an active flag records whether monitoring is running so that rows added later are resumed
 * straight away.
 */
namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.VisuFbAnalyzeTwoDimensionalArray
{
    using System;
    using System.Collections.Generic;


    using PELTELOR.ElreVia.VisualElem;
    using PELTELOR.ElreVia.VisuGenerated;
    using PELTELOR.ElreVia.ConvertedIECCode;

    internal sealed class MonitoringTable
    {
        #region con-,destructors
        internal MonitoringTable(IArrayVariableDescription arrayVariableDescription, IVisuOnlineManager onlineManager, IVisualElementIEC owningElement)
        {
            _arrayVariableDescription = arrayVariableDescription;
            _onlineManager = onlineManager;
            _owningElement = owningElement;
        }
        #endregion
        #region variables
        private IArrayVariableDescription _arrayVariableDescription;
        private IVisuOnlineManager _onlineManager;
        private IVisualElementIEC _owningElement;

        private bool _bMonitoringActive = false;
        /// <summary>
        /// The start values form an empty range, so the first SetCurrentRange call removes nothing
        /// and creates every requested row.
        /// </summary>
        private int _iMonitoringYIndexFrom = Int32.MaxValue;
        private int _iMonitoringYIndexTo = Int32.MinValue;

        private Dictionary<int, MonitoringRow> _htMonitoringRows = new Dictionary<int, MonitoringRow>();
        #endregion

        #region properties

        internal int MonitoringYIndexFrom
        {
            get { return _iMonitoringYIndexFrom; }
            set { _iMonitoringYIndexFrom = value; }
        }

        internal int MonitoringYIndexTo
        {
            get { return _iMonitoringYIndexTo; }
            set { _iMonitoringYIndexTo = value; }
        }

        #endregion

        #region methods
        /// <summary>
        /// Example: stored bounds 0 to 4 and new bounds 3 to 7 release rows 0, 1 and 2, create rows
        /// 5, 6 and 7, and keep 3 and 4 untouched. The stored bounds are read here but not written,
        /// so MonitoringYIndexFrom and MonitoringYIndexTo have to be set to the new bounds before
        /// the next call; creating a row that is already held makes Dictionary.Add throw.
        /// </summary>
        internal void SetCurrentRange(int iMonitoringYIndexFrom, int iMonitoringYIndexTo, IGlobalContext globalContext)
        {
            Dictionary<int, object> htMonitoringRowsToAdd = new Dictionary<int, object>();
            Dictionary<int, object> htMonitoringRowsToRemove = new Dictionary<int, object>();
            Dictionary<int, object> htMonitoringRowsCached = new Dictionary<int, object>();

            for (int i = _iMonitoringYIndexFrom; i <= _iMonitoringYIndexTo; i++)
            {
                htMonitoringRowsCached.Add(i, null);
            }

            for (int i = iMonitoringYIndexFrom; i <= iMonitoringYIndexTo; i++)
            {
                if (!htMonitoringRowsCached.ContainsKey(i))
                {
                    htMonitoringRowsToAdd.Add(i, null);
                }
            }

            Dictionary<int, object> htMonitoringRowsExpected = new Dictionary<int, object>();

            for (int i = iMonitoringYIndexFrom; i <= iMonitoringYIndexTo; i++)
            {
                htMonitoringRowsExpected.Add(i, null);
            }

            for (int i = _iMonitoringYIndexFrom; i <= _iMonitoringYIndexTo; i++)
            {
                if (!htMonitoringRowsExpected.ContainsKey(i))
                {
                    htMonitoringRowsToRemove.Add(i, null);
                }
            }

            // Rows are released before new ones are created; a row in the old range that was never
            // created is skipped.
            foreach (int iRow in htMonitoringRowsToRemove.Keys)
            {
                MonitoringRow monitoringRow = null;
                if (_htMonitoringRows.TryGetValue(iRow, out monitoringRow))
                {
                    monitoringRow.Release(globalContext);
                    _htMonitoringRows.Remove(iRow);
                }
            }

            foreach (int iRow in htMonitoringRowsToAdd.Keys)
            {
                MonitoringRow monitoringRow = MonitoringRow.CreateInstance(iRow, _arrayVariableDescription.FirstColumnIndex, _arrayVariableDescription.ColumnNames, _onlineManager, _owningElement, globalContext);
                // New rows start suspended unless monitoring is active; their Resume result is not
                // checked here.
                if (_bMonitoringActive)
                {
                    monitoringRow.Resume(globalContext);
                }
                _htMonitoringRows.Add(iRow, monitoringRow);
            }
        }

        internal bool Resume(IGlobalContext globalContext)
        {
            bool bSuccess = true;
            // An active table returns true without touching its rows. The flag becomes true only
            // if every row resumed, so after a partial failure the next call tries all rows again.
            if (!_bMonitoringActive)
            {
                foreach (MonitoringRow monitoringRow in _htMonitoringRows.Values)
                {
                    if (!monitoringRow.Resume(globalContext))
                    {
                        bSuccess = false;
                    }
                }
                _bMonitoringActive = bSuccess;
            }
            return bSuccess;
        }

        /// <summary>
        /// The rows stay in the table after release; only the active flag is cleared.
        /// </summary>
        internal void Release(IGlobalContext globalContext)
        {
            foreach (MonitoringRow monitoringRow in _htMonitoringRows.Values)
            {
                monitoringRow.Release(globalContext);
            }
            _bMonitoringActive = false;
        }

        internal void Suspend(IGlobalContext globalContext)
        {
            if (_bMonitoringActive)
            {
                foreach (MonitoringRow monitoringRow in _htMonitoringRows.Values)
                {
                    monitoringRow.Suspend(globalContext);
                }
            }
            _bMonitoringActive = false;
        }

        /// <summary>
        /// Returns null when the row is outside the current window or has no variable for that
        /// column.
        /// </summary>
        internal IVisuOnlineVariable GetOnlineVariable(int iRowIndex, int iColumnIndex)
        {
            IVisuOnlineVariable onlineVariable = null;
            MonitoringRow monitoringRow = null;
            _htMonitoringRows.TryGetValue(iRowIndex, out monitoringRow);
            if (monitoringRow != null)
            {
                onlineVariable = monitoringRow.GetOnlineVariable(iColumnIndex);
            }

            return onlineVariable;
        }
        #endregion
    }
}
