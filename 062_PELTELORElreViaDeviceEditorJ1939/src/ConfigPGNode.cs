/*
 * Adapts configured parameter groups and their signals to the tree-table model. A ConfigPGNode is
 * a top-level row for each group, and a ConfigSignalNode is a leaf row for each signal in that
 * group's SignalList. Both map the same five column indices to display text, but only the group's
 * enable checkbox can be edited. Signal rows are built afresh on every GetChild call, so they are
 * found by the signal they wrap rather than by object identity. Editing a group row raises a
 * change event through the owning ConfigPGSelectModel so the view can refresh.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    /// <summary>
    /// Implements a tree node that contains ConfigPG objects.
    /// </summary>
    internal class
        ConfigPGNode
        : ITreeTableNode
    {
        public const int ENABLE_ID = 0;
        public const int COLUMN_ID = 1;
        public const int COLUMN_NAME = 2;
        public const int COLUMN_LENGTH = 3;
        public const int COLUMN_TYPE = 4;

        private ConfigParameterGroup _node;
        /// <summary>
        /// The model is kept only so that SetValue can raise change notifications through it.
        /// </summary>
        private ConfigPGSelectModel _model;

        /// <summary>
        /// Encapsulated parameter group
        /// </summary>
        public ConfigParameterGroup ItemData
        {
            get { return _node; }
        }

        public ConfigPGNode(ConfigParameterGroup item, ConfigPGSelectModel model)
        {
            _node = item;
            _model = model;
        }

        #region ITreeTableNode members
        public object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case ENABLE_ID: return _node.bEnabled;
                case COLUMN_ID: return _node.uiPGN.ToString();
                case COLUMN_NAME: return _node.sName;
                case COLUMN_LENGTH: return _node.usLength.ToString() + " Bytes";
                // Any type other than BROADCAST is shown as the peer-to-peer string.
                case COLUMN_TYPE: return (_node.Type == DAOLayer.ParameterGroup.PGType.BROADCAST) ? Strings.Broadcast : Strings.Peer2Peer;

                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        /// <summary>
        /// Children come straight from the group's signal list, so adding or removing signals there
        /// changes the tree without any rebuild here.
        /// </summary>
        public bool HasChildren { get { return (_node.SignalList.Count > 0); } }
        public int ChildCount { get { return _node.SignalList.Count; } }

        public void SetValue(int nColumnIndex, object value)
        {
            switch (nColumnIndex)
            {
                // Only the enable column is written; a value for any other column is ignored, yet
                // the change event below is still raised.
                case ENABLE_ID: _node.bEnabled = (bool)value; break;
            }

            // The row is located by its index under the model's Sentinel root, which is where
            // group rows hang because their Parent is null.
            _model.RaiseChanged(new TreeTableModelEventArgs(this, _model.Sentinel.GetIndex(this), this));
        }

        public int GetIndex(ITreeTableNode node)
        {
            ConfigSignalNode child = (node as ConfigSignalNode);
            // Matching on the wrapped signal rather than the wrapper is needed, because GetChild
            // returns a new wrapper each time.
            return ItemData.SignalList.IndexOf(child.ItemData);
        }
        public void SwapChildren(int nIndex1, int nIndex2) { }

        public ITreeTableNode GetChild(int nIndex)
        {
            // Indices at or beyond the signal count return null instead of throwing.
            if (nIndex < _node.SignalList.Count)
                return new ConfigSignalNode(this, _node.SignalList[nIndex]);
            else
                return null;
        }
        public bool IsEditable(int nColumnIndex){
            if (nColumnIndex == ENABLE_ID) return true;
            return false;
        }

        /// <summary>
        /// A null parent marks group rows as top-level rows.
        /// </summary>
        public ITreeTableNode Parent { get { return null; } }
        #endregion
    }

    internal class ConfigSignalNode : ITreeTableNode
    {
        public const int ENABLE_ID = 0;
        public const int COLUMN_ID = 1;
        public const int COLUMN_NAME = 2;
        public const int COLUMN_LENGTH = 3;
        public const int COLUMN_TYPE = 4;

        private ConfigPGNode _pg;
        private ConfigSignal _sig;

        public ConfigSignalNode(ConfigPGNode pg, ConfigSignal signal)
        {
            _pg = pg;
            _sig = signal;
        }

        /// <summary>
        /// Encapsulated signal
        /// </summary>
        public ConfigSignal ItemData
        {
            get { return _sig; }
        }

        public int ChildCount { get { return 0; } }
        public ITreeTableNode GetChild(int nIndex) { return null; }
        public int GetIndex(ITreeTableNode node) { return 0; }

        #region ITreeTableNode members
        public object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                // Signals have no enable flag of their own; the checkbox renderer draws nothing
                // for these rows anyway.
                case ENABLE_ID: return false;
                case COLUMN_ID: return _sig.uiSPN.ToString();
                case COLUMN_NAME: return _sig.sName;
                case COLUMN_LENGTH: return _sig.usBitSize.ToString() + " Bits";
                case COLUMN_TYPE: return string.Empty;

                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        public bool HasChildren { get { return false; } }
        public bool IsEditable(int nColumnIndex) { return false; }
        /// <summary>
        /// Points back to the group row that created this wrapper, so the view can walk upward from
        /// a signal.
        /// </summary>
        public ITreeTableNode Parent { get { return _pg; } }
        public void SetValue(int nColumnIndex, object value) { }
        public void SwapChildren(int nIndex1, int nIndex2) { }
        #endregion
    }
}
