/*
 * Handles a changed property of a table type node. When the new value is a bool, it passes that
 * value, the node and the member value found for the node's root to
 * TreeBuilder.SetTemplateVisible, then reports true. Any other value leaves the tree untouched and
 * reports false. Replace ignores every text replacement.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualElem.Table.ComplexPropertyChangeListener
{
    [TypeGuid("{A509E76F-1070-4059-9409-F92636A540D9}")]
    internal sealed class UseTemplateComplexPropertyChangeListener : IComplexPropertyChangeListener
    {
        /// <summary>
        /// implements <see cref="IComplexPropertyChangeListener"/>
        /// </summary>
        public bool PropertyChanged(IVisualElemMemberProvider visualElemMemberProvider, Guid guidOwningObject, IPropertyViewNode propertyViewNode, ITypeNode typeNode, long lTypeNodeId, ITypeNodeTree typeNodeTree, ref Object currentValue)
        {
            bool bIsDefault = false;

            // The lookup key is the CRCIdNumber of the root returned by Utilities.FindRoot, not
            // the CRCIdNumber of typeNode itself.
            IVisualElemMember member = visualElemMemberProvider.GetVisualElemMember(Utilities.FindRoot(typeNode).CRCIdNumber, String.Empty, false, null);
            Object treeGuid = member.Value;

            // A null or non-bool value is not applied, and the method then returns false.
            if (null != currentValue && currentValue is bool)
            {
                TreeBuilder.Instance.SetTemplateVisible(typeNode, (ITypeNode) treeGuid, (bool) currentValue);
                bIsDefault = true;
            }
            return bIsDefault;
        }

        /// <summary>
        /// implements <see cref="IComplexPropertyChangeListener"/>
        /// </summary>
        public void Replace(int nPositionOffset, int nLength, string stReplacement, IVisualElemMemberProvider visualElemMemberProvider, Guid guidOwningObject, ITypeNode typeNode, long lTypeNodeId, ITypeNodeTree typeNodeTree)
        {
        }
    }
}
