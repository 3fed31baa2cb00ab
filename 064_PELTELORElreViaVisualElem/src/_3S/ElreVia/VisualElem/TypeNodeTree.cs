using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisualElem
{

    /// <summary>
    /// Wrapper for hierarchy of TypeNodes.
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{4DD6CDBA-BF78-411d-B7DF-AFDA8FF781D3}")]
    public class TypeNodeTree : GenericObject2, ITypeNodeTree
    {

        /// <summary>
        /// Root childs of hierarchy of TypeNodes.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerializationAttribute("TypeTreeRootNodes")]
        [DefaultDuplicationAttribute(DuplicationMethod.Reference)]
        TypeNode[] m_RootNodes;
        /// <summary>
        /// This holds the name of the signature the tree was built from and is returned by Name.
        /// </summary>
        [DefaultSerializationAttribute("TypeTreeName")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplicationAttribute(DuplicationMethod.Reference)]
        string m_stType;

        /// <summary>
        /// Result of this constructor is never serialized.
        /// </summary>
        public TypeNodeTree()
        {
        }

        /// <summary>
        /// Constructor. Assigns interface of POU to member TypeNode.
        /// </summary>
        /// <param name="sign">POU derived from VisualizationPou.</param>
        public TypeNodeTree(ISignature sign)
        {
            // The root nodes are built from the signature, so sign must not be null.
            TypeTreeGenerator ttg = new TypeTreeGenerator(sign);
            m_RootNodes = ttg.BuildTree();
            m_stType = sign.Name;
        }

        #region ITypeNodeTree Members
        /// <summary>
        /// Interface of Visualization POU.
        /// </summary>
        public string Name
        {
            get
            {
                return m_stType;
            }
        }

        /// <summary>
        /// Get access to root childs for visualization parameters.
        /// </summary>
        public ITypeNode[] TypeNodes
        {
            get
            {
                return m_RootNodes;
            }
        }

        /// <summary>
        /// Call to accept for TypeNodeVisitor.
        /// </summary>
        /// <param name="vis">TypeNodeVisitor.</param>
        public void Accept(ITypeNodeVisitor vis)
        {
            // The default constructor leaves m_RootNodes null. Accept, Clone and SetOwner
            // therefore need a tree that was built from a signature, deserialized or cloned.
            System.Diagnostics.Debug.Assert(m_RootNodes != null);

            foreach (TypeNode tn in m_RootNodes)
            {
                tn.Accept(vis);
            }
        }

        /// <summary>
        /// Merge information of ImplementationObjects with current LanguageModel information.
        /// </summary>
        /// <param name="newRootSign">Root of new language model hierarchy.</param>
        public void MergeWithLanguageModel(ISignature newRootSign)
        {
            // A null signature leaves the current tree unchanged.
            if (newRootSign == null) return;

            TypeTreeGenerator ttg = new TypeTreeGenerator(newRootSign);
            TypeNode[] newRootNodes = ttg.BuildTree();

            foreach (TypeNode tn in newRootNodes)
            {
                // find TypeNode with same name at same hierarchy level:
                TypeNode tnOld = Utilities.FindEquivalentTypeNodeByNameAndType(m_RootNodes, tn);

                // merge if found:
                if (tnOld != null)
                {
                    // Each new node takes over data from the old node with the same name and type
                    // at the same level. New nodes without a match stay as generated, and old
                    // nodes without a match are dropped by the assignment below.
                    tn.Merge(tnOld);
                }
            }

            // assign new hierarchy:
            m_RootNodes = newRootNodes;
        }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// Clones current TypeNodeTree instance.
        /// </summary>
        /// <returns>Cloned instance.</returns>
        public override object Clone()
        {
            // Root nodes are cloned one by one, so the copy shares no nodes with this tree.
            TypeNodeTree tnt = new TypeNodeTree();

            tnt.m_stType = CloneHelper.CloneString(m_stType);

            tnt.m_RootNodes = new TypeNode[m_RootNodes.Length];
            for (int i = 0; i < m_RootNodes.Length; i++)
            {
                tnt.m_RootNodes[i] = CloneHelper.CloneTypeNode(m_RootNodes[i]);
            }

            // AfterClone runs only after the name and nodes are set.
            tnt.AfterClone();
            return tnt;
        }
        #endregion

        /// <summary>
        /// The owner is passed to each root node; deeper nodes are left to TypeNode.SetOwner.
        /// </summary>
        internal void SetOwner(GenericVisualElem owner)
        {
            foreach (TypeNode tnRoot in m_RootNodes)
            {
                tnRoot.SetOwner(owner);
            }
        }
    }
}
