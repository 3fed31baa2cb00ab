/*
 * Appends a child to a dynamic array node from a property view button. The factory creates a
 * single InsertDynamicArrayNodeButtonRendererEditor and hands that same instance out as both
 * renderer and editor for every guid. Execute resolves the owner node through Caller and adds one
 * child to the dynamic array node, which must be the owner's first child. It then reports the new
 * last child to an optional IVisualElemDelegate2 and refreshes the tree.
 */
using PELTELOR.ElreVia.PropertyView;
using System;
using System.Drawing;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.VisualElem.RendererEditor.Object;

namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// The factory creating the proxy responsible to render and edit the
    /// composed button for dynamic array nodes.
    /// </summary>
    internal sealed class InsertDynamicArrayNodeButtonRendererEditorFactory : IPropertyViewRendererFactory, IPropertyViewEditorFactory
    {
        private InsertDynamicArrayNodeButtonRendererEditor _rendererEditor;


        internal InsertDynamicArrayNodeButtonRendererEditorFactory(GenericVisualElem caller)
        {
            _rendererEditor = new InsertDynamicArrayNodeButtonRendererEditor(caller);
        }

        #region IPropertyViewRendererFactory Members

        /// <summary>
        /// The guid is ignored; every call returns the one shared instance.
        /// </summary>
        public IPropertyViewRenderer CreatePropertyViewRenderer(Guid guid)
        {
            return _rendererEditor;
        }

        #endregion


        #region IPropertyViewEditorFactory Members

        public IPropertyViewEditor CreatePropertyViewEditor(Guid guid)
        {
            return _rendererEditor;
        }

        #endregion
    }

    /// <summary>
    /// Part of a composed button that appends a new child to a dynamic array node.
    /// </summary>
    internal sealed class InsertDynamicArrayNodeButtonRendererEditor : AbstractDynamicArrayNodeButtonRendererEditor
    {
        private static Icon _iconCreateNew = Engine.ResourceManager.GetIcon(typeof(InsertDynamicArrayNodeButtonRendererEditor), "PELTELOR.ElreVia.VisualElem.Resources.CreateNewDynamicArrayNode.ico");

        internal InsertDynamicArrayNodeButtonRendererEditor(GenericVisualElem caller)
            : base(caller)
        {
        }

        protected override string GetButtonTitleKey()
        {
            return "InsertDynamicArrayNode_Title";
        }

        protected override Icon GetIcon()
        {
            return _iconCreateNew;
        }

        protected override void Execute()
        {
			ITypeNode typeNode = TypeNode;
			if (typeNode != null)
			{
				// Looks up the member by the selected node's path; when its value is a type node,
				// that node becomes the owner.
				IVisualElemMember member = Caller.GetVisualElemMember(typeNode.CompletePath, true, null);
				if ((member != null) && (member.Value != null) && (member.Value is ITypeNode))
				{
					typeNode = member.Value as ITypeNode;
				}
				// The owner needs at least two children, and the first must be the dynamic array
				// node.
				if (1 < typeNode.ChildCount)
				{
					ITypeNode firstNode = typeNode.GetChild(0);
					if (firstNode is IDynamicArrayNode)
					{
						IDynamicArrayNode dynamicArrayNode = firstNode as IDynamicArrayNode;
						dynamicArrayNode.AddChildren(1);

						// Only delegates that implement IVisualElemDelegate2 are told about the
						// insert.
						IVisualElemDelegate2 delegate2 = Caller.ElemDelegate as IVisualElemDelegate2;
						if (delegate2 != null)
						{
							int iChildCount = firstNode.ChildCount;
							// AddChildren(1) appends, so the new child is the last one: with three
							// children after the call, the child at index 2 is passed on.
							typeNode = firstNode.GetChild(iChildCount - 1);
							delegate2.DynamicArrayChildInserted(Caller, dynamicArrayNode, typeNode);
						}

						UpdatePropertyTree();
					}
				}
			}
        }
    }
}
