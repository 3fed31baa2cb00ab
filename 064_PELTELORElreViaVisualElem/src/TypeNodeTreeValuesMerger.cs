/*
 * Walks a source type-node tree as a visitor and either copies its non-null values into a matching
 * destination tree or, when member creation is requested, walks the source tree to request visual
 * element members. Merge points the shared destination cursor at the destination root and starts
 * the visit on the source root. Each visit method checks that the destination node has the
 * matching kind before acting. MergeStructural advances the cursor to the destination child at the
 * same index when the names match, ignoring case. Dynamic arrays are rebuilt child by child, and
 * visualization nodes also query the element for the member at their complete path.
 */
using System.Diagnostics;

namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// Class recursively merging values of destination ITypeNode tree with source node tree
    /// </summary>
    internal class TypeNodeTreeValuesMerger : ITypeNodeVisitor
    {
        #region Fields (5) 

        private readonly ITypeNode _rootNodeToMergeTo;
        private readonly ITypeNode _rootNodeToMergeFrom;
        private IVisualElem _elem;
        /// <summary>
        /// Selects the mode: when true, children are visited without moving the destination cursor
        /// and no values are copied, except by structured nodes whose destination cursor is a
        /// StructuredTypeNode.
        /// </summary>
        private bool _bCreateElemMembers;

        /// <summary>
        /// Cursor into the destination tree, shared by all visit methods and moved as the recursion
        /// descends; it is not restored on the way back up.
        /// </summary>
        private ITypeNode _currentDestinationNode;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rootNodeToMergeTo"></param>
        /// <param name="rootNodeToMergeFrom"></param>
        /// <param name="elem"></param>
        /// <param name="bCreateElemMembers"></param>
        internal TypeNodeTreeValuesMerger(ITypeNode rootNodeToMergeTo, ITypeNode rootNodeToMergeFrom, IVisualElem elem, bool bCreateElemMembers)
        {
            Debug.Assert(rootNodeToMergeTo != null, "rootNodeToMergeTo != null");
            Debug.Assert(rootNodeToMergeFrom != null, "rootNodeToMergeFrom != null");
            Debug.Assert(elem != null, "elem != null");

            _rootNodeToMergeTo = rootNodeToMergeTo;
            _rootNodeToMergeFrom = rootNodeToMergeFrom;
            _elem = elem;
            _bCreateElemMembers = bCreateElemMembers;
        }

        #endregion Constructors 

        #region Methods (8) 

        // Internal Methods (1) 

        /// <summary>
        /// Merge method triggering the recursion
        /// </summary>
        internal void Merge()
        {
            // Resetting the cursor here lets Merge be called more than once on the same instance.
            _currentDestinationNode = _rootNodeToMergeTo;
            _rootNodeToMergeFrom.Accept(this);
        }

        // Private Methods (1) 

        /// <summary>
        /// Merges a structural node
        /// </summary>
        /// <param name="node"></param>
        private void MergeStructural(ITypeNode node)
        {
            // Captured in a local because visiting a child moves the shared cursor, and later
            // siblings must still be looked up under this parent.
            ITypeNode parent = _currentDestinationNode;

            for (int index = 0; index < node.ChildCount; index++)
            {
                ITypeNode child = node.GetChild(index);

                // In creation mode every source child is visited, whatever the destination holds.
                if (_bCreateElemMembers)
                {
                    child.Accept(this);
                    continue;
                }

                // Source children beyond the destination's child count are skipped; with 3 source
                // and 2 destination children, index 2 is ignored.
                if(index >= parent.ChildCount)
                    continue;
                ITypeNode destinationChild = parent.GetChild(index);
                // Children are paired by position and must also share a name; a renamed child at
                // the same index is not merged.
                if (child.Name.Equals(destinationChild.Name, System.StringComparison.OrdinalIgnoreCase))
                {
                    _currentDestinationNode = destinationChild;
                    child.Accept(this);
                }
            }
        }

        #region ITypeNodeVisitor Members (6) 

        // Public Methods (6) 

        /// <summary>
        /// Update structure node and potentially its value
        /// </summary>
        /// <param name="node"></param>
        public void visit(IStructuredTypeNode node)
        {
            // Taken before MergeStructural runs, since that call leaves the cursor on a descendant
            // and the value must go to this node.
            StructuredTypeNode nodeToVisit = _currentDestinationNode as StructuredTypeNode;
            if (nodeToVisit != null)
            {
                MergeStructural(node);

                IStructuredTypeNodeHasValue hasValueNode = node as IStructuredTypeNodeHasValue;
                // A null source value never overwrites the destination value.
                if (hasValueNode != null && hasValueNode.Value != null)
                {
                    nodeToVisit.Value = hasValueNode.Value;
                }
            }
        }

        /// <summary>
        /// Update array type node
        /// </summary>
        /// <param name="node"></param>
        public void visit(IArrayTypeNode node)
        {
            // Outside member creation, if the node kinds differ, the whole subtree is left alone.
            if (_bCreateElemMembers || _currentDestinationNode is IArrayTypeNode)
                MergeStructural(node);
        }

        /// <summary>
        /// Update pointer node
        /// </summary>
        /// <param name="node"></param>
        public void visit(IPointerTypeNode node)
        {
            if (_bCreateElemMembers || _currentDestinationNode is IPointerTypeNode)
                MergeStructural(node);
        }

        /// <summary>
        /// Update basic node value
        /// </summary>
        /// <param name="node"></param>
        public void visit(IBasicTypeNode node)
        {
            // Leaf case: a value is copied only when both sides are basic nodes and the source
            // value is non-null.
            if (_currentDestinationNode is IBasicTypeNode && node.Value != null)
            {
                ((IBasicTypeNode)_currentDestinationNode).Value = node.Value;
            }
        }

        /// <summary>
        /// Update dynamic array node
        /// </summary>
        /// <param name="node"></param>
        public void visit(IDynamicArrayNode node)
        {
            // Creation mode recurses into each element without touching the destination array.
            if (_bCreateElemMembers)
            {
                for (int i = 0; i < node.ChildCount; i++)
                {
                    ITypeNode tn = node.GetChild(i);
                    tn.Accept(this);
                }
            }
            else
            {
                IDynamicArrayNode dynArrayDestNode = _currentDestinationNode as IDynamicArrayNode;
                if (dynArrayDestNode != null)
                {
                    ((TypeNode)dynArrayDestNode).RemoveAllChilds();

                    // The destination ends with exactly as many elements as the source; with 4
                    // source children, the loop adds 4 nodes, pointing the cursor at each before
                    // visiting the matching source child.
                    for (int tn = 0; tn < node.ChildCount; tn++)
                    {
                        dynArrayDestNode.AddChild();

                        // Relies on AddChild appending, so the new element sits at index tn.
                        Debug.Assert(dynArrayDestNode.ChildCount > tn);
                        _currentDestinationNode = dynArrayDestNode.GetChild(tn);

                        ITypeNode child = node.GetChild(tn);
                        child.Accept(this);
                    }
                }
            }
        }


        public void visit(IVisualizationNode node)
        {
            VisualizationNode visualizationNodeToVisit = _currentDestinationNode as VisualizationNode;
            
            if (_bCreateElemMembers)
            {
                // In creation mode only nodes that are IVisualizationNode3 have their children
                // walked.
                if (node != null && node is IVisualizationNode3)
                    MergeStructural(node);

                // Requires _elem to be a GenericVisualElem; any other element makes this cast
                // throw.
                GenericVisualElem visualElem = (GenericVisualElem) _elem;
                // Runs for every visualization node in this mode, passing true and the node along
                // with its complete path.
                visualElem.GetVisualElemMember(node.CompletePath, true, node); 
            }
            else
            {
                if (visualizationNodeToVisit != null)
                {
                    // this is necessary as it is the only information we get about the referenced visu.
                    visualizationNodeToVisit.UpdateReferencedVisualization(node.ReferencedVisualization);

                    // Merge mode needs _elem to implement IVisualElem5 for the path lookup.
                    IVisualElem5 visualElem = (IVisualElem5)_elem;
                    IVisualElemMember vem = visualElem.GetVisualElemMember(node.CompletePath);
                    // Children are assigned only when the member exists and its value is an
                    // IVisualizationNode2.
                    if (vem != null && vem.Value != null && vem.Value is IVisualizationNode2)
                    {
                        visualizationNodeToVisit.AssignChildrenForDescriptionTreeCreation((IVisualizationNode2)vem.Value);
                    }

                    // Child values are merged after the referenced visualization and children have
                    // been set up.
                    MergeStructural(node);
                }
            }
        }
        #endregion ITypeNodeVisitor Members 

        #endregion Methods 
    }
}
