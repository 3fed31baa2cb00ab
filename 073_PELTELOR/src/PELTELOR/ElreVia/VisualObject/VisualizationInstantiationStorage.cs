/*
 * Persists explicit per-visualization instantiation settings for one visualization manager.
 * Entries are indexed twice: by a Key of library company, library title and object guid, and by a
 * numeric id from IdCalculationHelper. Both dictionaries are kept in step on every add, load and
 * removal. A separate VisualizationClientReferencesSet lists the clients that do not use default
 * behaviour. UpdateEntries prunes entries and client references the manager no longer offers, and
 * CalculateChecksum condenses the stored state into a CRC32 value that does not depend on
 * dictionary order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Compression.Checksums;

namespace PELTELOR.ElreVia.VisualObject
{
    [StorageVersion( "3.4.0.0" )]
    [TypeGuid( "{C09FE9CE-40ED-4120-834D-355161AEE99B}" )]
    public class VisualizationInstantiationStorage : GenericObject2, IVisualizationClientInstantiationStorage
    {
        /// <summary>
        /// Leaves _idHelper and _vmoParent null. CreateAndAddEntry needs _idHelper, and
        /// UpdateEntries needs _vmoParent, which can be set through ParentObject.
        /// </summary>
        public VisualizationInstantiationStorage()
        {
        }

        public VisualizationInstantiationStorage( long lIdsStart, long lIdsMask, IVisualManagerObject vmoParent )
        {
            _idHelper = new IdCalculationHelper( lIdsStart, lIdsMask );
            _vmoParent = vmoParent;
        }

        public IVisualManagerObject ParentObject
        {
            set
            {
                Debug.Assert( value != null );
                _vmoParent = value;
            }
        }


#region Persistence

        /// <summary>
        /// Identifies a visualization independently of library version: the display name is parsed
        /// and its version part discarded, so the same guid from another version of the same
        /// library gives an equal key. An empty or unparseable display name yields null company and
        /// title, and the key then rests on the guid alone. Strings compare with ==, which is
        /// ordinal and case-sensitive.
        /// </summary>
        class Key
        {
            public Key( IVisualObjectIdentification ident )
            {
                Debug.Assert( ident != null );

                TokenizeLibIdent( ident.LibraryDisplayName, out _libCompany, out _libTitle );
                _gdObject = ident.ObjectGuid;
            }

            public override int GetHashCode()
            {
                // A null company or title contributes 0, which matches Equals, where two null
                // strings compare equal.
                return ( ( _libCompany != null ) ? _libCompany.GetHashCode() : ( 0 ) ) ^ ( ( _libTitle != null ) ? _libTitle.GetHashCode() : ( 0 ) ) ^ _gdObject.GetHashCode();
            }

            public override bool Equals( object obj )
            {
                Key key = obj as Key;

                if( key == null )
                {
                    return false;
                }

                return key._gdObject == _gdObject && key._libCompany == _libCompany && key._libTitle == _libTitle;
            }


            private static void TokenizeLibIdent( string libIdent, out string company, out string title )
            {
                ILibraryLoader3 libLoader = Common.LibraryLoader as ILibraryLoader3;
                Debug.Assert( libLoader != null, "libLoader != null" );
                string displayVersion;
                if( string.IsNullOrEmpty( libIdent ) || libLoader.ParseDisplayName( libIdent, out title, out displayVersion, out company ) == false )
                {
                    company = null;
                    title = null;
                }
            }

            string _libTitle;
            string _libCompany;
            Guid _gdObject;
        }
#endregion

#region persisted members

        

        [StorageVersion( "3.4.0.0" )]
#pragma warning disable 612
        [DefaultSerialization( "Ids" )]
#pragma warning restore 612
        [DefaultDuplication( DuplicationMethod.Reference )]
        IdCalculationHelper _idHelper;

#pragma warning disable 612

        [StorageVersion( "3.4.0.0" )]
        [DefaultDuplication( DuplicationMethod.Reference )]
        [DefaultSerialization( "Data" )]
        VisualizationInstantiationExplicitEntry[] EntriesToSave
        {
            // Serialized in whatever order the dictionary enumerates; CalculateChecksum sorts by
            // id instead.
            get
            {
                VisualizationInstantiationExplicitEntry[] entries = new VisualizationInstantiationExplicitEntry[_entries.Count];
                _entries.Values.CopyTo( entries, 0 );
                return entries;
            }

            // Loading merges into the current dictionaries rather than replacing them. A null
            // array is ignored, and among entries with equal keys the first one wins while later
            // ones are dropped. An entry whose id is already used under a different key makes
            // _entriesById.Add throw.
            set
            {
                if( value != null )
                {
                    foreach( VisualizationInstantiationExplicitEntry entry in value )
                    {
                        Key key = new Key( entry.Visualization );
                        Debug.Assert( _entriesById.ContainsKey( entry.Id ) == false );
                        if( _entries.ContainsKey( key ) == false )
                        {
                            _entries.Add( key, entry );
                            _entriesById.Add( entry.Id, entry );
                        }
                    }
                }
            }
        }

        [StorageVersion( "3.4.0.0" )]
        [DefaultDuplication( DuplicationMethod.Reference )]
        [DefaultSerialization( "DefaultHandling" )]
        VisualizationClientReferencesSet _nondefaultHandling = new VisualizationClientReferencesSet();
#pragma warning restore 612

#endregion

        #region IVisualizationClientInstantiationStorage interface

        public bool TryGetEntry( IVisualObjectIdentification identification, out IVisualizationClientInstantiationExplicitEntry storedEntry )
        {
            if( identification == null )
            {
                throw new ArgumentNullException( "identification" );
            }

            VisualizationInstantiationExplicitEntry sttVisuEntry;
            // storedEntry is null when no entry matches.
            bool bResult = _entries.TryGetValue( new Key( identification ), out sttVisuEntry );
            storedEntry = sttVisuEntry;
            return bResult;
        }

        public IVisualizationClientInstantiationExplicitEntry CreateAndAddEntry( IVisualObjectIdentification identification )
        {
            if( identification == null )
            {
                throw new ArgumentNullException( "identification" );
            }

            // Keys ignore library version, so adding the same visualization from another version
            // of the same library also throws here.
            Key key = new Key( identification );
            if( _entries.ContainsKey( key ) )
            {
                throw new ArgumentException( "An entry with the given identification is already contained" );
            }

            // NextId is only called after the duplicate check, so a rejected call consumes no id.
            long lId = _idHelper.NextId();
            Debug.Assert( _entriesById.ContainsKey( lId ) == false );

            VisualizationInstantiationExplicitEntry sttNewEntry = new VisualizationInstantiationExplicitEntry( lId, identification );

            _entries.Add( key, sttNewEntry );
            _entriesById.Add( lId, sttNewEntry );

            return sttNewEntry;
        }

        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        public IVisualizationClientInstantiationExplicitEntry GetEntryById( long iId )
        {
            VisualizationInstantiationExplicitEntry val;
            _entriesById.TryGetValue( iId, out val );
            return val;
        }

        /// <summary>
        /// Ids come out in dictionary order, not sorted.
        /// </summary>
        public long[] GetEntryIds()
        {
            long[] arrIds = new long[_entriesById.Count];
            _entriesById.Keys.CopyTo( arrIds, 0 );
            return arrIds;
        }

        /// <summary>
        /// Recomputes current availability through VisualizationInstantiation for the parent
        /// manager. It then removes non-default client references that no longer exist, entries
        /// whose visualization is no longer offered, and, within surviving entries, clients no
        /// longer offered. Requires _vmoParent to be set.
        /// </summary>
        public void UpdateEntries()
        {
            VisualizationInstantiation instantiationInfo = new VisualizationInstantiation();
            instantiationInfo.Initialize( _vmoParent.MetaObject.ProjectHandle, _vmoParent.MetaObject.ObjectGuid );

            IVisualizationInstantiationAvailableObjects available = instantiationInfo.GetCurrentlyAvailableObjects();

            //clean references to non-existent visualization clients
            foreach( IVisualizationClientsReference existingReference in _nondefaultHandling.Clients )
            {
                // Iterating over the Clients copy is what lets this loop remove from
                // _nondefaultHandling while enumerating.
                if( available.CurrentlyAvailableClients.Contains( existingReference ) == false )
                {
                    _nondefaultHandling.Remove( existingReference );
                }
            }

            //collect all visu entries by library + object guid
            //we need that because there can two (or more) visus with the same id in the visu manager and in the libs
            {
                Dictionary<Key, object> dictRepos = new Dictionary<Key, object>();
                foreach( IVisualizationClientInstantiationAvailableEntry aventry in available.AvailableEntries )
                {
                    dictRepos[new Key( aventry.Visualization )] = null;
                }

                //clean visualization references against these visualizations 
                //-> visualizations which do no longer exist should be removed
                VisualizationInstantiationExplicitEntry[] explicitEntries = new VisualizationInstantiationExplicitEntry[_entries.Count];
                // Entries are copied to an array first because the loop removes from _entries.
                _entries.Values.CopyTo( explicitEntries, 0 );
                foreach( VisualizationInstantiationExplicitEntry storedEntry in explicitEntries )
                {
                    Key key = new Key( storedEntry.Visualization );
                    if( dictRepos.ContainsKey( key ) == false )
                    {
                        // Both dictionaries are updated together, so GetEntryById and GetEntryIds
                        // never return a removed entry.
                        _entries.Remove( key );
                        _entriesById.Remove( storedEntry.Id );
                    }
                    else
                    {
                        //clean nonexistent clients
                        VisualizationInstantiationClientBehaviour behaviour = storedEntry.GetClientsBehaviour();
                        foreach( IVisualizationClientsReference ivcr in behaviour.ContainedClients )
                        {
                            if( available.CurrentlyAvailableClients.Contains( ivcr ) == false )
                            {
                                behaviour.RemoveClient( ivcr );
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// A client counts as using default behaviour unless it was explicitly added to
        /// _nondefaultHandling. A null client makes the set throw ArgumentNullException.
        /// </summary>
        public bool UseDefaultBehaviourForClient( IVisualizationClientsReference client )
        {
            //not contained -> default
            return _nondefaultHandling.Contains( client ) == false;
        }

        /// <summary>
        /// Passing true removes the client from the non-default set and passing false adds it; both
        /// directions are idempotent.
        /// </summary>
        public void SetUseDefaultBehaviourForClient( IVisualizationClientsReference client, bool bUseDefault )
        {
            if( bUseDefault )
            {
                _nondefaultHandling.Remove( client );
            }
            else
            {
                _nondefaultHandling.Add( client );
            }
        }

        #endregion

        /// <summary>
        /// Sorting by id makes the result independent of dictionary order: with ids 7 and 3, the
        /// bytes for 3 are fed first. Each entry contributes its id bytes followed by its behaviour
        /// checksum bytes. The non-default client references follow, in the order returned by
        /// InstantiationUtils.GetSortedClientsList. BitConverter uses the machine's byte order.
        /// </summary>
        internal long CalculateChecksum()
        {
            //sorting by id
            List<KeyValuePair<long, VisualizationInstantiationExplicitEntry>> lst =
                new List<KeyValuePair<long, VisualizationInstantiationExplicitEntry>>();
            foreach( KeyValuePair<long, VisualizationInstantiationExplicitEntry> kvp in _entriesById )
            {
                lst.Add( kvp );
            }

            lst.Sort( (kvpLeft, kvpRight) => kvpLeft.Key.CompareTo( kvpRight.Key ) );


            //calculate id checksums within clients behaviours
            {
                Crc32 crc = new Crc32();
                foreach( KeyValuePair<long, VisualizationInstantiationExplicitEntry> kvp in lst )
                {
                    //update checksum with data of current entry
                    long lEntry = kvp.Key;
                    byte[] barrEntry = BitConverter.GetBytes( lEntry );
                    crc.Update( barrEntry );

                    var bhv = kvp.Value.GetClientsBehaviour();
                    barrEntry = BitConverter.GetBytes( bhv.CalculateChecksum() );
                    crc.Update( barrEntry );

                }

                {
                    var lstSortedClientReferences = InstantiationUtils.GetSortedClientsList( _nondefaultHandling.Clients );
                    foreach( var entry in lstSortedClientReferences )
                    {
                        byte[] arrEntry = BitConverter.GetBytes( entry.CalculateChecksum() );
                        crc.Update( arrEntry );
                    }

                    return crc.Value;
                }


            }

        }

        private IVisualManagerObject _vmoParent;
        private Dictionary<Key, VisualizationInstantiationExplicitEntry> _entries = new Dictionary<Key, VisualizationInstantiationExplicitEntry>();
        private Dictionary<long, VisualizationInstantiationExplicitEntry> _entriesById = new Dictionary<long, VisualizationInstantiationExplicitEntry>();
    }
}
