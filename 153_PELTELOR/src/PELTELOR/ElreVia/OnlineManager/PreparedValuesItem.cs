/*
 * Keeps the watched variables prepared for one application, mapping each variable reference to the
 * online watch the online manager creates for it. Add creates a watch only for a reference not yet
 * present and stores it only when creation returns a watch, so duplicates are ignored. Remove and
 * ClearVariables only drop entries from the map and do nothing else with the watches.
 * PreparedVarReferences exposes the live key collection of the map.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.OnlineManager
{
    internal class PreparedValuesItem
    {
        private LDictionary<IVarRef, IOnlineVarRef> _ldictVarRefToOnlineVariable = new LDictionary<IVarRef, IOnlineVarRef>();
        private Guid _appGuid = Guid.Empty;

        internal PreparedValuesItem( Guid appGuid )
        {
            _appGuid = appGuid;
        }

        internal Guid ApplicationGuid
        {
            get 
            { 
                return _appGuid;
            }
        }

        internal int ItemCount
        {
            get 
            { 
                return _ldictVarRefToOnlineVariable.Count;
            }
        }
        internal ICollection PreparedVarReferences
        {
            get
            {
                return _ldictVarRefToOnlineVariable.Keys;
            }
        }

        internal void Add( PELTELOR.ElreVia.Core.LanguageModel.IVarRef varRef )
        {
            if( !_ldictVarRefToOnlineVariable.ContainsKey( varRef ) )
            {
                IOnlineVarRef olvar = null;
                // CreateWatch may return null; such a reference is simply not stored, so a later
                // Add tries again.
                olvar = SystemInstances.OnlineMgr.CreateWatch( varRef );
                
                if( olvar != null)
                {
                    _ldictVarRefToOnlineVariable.Add( varRef, olvar );
                }
            }
        }

        internal void Remove( PELTELOR.ElreVia.Core.LanguageModel.IVarRef varRef )
        {
            if( _ldictVarRefToOnlineVariable.ContainsKey( varRef ) )
            {
                _ldictVarRefToOnlineVariable.Remove( varRef );
            }
        }

        internal void ClearVariables()
        {
            _ldictVarRefToOnlineVariable.Clear();
        }
    }
}
