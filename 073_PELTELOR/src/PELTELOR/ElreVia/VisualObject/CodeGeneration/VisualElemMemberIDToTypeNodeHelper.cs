/*
 * Builds a lookup from CRC id numbers to the basic type nodes of a type-node tree, acting as the
 * tree's visitor. The constructor starts the walk at once, so the table is complete as soon as the
 * object exists. Pointer, array, structured and dynamic-array nodes only recurse into their
 * children, basic nodes are stored, and visualization nodes and their subtrees are skipped.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    class VisualElemMemberIDToTypeNodeHelper: ITypeNodeVisitor
    {
        private VisualElemMemberIDToTypeNodeHelper()
        {
        }

        public VisualElemMemberIDToTypeNodeHelper(ITypeNodeTree tntree)
        {
            // Each helper owns its table, so it holds only the entries of this tree.
            _htTypeNodeTable.Clear();
            tntree.Accept(this);
        }

        public void visit(IBasicTypeNode node)
        {
            // Only the first node met for a given id is kept; the check is needed because
            // Hashtable.Add throws on a duplicate key.
            if (!_htTypeNodeTable.Contains(node.CRCIdNumber))
            {
                _htTypeNodeTable.Add(node.CRCIdNumber, node);
            }
        }

        public void visit(IPointerTypeNode node)
        {
            foreach (ITypeNode child in node)
            {
                child.Accept(this);
            }
        }

        public void visit(IArrayTypeNode node)
        {
            foreach (ITypeNode child in node)
            {
                child.Accept(this);
            }
        }

        public void visit(IStructuredTypeNode node)
        {
            foreach (ITypeNode child in node)
            {
                child.Accept(this);
            }
        }

        public void visit(IDynamicArrayNode node)
        {
            foreach (ITypeNode child in node)
            {
                child.Accept(this);
            }
        }

        public void visit(IVisualizationNode node)
        {
        }

        public ITypeNode GetTypeNodeFromCRCId(long ulId)
        {
            // A Hashtable indexer returns null for an unknown key, so an id that is not in the
            // tree gives null rather than an exception.
            return (ITypeNode)_htTypeNodeTable[ulId];
        }

        private Hashtable _htTypeNodeTable = new Hashtable();
    }
}
