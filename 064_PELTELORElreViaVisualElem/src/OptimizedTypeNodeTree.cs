using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// Klasse fuer generischen Element-Typbaum mit optimiertem Zugriff fuer den Manager:
    /// Die (nicht konfigurierbare!) Baumstruktur liegt bingaer im InstalledElem als statischer
    /// Parameter.
    /// </summary>
    public class OptimizedTypeNodeTree : GenericObject2, ITypeNodeTree
    {
        /// <summary>
        /// initializes the class
        /// </summary>
        private OptimizedTypeNodeTree (TypeNodeTree tnt)
        {
            // Both factories check that the tree is a TypeNodeTree before calling this, and null
            // fails that check, so they never reach this throw.
            if (tnt == null)
                throw new ArgumentNullException("tnt");
            this.m_typeNodeTree = tnt;
        }
        
        /// <summary>
        /// Get the element type tree
        /// </summary>
        /// <param name="stTypeName">type name of the element</param>
        public static OptimizedTypeNodeTree TreeForElement(string stTypeName)
        {
            IVisualElementIdentification visElemId = 
                Common.VisualElementRepository.FindInstalledElement(stTypeName);
            // Returns null both when no installed element has this type name and when its tree is
            // not a TypeNodeTree; callers must check for null.
            if (visElemId == null)
                return null;
            ITypeNodeTree tnt = visElemId.GenericElementTree;
            if (tnt == null || !(tnt is TypeNodeTree))
                return null;
            return new OptimizedTypeNodeTree((TypeNodeTree)tnt);
		}


        /// <summary>
        /// Get the element type tree
        /// </summary>
        /// <param name="stInputName">name of the input</param>
        public static OptimizedTypeNodeTree TreeForInput(string stInputName)
        {
            IVisualElementInputInformation visElemInput = Common.VisualElementRepository.FindInstalledInput(stInputName);
            // Same null rules as TreeForElement, but looked up among the installed inputs.
            if (visElemInput == null)
                return null;
            ITypeNodeTree tnt = visElemInput.GenericInputTree;
            if (tnt == null || !(tnt is TypeNodeTree))
                return null;
            return new OptimizedTypeNodeTree((TypeNodeTree)tnt);
        }
        
        #region ITypeNodeTree Members
        /// <summary>
        /// get the name of the tree
        /// </summary>
        public string Name
		{
			get
			{
				if (this.m_typeNodeTree != null)
					return this.m_typeNodeTree.Name;
				return string.Empty;
			}
		}
        
        
        /// <summary>
        /// Array of type nodes
        /// </summary>
        public ITypeNode[] TypeNodes
		{
			get
			{
				if (this.m_typeNodeTree != null)
					return this.m_typeNodeTree.TypeNodes;
				return null;
			}
		}
        
        /// <summary>
        /// Numbers the nodes in pre-order: a node takes the current id, then its subtree is
        /// numbered in child order. Example: a root with children A (one child) and B gives root 1,
        /// A 2, A's child 3, B 4.
        /// </summary>
        private void AssureUniqueNodeIds(ITypeNode typeNode, ref int iNextID)
        {
            TypeNode node = (TypeNode) typeNode;
            // The Int16 cast is unchecked by default, so ids wrap to negative values beyond 32767
            // nodes. Every node must be a TypeNode, or the cast throws.
            node.IdNumber = (Int16) iNextID++;
            for(int iChildIndex = 0; iChildIndex < typeNode.ChildCount; ++iChildIndex)
            {
                AssureUniqueNodeIds(typeNode.GetChild(iChildIndex), ref iNextID);
            }
        }
        private void AssureUniqueNodeIds(TypeNodeTree typeNodeTree)
        {
            // Ids start at 1 and keep counting across all root nodes, so no two nodes in the tree
            // share an id.
            int iNextID = 1;
            foreach(ITypeNode node in typeNodeTree.TypeNodes)
                AssureUniqueNodeIds(node, ref iNextID);
        }


        /// <summary>
        /// creats a type node tree and assign all the assigned type values of members
        /// </summary>
        /// <param name="elemMemberList">list of visual elem members</param>
        /// <param name="elem">visualelem to assign values</param>
        /// <param name="targetType">targettype of element</param>
        /// <returns>generated type node tree with all assigned type values of members</returns>
        public ITypeNodeTree GetTypeNodeTreeByInstance(IVisualElemMemberList elemMemberList, 
                                                       IVisualElem elem,
                                                       VisualTargetType targetType,
                                                       string stPrefix)
        {
            if (this.m_typeNodeTree != null)
            {
                // Values are assigned to a clone, and the tree held here stays the template for
                // later calls.
                TypeNodeTree tnt = (TypeNodeTree)this.m_typeNodeTree.Clone();
                VisualElemMemberAssignVisitor elemVisitor;
                // A null prefix selects the plain visitor. Any other string, the empty one
                // included, selects the prefix visitor.
                if (stPrefix == null)
                    elemVisitor = new VisualElemMemberAssignVisitor(targetType);
                else
                    elemVisitor = new VisualElemMemberAssignVisitorWithPrefix(targetType, stPrefix);
                
                foreach (VisualElemMember mem in elemMemberList)
                {
                    // ParentElement is set before the member is added because the assign visitor
                    // reads it to find the frame or table element whose dynamic arrays it expands.
                    mem.ParentElement = elem;
                    // Members with the same Id overwrite each other, so the last one in the list
                    // wins.
                    elemVisitor.AddMember(mem);
                }

                elemVisitor.AssignToTree(tnt);

                if (elem != null)
                {
                    // Numbering runs after assignment because assignment can add rows to dynamic
                    // arrays, and those new nodes need ids too.
                    if (elem.ElementName == "Table" || elem.ElementName == "ComboBoxTable")
                        AssureUniqueNodeIds(tnt);
                }

                return tnt;
            }
            return null;
        }
        
        
        /// <summary>
        /// Visit all the nodes in tree
        /// </summary>
        /// <param name="vis">type node visitor</param>
        public void Accept(ITypeNodeVisitor vis)
        {
            // The visitor runs on a clone, so changes it makes to nodes are not applied to
            // m_typeNodeTree.
            ITypeNodeTree tnt = (ITypeNodeTree)this.m_typeNodeTree.Clone();
            Debug.Assert(tnt.TypeNodes != null);
            foreach (ITypeNode typeNode in tnt.TypeNodes)
            {
                TypeNode typeN = (TypeNode) typeNode;
                typeN.Accept(vis);
            }
        }
        
        
        /// <summary>
        /// merge the old TypeNode Tree with a new tree, which was 
        ///  created out of a signature tree. The code generator and
        ///  the language model uses this tree to parse the source code.
        /// </summary>
        /// <param name="newRootSign">signature as tree</param>
        public void MergeWithLanguageModel(ISignature newRootSign)
        {
            this.m_typeNodeTree.MergeWithLanguageModel(newRootSign);
        }
        #endregion
        
        private TypeNodeTree	m_typeNodeTree;
    }
}
