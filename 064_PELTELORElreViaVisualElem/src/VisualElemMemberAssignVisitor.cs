/*
 * Writes the values of visual element members back into a type-node tree, matching each node to a
 * member by the node's CRC id. Callers add members with AddMember, then call AssignToTree, which
 * lets the tree drive the visit. A basic node takes its member's value directly. A structured node
 * may take a whole subtree from its member: the subtree is merged in, a dynamic array is expanded
 * from its counter, and sub-elements are filled by a fresh visitor. A structured node may instead
 * spread an ArrayList value over its basic children through ChildAssignment. The prefixed subclass
 * first looks basic nodes up by a CRC of prefix plus path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ApplicationObject;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Summary for VisualElemTypeTreeValueAssignVisitor.
	/// </summary>
    internal class VisualElemMemberAssignVisitor : ITypeNodeVisitor
    {
        /// <summary>
        /// Shared state across the whole visit. A structured node whose member holds an ArrayList
        /// sets it. The next basic nodes visited that have no member of their own consume it. It is
        /// cleared when the list runs out, or after that structured node's children are done.
        /// </summary>
        private ChildAssignment _childAssignment;
        private VisualTargetType _targetType;
        /// <summary>
        /// Keyed by member Id, which the visit methods compare with node.CRCIdNumber. Protected so
        /// that the prefixed subclass can look up members by its own computed ids.
        /// </summary>
        protected Dictionary<long, VisualElemMember> _dictMembersById = new Dictionary<long, VisualElemMember>();

        /// <summary>
        /// Used for the nested visitors built per sub-element; the target type stays at its default
        /// value.
        /// </summary>
        public VisualElemMemberAssignVisitor()
        {
        }

        public VisualElemMemberAssignVisitor(VisualTargetType targetType)
        {
            _targetType = targetType;
        }


        /// <summary>
        /// Adds a member.
        /// </summary>
        /// <param name="member">Member.</param>
        public void AddMember(VisualElemMember member)
        {
            if (member == null)
                throw new ArgumentNullException("member");
            // Indexer assignment instead of Add, so a second member with the same Id replaces the
            // first rather than throwing; the last member added wins.
            _dictMembersById[member.Id] = member;
        }

        
        /// <summary>
        /// Assigns to tree.
        /// </summary>
        /// <param name="tnt">Tnt.</param>
        public void AssignToTree(ITypeNodeTree tnt)
        {
            if (tnt == null)
                throw new ArgumentNullException("tnt");
            // The tree calls back into the visit overloads, so every member must be added before
            // this call; members added later are not applied.
            tnt.Accept(this);
        }


        /// <summary>
        /// Visits the specified node.
        /// </summary>
        /// <param name="node">Node.</param>
        public void visit (IStructuredTypeNode node)
        {
            // Records whether this node started a ChildAssignment, so that the leftover assignment
            // is dropped once this node's children are done.
            bool bIgnoreChildren = false;
            VisualElemMember member;
            bool bIsTable = false;
            GenericVisualElem visualElem = null;

            // Only nodes that have a member with the same CRC id are changed here. Other nodes
            // just pass the visit on to their children below.
            if (_dictMembersById.TryGetValue(node.CRCIdNumber, out member))
            {
                // Remove the PVL table children assignment like this:
                // ComboBoxValueTable {NotEditable(1), EnumDataTypeString(''), ColumnTitel(''),...}
                // Otherwise there are many child nodes with AsValue(false) in the table
                IStructuredTypeNode nodeFromMembers     = member.Value as IStructuredTypeNode;  
                TypeNode            typeNodeFromMembers = member.Value as TypeNode;
                // A member whose value is itself a typed subtree takes the first branch. Any other
                // value, including an ArrayList, goes to the else branch.
                if (nodeFromMembers != null && typeNodeFromMembers != null)
                {
                    visualElem = member.ParentElement as GenericVisualElem;

                    // Detects an array-with-counter shape: exactly two children, with a
                    // DynamicArrayNode first and a BasicTypeNode counter second.
                    bool bArrayCounterNode = typeNodeFromMembers.ChildCount == 2
                        && typeNodeFromMembers.GetChild(0) is DynamicArrayNode
                        && typeNodeFromMembers.GetChild(1) is BasicTypeNode;

                    if (bArrayCounterNode && visualElem != null)
                    {
                        // For frames under GE_34_3, a merge runs here with the last argument true,
                        // before the sub-elements are handled. The general merge below runs again
                        // with false.
                        if(CompilerVersions.GE_34_3 && visualElem.IsFrame)
                        {
                            TypeNodeTreeValuesMerger merger = new TypeNodeTreeValuesMerger(node, typeNodeFromMembers, visualElem, true);
                            merger.Merge();
                        }
                        
                        // Command to set child elements into VE.
                        IVisualElemList subElements = visualElem.GetSubElements();

                        BasicTypeNode     counterNode     = (BasicTypeNode) typeNodeFromMembers.GetChild(1) ;
                        VisualElemMember  counterMember;
                        // The counter comes from the array itself. A member stored under the
                        // counter's id is therefore removed from the element, so it is not kept as
                        // a separate value.
                        if( _dictMembersById.TryGetValue(counterNode.CRCIdNumber, out counterMember))
                        {
                            Debug.WriteLine("The counter node must not be stored as visual elem member!!!");
                            visualElem.Remove(counterMember);
                        }
                        if (counterNode.Value != null)
                        {

                            // TypeSafeInteger reads the counter node as an int; for example, a
                            // counter of 3 gives counterInt 3.
                            TypeSafeInteger counterValue = new TypeSafeInteger(counterNode);
                            int             counterInt   = counterValue.AsInt;                        
                            
                            DynamicArrayNode    arrayNode    = (DynamicArrayNode)typeNodeFromMembers.GetChild(0);
                            // A missing child template is filled from the installed element tree
                            // for visualElem.TypeName, found by the array's complete path. If that
                            // tree cannot be found, the template stays null.
                            if( arrayNode.ChildTemplate == null)
                            {
                                OptimizedTypeNodeTree   otnt = OptimizedTypeNodeTree.TreeForElement(visualElem.TypeName);
                                if( otnt != null)
                                    arrayNode.ChildTemplate = Utilities.FindTemplateNode(arrayNode,otnt.TypeNodes,arrayNode.CompletePath);
                            }
                            // The array is only built when it has no children but the counter is
                            // non-zero. With counter 3 and no children, the counter is reset to 0
                            // and AddChild runs three times. An array that already has children is
                            // left as it is.
                            if (arrayNode.ChildCount == 0 && counterInt != 0)
                            {
                                arrayNode.RemoveAllChilds();
                                arrayNode.CounterNode.Value = 0;

                                for(int i=0;i<counterInt;++i)
                                {
                                    arrayNode.AddChild();
                                }
                            }

                            // For each of the first counterInt array children, a matching
                            // sub-element supplies its members, which a fresh visitor assigns into
                            // that child. GetChild(i) is called up to counterInt, so the array
                            // must hold at least that many children.
                            if (subElements.Count > 0)
                            {
                                for (int i = 0; i < counterInt; ++i)
                                {
                                    ITypeNode typeNode = arrayNode.GetChild(i);
                                    VisualElemMemberList memberList = null;
                                    for (int j = 0; j < subElements.Count; ++j)
                                    {
                                        GenericVisualElem elem = (GenericVisualElem)subElements[j];
                                        // Contains is a substring match and the first hit in list
                                        // order wins. A child path that also occurs inside another
                                        // element's instance name therefore matches whichever
                                        // element comes first.
                                        if (elem.InstanceName.Contains(typeNode.CompletePath))
                                        {
                                            memberList = elem.VisualElemMemberList;
                                            break;
                                        }
                                    }
                                    if (memberList != null)
                                    {
                                        // The fresh visitor keeps the sub-element's members apart
                                        // from this visitor's dictionary and from its pending
                                        // child assignment.
                                        VisualElemMemberAssignVisitor visitor = new VisualElemMemberAssignVisitor();
                                        foreach (VisualElemMember m in memberList)
                                        {
                                            visitor.AddMember(m);
                                        }
                                        typeNode.Accept(visitor);
                                    }
                                }
                            }
                        }
                    }

                    // With GE_34_3, the member's subtree is merged into the visited node.
                    // Otherwise, the node's children are replaced wholesale by the member's
                    // children.
                    if (CompilerVersions.GE_34_3)
                    {
                        TypeNodeTreeValuesMerger merger = new TypeNodeTreeValuesMerger(node, typeNodeFromMembers, visualElem, false);
                        merger.Merge();

                        // Tables are remembered so that, after the children are visited, the
                        // member's value is set to the updated node itself.
                        if (visualElem != null && (visualElem.ElementName == "Table" || visualElem.ElementName == "ComboBoxTable"))
                            bIsTable = true;                    
                    }
                    else
                    {
                        TypeNode nodeToCopyTo = (TypeNode)node;

                        // Drops the node's own children and adds each child of the member's
                        // subtree in order, so the node takes on the member's structure and
                        // values.
                        nodeToCopyTo.RemoveAllChilds();
                        foreach (TypeNode child in typeNodeFromMembers)
                        {
                            nodeToCopyTo.AddChild(child);
                        }
                    }

                }
                else
				{
					// An ArrayList is spread over the basic children in visit order. With values
					// [a, b] and three basic children that have no members, the first two children
					// get a and b and the third keeps its value. A childless node ignores the
					// list.
					ArrayList alValues = member.Value as ArrayList;
					if( alValues != null && node.ChildCount > 0)
					{
						StructuredTypeNode stNode = node as StructuredTypeNode;
						if( stNode != null)
						{
							// The structured node also keeps the whole list as its own Value.
							stNode.Value = alValues;
						}

						_childAssignment = new ChildAssignment(alValues);
						bIgnoreChildren = true;
					}
				}
            }
            // Children are visited in every case, even after a subtree merge, so basic children
            // with their own members still receive their values.
            foreach (ITypeNode child in node)
            {
                child.Accept(this);
            }
            // update table nodes directly
            if( bIsTable && member != null)
            {
                member.Value = node;
            }
            // Clears a list assignment that still has values left, such as three values for two
            // children, so the leftovers do not reach later nodes.
            if (bIgnoreChildren)
            {
				_childAssignment = null;
			}
        }


		/// <summary>
		/// Visits the specified node.
		/// </summary>
		/// <param name="node">Node.</param>
		public void visit (IArrayTypeNode node)
		{
            // Array, pointer, dynamic array and visualization nodes do no member lookup of their
            // own; they only pass the visit on to their children.
            foreach (ITypeNode child in node)
            {
                child.Accept(this);
            }
		}


        /// <summary>
        /// Visits the specified node.
        /// </summary>
        /// <param name="node">Node.</param>
		public void visit (IPointerTypeNode node)
		{
            foreach (ITypeNode child in node)
            {
                child.Accept(this);
            }
		}


        /// <summary>
        /// Assigns the basic type node value.
        /// </summary>
        /// <param name="node">Node.</param>
        /// <param name="vem">Vem.</param>
        protected void AssignBasicTypeNodeValue(IBasicTypeNode node, VisualElemMember vem)
        {
            Debug.Assert(node != null, "node != null");
            Debug.Assert(vem != null, "vem != null");
            
            // The previous value is kept so that a failing conversion or assignment restores it
            // instead of leaving the node changed.
            object tmp = node.Value;
            
            try
            {
                object member_value = vem.Value;
                ArrayList member_value_list = member_value as ArrayList;
                // For an ArrayList value, only the first element is used. An empty list throws
                // here, and the catch restores the old value.
                if (member_value_list != null)
                    member_value = member_value_list[0];

                BasicTypeNode basicTypeNode = node as BasicTypeNode;
                if (basicTypeNode != null)
                    basicTypeNode.SetValueWithoutMemberAssign(member_value);
                else
                    node.Value = member_value;
            }
            catch (Exception)
            {
                node.Value = tmp;
            }
        }


        /// <summary>
        /// Visits the specified node.
        /// </summary>
		/// <param name="node">Node.</param>
		public virtual void visit (IBasicTypeNode node)
		{
            VisualElemMember member;
            // A basic node with its own member always takes that member's value, even while a list
            // assignment is pending, and does not use up a list item.
            if (_dictMembersById.TryGetValue(node.CRCIdNumber, out member))
            {
                AssignBasicTypeNodeValue(node, member);
            }
            else
            {
                if (_childAssignment != null)
                {
					// IsFinished is checked both before and after reading, so the list is dropped
					// as soon as its last value is taken.
					if(!_childAssignment.IsFinished)
						node.Value = _childAssignment.GetNextValue();
					if(_childAssignment.IsFinished)
						_childAssignment = null;
				}
            }
		}


		/// <summary>
		/// Visits the specified node.
		/// </summary>
		/// <param name="node">Node.</param>
		public void visit (IDynamicArrayNode node)
		{
            foreach (ITypeNode child in node)
            {
                child.Accept(this);
            }
		}


		/// <summary>
		/// Visits the specified node.
		/// </summary>
		/// <param name="node">Node.</param>
		public void visit (IVisualizationNode node)
		{
            foreach (ITypeNode child in node)
            {
                child.Accept(this);
            }
		}


        /// <summary>
        /// Summary for VEMemberAssignChildsVisitor.
        /// </summary>
		private class ChildAssignment
		{
			/// <summary>
			/// A cursor over the list: _nCurrentIndex is the next item to hand out and only ever
			/// increases.
			/// </summary>
			private ArrayList _alValues;
			private int _nCurrentIndex;

            
            /// <summary>
            /// Initializes a new instance of the <see cref="ChildAssignment"/> class.
            /// </summary>
            /// <param name="alValues">Al values.</param>
			public ChildAssignment(ArrayList alValues)
			{
				if (alValues == null)
                    throw new ArgumentNullException("alValues");
				_alValues=  alValues;
				_nCurrentIndex = 0;
			}

            
            /// <summary>
            /// Gets the next value.
            /// </summary>
			public object GetNextValue()
			{
				// Reads without a bounds check, so callers must test IsFinished first, as
				// visit(IBasicTypeNode) does.
				object value = _alValues[_nCurrentIndex];
				++_nCurrentIndex;
				return value;
			}

            
            /// <summary>
            /// Gets a value indicating whether this instance is finished.
            /// </summary>
            /// <value>
            /// 	<c>true</c> if this instance is finished; otherwise, <c>false</c>.
            /// </value>
			public bool IsFinished 
			{
				// True once every item has been taken. An empty list is finished at once and
				// assigns nothing.
				get { return _nCurrentIndex >= _alValues.Count ; }
			}
		}
    }

    /// <summary>
    /// Sonderfall der 'Zuweisungs-Visitor', dieser Visitor kennt einen Prefix,
    /// der bei der Basisklasse noch nicht vorgesehen war (PVL-V3-Workaround)
    /// </summary>
    internal class VisualElemMemberAssignVisitorWithPrefix : VisualElemMemberAssignVisitor
    {
        public VisualElemMemberAssignVisitorWithPrefix(VisualTargetType targetType, string stPrefix)
            : base(targetType)
        {
            if (stPrefix == null)
                throw new ArgumentNullException("stPrefix");
            _stPrefix = stPrefix;
        }

        public override void visit(IBasicTypeNode node)
        {
            // Looks the member up by the CRC32 of the prefix plus the complete path, not by the
            // node's stored id. For example, prefix "A." and path "B" hash "A.B". On a miss it
            // falls back to the base lookup by CRCIdNumber and to the pending list assignment.
            long lId = Utilities.CalculateCrc32(_stPrefix+node.CompletePath);
            VisualElemMember member;
            if (_dictMembersById.TryGetValue(lId, out member))
            {
                AssignBasicTypeNodeValue(node, member);
            }
            else
            {
                base.visit(node);                
            }
        }

        private string _stPrefix;
    }
}
