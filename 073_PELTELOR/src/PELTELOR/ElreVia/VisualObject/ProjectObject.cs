/*
 * Provides two lookup helpers for identifying objects across projects. ProjectObjectKey is an
 * immutable pair of project handle and object guid with value equality, used as a dictionary key
 * wherever the same guid may appear in several projects. LibraryIdProjectHandleTable takes a
 * snapshot of the engine's open projects at construction and maps library ids to project handles
 * and back, with the primary project stored under the empty string.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.VisualObject
{
    class ProjectObjectKey
    {
        public ProjectObjectKey( int nProjectHandle, Guid gd )
        {
            _nProjectHandle = nProjectHandle;
            _gd = gd;
        }

        public int ProjectHandle
        {
            get { return _nProjectHandle; }
        }

        public Guid ObjectGuid
        {
            get { return _gd; }
        }

        /// <summary>
        /// Combines both parts with XOR. Equal keys give equal hashes, which is all Dictionary
        /// needs, because Equals compares both fields.
        /// </summary>
        public override int GetHashCode()
        {
            return _nProjectHandle.GetHashCode() ^ _gd.GetHashCode();
        }

        public override bool Equals( object obj )
        {
            ProjectObjectKey objKey = obj as ProjectObjectKey;
            if( objKey == null )
            {
                return false;
            }
            return objKey._gd == _gd && objKey._nProjectHandle == _nProjectHandle;
        }

        private int _nProjectHandle;
        private Guid _gd;
    }

    class LibraryIdProjectHandleTable
    {
        public LibraryIdProjectHandleTable()
        {
            // Only library projects and the primary project are recorded; every other project is
            // ignored. Ids compare case-insensitively, so if two library projects share an id in
            // any casing, the later one overwrites the earlier in the id-to-handle map.
            foreach( PELTELOR.ElreVia.Core.IProject project in PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.Projects )
            {
                if( project.Library )
                {
                    _dictProjectId2Handle[project.Id] = project.Handle;
                    _dictProjectHandle2Id[project.Handle] = project.Id;
                }
                else if( project.Primary )
                {
                    _dictProjectId2Handle[string.Empty] = project.Handle;
                    _dictProjectHandle2Id[project.Handle] = string.Empty;
                }
            }
        }

        public bool TryGetHandle( string stLibId, out int hProject )
        {
            return _dictProjectId2Handle.TryGetValue( stLibId, out hProject );
        }

        public bool TryGetId( int hProject, out string stLibId )
        {
            return _dictProjectHandle2Id.TryGetValue( hProject, out stLibId );
        }

        private Dictionary<string, int> _dictProjectId2Handle = new Dictionary<string, int>( StringComparer.OrdinalIgnoreCase );
        private Dictionary<int, string> _dictProjectHandle2Id = new Dictionary<int, string>();
    }
}
