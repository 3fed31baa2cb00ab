using PELTELOR.ElreVia.NWLObject;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// The box tree built for one FBD object, and the existing network it was joined to (null
    /// when it starts a network of its own).
    /// </summary>
    internal class FBDImplementationPart
    {
        internal FBDImplementationPart(IBoxTree boxTree, INetwork connectedToExistingNetwork)
        {
            this.BoxTree = boxTree;
            this.ConnectedToExistingNetwork = connectedToExistingNetwork;
        }

        internal readonly IBoxTree BoxTree;
        internal readonly INetwork ConnectedToExistingNetwork;
    }
}
