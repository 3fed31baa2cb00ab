/*
 * Dialog for choosing a communication channel of a DTM. Initialize fills the tree with DTMs and
 * their channels. Selection changes record the chosen channel ID and its DTM's GUID, and OK is
 * enabled only for a channel row.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.FdtIntegration
{
	public partial class SelectCommDtmForm : Form
	{
		DtmTreeTableModel _model = new DtmTreeTableModel();
		string _stSelectedChannel = string.Empty;
		Guid _objectGuid = Guid.Empty;

		public SelectCommDtmForm(string stDeviceName)
		{
			InitializeComponent();

			_treeTableView.Model = _model;
			_groupBox.Text = stDeviceName;
			_label.Text = Strings.SelectCommunicationChannel;
		}

		internal void Initialize(CommDtmInfo[] infos)
		{
			_model.Refill(infos);
			// Expanded so channel rows are visible without opening each DTM.
			_treeTableView.ExpandAll();
		}

		internal void Initialize(CommDtmInfo info)
		{
			Initialize(new CommDtmInfo[] { info });
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// Subscribed once a window handle exists, and removed in OnHandleDestroyed.
			_treeTableView.SelectionChanged += OnSelectionChanged;
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			_treeTableView.SelectionChanged -= OnSelectionChanged;
			base.OnHandleDestroyed(e);
		}

		public string SelectedChannelID
		{
			get { return _stSelectedChannel; }
		}

		public Guid SelectedCommDtmGuid
		{
			get { return _objectGuid; }
		}
		#region TreeTableView
		public void OnSelectionChanged(object sender, EventArgs e)
		{
			ITreeTableNode selectedNode = null;

			if (_treeTableView.SelectedNodes.Count > 0)
			{
				selectedNode = _treeTableView.GetModelNode(_treeTableView.SelectedNodes[0]);
			}

			if (selectedNode is ChannelNode)
			{
				_stSelectedChannel = (string)selectedNode.GetValue(0);
				// A channel's parent is the DtmNode that added it through AddChild.
				_objectGuid = ((DtmNode)selectedNode.Parent).ObjectGuid;
				_okButton.Enabled = true;
			}
			else
			{
				_stSelectedChannel = string.Empty;
				// A selected DTM row still records its GUID, but with no channel OK stays
				// disabled; with nothing selected the GUID is empty.
				_objectGuid = selectedNode != null ? ((DtmNode)selectedNode).ObjectGuid : Guid.Empty;
				_okButton.Enabled = false;
			}
		}
		#endregion
		private void _okButton_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			// Detaching here keeps the recorded channel and GUID from changing after OK is
			// pressed.
			_treeTableView.SelectionChanged -= OnSelectionChanged;
		}
	}
}
