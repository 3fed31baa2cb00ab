/*
 * Shows each user group's access right as a row of three checkbox columns and writes the edited
 * rights back into the caller's list. The constructor hands the list to an AccessRightsModel,
 * whose nodes apply the editing rules. AfterEdit tells the model which row was edited.
 * SetNodeToDefault copies the checkbox state back into the list entries, row by row. When the
 * hierarchy flag is set, RightsInHierarchy checks that the incoming rights are ordered, and the
 * checkbox gets an error icon if they are not.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.PropertyView
{
	[AssociatedOnlineHelpTopic("core_Visualization.chm::/visu_access_rights.htm")]
	public partial class AccessRightsDialog : Form
	{

		#region Windows forms constructor and GenerateData
		/// <summary>
		/// groupNamesAndRights must hold IVisuAccessRightInfo entries, and their order becomes the
		/// row order. bShowErrorProvider puts an error icon on the OK button. bHierarchy selects
		/// the layer model and is shown on a checkbox that the user cannot toggle, because the
		/// designer turns its AutoCheck off.
		/// </summary>
		public AccessRightsDialog(ArrayList groupNamesAndRights, bool bShowErrorProvider, bool bHierarchy)
		{
			// The InitializeComponent() call is required for Windows Forms designer support.
			InitializeComponent();
			_groupsAndRights = groupNamesAndRights;

			_accesModel = new AccessRightsModel();
			// Initialize adds one root node per entry, so row i, model node i and list entry i all
			// correspond; SetNodeToDefault relies on this.
			_accesModel.Initialize(_groupsAndRights, bHierarchy);
			_ttvElementRights.Model = _accesModel;
      _BoxStufenModell.Checked = bHierarchy;
            
			if (bShowErrorProvider)
			{
				this._errorProvider.SetError(button_ok, Strings.GetString("UserMgmt_GroupsChanged"));
			}
			// Only the incoming order is checked here. The icon appears when some entry has a
			// higher right value than the entry after it.
			if (bHierarchy && !RightsInHierarchy())
                this._errorProviderHierarchy.SetError(_BoxStufenModell, Strings.GetString("UserMgmt_HierarchyError"));
            
			this._toolTipHierarchy.SetToolTip(_BoxStufenModell, Strings.GetString("UserMgmt_HierarchyTooltip"));
			this._toolTipHierarchy.SetToolTip(_labelCheckbox, Strings.GetString("UserMgmt_HierarchyTooltip"));
		}
		#endregion

		#region Public methods

		#region Getter
        public ArrayList GroupsAndRights
        {
            get { return _groupsAndRights; }
        }
		#endregion

        /// <summary>
        /// Copies each row's checkboxes into the matching list entry. It returns true only if no
        /// row has OnlyVisible or Invisible checked. If several flags are checked, the later check
        /// wins, so Invisible beats OnlyVisible and OnlyVisible beats Operable. A row with no flag
        /// checked keeps its previous right.
        /// </summary>
        public bool SetNodeToDefault()
        {
            bool bOperable = false;
            bool bVisible = false;
            bool bInvisible = false;
            bool isDefOp = true;
            IVisuAccessRightInfo info = (IVisuAccessRightInfo)ComponentManager.Singleton.CreateInstance(Utilities.Guids.VisuAccessRightInfo);
            
            int anzahlNode = _ttvElementRights.GetNodeCount(false);
            for (int i = 0; i < anzahlNode; i++)
            {
                TreeTableViewNode node = _ttvElementRights.GetNodeAtRow(i);
                ITreeTableNode innerNode = _ttvElementRights.GetModelNode(node);
                // Row i is read against list entry i, and the updated entry is stored back at the
                // same index.
                info = (IVisuAccessRightInfo)_groupsAndRights[i];
                bOperable = (bool)innerNode.GetValue(AccessRightsNode.COLIDX_OPERABLE);
                if (bOperable == true)
                {
                    info.AccessRight = VisuAccessRightType.Operable;
                }
                bVisible = (bool)innerNode.GetValue(AccessRightsNode.COLIDX_VISIBLE);
                if (bVisible == true)
                {
                    isDefOp = false;
                    info.AccessRight = VisuAccessRightType.OnlyVisible;
                }
                bInvisible = (bool)innerNode.GetValue(AccessRightsNode.COLIDX_INVISIBLE);
                if (bInvisible == true)
                {
                    isDefOp = false;
                    info.AccessRight = VisuAccessRightType.Invisible;
                }
                _groupsAndRights[i] = info;
            }
            return isDefOp;
        }
		#endregion

		#region Event handlers
		/// <summary>
		/// Records the edited row's index in the model. AccessRightsNode.SetValue reads that index
		/// to decide which way to spread a change to the other rows.
		/// </summary>
		public void _ttvElementRights_AfterEdit(object sender, EventArgs e)
		{
			TreeTableViewEditEventArgs args = e as TreeTableViewEditEventArgs;

			int index = args.Node.Index;
			AccessRightsModel model = (AccessRightsModel)_ttvElementRights.Model;
			model.SetChangedNodeIndex(index);
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Returns true when the list has fewer than two entries, or when each entry's AccessRight
		/// is no greater than the next one by the enum's underlying values. For example, with three
		/// entries where entry 1 exceeds entry 2, the loop stops at i = 2 and returns false.
		/// </summary>
		private bool RightsInHierarchy()
		{
			if (_groupsAndRights.Count > 1)
			{
				int count = _groupsAndRights.Count;
				IVisuAccessRightInfo info2 = (IVisuAccessRightInfo)ComponentManager.Singleton.CreateInstance(Utilities.Guids.VisuAccessRightInfo);
				IVisuAccessRightInfo info1 = (IVisuAccessRightInfo)ComponentManager.Singleton.CreateInstance(Utilities.Guids.VisuAccessRightInfo);
				bool bHier = true;
				for (int i = 1; i < count; i++)
				{
					info2 = (IVisuAccessRightInfo)_groupsAndRights[i];
					info1 = (IVisuAccessRightInfo)_groupsAndRights[i - 1];
					if (info1.AccessRight > info2.AccessRight)
					{
						bHier = false;
						break;
					}
				}
				return bHier;
			}
			else
				return true;
		}
		#endregion
	}
}
