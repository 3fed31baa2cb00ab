/*
 * Queues watch-list edits and flow-state changes for a monitoring session, then applies them in
 * one step. AddMonitoringExpression and RemoveMonitoringExpression record add or remove actions.
 * SuspendFlowExpression and ResumeFlowExpression only note that an expression's state changed.
 * UpdateWatchList replays the queued actions against the WatchList and marks newly added
 * expressions as forced when the ForceList holds an item for their address. Clear unregisters
 * watched and queued variable references from a Monitoring instance and empties the lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineManager
{
    internal class MonitoringHelper
    {
        #region private members
        /// <summary>
        /// WatchList with monitoring expressions
        /// </summary>
        private WatchList _watchList = new WatchList();
        /// <summary>
        /// Pending watchlist changes
        /// </summary>
        private LList<MonitoringExpressionAction> _watchChanges = new LList<MonitoringExpressionAction>();
        /// <summary>
        /// Special (not for custom) monitoring expression changes (e.g. changed enable state of flow controls)
        /// </summary>
        private LList<IMonitoringExpression> _stateChangedList = new LList<IMonitoringExpression>();
        /// <summary>
        /// List of forced variables.
        /// </summary>
        private ForceList _forceList = new ForceList();
        /// <summary>
        /// Last state change depending on monitoring request
        /// </summary>
        private IAsyncResult _asyncResult = null;
        /// <summary>
        /// Last state change
        /// </summary>
        private DateTime _timeStamp = DateTime.Now;

        #endregion

        #region MonitoringExpressionAction
        /// <summary>
        /// Pairs an expression with whether it is to be added (true) or removed (false), so adds
        /// and removes keep their call order in a single queue.
        /// </summary>
        class MonitoringExpressionAction
        {
            private IMonitoringExpression _monexp;
            private bool _bAdd;
            public MonitoringExpressionAction(IMonitoringExpression monexp, bool bAdd)
            {
                _monexp = monexp;
                _bAdd = bAdd;
            }
            public IMonitoringExpression MonitoringExpression
            {
                get { return _monexp; }
            }
            public bool AddExpression
            {
                get { return _bAdd; }
            }
        }
        #endregion

        #region Helper
        public void AddMonitoringExpression(IMonitoringExpression monexp)
        {
            _watchChanges.Add(new MonitoringExpressionAction(monexp, true));
        }

        public void RemoveMonitoringExpression(IMonitoringExpression monexp)
        {
            _watchChanges.Add(new MonitoringExpressionAction(monexp, false));
        }

        /// <summary>
        /// Suspend and resume record the same entry. The list only makes UpdateWatchList report a
        /// change; it does not say in which direction.
        /// </summary>
        public void SuspendFlowExpression(IMonitoringExpression monexp)
        {
            _stateChangedList.Add(monexp);
        }

        public void ResumeFlowExpression(IMonitoringExpression monexp)
        {
            _stateChangedList.Add(monexp);
        }

        public void Clear(Monitoring monitor)
        {
            // GetExpressions yields only expressions whose monitoring is not suspended, and it may
            // rebuild the cache. A failure to remove one reference is ignored so the remaining
            // ones are still removed.
            foreach (IMonitoringExpression monexp in _watchList.GetExpressions())
            {
                try
                {
                    monitor.RemoveVarRef(monexp.VarRef);
                }
                catch { }
            }
            // Queued actions are unregistered too, whether they were adds or removals.
            foreach (MonitoringExpressionAction monact in _watchChanges)
            {
                try
                {
                    monitor.RemoveVarRef(monact.MonitoringExpression.VarRef);
                }
                catch
                {
                }
            }
            _watchChanges.Clear();
            _watchList.Clear();
            _forceList.Reset();
        }

        /// <summary>
        /// Updates the watchlist.
        /// </summary>
        public bool UpdateWatchList()
        {
            int applied = 0;
            try
            {
                // The cache is dropped on every call, even when nothing is pending, so the next
                // GetExpressions rebuilds it. It must also be null before WatchList.Add and
                // Remove, which assert on it.
                _watchList.ResetCache();

                // Returns false when neither queue holds anything; a pending state change alone is
                // enough to return true.
                if (_watchChanges.Count == 0 && _stateChangedList.Count == 0)
                    return false;

                foreach (MonitoringExpressionAction monact in _watchChanges)
                {
                    if (monact.AddExpression)
                    {
                        IMonitoringExpression monexp = monact.MonitoringExpression;
                        _watchList.Add(monexp);
                        // Expressions whose address is already in the force list are flagged as
                        // forced when added; removals leave the force list untouched.
                        ForceItem item = _forceList.GetForceItem(monexp.VarRef.AddressInfo);
                        if (item != null)
                        {
                            monexp.Forced = true;
                        }
                    }
                    else
                    {
                        _watchList.Remove(monact.MonitoringExpression);
                    }
                    applied++;
                }
                // The queues are cleared only after all actions have been applied. On an exception
                // the actions already applied are dropped, the rest remain, and false is returned.
                _watchChanges.Clear();
                _stateChangedList.Clear();
                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
                // Example: if three actions are queued and the third fails, applied is 2, so the
                // first two are removed and only the third stays queued. The state-change list is
                // kept.
                _watchChanges.RemoveRange(0, applied);
            }
            return false;
        }
        #endregion

        internal WatchList WatchList
        {
            get { return _watchList; }
        }

        internal ForceList ForceList
        {
            get { return _forceList; }
        }

        internal IAsyncResult AsyncResult
        {
            get { return _asyncResult; }
            set { _asyncResult = value; }
        }

        internal DateTime TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }
    }
}
