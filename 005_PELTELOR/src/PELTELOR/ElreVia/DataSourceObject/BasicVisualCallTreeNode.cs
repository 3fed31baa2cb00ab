/*
 * Builds a tree of call-tree nodes in which each node keeps its children in insertion order and a
 * link back to its parent. AddNode and RemoveNode keep that parent link in step with the child
 * list. Update, CountFrameData and both code-generation passes walk down the tree depth-first, so
 * each child handles the shared argument in child order. UpdateReplacementPath walks the other
 * way, up the parent chain to the root. The base node adds nothing of its own to these walks.
 * VisuVisualCallTreeNode swaps the first argument for its own dotted path before passing it up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DataSourceObject.CodeGeneration;
using Variable = PELTELOR.ElreVia.DataSourceObject.CodeGeneration.Variable;

namespace PELTELOR.ElreVia.DataSourceObject
{
    public class BasicVisualCallTreeNode : IVisualCallTreeNode
    {
        #region protected fields
        /// <summary>
        /// Set once in the constructor; CreatePath uses it as one segment of the dotted path.
        /// </summary>
        protected string _stName;
        /// <summary>
        /// Untyped list that holds IVisualCallTreeNode instances, so GetChild and the foreach loops
        /// cast each element on the way out.
        /// </summary>
        protected ArrayList _childs;
        /// <summary>
        /// Null for a root node; set by the parent's AddNode and cleared by its RemoveNode.
        /// </summary>
        protected IVisualCallTreeNode _parent;
        #endregion

        #region public BasicVisualCallTreeNode(string stName)
        public BasicVisualCallTreeNode(string stName)
        {
            _childs = new ArrayList();
            _stName = stName;
        }
        #endregion

        #region protected string CreatePath()
        /// <summary>
        /// Prepends each ancestor's name and a dot, walking up until a node has no parent. For
        /// example, a root "A" with child "B" and grandchild "C" gives "A.B.C" when called on "C",
        /// and a lone root gives just "A".
        /// </summary>
        protected string CreatePath()
        {
            string stPath = Name;
            IVisualCallTreeNode curNode = Parent;
            while (curNode != null)
            {
                stPath = curNode.Name + "." + stPath;
                curNode = curNode.Parent;
            }
            return stPath;
        }
        #endregion

        #region properties
        public string Name
        {
            get { return _stName; }
        }

        public int ChildCount
        {
            get { return _childs.Count; }
        }

        public IVisualCallTreeNode Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }
        #endregion

        #region public IVisualCallTreeNode GetChild(int nIndex)
        /// <summary>
        /// An index at or past ChildCount gives null rather than an exception.
        /// </summary>
        public IVisualCallTreeNode GetChild(int nIndex)
        {
            if (nIndex < ChildCount)
            {
                return (IVisualCallTreeNode)_childs[nIndex];
            }
            return null;
        }
        #endregion

        #region child handling
        /// <summary>
        /// Duplicates are not checked, so the same node added twice is listed twice. A node moved
        /// from another parent is not taken out of that parent's list.
        /// </summary>
        public void AddNode(IVisualCallTreeNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            node.Parent = this;
            _childs.Add(node);
        }

        /// <summary>
        /// ArrayList.Remove drops only the first occurrence and does nothing if the node is absent,
        /// but the node's Parent is cleared either way.
        /// </summary>
        public void RemoveNode(IVisualCallTreeNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            node.Parent = null;
            _childs.Remove(node);
        }

        /// <summary>
        /// The returned array is a snapshot, so changing it does not change this node's children.
        /// </summary>
        public IVisualCallTreeNode[] GetNodes()
        {
            IVisualCallTreeNode[] nodes = new IVisualCallTreeNode[_childs.Count];
            _childs.CopyTo(nodes);
            return nodes;
        }

        /// <summary>
        /// Empties the list without clearing each former child's Parent link.
        /// </summary>
        public void RemoveAllNodes()
        {
            if (_childs != null)
            {
                _childs.Clear();
            }
        }
        #endregion

        #region public virtual void Update(IDataSourceSelection[] dataSourceSelections)
        /// <summary>
        /// Depth-first: each child forwards the same array to its own children before the next
        /// sibling is visited.
        /// </summary>
        public virtual void Update(IDataSourceSelection[] dataSourceSelections)
        {
            foreach (IVisualCallTreeNode child in _childs)
            {
                child.Update(dataSourceSelections);
            }
        }
        #endregion

        #region public virtual void UpdateReplacementPath(ref string stVisu, ref string stName, ref string stReplacement)
        /// <summary>
        /// The base node changes none of the strings and just hands them on to its parent. A root
        /// ends the chain, so any rewriting comes from overriding nodes along the way.
        /// </summary>
        public virtual void UpdateReplacementPath(ref string stVisu, ref string stName, ref string stReplacement)
        {
            if (_parent != null)
            {
                _parent.UpdateReplacementPath(ref stVisu, ref stName, ref stReplacement);
            }
        }
        #endregion

        #region public virtual void CountFrameData(ref int nFrameData, ref int nReplacementInfo)
        /// <summary>
        /// Both counters are passed by reference through the whole subtree, so each overriding node
        /// can add its share to one running total.
        /// </summary>
        public virtual void CountFrameData(ref int nFrameData, ref int nReplacementInfo)
        {
            foreach (IVisualCallTreeNode child in _childs)
            {
                child.CountFrameData(ref nFrameData, ref nReplacementInfo);
            }
        }
        #endregion

        #region code generation
        [Obsolete("Textual language model is no longer up to date. Use FillDeclarations instead")]
        public virtual void CreateDeclCode(StringBuilder sbTemp)
        {
            foreach (IVisualCallTreeNode child in _childs)
            {
                child.CreateDeclCode(sbTemp);
            }
        }

        [Obsolete("Textual language model is no longer up to date. Use FillImplementation instead")]
        public virtual void CreateBodyCode(StringBuilder sbTemp)
        {
            foreach (IVisualCallTreeNode child in _childs)
            {
                child.CreateBodyCode(sbTemp);
            }
        }

        /// <summary>
        /// All nodes append to the one shared list, so the declarations appear in depth-first
        /// order.
        /// </summary>
        public virtual void FillDeclarations(List<Variable> variables, LanguageModelHelper lmHelp)
        {
            Debug.Assert(variables != null, "variables != null");
            Debug.Assert(lmHelp != null, "lmHelp != null");
            foreach (IVisualCallTreeNode child in _childs)
            {
                child.FillDeclarations(variables, lmHelp);
            }
        }

        /// <summary>
        /// Statements from every node go into the same sequence, in the same depth-first order as
        /// FillDeclarations.
        /// </summary>
        public virtual void FillImplementation(ISequenceStatement2 result, LanguageModelHelper lmHelp)
        {
            Debug.Assert(result != null, "result != null");
            Debug.Assert(lmHelp != null, "lmHelp != null");
            foreach (IVisualCallTreeNode child in _childs)
            {
                child.FillImplementation(result, lmHelp);
            }
        }
        #endregion
    }

    public class VisuVisualCallTreeNode : BasicVisualCallTreeNode
    {
        public VisuVisualCallTreeNode(string stName)
            : base(stName)
        {
        }

        public override void Update(IDataSourceSelection[] dataSourceSelections)
        {
            base.Update(dataSourceSelections);
        }

        public override void UpdateReplacementPath(ref string stVisu, ref string stName, ref string stReplacement)
        {
            // The visu argument is replaced by this node's dotted path for the calls further up
            // the chain. Because stPath is a local, the caller's own stVisu keeps its old value.
            string stPath = CreatePath();
            base.UpdateReplacementPath(ref stPath, ref stName, ref stReplacement);
        }
    }
}
