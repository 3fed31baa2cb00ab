using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.NWLObject;

namespace PELTELOR.ElreVia.PLCopenXML.Ladder.Import
{
    /// <summary>
    /// Keeps track of the LD objects that the network building has consumed, for one LD body
    /// being imported into an implementation object.
    /// </summary>
    internal class ImportVisitor
    {
        private readonly INWLImplementationObject _implObj;
        private readonly LD _ld;
        private readonly HashSet<ulong> _processed = new HashSet<ulong>();

        internal ImportVisitor(INWLImplementationObject implObj, LD ld)
        {
            if (implObj == null)
            {
                throw new ArgumentNullException("implObj");
            }
            if (ld == null)
            {
                throw new ArgumentNullException("ld");
            }
            _implObj = implObj;
            _ld = ld;
        }

        internal INWLImplementationObject ImplObj
        {
            get { return _implObj; }
        }

        internal LD LD
        {
            get { return _ld; }
        }

        internal void MarkProcessed(GraphicalObjectBase gob)
        {
            _processed.Add(gob.LocalId);
        }

        internal bool IsProcessed(GraphicalObjectBase gob)
        {
            return _processed.Contains(gob.LocalId);
        }

        /// <summary>
        /// The objects that belong in networks (all but rails, comments, labels and vendor
        /// elements) and are not built yet, in the order given.
        /// </summary>
        internal List<GraphicalObjectBase> GetUnProcessedElements(IEnumerable<GraphicalObjectBase> objects)
        {
            List<GraphicalObjectBase> list = new List<GraphicalObjectBase>();
            foreach (GraphicalObjectBase gob in objects)
            {
                if (gob is LeftPowerRail || gob is RightPowerRail || gob is Comment || gob is Label || gob is VendorElement)
                {
                    continue;
                }
                if (!_processed.Contains(gob.LocalId))
                {
                    list.Add(gob);
                }
            }
            return list;
        }
    }
}
