using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineManager
{
    /// <summary>
    /// Holds all monitoring expressions and caches the subset that is not suspended until the next
    /// reset.
    /// </summary>
    internal class WatchList
    {
        /// <summary>
        /// Array, which contains until a new Monitoring-Step all monitoring expressions,
        /// which are not suspended. Its reseted to NULL after adding / removing expressions.
        /// </summary>
        IMonitoringExpression[] _cachedArray = null;

        LList<IMonitoringExpression> _alWatches = new LList<IMonitoringExpression>();

        public void Add(IMonitoringExpression monexp)
        {
            // Add and Remove may only run between ResetCache and the next GetExpressions call.
            System.Diagnostics.Debug.Assert(_cachedArray == null, "Cannot add monitoring expression while updating watch list. Cache is not null!");
            _alWatches.Add(monexp);
        }
        public void Remove(IMonitoringExpression monexp)
        {
            System.Diagnostics.Debug.Assert(_cachedArray == null, "Cannot remove monitoring expression while updating watch list. Cache is not null!");
            _alWatches.Remove(monexp);
        }
        public void Clear()
        {
            _alWatches.Clear();
            _cachedArray = null;
        }
        public void ResetCache()
        {
            _cachedArray = null;
        }

        internal LList<IMonitoringExpression> AllExpressions
        {
            get { return _alWatches; }
        }

        /// <summary>
        /// Get all expressions, which monitoring is not suspendend and published cached expressions.
        /// If cache is not available, it is initialized through this method.
        /// </summary>
        public IMonitoringExpression[] GetExpressions()
        {
            // Suspension is read only when the cache is built. An expression suspended later stays
            // in the array until ResetCache.
            if (_cachedArray == null)
            {
                List<IMonitoringExpression> alWatches = new List<IMonitoringExpression>();
                foreach (IMonitoringExpression monexp in _alWatches)
                {
                    if (!monexp.MonitoringSuspended)
                        alWatches.Add(monexp);
                }
                _cachedArray = alWatches.ToArray();
            }
            return _cachedArray;
        }

        public int Length
        {
            // Counts suspended expressions too, so it can exceed GetExpressions().Length.
            get { return _alWatches.Count; }
        }
    }
}
