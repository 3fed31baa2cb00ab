/*
 * Records which objects, identified by project handle and object Guid together, have already been
 * checked, so callers can ask before checking again. The dictionary serves as a set: its values
 * are always null and only the keys matter.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisuGenerated.Visualisation {
    public class VisualizationErrorCheckManager {

        private Dictionary<ObjectEntry, Object> _dictCheckedObjects = new Dictionary<ObjectEntry, Object>();

        public bool WasAlreadyChecked(Int32 iProjectHandle, Guid gdObject) {
            return _dictCheckedObjects.ContainsKey(new ObjectEntry(iProjectHandle, gdObject));
        }

        public void Add(Int32 iProjectHandle, Guid gdObject) {
            // Uses the indexer rather than Add, so recording the same pair twice does not throw.
            _dictCheckedObjects[new ObjectEntry(iProjectHandle, gdObject)] = null;
        }

        private class ObjectEntry {
            private Int32 _iProjectHandle;
            private Guid _gdObject;

            public ObjectEntry(Int32 iProjectHandle, Guid gdObject) {
                _iProjectHandle = iProjectHandle;
                _gdObject = gdObject;
            }

            public Int32 ProjectHandle {
                get { return _iProjectHandle; }
            }
            public Guid ObjectGuid {
                get { return _gdObject; }
            }

            public override bool Equals(object obj) {
                ObjectEntry compareEntry = obj as ObjectEntry;
                if (compareEntry == null)
                    return false;
                // Both parts must match, so the same Guid in another project counts as a different
                // object.
                return compareEntry._gdObject == _gdObject && compareEntry._iProjectHandle == _iProjectHandle;
            }

            public override int GetHashCode() {
                // Combines both hashes with XOR, so entries that are equal also hash equally, as
                // Equals requires.
                return _gdObject.GetHashCode() ^ _iProjectHandle.GetHashCode();
            }
        }

    }
}
