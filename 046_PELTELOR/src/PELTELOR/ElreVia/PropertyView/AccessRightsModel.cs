/*
 * Feeds the tree table view a flat list of access-right rows, with a group-name column followed by
 * three checkbox columns. Initialize creates one AccessRightsNode per list entry and keeps the
 * nodes in an array in row order; the nodes compare and adjust their neighbours through that
 * array. The model also holds the layer-model flag and the index of the last edited row, and
 * AccessRightsNode.SetValue reads both.
 */
using PELTELOR.ElreVia.Controls.Controls;
using System.Collections;
using PELTELOR.ElreVia.VisualElem;
using SI = PELTELOR.ElreVia.Core.SystemInstances;

namespace PELTELOR.ElreVia.PropertyView
{
	public class AccessRightsModel : DefaultTreeTableModel
	{
		/// <summary>
		/// These match the AccessRightsNode column constants. The column order follows the
		/// AddColumn calls in the constructor.
		/// </summary>
		public const int COLIDX_OPERABLE = 1;
		public const int COLIDX_VISIBLE = 2;
        public const int COLIDX_INVISIBLE = 3;

        private bool _bUseLayerModel;
		/// <summary>
		/// Stays -1 until the dialog reports an edit through SetChangedNodeIndex.
		/// </summary>
		private int _iIndex = -1;
        private AccessRightsNode[] nodes;
        
		#region Constructor
		public AccessRightsModel()
		{
			AddColumn(SI.Engine.ResourceManager.GetString(typeof(Strings),"UserGroup"), System.Windows.Forms.HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, IconTextBoxTreeTableViewEditor.TextBox, false);
			AddColumn(SI.Engine.ResourceManager.GetString(typeof(Strings),"Operable"), System.Windows.Forms.HorizontalAlignment.Left, CheckBoxTreeTableViewRenderer.CheckBox, CheckBoxTreeTableViewEditor.CheckBox, true);
			AddColumn(SI.Engine.ResourceManager.GetString(typeof(Strings),"OnlyVisible"), System.Windows.Forms.HorizontalAlignment.Left, CheckBoxTreeTableViewRenderer.CheckBox, CheckBoxTreeTableViewEditor.CheckBox, true);
            AddColumn(SI.Engine.ResourceManager.GetString(typeof(Strings), "Invisible"), System.Windows.Forms.HorizontalAlignment.Left, CheckBoxTreeTableViewRenderer.CheckBox, CheckBoxTreeTableViewEditor.CheckBox, true);
		}
		#endregion

		#region public methods

        /// <summary>
        /// nodes[i] is the i-th root node added, so the array index equals both the row index and
        /// the list index.
        /// </summary>
        public void Initialize(ArrayList groupsAndRights, bool bLayerModel)
        {
            _bUseLayerModel = bLayerModel;
            nodes = new AccessRightsNode[groupsAndRights.Count];
            int i = 0;
            foreach (IVisuAccessRightInfo gar in groupsAndRights)
            {
                AccessRightsNode node = new AccessRightsNode(gar, this);
                AddRootNode(node);
                nodes[i] = node;
                i++;
            }
        }
        /// <summary>
        /// Raises a change event for a single row, which is identified by the node's index under
        /// the sentinel root.
        /// </summary>
        public void UpdateNode(AccessRightsNode node)
        {
            RaiseChanged(new TreeTableModelEventArgs(Sentinel, Sentinel.GetIndex(node), node));
        }

        public bool UseLayerModel()
        {
            return _bUseLayerModel;
        }

        /// <summary>
        /// Returns the model's own array rather than a copy; nodes read and change each other
        /// through it.
        /// </summary>
        public AccessRightsNode[] GetAllNodes()
        {
            return this.nodes;
        }

        public void SetChangedNodeIndex(int index)
        {
            this._iIndex = index;
        }

        public int GetChangedNodeIndex()
        {
            return this._iIndex;
        }
        #endregion
    }
}
