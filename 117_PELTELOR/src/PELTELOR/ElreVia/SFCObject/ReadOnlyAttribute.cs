/*
 * Makes an attribute object read-only once it has been cloned or deserialized: both hooks set a
 * shared flag after the base hook runs, and any setter that calls CheckReadOnly then throws
 * InvalidOperationException.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.SFCObject
{
    /// <summary>
    /// Implements a read only attribute used in the sfc implemetation section.
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{C409A458-A77A-4dc3-9AAB-A593A46A60A0}")]
    public abstract class ReadOnlyAttribute : GenericObject2
    {
        /// <summary>
        /// AbstractAttribute's Factory setter also sets this flag whenever a non-empty factory is
        /// assigned.
        /// </summary>
        protected bool _bReadOnlyInst = false;

        public override void AfterClone()
        {
            base.AfterClone();

            _bReadOnlyInst = true;
        }

        public override void AfterDeserialize()
        {
            base.AfterDeserialize();

            _bReadOnlyInst = true;
        }

        protected void CheckReadOnly()
        {
            if (_bReadOnlyInst)
                throw new InvalidOperationException("Object is read only!");
        }
    }
}
