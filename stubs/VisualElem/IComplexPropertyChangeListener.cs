// Part of the stand-in for the platform: the interface IComplexPropertyChangeListener of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
using System;
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IComplexPropertyChangeListener
    {
        /// <summary>Reacts to the change of a property that other members depend on; true where the
        /// property view must be built again.</summary>
        bool PropertyChanged(IVisualElemMemberProvider visualElemMemberProvider, System.Guid guidOwningObject,
            PELTELOR.ElreVia.PropertyView.IPropertyViewNode propertyViewNode, ITypeNode typeNode, long lTypeNodeId,
            ITypeNodeTree typeNodeTree, ref object currentValue);
        void Replace( int nPositionOffset, int nLength, String stReplacement, IVisualElemMemberProvider visualElemMemberProvider, Guid guidOwningObject, ITypeNode typeNode, long lTypeNodeId, ITypeNodeTree typeNodeTree );
    }
}
