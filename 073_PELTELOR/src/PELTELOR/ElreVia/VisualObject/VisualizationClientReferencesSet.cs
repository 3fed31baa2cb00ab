/*
 * Persisted set of visualization client references, kept as dictionary keys with null values so
 * membership tests are hashed. Add is idempotent, Remove of an absent client does nothing, and all
 * three reject null. The compatibility section makes the archive write the "Data" collection in
 * the legacy form when legacy output is forced or the target version is older than 3.5.1.0.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;


namespace PELTELOR.ElreVia.VisualObject
{
    [StorageVersion("3.4.0.0")]
    [TypeGuid( "{F348A7F0-9602-490e-8C1B-295C0602E7A6}" )]
    public class VisualizationClientReferencesSet : GenericObject2
    {

        #region Compatibility code


        public override GenericCollectionSerializationMode? GetGenericCollectionSerializationMode( string valueName, IArchiveVersionInfo info, bool forceLegacy, IArchiveReporter reporter )
        {
            if (IsCompatibilitySerializationMember(valueName) && (forceLegacy || IsCompatibilitySerializationVersion(info)))
            {
                return GenericCollectionSerializationMode.ForceCompatibility;
            }
            return base.GetGenericCollectionSerializationMode(valueName, info, forceLegacy, reporter);
        }

        private bool IsCompatibilitySerializationMember (string valueName)
        {
            return valueName == "Data";
        }

        private bool IsCompatibilitySerializationVersion(IArchiveVersionInfo info)
        {
            return info != null && (Version)info.GetTargetVersion (this) < new Version (3, 5, 1, 0);
        }

        #endregion


        public bool Contains( IVisualizationClientsReference client )
        {
            if( client == null )
            {
                throw new ArgumentNullException( "client" );
            }

            return _dict.ContainsKey( client );
        }

        public void Add( IVisualizationClientsReference client )
        {
            if( client == null )
            {
                throw new ArgumentNullException( "client" );
            }

            // Assigning through the indexer instead of calling Add means a client already in the
            // set is overwritten rather than throwing.
            _dict[client] = null;
        }

        public void Remove( IVisualizationClientsReference client )
        {
            if( client == null )
            {
                throw new ArgumentNullException( "client" );
            }

            _dict.Remove( client );
        }


#pragma warning disable 612
        [StorageVersion("3.4.0.0")]
        [DefaultDuplication( DuplicationMethod.Reference )]
        [DefaultSerialization( "Data" )]
#pragma warning restore 612 
        Dictionary<IVisualizationClientsReference, object> _dict = new Dictionary<IVisualizationClientsReference, object>();

        /// <summary>
        /// Returns a fresh array copy, so callers may Add or Remove on this set while iterating the
        /// result, as the storage's cleanup loop does.
        /// </summary>
        internal IVisualizationClientsReference[] Clients
        {
            get
            {
                IVisualizationClientsReference[] retVal = new IVisualizationClientsReference[_dict.Count];
                _dict.Keys.CopyTo( retVal, 0 );
                return retVal;
            }
        }
    }
}
