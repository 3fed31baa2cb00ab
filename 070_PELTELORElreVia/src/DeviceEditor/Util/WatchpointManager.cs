using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;

using System;
using System.Collections.Generic;
using System.Linq;

namespace PELTELOR.ElreVia.DeviceEditor.Util
{ 
    /// <summary>
    /// class repsonsible for online variable handling
    /// </summary>
    class WatchpointManager
    {
        #region StatusManagerMethods

        //stores all Onlline VarRefs and their changing Events
        Dictionary<IOnlineVarRef, OnlineVarRefEventHandler> onlineRefs = new Dictionary<IOnlineVarRef, OnlineVarRefEventHandler>();

        /// <summary>
        /// creates onlinr Watchpoint from a passed IParameter
        /// and attaches the passed changed handler to it
        /// </summary>
        internal void CreateWatchpoint(IParameter param, OnlineVarRefEventHandler changedHandler)
        {
            // Only parameters that are IDataElement2 and report CanWatch get a watch. For any
            // other parameter nothing is registered.
            IOnlineVarRef onlineRef = CreateOnlineRef(param);
            if (onlineRef != null)
            {
                onlineRef.Changed += changedHandler;
                onlineRefs[onlineRef] = changedHandler;
                if (onlineRef.State == VarRefState.Good)
                {
                    // The handler is called at once when the value is already good, so the caller
                    // does not wait for the first change.
                    changedHandler(onlineRef);
                }
            }
        }
        /// <summary>
        /// Removes all watchpoints.
        /// </summary>
        internal void RemoveWatchpoints()
        {
            foreach (IOnlineVarRef onlineRef in onlineRefs.Keys)
            {
                // The handler stored for this reference is removed before Release. The dictionary
                // is cleared after the loop, because changing it during foreach would throw.
                onlineRef.Changed -= onlineRefs[onlineRef];
                onlineRef.Release();
            }
            onlineRefs.Clear();
        }

        /// <summary>
        /// If varRef exists and its state is correct, its value is returned.
        /// Else null.
        /// Type of the value may be class or value type.
        /// </summary>
        internal T GetValue<T>(IOnlineVarRef varRef)
        {
            // The runtime type must match T exactly. A boxed int read as long returns default(T).
            if (varRef != null && varRef.State == VarRefState.Good && varRef.Value != null && varRef.Value.GetType() == typeof(T))
                return (T)varRef.Value;
            return default(T);
        }

        #endregion

        #region PrivateMethods

        private IOnlineVarRef CreateOnlineRef(IParameter param)
        {
            if (param != null)
            {
                IDataElement2 de = param as IDataElement2;
                if (de != null && de.CanWatch)
                    return de.CreateWatch();
            }
            return null;
        }

        #endregion

    }
}
