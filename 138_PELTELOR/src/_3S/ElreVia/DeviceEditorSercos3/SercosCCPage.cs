/*
 * Shows one connector's cross-communication entries in a tree table and lets the user add, edit
 * and delete them. Reload builds a fresh SercosCCModel and fills it from the connector through
 * Sercos3CrossConfigHelper. RefreshTable then judges each producer and consumer valid only if its
 * object still exists in the project and the device's full cross-communication list still contains
 * it. Add, edit and delete change only the model and set _bChanged. Save writes the root nodes'
 * CrossCommunication objects back to the connector when committed. A ParameterChanged event from
 * the frame only sets _bReload, and the next Paint reloads unless unsaved changes are pending.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Controls.Collections;
using PELTELOR.ElreVia;
using System.Drawing;
using PELTELOR.ElreVia.Core.OnlineHelp;
using System.Drawing.Drawing2D;

namespace PELTELOR.ElreVia.DeviceEditorSercos3
{
	[AssociatedOnlineHelpTopic("core_SercosIII_Configuration_Editor.chm::/f_SercosIII_configuration.htm")]
	public partial class SercosCCPage : System.Windows.Forms.UserControl, IEditorPage3, IEditorPageAppearance
	{

		#region Constructor
		public SercosCCPage()
		{
			InitializeComponent();
		}

		//
		// Members
		//

		private IConnectorEditorFrame _ParentFrame = null;
		private int _ConnectorId = 0;
		/// <summary>
		/// Set by ParameterChanged and consumed by the next Paint, which reloads only while
		/// _bChanged is false, so pending edits are not replaced by a reload.
		/// </summary>
		private bool _bReload = false;
		private bool _bEditAccepted = false;
		/// <summary>
		/// True while Reload runs; SetProjectChange does nothing while it is set, so model changes
		/// made during loading are not counted as user edits.
		/// </summary>
		private bool _bReloadActive = false;
		/// <summary>
		/// Unsaved-edit flag: set by SetProjectChange, cleared by a committed Save, and while true
		/// Paint skips any pending reload.
		/// </summary>
		private bool _bChanged = false;
		private System.Collections.Generic.List<CrossCommunication> _liCrossCC = new System.Collections.Generic.List<CrossCommunication>();
		private SercosCCModel _model = null;

		#endregion	//constructor

		#region IEditorPage

		public string PageName
		{
			get { return strings.Sercos3CCPageName; }
		}

		public System.Windows.Forms.Control Control
		{
			get { return this; }
		}

		public System.Drawing.Icon Icon
		{
			get { return null; }
		}

		#endregion	//IEditorPage

		#region IEditorPage2

		public IConnectorEditorFrame ConnectorEditorFrame
		{
			get { return _ParentFrame; }
			set
			{
				// Assigning null detaches the ParameterChanged handler from the current frame;
				// assigning a frame stores it and subscribes, so a parameter change schedules a
				// reload.
				if (value == null && _ParentFrame != null)
				{
					_ParentFrame.ParameterChanged -= new ParameterChangedEventHandler(_ehParameterChanged);
				}
				else if (value != null)
				{
					_ParentFrame = value;
					_ParentFrame.ParameterChanged += new ParameterChangedEventHandler(_ehParameterChanged);
				}
			}
		}

		public int ConnectorId
		{
			get { return _ConnectorId; }
			set
			{
				_ConnectorId = value;
			}
		}

		#endregion	//IEditorPage2

		#region eventhandling

		private void _ehParameterChanged(object sender, ParameterChangedEventArgs e)
		{
			_bReload = true;
		}

		private void SercosCCPage_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Several parameter changes before a repaint set the same flag and cause one rebuild.
			// RefreshTable runs on every paint, so the validity colours follow changes made
			// elsewhere in the project.
			if (_bReload && !_bChanged)
			{
				_bReload = false;
				Reload();
			}

			RefreshTable();
		}

		#endregion	//eventhandling

		#region implementation

		/// <summary>
		/// Replaces the model rather than clearing it, then loads entries, recomputes validity and
		/// fits the columns. Any exception is swallowed, leaving whatever was built so far, and the
		/// finally block always clears _bReloadActive.
		/// </summary>
		public void Reload()
		{
			_bReloadActive = true;
			try
			{
				try
				{
					_model = new SercosCCModel(_crossTree);
					_crossTree.Model = _model;
					LoadConfig();
					RefreshTable();
					AdjustColumnWidths();
				}
				catch
				{
				}
			}
			finally
			{
				_bReloadActive = false;
			}
		}

		private void LoadConfig()
		{
			// A null connector leaves the freshly created model empty.
			IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, false);

			if (connector != null)
			{
				System.Collections.Generic.List<CrossCommunication> liCrossCC = Sercos3CrossConfigHelper.LoadConfig(connector);
				foreach (CrossCommunication cc in liCrossCC)
				{
					_model.AddNode(cc);
				}
			}
		}

		/// <summary>
		/// Recomputes CCProducerValid and CCConsumerValid for every top-level row and its children;
		/// the renderer paints invalid cells red. A flag starts false for each check, so an object
		/// missing from the project, or absent from the device's current list, marks that side
		/// invalid.
		/// </summary>
		private void RefreshTable()
		{
			int nProj = ConnectorEditorFrame.GetAssociatedDeviceObject(false).MetaObject.ProjectHandle;
            System.Collections.Generic.List<CrossCommunication> crossCCs = Sercos3CrossConfigHelper.GetAllCrossCommunication(ConnectorEditorFrame.GetAssociatedDeviceObject(false));
		
            // all producer/consumer pairs
			for (int i = 0; i < GetNodeCount(); i++)
			{
                CCNode node = GetNode(i);
				if (node != null)
				{
					bool bConsumerFound = false;
					bool bProducerFound = false;

                    // all consumer
                    if (node.HasChildren)
                    {
                        for (int n = 0; n < node.ChildCount; n++)
                        {
                            // Reset for each child, so one child's result does not carry over to
                            // the next.
                            bConsumerFound = false;
                            CCNode child = (CCNode)node.GetChild(n);

                            if(child.Setting != null &&
                                SystemInstances.ObjectMgr.ExistsObject(nProj, child.Setting.ObjectGuid))
                            {
                                foreach (CrossCommunication cc in crossCCs)
                                {
                                    if (cc.ContainsConsumer(child.Setting))
                                    {
                                        bConsumerFound = true;
                                        break;
                                    }
                                }
                            }

                            child.CCConsumerValid = bConsumerFound;
                        }
                    }

                    
                    // The child loop reused this flag, so it is reset before the root row's own
                    // consumer is judged.
                    bConsumerFound = false;
                    
					if (SystemInstances.ObjectMgr.ExistsObject(nProj, node.ItemData.Producer.ObjectGuid))
					{
						foreach (CrossCommunication cc in crossCCs)
						{
							if (cc.ProducerEquals(node.ItemData.Producer))
							{
								bProducerFound = true;
							}
						}
					}

					// first (default) consumer
					if (node.ItemData.Consumer.Count > 0)
					{
						// The root row displays Consumer[0], and further consumers are the child
						// rows checked above. With no consumers the root's consumer flag stays
						// false.
						CCSetting consumer = (CCSetting)node.ItemData.Consumer[0];
						if (SystemInstances.ObjectMgr.ExistsObject(nProj, consumer.ObjectGuid))
						{
							foreach (CrossCommunication cc in crossCCs)
							{
								if (cc.ContainsConsumer(consumer))
								{
									bConsumerFound = true;
								}
							}
						}
					}
					node.CCProducerValid = bProducerFound;
					node.CCConsumerValid = bConsumerFound;
				}
			}
		
		}

		/// <summary>
		/// Writes only on commit with pending changes. Each root node's ItemData holds the whole
		/// CrossCommunication, including the consumers shown as child rows, so only top-level rows
		/// are collected.
		/// </summary>
		public void Save(bool bCommit)
		{
			if (bCommit && _bChanged)
			{
				_bChanged = false;
				IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, true);
				if (connector != null)
				{
                    // convert SercosCCNodes --> CrossCommunications
                    List<CrossCommunication> ccs = new List<CrossCommunication>();

                    for (int i = 0; i < GetNodeCount(); i++)
                    {
                        CCNode scc = GetNode(i);

                        ccs.Add(scc.ItemData);
                    }

					Sercos3CrossConfigHelper.SaveConfig(connector, ccs);
				}
			}
		}

		private void AdjustColumnWidths()
		{
			for (int i = 0; i < _crossTree.Columns.Count; i++)
			{
				_crossTree.AdjustColumnWidth(i, true);
			}
		}

		/// <summary>
		/// Returns the model node of the first selected row, or null when nothing is selected or
		/// the row does not map to a CCNode.
		/// </summary>
		private CCNode GetSelectedNode()
		{
			if (_crossTree.SelectedNodes.Count == 0)
			{
				return null;
			}

			TreeTableViewNode viewNode = _crossTree.SelectedNodes[0];
			return (_crossTree.GetModelNode(viewNode) as CCNode);
		}

        /// <summary>
        /// Returns null, not an empty array, when nothing is selected; the delete handler tests for
        /// null.
        /// </summary>
        private CCNode[] GetSelectedNodes()
        {
            if (_crossTree.SelectedNodes.Count == 0)
            {
                return null;
            }

            CCNode[] nodes = new CCNode[_crossTree.SelectedNodes.Count];
            for (int i = 0; i < _crossTree.SelectedNodes.Count; i++)
            {
                nodes[i] = (CCNode)_crossTree.GetModelNode(_crossTree.SelectedNodes[i]);
            }

            return nodes;
        }

		private int GetNodeCount()
		{
			return _crossTree.Nodes.Count;
		}

		/// <summary>
		/// The index counts top-level rows only; any failure, such as an index out of range, yields
		/// null.
		/// </summary>
		private CCNode GetNode(int iIndex)
		{
			try
			{
				TreeTableViewNode viewNode = _crossTree.Nodes[iIndex];
				return (_crossTree.GetModelNode(viewNode) as CCNode);
			}
			catch
			{
			}

			return null;
		}

        /// <summary>
        /// Removes from list every candidate that would duplicate an entry already on the page: one
        /// with the same producer as an existing entry, or one containing any of its consumers.
        /// selectedItem is compared by reference and skipped, so the entry being edited keeps its
        /// own producer and consumers selectable. Example: the page holds A (producer P1, consumers
        /// C1 and C2); candidates X (P1), Y (P2 with C2) and Z (P3 with C3) reduce to Z, while with
        /// selectedItem A all three stay.
        /// </summary>
        private void FilterList(List<CrossCommunication> list, CrossCommunication selectedItem)
        {
            int nCount = GetNodeCount();

            for (int i = 0; i < nCount; i++)
            {
                CrossCommunication item = GetNode(i).ItemData;

                if (selectedItem == null || item != selectedItem)
                {
                    // Walks backwards so that RemoveAt does not shift items that have not been
                    // visited yet.
                    for (int n = list.Count-1; n >= 0; n--)
                    {
                        CrossCommunication cc = list[n];
                        bool bRemove = item.ProducerEquals(cc.Producer);

                        foreach (CCSetting consumer in item.Consumer)
                        {
                            if (cc.ContainsConsumer(consumer))
                            {
                                bRemove = true;
                            }
                        }

                        if (bRemove)
                        {
                            list.RemoveAt(n);
                        }
                    }
                }
            }
        }

		#endregion	//implementation

		#region Events
		private void _btAddCC_Click(object sender, System.EventArgs e)
		{
			System.Collections.Generic.List<CrossCommunication> liCrossCC = Sercos3CrossConfigHelper.GetAllCrossCommunication(ConnectorEditorFrame.GetAssociatedDeviceObject(false));

			SercosSelectCCForm form = new SercosSelectCCForm();
            // Passing null filters against every existing entry, so the dialog offers only
            // producers and consumers not yet in use.
            FilterList(liCrossCC, null);
            form.AvailableCC = liCrossCC;

			if (form.ShowDialog() == DialogResult.OK)
			{
				CrossCommunication cc = (CrossCommunication)form.SelectionResult;
                _model.AddNode(cc);
                // Column widths are fitted once, when the first entry appears in an empty table.
                if (GetNodeCount() == 1)
                {
		            AdjustColumnWidths();
                }
                SetProjectChange(sender, e);
            }
			// The dialog is disposed whether or not it was confirmed.
			form.Dispose();
		}


		private void OnTreeTableViewSelectionChanged(object sender, EventArgs e)
		{
			SwitchOnOffButtons();
		}

		private void SwitchOnOffButtons()
		{
			CCNode scc = GetSelectedNode();
			// Edit and Delete are enabled only while the first selected row maps to a CCNode,
			// child rows included.
			bool bOwnableSelected = (scc != null);
			_btDeleteCC.Enabled = bOwnableSelected;
			_btEditCC.Enabled = bOwnableSelected;
		}

		private void SetProjectChange(object sender, EventArgs e)
		{
			// Ignored during Reload. Otherwise it marks unsaved changes and calls GetConnector
			// with true, as Save does before writing; the returned connector is not used.
			if (!_bReloadActive)
			{
				_bChanged = true;
				ConnectorEditorFrame.GetConnector(ConnectorId, true);
			}
		}

        private void _btEditCC_Click(object sender, EventArgs e)
        {
            CCNode node = GetSelectedNode();
            if (node != null)
            {
                // this is not the parent node
                if (node.ItemData == null)
                {
                    // Child rows carry only a CCSetting and no ItemData, so editing one edits its
                    // parent entry.
                    node = node.Parent as CCNode;
                }

                if (node != null)
                {
                    CrossCommunication currentCC = node.ItemData;

                    SercosSelectCCForm form = new SercosSelectCCForm();

                    System.Collections.Generic.List<CrossCommunication> available = Sercos3CrossConfigHelper.GetAllCrossCommunication(ConnectorEditorFrame.GetAssociatedDeviceObject(false));

                    // filter out
                    FilterList(available, currentCC);

                    // setup check buttons
                    foreach (CrossCommunication cc in available)
                    {
                        // Sets bEnabled on the candidate settings that match the current entry's
                        // producer or consumers, so the dialog opens with the current
                        // configuration marked.
                        if (cc.ProducerEquals(currentCC.Producer))
                        {
                            cc.Producer.bEnabled = true;
                        }
                        foreach (CCSetting consumer in cc.Consumer)
                        {
                            if (currentCC.ContainsConsumer(consumer))
                            {
                                consumer.bEnabled = true;
                            }
                        }
                    }
                    form.AvailableCC = available;

                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        CrossCommunication result = form.SelectionResult;

                        try
                        {
                            _crossTree.BeginUpdate();

                            //  set the new configuration
                            node.ItemData = result;

                            // remove all exeeding child nodes
                            while (node.ChildCount > result.Consumer.Count-1)
                            {
                                // Child rows hold the consumers from index 1 on, so Count-1
                                // children are needed and any surplus is removed from the front.
                                // Example: 4 children and a result with 3 consumers remove two,
                                // and the loop below rewrites the remaining two with Consumer[1]
                                // and Consumer[2].
                                CCNode child = node.GetChild(0) as CCNode;
                                if (child != null)
                                {
                                    _model.RemoveNode(child);
                                    _model.Invalidate(node);
                                }
                            }

                            // add/update child nodes for each consumer
                            for (int i = 1; i < result.Consumer.Count; i++)
                            {
                                // Reuses the existing child at position i-1 when there is one;
                                // otherwise it appends a new child row.
                                CCNode child = node.GetChild(i-1) as CCNode;
                                if (child != null)
                                {
                                    child.Setting = result.Consumer[i];
                                    _model.RaiseChanged(child);
                                }
                                else
                                {
                                    _model.AddChildNode(node, result.Consumer[i]);
                                }
                            }

                            // The root row's ItemData was replaced, so its producer and
                            // first-consumer cells need redrawing.
                            _model.RaiseChanged(node);

                            SetProjectChange(sender, e);
                        }
                        finally
                        {
                            _crossTree.EndUpdate();
                        }
                    }
                    form.Dispose();
                }           
            }
        }

        private void _btDeleteCC_Click(object sender, EventArgs e)
        {
            CCNode[] nodes = GetSelectedNodes();

            if (nodes != null)
            {
                // Asks once for the whole selection, with Yes as the default answer.
                PromptResult result = SystemInstances.Engine.MessageService.Prompt(strings.DeleteLine, PromptChoice.YesNo, PromptResult.Yes);

                if (result == PromptResult.Yes)
                {
                    // Marked before anything is removed, so the next committed Save writes the
                    // reduced list.
                    SetProjectChange(sender, e);

                    for (int i = 0; i < nodes.Length; i++)
                    {
                        // delete from producer/consumer list
                        if (nodes[i].Parent != null)
                        {
                            try
                            {
                                CCNode parent = nodes[i].Parent as CCNode;
                                // A child row's consumer is removed from the parent's
                                // CrossCommunication, because Save reads only root ItemData. A
                                // failure here is ignored, and the row is still removed.
                                parent.ItemData.Consumer.Remove(nodes[i].Setting);
                            }
                            catch
                            {
                                
                            }   
                        }

                        // delete node here
                        _model.RemoveNode(nodes[i]);
                    }
                }
            }
        }
		#endregion	//Events

		#region Key behaviour
		private void _parametersTree_KeyUp(object sender, KeyEventArgs e)
		{
			if (_bEditAccepted)
			{
				_bEditAccepted = false;
				return;
			}
			// The Delete key acts like the Delete button, including its confirmation prompt.
			if (e.KeyCode == Keys.Delete)
			{
				_btDeleteCC_Click(sender, new EventArgs());
			}
		}

		private void _parametersTree_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter opens the edit dialog; marking the key handled stops further processing of it.
			if (e.KeyChar == '\r')
			{
				_btEditCC_Click(sender, new EventArgs());
				e.Handled = true;
			}
		}

		#endregion

		#region ControlProps


		private void _crossTree_DoubleClick(object sender, EventArgs e)
		{
			CCNode node = GetSelectedNode();

			if (node != null)
			{
				_btEditCC_Click(sender, e);
			}
		}

		#endregion

		#region IEditorPage3 Members

		public void GetSelection(out long lPosition, out short sOffset, out int nLength)
		{
			// Reports no selection position: -1 for position and offset and a length of zero.
			lPosition = -1;
			sOffset = -1;
			nLength = 0;
		}

		public void Mark(long nPosition, int nLength, object tag)
		{
		}

		public void UnmarkAll(object tag)
		{
		}

		/// <summary>
		/// Clears the current selection, then looks for a row whose producer, first consumer or
		/// child consumer has an lPositionId equal to nPosition. A producer or first-consumer match
		/// ends the search. A producer match focuses the producer name column; any other match
		/// focuses the consumer name column.
		/// </summary>
		public void Select(long nPosition, int nLength)
		{
			foreach (TreeTableViewNode viewNode in _crossTree.SelectedNodes)
			{
				viewNode.Selected = false;
			}

			bool bDataFound = false;
			CCNode found = null;
			for (int i = 0; i < GetNodeCount(); i++)
			{
				CCNode node = GetNode(i);
				if (node != null && node.ItemData != null)
				{
					if (node.ItemData.Producer.lPositionId == nPosition)
					{
						found = node;
						bDataFound = true;
						break;
					}
					if (node.ItemData.Consumer.Count > 0 && ((CCSetting)node.ItemData.Consumer[0]).lPositionId == nPosition)
					{
						found = node;
						break;
					}
					for (int n = 0; n < node.ChildCount; n++)
					{
						CCNode child = (CCNode)node.GetChild(n);

						if (child != null && child.Setting.lPositionId == nPosition)
						{
							found = child;
							break;
						}
					}
				}
			}

			if (found != null)
			{
				TreeTableViewNode viewFound = _crossTree.GetViewNode(found);
				if (viewFound != null)
				{
					_crossTree.Focus();
					viewFound.Selected = true;
					if (!bDataFound)
					{
						viewFound.Focus(CCNode.COLUMN_CONSUMER_NAME);
					}
					else
					{
						viewFound.Focus(CCNode.COLUMN_PRODUCER_NAME);
					}
				}
			}
		}

		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			// The page offers no standard commands, so ExecuteStandardCommand has nothing to do.
			return false;
		}

		public void ExecuteStandardCommand(Guid commandGuid)
		{
		}

		public string PageIdentifier
		{
			get {return Sercos3Constants.SERCOSIIICCPAGE; }
		}

		#endregion
	}
}
