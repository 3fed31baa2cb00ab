/*
 * Pairs a display name with a GUID as a persistable object. Attributes on the two fields tell the
 * framework to serialize them under fixed keys and copy them deeply on duplication. The trace
 * editor fills both fields from the assistant's "name|guid" choice. ToString returns the name,
 * which is what the editor shows as the cell text.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// Used for additional exchange data of trace pin
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{289D3E01-52C3-479d-B6DD-583809FA4592}")]
    public class NameGuidObject : GenericObject2, INameGuidObject
    {
        /// <summary>
        /// Stored under the key ObjectName.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Deep)]
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("ObjectName")]
        private string _stName;

        /// <summary>
        /// Stored under the key ObjectGuid.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Deep)]
        [DefaultSerialization("ObjectGuid")]
        [StorageVersion("3.3.0.0")]
        private Guid _guid;

        /// <summary>
        /// Starts with an empty name and Guid.Empty.
        /// </summary>
        public NameGuidObject()
        {
            _stName = "";
            _guid = Guid.Empty;
        }

        public NameGuidObject(string stName, Guid guid)
        {
            _stName = stName;
            _guid = guid;
        }

        public string Name
        {
            get
            {
                return _stName;
            }
            set
            {
                _stName = value;
            }
        }

        public Guid Guid
        {
            get
            {
                return _guid;
            }
            set
            {
                _guid = value;
            }
        }

        /// <summary>
        /// Returns the name as given, so an object built with a null name yields null here.
        /// </summary>
        public override String ToString()
        {
            return _stName;
        }
    }
}
