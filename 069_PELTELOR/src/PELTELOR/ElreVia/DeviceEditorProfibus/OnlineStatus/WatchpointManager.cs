/*
 * Keeps track of online watch references for parameter data elements, each with its change
 * handler. CreateWatchpoint makes a watch through IDataElement2, subscribes the handler and
 * records the pair. RemoveWatchpoints can later unsubscribe and release every watch at once.
 * GetValue and GetArray read typed values and fall back to defaults when a reference is not valid.
 */
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.OnlineStatus
{
    class WatchpointManager
    {
        /// <summary>
        /// The stored handler is the same delegate that was attached to Changed, so it can be
        /// detached exactly.
        /// </summary>
        readonly Dictionary<IOnlineVarRef, OnlineVarRefEventHandler> onlineRefs = new Dictionary<IOnlineVarRef, OnlineVarRefEventHandler>();
        public Dictionary<IOnlineVarRef, OnlineVarRefEventHandler> OnlineRefs
        {
            get
            {
                return this.onlineRefs;
            }
        }

        /// <summary>
        /// Returns null, and records nothing, when the element is null, is not an IDataElement2 or
        /// cannot be watched. If the watch is already Valid, the handler runs at once, so the
        /// caller sees the current value without waiting for a change. Creating a watch again for
        /// the same reference replaces its stored handler.
        /// </summary>
        internal IOnlineVarRef CreateWatchpoint(IDataElement param, OnlineVarRefEventHandler changeHandler)
        {
            IOnlineVarRef onlineRef = CreateOnlineRef(param);
            if (onlineRef != null)
            {
                onlineRef.Changed += changeHandler;
                onlineRefs[onlineRef] = changeHandler;
                if (onlineRef.State == VarRefState.Valid)
                {
                    changeHandler(onlineRef);
                }
            }
            return onlineRef;
        }

        /// <summary>
        /// Each handler is detached before its reference is released. The dictionary is cleared
        /// after the loop because it cannot be changed while it is being enumerated.
        /// </summary>
        internal void RemoveWatchpoints()
        {
            foreach (IOnlineVarRef onlineRef in onlineRefs.Keys)
            {
                onlineRef.Changed -= onlineRefs[onlineRef];
                onlineRef.Release();
            }
            onlineRefs.Clear();
        }

        /// <summary>
        /// Needs an exact runtime type match. For example, a boxed int read as long returns 0
        /// rather than being converted, and derived types are rejected too.
        /// </summary>
        internal T GetValue<T>(IOnlineVarRef varRef)
        {
            if (varRef.State == VarRefState.Valid && varRef.Value != null && varRef.Value.GetType() == typeof(T))
            {
                return (T)varRef.Value;
            }
            return default(T);
        }

        /// <summary>
        /// A Valid value that is an object[] has each element cast to T, and a mismatched element
        /// throws InvalidCastException. Any other case returns an empty array.
        /// </summary>
        public T[] GetArray<T>(IOnlineVarRef varRef)
        {
            int size = 0;
            if (varRef.State == VarRefState.Valid)
            {
                object[] inputs = varRef.Value as object[];
                if (inputs != null)
                {
                    size = inputs.Length;
                    return Array.ConvertAll(inputs, o => (T)o);
                }
            }
            return new T[size];
        }


        internal IOnlineVarRef CreateOnlineRef(IDataElement param)
        {
            if (param != null)
            {
                IDataElement2 module = param as IDataElement2;
                if (module != null && module.CanWatch)
                {
                    return module.CreateWatch();
                }
            }
            return null;
        }
    }
}
