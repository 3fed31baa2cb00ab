using System.Collections.Generic;
using PELTELOR.ElreVia.NWLObject;

namespace PELTELOR.ElreVia.PLCopenXML.Ladder.Import
{
    /// <summary>
    /// Orders the imported networks as the file does: the exporter starts every network with its
    /// comment object, so a network's place is the number of comment objects before the first
    /// object that it is built from.
    /// </summary>
    internal class NetworkSorter
    {
        private readonly Dictionary<INetwork, GraphicalObjectBase> _startObjects = new Dictionary<INetwork, GraphicalObjectBase>();

        internal void SetStartObject(INetwork network, GraphicalObjectBase gob)
        {
            _startObjects[network] = gob;
        }

        internal GraphicalObjectBase GetStartObject(INetwork network)
        {
            GraphicalObjectBase gob;
            _startObjects.TryGetValue(network, out gob);
            return gob;
        }

        /// <summary>The index in the file's order of the network started by the object; -1 without comments before it.</summary>
        internal int GetFileIndex(IList<GraphicalObjectBase> objects, GraphicalObjectBase gob)
        {
            int nIndex = -1;
            foreach (GraphicalObjectBase other in objects)
            {
                if (other == gob)
                {
                    break;
                }
                if (other is Comment)
                {
                    nIndex++;
                }
            }
            return nIndex;
        }
    }
}
