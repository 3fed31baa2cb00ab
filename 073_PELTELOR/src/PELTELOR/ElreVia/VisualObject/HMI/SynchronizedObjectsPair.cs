/*
 * Read-only pair of Guids linking a source object to the HMI object it is synchronized with; the
 * destination Guid is exposed as HMIObject.
 */
using System;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    class SynchronizedObjectsPair
    {
        Guid _sourceObj;
        Guid _destObj;

        public SynchronizedObjectsPair(System.Guid sourceObj, System.Guid destObj)
        {
            _sourceObj = sourceObj;
            _destObj = destObj;
        }

        public Guid SourceObject
        {
            get { return _sourceObj; }
        }

        public Guid HMIObject
        {
            get { return _destObj; }
        }
    }
}
