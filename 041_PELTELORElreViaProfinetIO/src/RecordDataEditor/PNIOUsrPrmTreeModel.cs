/*
 * Builds and backs a tree table of a device's parameter records: each record that the configured
 * submodule holds and that is not logically mapped becomes a root group node, with one child node
 * per visible reference in its description. DisplayRecordData rebuilds everything from scratch. It
 * keeps two flat lists for lookup by offsets or by index, and it publishes the summed record
 * length through DataLength. Resetting to defaults, refreshing values, and loading or saving
 * through the controller all act on those lists, and property notifications are raised only while
 * EnableEvents is true.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Controls.Controls;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ProfinetIO.Import;
using PELTELOR.ElreVia.ProfinetIO.Data;
using PELTELOR.ElreVia.ProfinetIO.Properties;
using PELTELOR.ElreVia.ProfinetIO.GSDML;
using PELTELOR.ElreVia.DeviceEditor.Util;
using System.ComponentModel;

namespace PELTELOR.ElreVia.ProfinetIO.RecordDataEditor
{
    /// <summary>
    /// Tree table model for user parameter tool control data (RecordData)
    /// </summary>
    internal class PNIOUsrPrmTreeModel : AbstractTreeTableModel, IParameterDataModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Column indices; they must follow the order of the AddColumn calls in the constructor,
        /// because nodes compare the column index they receive against these values.
        /// </summary>
        public const int COLIDX_PARAMETER = 0;
        public const int COLIDX_VALUE = 1;
        public const int COLIDX_DATATYPE = 2;
        public const int COLIDX_BYTEOFFSET = 3;
        public const int COLIDX_BITOFFSET = 4;
        public const int COLIDX_BITLENGTH = 5;
        public const int COLIDX_DEFAULTVALUE = 6;
        public const int COLIDX_VALUERANGE = 7;

        internal UserParameterController Controller
        {
            get { return _controller; }
            set { _controller = value; }
        }
        /// <summary>
        /// Must be assigned before LoadData or SaveData, which call it without a null check.
        /// </summary>
        private UserParameterController _controller;

        private bool _symbolic = true;
        /// <summary>
        /// Flat list of every visible parameter node across all groups, in display order; it is
        /// used for lookup by offsets and for refreshing values.
        /// </summary>
        private List<UsrPrmNode> userPrmNodes = new List<UsrPrmNode>();
        /// <summary>
        /// One entry per displayed record group; it is used for lookup by record index and for
        /// resetting defaults.
        /// </summary>
        private List<UsrPrmGroupNode> userPrmGroupNodes = new List<UsrPrmGroupNode>();

        /// <summary>
        /// Sum of the GSD lengths of every matched record, including logically mapped records that
        /// get no node.
        /// </summary>
        private uint _dataLength;
        

        /// <summary>
        /// Initializes a new instance of the <see cref="PNIOUsrPrmTreeModel"/> class.
        /// </summary>
        public PNIOUsrPrmTreeModel()
        {
            // The order of these calls defines the COLIDX_ positions; only the value column is
            // added with the final flag set to true, and it alone uses a DataRefCellEditor.
            this.UnderlyingModel.AddColumn(Strings.PNIOSlaveUsrPrm_ParameterColumn, HorizontalAlignment.Left, TooltipTreeTableViewRenderer.GetInstance(), TextBoxTreeTableViewEditor.TextBox, false);
            this.UnderlyingModel.AddColumn(Strings.PNIOSlaveUsrPrm_ValueColumn, HorizontalAlignment.Left, TooltipTreeTableViewRenderer.GetInstance(), new DataRefCellEditor(), true);
            this.UnderlyingModel.AddColumn(Strings.PNIOSlaveUsrPrm_DataTypeColumn, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            this.UnderlyingModel.AddColumn(Strings.PNIOSlaveUsrPrm_ByteOffsetColumn, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            this.UnderlyingModel.AddColumn(Strings.PNIOSlaveUsrPrm_BitOffsetColumn, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            this.UnderlyingModel.AddColumn(Strings.PNIOSlaveUsrPrm_BitLengthColumn, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            this.UnderlyingModel.AddColumn(Strings.PNIOSlaveUsrPrm_DefaultValueColumn, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            this.UnderlyingModel.AddColumn(Strings.PNIOSlaveUsrPrm_ValueRangeColumn, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
        }

        /// <summary>
        /// Gets or sets a value indicating whether [display symbolic].
        /// </summary>
        /// <value><c>true</c> if [display symbolic]; otherwise, <c>false</c>.</value>
        public bool Symbolic
        {
            get { return this._symbolic; }
            set { this._symbolic = value; }
        }

        public uint DataLength
        {
            get { return this._dataLength; }
            private set 
            {
                this._dataLength = value;
                // A notification is raised on every set, even when the value is unchanged, unless
                // EnableEvents is false.
                this.NotifyPropertyChanged("DataLength");
            }
        }
        

        /// <summary>
        /// Invalidates this instance.
        /// </summary>
        public void Invalidate()
        {
            // With no root nodes, nothing is raised.
            if (this.UnderlyingModel.Sentinel.ChildCount > 0)
            {
                ITreeTableNode child = this.UnderlyingModel.Sentinel.GetChild(0);

				// Root group nodes report a null Parent, so for them the index comes from the
				// sentinel.
				int nIndex = child.Parent != null ? child.Parent.GetIndex(child) : UnderlyingModel.Sentinel.GetIndex(child);
                // Only the first root is passed as the changed node.
                RaiseStructureChanged(new TreeTableModelEventArgs(null, nIndex, child));
            }
        }

        /// <summary>
        /// Displays the record data.
        /// </summary>
        /// <param name="gsd">The device description.</param>
        /// <param name="submodules"></param>
        /// <param name="gsdSubmodules"></param>
        internal void DisplayRecordData(ISO15745Profile gsd, List<Submodule> submodules, List<GsdSubmodule> gsdSubmodules)
        {
            // Both lookup lists and the root nodes are cleared first, so a second call replaces
            // the previous display instead of appending to it.
            this.userPrmNodes.Clear();
            this.userPrmGroupNodes.Clear();

            this.UnderlyingModel.ClearRootNodes();

            uint dataLength = 0;

            foreach (GsdSubmodule gsdSubmodule in gsdSubmodules)
            {
                // The configured submodule is paired with its GSD description by subslot number;
                // the first match wins, and GSD submodules without a configured counterpart
                // contribute nothing.
                Submodule submodule = submodules.Find(delegate(Submodule match)
                            {
                                return match.subslotNumber == gsdSubmodule.subslotNumber;
                            }
                            );
                if (submodule != null)
                {
                    foreach (GsdRecordData gsdRecordData in gsdSubmodule.recordData)
                    {
                        // Records are paired by index; a GSD record that the submodule does not
                        // hold is neither counted nor shown.
                        RecordData recordData = submodule.recordData.Find(
                            delegate(RecordData match)
                            {
                                return match.index == gsdRecordData.index;
                            }
                        );

                        if (recordData != null)
                        {
							// The length is added before the mapping check. For example, two
							// matched records of 4 and 8 bytes, one of them logically mapped, give
							// a DataLength of 12 but only one group node.
							dataLength += gsdRecordData.length;
							
							if (!recordData.isMappedLogical)
							{
                            	UsrPrmGroupNode recordDataNode = this.CreateRecordDataNode(gsd, recordData, gsdRecordData);
							
								if (recordDataNode != null)
									this.userPrmGroupNodes.Add(recordDataNode);
							}
                        }
                    }
                }
			}
			
			// Set once after the loops, so each rebuild raises a single notification.
			this.DataLength = dataLength;
        }

		/// <summary>
		/// Displays the record data.
		/// </summary>
		/// <param name="gsd">The device description.</param>
		/// <param name="submodule">The submodule.</param>
		/// <param name="gsdSubmodule">The GSD submodule.</param>
		internal void DisplayRecordData(ISO15745Profile gsd, Submodule submodule, GsdSubmodule gsdSubmodule)
		{
			// Performs the same rebuild as the list overload for one submodule; the two arguments
			// are used as given, without comparing their subslot numbers.
			this.userPrmNodes.Clear();
			this.userPrmGroupNodes.Clear();

			this.UnderlyingModel.ClearRootNodes();

			uint dataLength = 0;

			foreach (GsdRecordData gsdRecordData in gsdSubmodule.recordData)
			{
				RecordData recordData = submodule.recordData.Find(
					delegate(RecordData match)
					{
						return match.index == gsdRecordData.index;
					}
				);

				if (recordData == null)
					continue;

				dataLength += gsdRecordData.length;
				
				if (!recordData.isMappedLogical)
				{
					UsrPrmGroupNode recordDataNode = this.CreateRecordDataNode(gsd, recordData, gsdRecordData);
				
					if (recordDataNode != null)
						this.userPrmGroupNodes.Add(recordDataNode);
				}
			}
			
			this.DataLength = dataLength;
		}
		
        /// <summary>
        /// Returns null when the record description has no Ref list. Otherwise the group is added
        /// as a root node before its children are attached, and an empty Ref array still yields a
        /// childless group.
        /// </summary>
        private UsrPrmGroupNode CreateRecordDataNode(ISO15745Profile gsd, RecordData recordData, GsdRecordData gsdRecordData)
        {
            ParameterRecordDataT recordDataItem = gsdRecordData.recordDataItem;
            if (recordDataItem.Ref != null)
            {
                UsrPrmGroupNode recordDataGroupNode = new UsrPrmGroupNode(this, gsd, gsdRecordData, recordData);
                base.UnderlyingModel.AddRootNode(recordDataGroupNode);

                foreach (RecordDataRefT recordDataRefItem in recordDataItem.Ref)
                {
					// Hidden references get no node, so GetUsrPrmNode cannot find them either.
					if (recordDataRefItem.Visible)
					{
                        UsrPrmNode recordDataNode = new UsrPrmNode(this, recordDataRefItem, gsd, recordData);
                        recordDataGroupNode.AddChild(recordDataNode);
                        userPrmNodes.Add(recordDataNode);
					}
                }

                return recordDataGroupNode;
            }

            return null;
        }

        /// <summary>
        /// Gets the usr PRM node.
        /// </summary>
        /// <param name="selectedRecord"></param>
        /// <returns></returns>
        internal UsrPrmNode GetUsrPrmNode(RecordDataRefT selectedRecord)
        {
            // Matches on byte and bit offset only, not on record index, so when two records hold a
            // parameter at the same offsets the node built first is returned; returns null if
            // nothing matches.
            foreach (UsrPrmNode node in this.userPrmNodes)
            {
                if (node.RecordDataRef != null &&
                    node.RecordDataRef.ByteOffset == selectedRecord.ByteOffset &&
                    node.RecordDataRef.BitOffset == selectedRecord.BitOffset)
                    return node;
            }

            return null;
        }
		
		/// <summary>
		/// Returns the first displayed group whose record has the same index, or null.
		/// </summary>
		internal UsrPrmGroupNode GetUsrPrmGroupNode(RecordData recordData)
		{
			foreach (UsrPrmGroupNode node in this.userPrmGroupNodes)
			{
				if ((node.RecordData != null) &&
					(node.RecordData.index == recordData.index))
				{
					return node;
				}
			}
			
			return null;
		}

        #region Parameter data model Members
        /// <summary>
        /// Loads the data.
        /// </summary>
        /// <param name="con">The device connection.</param>
        public void LoadData(IConnector con)
        {
            Controller.LoadData(con);
        }

        /// <summary>
        /// Saves the data.
        /// </summary>
        /// <param name="con">The device connection.</param>
        public void SaveData(IConnector con)
        {
            Controller.SaveData(con);
        }

        /// <summary>
        /// Checks if reload is required
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PELTELOR.ElreVia.DeviceObject.ParameterChangedEventArgs"/> instance containing the event data.</param>
        /// <returns>True if the module parameters or record data changed, otherwise false.</returns>
        public bool CheckReload(Object sender, ParameterChangedEventArgs e)
        {
            // A reload is needed when the changed parameter is the module parameter set or any ID
            // that the factory recognizes as record data.
            long paramId = e.Parameter.Id;

			if (paramId == Parameters.ModuleParameters.Id)
			{
				return true;
			}
			
            //check record data parameter
            if (ParamIDFactory.CheckIsRecordDataID(paramId))
                return true;

            return false;
        }
		#endregion
		

		#region PropertyChange

        public event PropertyChangedEventHandler PropertyChanged;
		
        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <param name="info">The info.</param>
        internal void NotifyPropertyChanged(string info)
        {
            // While EnableEvents is false, notifications are dropped rather than queued, so
            // listeners miss those changes.
            if (PropertyChanged != null && EnableEvents)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
		
		/// <summary>
		/// Gets or sets a value indicating whether [enable events].
		/// </summary>
		/// <value><c>true</c> if [enable events]; otherwise, <c>false</c>.</value>
		public bool EnableEvents
		{
			get { return _bEnableEvents; }
			set { _bEnableEvents = value; }
		}
		
		private bool _bEnableEvents = true;

		#endregion
		

		#region Default

		/// <summary>
		/// Sets the defaults.
		/// </summary>
		internal void SetDefaults()
		{
			// Each group puts its GSD default bytes back into its record; the single RecordData
			// notification follows only after every group has been reset.
			foreach (UsrPrmGroupNode groupNode in this.userPrmGroupNodes)
			{
				groupNode.SetDefaultValue();
			}
			
			this.NotifyPropertyChanged("RecordData");
		}

		#endregion
		

		#region Refresh

        internal void UpdateValues()
        {
            // Only visible parameter nodes are refreshed; group nodes hold no value of their own.
            foreach (UsrPrmNode node in this.userPrmNodes)
            {
                node.UpdateValue();
            }
        }

		#endregion
    }
}
