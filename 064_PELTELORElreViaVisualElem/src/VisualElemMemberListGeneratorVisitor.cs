/*
 * Walks a type-node tree and adds a VisualElemMember to the caller's list for each node that holds
 * a value to keep. Every visit refreshes the node's CRC id first, then CreateVisualElemMember
 * decides what to store, then container nodes recurse into their children. Members therefore come
 * out in depth-first order, each parent before its children. The list is only appended to, never
 * cleared here.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Summary for VisualElemMemberListGeneratorVisitor.
	/// </summary>
    public class VisualElemMemberListGeneratorVisitor : ITypeNodeVisitor
    {
        /// <summary>
        /// The target list is supplied by the caller; this visitor only adds to it.
        /// </summary>
        private VisualElemMemberList _visualElemMemberList;

        /// <summary>
        /// Sets the visualelemmemberlist.
        /// </summary>
        public VisualElemMemberListGeneratorVisitor(VisualElemMemberList memberlist)
        {
            _visualElemMemberList = memberlist;
        }


        /// <summary>
        /// Creates the visualelem members.
        /// </summary>
        /// <param name="node">Node.</param>
        public void CreateVisualElemMember(ITypeNode node)
        {
            VisualElemMember member = null;
            // ExpressionAllowed counts only when its value is exactly "True"; a missing attribute
            // or any other text means false.
            bool bExpressionAllowed = node.Attributes.HasAttribute("ExpressionAllowed") ? node.Attributes.GetAttributeValue("ExpressionAllowed").Equals("True") : false;

            string stEditorType = string.Empty;
            if( node.Attributes.HasAttribute("EditorType"))
            {
                stEditorType = node.Attributes.GetAttributeValue("EditorType");
                // A Color editor with expressions allowed is skipped here, but the node can still
                // be recorded below as a plain basic node.
                if(!bExpressionAllowed || !stEditorType.Equals("Color"))
                {
                    if( stEditorType.Equals("Color"))
                    {
                        if(node is IBasicTypeNode)
                        {
                            IBasicTypeNode basicNode = node as IBasicTypeNode;
                            ArrayList alValues = new ArrayList();
                            // Color members hold a one-item ArrayList; an unset color is stored as
                            // 0xffffff.
                            if( basicNode.Value != null)
                                alValues.Add(basicNode.Value);
                            else
                                alValues.Add((uint)0xffffff);
                            member = new VisualElemMember(node.CRCIdNumber,node.CompletePath,alValues);
                        }
                    }
                    else if( stEditorType.Equals("Font"))
                    {
                        if(node is IStructuredTypeNode)
                        {
                            ArrayList alValues = new ArrayList();
                            bool bDefined = true;
                            // Font members collect the values of the direct BasicTypeNode
                            // children, in order. If any of those children has no value, no font
                            // member is made.
                            foreach( ITypeNode child in (IStructuredTypeNode)node)
                            {
                                if( child is BasicTypeNode)
                                {
                                    IBasicTypeNode basicChild = child as IBasicTypeNode;
                                    if( basicChild.Value != null)
                                        alValues.Add(basicChild.Value);
                                    else
                                        bDefined = false;
                                }
                            }
                            if( bDefined)
                            {
                                member = new VisualElemMember(node.CRCIdNumber,node.CompletePath,alValues);
                            }
                        }
                    }
                }
            }

            // Later rules overwrite earlier ones. A BasicTypeNode with a value replaces a Color
            // member with its raw value, so the one-item Color list survives only when Value is
            // null.
            if( node is BasicTypeNode)
            {
                IBasicTypeNode basicNode = node as IBasicTypeNode;
                if(basicNode.Value != null)
                {
                    member = new VisualElemMember(node.CRCIdNumber,node.CompletePath,basicNode.Value);
                }
            }

            // Nodes with the PolygonPoints, TableColumns or FrameReferences attribute are stored
            // as a clone of their whole subtree, replacing any member chosen above. Such TypeNode
            // values are what the assign visitor's structured branch merges back into a tree.
            if( node.Attributes.HasAttribute("PolygonPoints") ||
                node.Attributes.HasAttribute("TableColumns") ||
                node.Attributes.HasAttribute("FrameReferences"))
            {
                member = new VisualElemMember(node.CRCIdNumber,node.CompletePath,((TypeNode)node).Clone());
            }

            // At most one member is added per node; a node that matches no rule adds nothing.
            if( member != null)
            {
                _visualElemMemberList.Add(member); 
            }
        }


        /// <summary>
        /// Visits the specified node.
        /// </summary>
        /// <param name="node">Node.</param>
		public void visit (IBasicTypeNode node)
		{
            ((TypeNode)node).UpdateCRCIdNumber();
            // The id is refreshed first because CreateVisualElemMember uses CRCIdNumber as the
            // member id. Basic nodes have no children to visit.
            CreateVisualElemMember(node);
        }


        /// <summary>
        /// Visits the specified node.
        /// </summary>
        /// <param name="node">Node.</param>
		public void visit (IPointerTypeNode node)
		{
            ((TypeNode)node).UpdateCRCIdNumber();
            CreateVisualElemMember(node);
            // visit the childrens
            foreach(ITypeNode child in node)
            {
                // Children are visited after the parent's member is made. A node stored as a
                // subtree clone therefore still has its children recorded as members of their own.
                child.Accept(this);
            }
		}


        /// <summary>
        /// Visits the specified node.
        /// </summary>
        /// <param name="node">Node.</param>
		public void visit (IArrayTypeNode node)
		{
            ((TypeNode)node).UpdateCRCIdNumber();
            CreateVisualElemMember(node);
            // visit the childrens
            foreach(ITypeNode child in node)
            {
                child.Accept(this);
            }
		}


        /// <summary>
        /// Visits the specified node.
        /// </summary>
        /// <param name="node">Node.</param>
		public void visit (IStructuredTypeNode node)
		{
            ((TypeNode)node).UpdateCRCIdNumber();
            CreateVisualElemMember(node);
            // visit the childrens
            foreach(ITypeNode child in node)
            {
                child.Accept(this);
            }
		}


        /// <summary>
        /// Visits the specified node.
        /// </summary>
        /// <param name="node">Node.</param>
		public void visit (IDynamicArrayNode node)
		{
            ((TypeNode)node).UpdateCRCIdNumber();
            CreateVisualElemMember(node);
            // visit the childrens
            foreach(ITypeNode child in node)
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
            ((TypeNode)node).UpdateCRCIdNumber();
            CreateVisualElemMember(node);
            // visit the childrens
            foreach(ITypeNode child in node)
            {
                child.Accept(this);
            }
		}
	}
}
