/*
 * Represents a trace packet as the single root row of the record tree table, holding its variable
 * nodes as ordered children. The name column reads and writes the packet name. Changes to the
 * name, and inserts and removals of children, are reported through the owning model's raise
 * methods so the view updates.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.VisualElem.Trace.TableModel
{
    internal sealed class RecordNode : ITraceNode, ITreeTableNode
    {
        /// <summary>
        /// Allows only letters, digits, underscore and hyphen, and because of the star an empty
        /// name also matches. For example, Trace_1 passes and "my trace" is rejected.
        /// </summary>
        private const string PACKAGE_NAME_PATTERN = @"^[a-zA-Z0-9_-]*$";

        private static readonly Regex s_PackageNameRegex = new Regex(PACKAGE_NAME_PATTERN);

        private const int COLIDX_NAME = 0;

        private RecordSetTreeTableModel _model;

        private ITraceMgrPacket _traceMgrPacket;

        private List<VariableNode> _alVariableNodes = new List<VariableNode>();

        internal RecordNode(RecordSetTreeTableModel model, ITraceMgrPacket traceMgrPacket)
        {
            _model = model;
            _traceMgrPacket = traceMgrPacket;
        }

        /// <summary>
        /// Appends and returns the new index without raising an event; InsertChild is the path that
        /// notifies the model.
        /// </summary>
        internal int AddChild(VariableNode nodeVariable)
        {
            nodeVariable.Parent = this;
            _alVariableNodes.Add(nodeVariable);

            return _alVariableNodes.Count - 1;
        }

        /// <summary>
        /// A negative index appends; either way, the inserted event carries the index the node
        /// actually got.
        /// </summary>
        internal int InsertChild(VariableNode nodeVariable, int iIndex)
        {
            if (iIndex < 0)
            {
                iIndex = AddChild(nodeVariable);
            }
            else
            {
                nodeVariable.Parent = this;
                _alVariableNodes.Insert(iIndex, nodeVariable);
            }
            _model.RaiseInserted(new TreeTableModelEventArgs(this, iIndex, nodeVariable));

            return iIndex;
        }

        /// <summary>
        /// Ignores nodes that are not a VariableNode or are not children of this record, so no
        /// removed event is raised for them.
        /// </summary>
        public void RemoveChild(ITraceNode traceNode)
        {
            VariableNode varNode = traceNode as VariableNode;
            if (varNode != null)
            {
                int iIndex = _alVariableNodes.IndexOf(varNode);
                if (iIndex >= 0)
                {
                    _alVariableNodes.Remove(varNode);
                    _model.RaiseRemoved(new TreeTableModelEventArgs(this, iIndex, traceNode));
                }
            }
        }

        #region ITreeTableNode

        /// <summary>
        /// Every column shows the packet name, wrapped for the tree renderer.
        /// </summary>
        public object GetValue(int nColumnIndex)
        {
            return new TraceTreeData(_traceMgrPacket.PacketName);
        }

        /// <summary>
        /// Only the name column accepts a TraceTreeData, and anything else throws. A name that
        /// fails the pattern is reported to the user and not stored.
        /// </summary>
        public void SetValue(int nColumnIndex, object value)
        {
            if (COLIDX_NAME == nColumnIndex && value is TraceTreeData)
            {
                TraceTreeData ttd = (TraceTreeData)value;
                if (s_PackageNameRegex.IsMatch(ttd.Text))
                {
                    _traceMgrPacket.PacketName = ttd.Text;
                    _model.RaiseChanged(new TreeTableModelEventArgs(this, COLIDX_NAME, this));
                }
                else
                {
                    SystemInstances.Engine.MessageService.Error(Strings.InvalidPacketName_Error);
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Null because the record is a root node.
        /// </summary>
        public ITreeTableNode Parent
        {
            get { return null; }
        }

        public bool HasChildren
        {
            get { return 0 < _alVariableNodes.Count; }
        }

        public int ChildCount
        {
            get { return _alVariableNodes.Count; }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            return _alVariableNodes[nIndex];
        }

        public int GetIndex(ITreeTableNode node)
        {
            for (int n = 0; n < _alVariableNodes.Count; n++)
            {
                if (node == _alVariableNodes[n])
                {
                    return n;
                }
            }
            return -1;
        }

        public bool IsEditable(int nColumnIndex)
        {
            return true;
        }

        /// <summary>
        /// Swaps in place without notifying the model.
        /// </summary>
        public void SwapChildren(int nIndex1, int nIndex2)
        {
            VariableNode nodeTemp = _alVariableNodes[nIndex1];
            _alVariableNodes[nIndex1] = _alVariableNodes[nIndex2];
            _alVariableNodes[nIndex2] = nodeTemp;
        }

        #endregion ITreeTableNode

        /// <summary>
        /// Detaches each child before emptying the list; no removed events are raised.
        /// </summary>
        public void Clear()
        {
            foreach (VariableNode node in _alVariableNodes)
            {
                node.Parent = null;
            }
            _alVariableNodes.Clear();
        }

        public bool IsRecord()
        {
            return true;
        }
    }
}
