/*
 * Keeps a serialized list of registered element type names, stored under "Types" and exposed as a
 * string array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElemRepository {
    [TypeGuid("{FF4D519B-6FEA-455B-98A9-68CB3A4AD3D0}")]
    [StorageVersion("3.3.0.0")]
    internal class RegisteredElementsIndex : GenericObject2 {

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Types")]
        private ArrayList _alRegisteredTypes = new ArrayList();

        public RegisteredElementsIndex() {
        }

        public string[] RegisteredTypeNames {
            get {
                // Returns a copy, so editing the returned array does not change the stored list.
                string[] asRegisteredTypes = new string[_alRegisteredTypes.Count];
                _alRegisteredTypes.CopyTo(asRegisteredTypes);
                return asRegisteredTypes;
            }
            set {
                // Null is rejected before the list is cleared, so a failed set keeps the old
                // names; a successful set replaces the whole content.
                if (value == null)
                    throw new ArgumentNullException("RegisteredTypeNames");
                _alRegisteredTypes.Clear();
                _alRegisteredTypes.AddRange(value);
            }
        }
    }
}
