using PELTELOR.ElreVia.CFCObject;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>The CFC item (element, connection, text) built for one graphical object.</summary>
    internal class CFCImplementationPart
    {
        internal CFCImplementationPart(ICFCItem cfcItem)
        {
            this.CFCItem = cfcItem;
        }

        internal readonly ICFCItem CFCItem;
    }
}
