/*
 * Keeps watchpoints on data elements together with the change handler attached to each, so they
 * can be released together. CreateWatchpoint builds an online reference, attaches and records the
 * handler, and calls it at once when the value is already valid. RemoveWatchpoints detaches every
 * recorded handler, releases every reference and empties the map. GetValue reads a typed value and
 * falls back to the default.
 */
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditor.Util
{
    class WatchpointManager
    {
        #region Fields
        private Dictionary<IOnlineVarRef, OnlineVarRefEventHandler> onlineRefs = new Dictionary<IOnlineVarRef, OnlineVarRefEventHandler>();
        #endregion

        #region public Properties
        public Dictionary<IOnlineVarRef, OnlineVarRefEventHandler> OnlineRefs
        {
            get { return onlineRefs; }
        }
        #endregion

        #region internal/private methods
        /// <summary>
        /// MODULE STATE
        /// Create watchpoint for module state
        /// </summary>
        /// <param name="param">Parameter used for an watch point.</param>
        internal IOnlineVarRef CreateWatchpoint(IDataElement param, OnlineVarRefEventHandler changeHandler)
        {
            IOnlineVarRef varRef = CreateOnlineRef(param);
            if (varRef != null)
            {
                varRef.Changed += changeHandler;
                // The exact delegate is recorded so RemoveWatchpoints can detach it later.
                onlineRefs[varRef] = changeHandler;
                if (varRef.State == VarRefState.Ok)
                {
                    // The immediate call gives the caller the current value without waiting for
                    // the first change.
                    changeHandler(varRef);
                }
            }
            return varRef;
        }

        internal void RemoveWatchpoints()
        {
            foreach (IOnlineVarRef varRef in onlineRefs.Keys)
            {
                varRef.Changed -= onlineRefs[varRef];
                varRef.Release();
            }
            onlineRefs.Clear();
        }

        internal T GetValue<T>(IOnlineVarRef varRef)
        {
            // The runtime type must match T exactly: a boxed int is not returned for
            // GetValue<ushort>, which then yields 0.
            if (varRef.State == VarRefState.Ok && varRef.Value != null && varRef.Value.GetType() == typeof(T))
            {
                return (T)varRef.Value;
            }
            return default(T);
        }

        internal IOnlineVarRef CreateOnlineRef(IDataElement param) 
        {
            if (param != null)
            {
                IDataElement2 param2 = param as IDataElement2;
                // Null comes back when the element is not an IDataElement2 or cannot be watched,
                // and CreateWatchpoint then registers nothing.
                if (param2 != null && param2.CanWatch) return param2.CreateWatch();
            }
            return null;
        }
        #endregion
    }
}
