/*
 * Runs a PROFIBUS scan through its ScanDialogController and shows each scanned station as a root
 * row in a tree table, with child rows built from the station's IO configuration and its projected
 * modules. The form scans once on load and again on each Scan click, and any scan failure shows a
 * message and closes the form. Controller must be assigned before the form is shown, because Load
 * calls Controller.Scan. DisplaySlaves rebuilds all rows and keeps previously expanded stations
 * expanded, while UpdateModel rebuilds the children of one station. Selection changes pass the
 * chosen stations and slots to the controller, which decides whether Copy to project is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.DeviceScan;
using PELTELOR.ElreVia.DeviceEditorProfibus.Data;



namespace PELTELOR.ElreVia.DeviceEditorProfibus.Scan
{
    [AssociatedOnlineHelpTopic("core.DeviceScan.Devices.chm::/Scan_devices.htm")] 
    public partial class DeviceScanForm : Form
    {
        #region Attributes
        /// <summary>
        /// Performs the scan, project lookups, GSD loading and copying; assigned from outside
        /// through Controller.
        /// </summary>
        private ScanDialogController _controller;
        /// <summary>
        /// Model behind _treeTable; DisplaySlaves clears and refills its root nodes on every call.
        /// </summary>
        private ScanTableModel tableModel = new ScanTableModel();
        /// <summary>
        /// Mirrors the root nodes currently in tableModel, so rows can be found by station address
        /// and their expanded state read before a rebuild.
        /// </summary>
        private List<ScanTableNode> nodes = new List<ScanTableNode>();
        /// <summary>
        /// Scratch list of the station addresses whose rows were expanded before the latest
        /// rebuild; it is cleared at the start of each DisplaySlaves.
        /// </summary>
        private List<byte> expandedNodes = new List<byte>();
        #endregion

        public DeviceScanForm()
        {
            InitializeComponent();
            
            // Copy stays disabled until OnSelectionChanged finds that the controller allows it.
            _btCopyProject.Enabled = false;
            
            _treeTable.Model = tableModel;
            _treeTable.SelectionChanged += OnSelectionChanged;

        }

        #region Properties
        internal ScanDialogController Controller
        {
            get
            {
                return _controller;
            }
            set
            {
                _controller = value;
            }
        }

        /// <summary>
        /// Subscribes to project events only while a window handle exists; OnHandleDestroyed
        /// removes the same handlers. This dereferences PrimaryProject directly, so a primary
        /// project must exist when the handle is created.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            SystemInstances.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
            SystemInstances.Engine.Projects.PrimaryProject.SelectionChanged += new ProjectChangedEventHandler(OnGlobalObjectSelectionChanged);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            SystemInstances.Engine.Projects.PrimaryProjectSwitched -= OnPrimaryProjectSwitched;
            // The primary project can be null at teardown, so its selection handler is detached
            // only when a project is present.
            if(SystemInstances.Engine.Projects.PrimaryProject != null)
            {
                SystemInstances.Engine.Projects.PrimaryProject.SelectionChanged -= OnGlobalObjectSelectionChanged;
            }
        }

        /// <summary>
        /// Detaches from the old project's selection event and then closes the form, so it never
        /// attaches to the new project.
        /// </summary>
        private void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
        {
            if(oldProject != null)
            {
                oldProject.SelectionChanged -= this.OnGlobalObjectSelectionChanged;
            }
            Close();
        }

        /// <summary>
        /// Forwards selection changes in the primary project to the controller, which updates its
        /// device tree selection.
        /// </summary>
        void OnGlobalObjectSelectionChanged(IProject project)
        {
            Controller.ChangeDeviceTreeSelection(project);
        }

        #endregion

        #region EventHandling
        private void DeviceScanForm_Load(object sender, EventArgs e)
        {
            // The form is centred first and then scans at once, so rows appear without a Scan
            // click.
            CenterToParent();
            PerformScan();
        }

        private void _btScan_Click(object sender, EventArgs e)
        {
            PerformScan();
        }

        /// <summary>
        /// Disables Scan while a scan runs so it cannot be started twice; the finally block turns
        /// it back on even when a handler has closed the form. OnlineManagerException is wrapped in
        /// the connection-error text, and any other unexpected exception is wrapped in the generic
        /// error text.
        /// </summary>
        private void PerformScan()
        {
            _btScan.Enabled = false;
            try
            {
                Controller.Scan();
            }
            catch (ApplicationNotLoggedInException exx)
            {
                SystemInstances.Engine.MessageService.Error(exx.Message);
                Close();
            }
            catch (UnknownCommandException exx)
            {
                SystemInstances.Engine.MessageService.Error(exx.Message);
                Close();
            }
            catch (OnlineManagerException exx)
            {
                SystemInstances.Engine.MessageService.Error( 
                    string.Format(Strings.ErrorDeviceConnection, exx.Message));
                Close(); // Cancel
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(string.Format(Strings.UnexpectedError, ex.Message));
                Close(); // Cancel
            }
            finally
            {
                _btScan.Enabled = true;         
            }
        }

        private void DeviceScanForm_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private void _btCopyProject_Click(object sender, EventArgs e)
        {
            Controller.CopyToProject();
        }

        #endregion

        #region Interaction
        /// <summary>
        /// Expanded state is read before ClearRootNodes, because the old rows are gone afterwards.
        /// Example: stations 3 and 5 are shown with only 3 expanded, and a rescan returns 3, 5 and
        /// 7; then 3 is expanded again, and 5 and 7 stay collapsed. Errors during the rebuild are
        /// reported, but the form stays open.
        /// </summary>
        internal void DisplaySlaves(List<ScanInfo> scanInfos)
        {
            expandedNodes.Clear();
            foreach(ScanTableNode node in nodes)
            {
                if(_treeTable.GetViewNode(node).Expanded)
                {
                    expandedNodes.Add(node.ScanInfo.stationAddress);
                }
            }
            try
            {
                // BeginUpdate is paired with EndUpdate in the finally block so the view is
                // released even if building a node throws.
                _treeTable.BeginUpdate();
                try
                {
                    tableModel.ClearRootNodes();
                    nodes.Clear();
                    ScanTableNode node;
                    foreach (var scanInfo in scanInfos)
                    {
                        node = CreateSlaveNode(scanInfo);
                        nodes.Add(node);
                        tableModel.AddRootNode(node);
                        if(expandedNodes.Contains(scanInfo.stationAddress))
                        {
                            // Expanding happens after AddRootNode, so the node is already in the
                            // model when its view node is looked up.
                            _treeTable.GetViewNode(node).Expand();
                        }
                    }
                }
                finally
                {
                    _treeTable.EndUpdate();
                }
                _treeTable.FitToControl(true, false, true);
            }
            catch(Exception exception)
            {
                SystemInstances.Engine.MessageService.Error(exception.Message);
            }
            
        }


        /// <summary>
        /// Creates a root row under the model's sentinel and links it to the ScanInfo and to the
        /// projected slave found by station address. The slave and the GSD loaded for it may be
        /// null. Child rows are added only when the scan delivered an IO configuration.
        /// </summary>
        private ScanTableNode CreateSlaveNode(ScanInfo scanInfo)
        {
            var node = new ScanTableNode(Controller, tableModel, tableModel.Sentinel);
            node.ScanInfo = scanInfo;
            var slave = Controller.FindProjectedSlave(scanInfo.stationAddress);
            node.ProjectedSlave = slave;
            node.Gsd = Controller.LoadGsd(slave); // could be null

            if(scanInfo.providesIOConfig)
            {
                AddSubNodes(node, scanInfo, slave);
            }
            return node;
        }

        /// <summary>
        /// IO channels are decoded first with the extended format chosen by the controller. If that
        /// decoding reports an encoding while no GSD is loaded, the channels are decoded again
        /// without the extended format.
        /// </summary>
        private void AddSubNodes(ScanTableNode node, ScanInfo scanInfo, SlaveConfig slave)
        {
            var isExtSif = Controller.CheckExtendedSIFenabled(node.Gsd, slave);
            IdentifierFormat encoding = null;

            List<IdentifierFormat> ioConfigs 
                = ScanIOConfig.GetIOChannels(scanInfo.ioConfig, isExtSif, out encoding);

            if(encoding != null && node.Gsd == null)
            {
                ioConfigs = ScanIOConfig.GetIOChannels(scanInfo.ioConfig, false, out encoding);
            }

            // Removes only trailing empty entries: [A, empty, B, empty, empty] becomes [A, empty,
            // B], and the interior empty entry keeps its slot.
            while (ioConfigs.Count > 0 && ioConfigs[ioConfigs.Count - 1].IsEmpty)
            {
                ioConfigs.RemoveAt(ioConfigs.Count - 1);
            }
            
            List<ModuleDevice> modules = new List<ModuleDevice>();
            if(slave != null)
            {
                modules = slave.modules;
            }
            // A compact device gets at most one child row, which holds all IO channels and only
            // the first projected module. No child is added when there are neither modules nor
            // channels.
            if(node.IsCompactDevice)
            {
                if(modules.Count > 0 || ioConfigs.Count > 0)
                {
                    var subNode = new ScanTableCompactSubNode(Controller, tableModel, node);
                    if(ioConfigs.Count > 0)
                    {
                        subNode.IOConfigs = ioConfigs;
                    }
                    if(modules.Count > 0)
                    {
                        subNode.ProjectedModule = modules[0];
                    }
                    node.AddChild(subNode);
                }
            }
            else
            {
                // A modular device gets one row per slot, as many as the longer of the two lists:
                // 3 modules and 5 channels give 5 rows, and the last 2 rows have no projected
                // module.
                int subNodeCount = modules.Count > ioConfigs.Count ? modules.Count : ioConfigs.Count;
                for(int i = 0; i < subNodeCount; i++)
                {
                    var subNode = new ScanTableSubNode(Controller, tableModel, node);
                    if(i < ioConfigs.Count)
                    {
                        subNode.IOConfig = ioConfigs[i];
                    }
                    if(i < modules.Count)
                    {
                        subNode.ProjectedModule = modules[i];
                    }
                    node.AddChild(subNode);
                }
            }
        }

        
        
        /// <summary>
        /// Replaces a station's projected slave and rebuilds its child rows from the stored scan
        /// data. A slave whose station address has no row is ignored.
        /// </summary>
        internal void UpdateModel(SlaveConfig slave)
        {
            var node = FindNodeByStationAddress(slave.comParameters.stationAddress);
            if(node != null)
            {
                node.ProjectedSlave = slave;
                ITreeTableNode subNode;
                // Removes children from the last one backwards, so each removal uses the current
                // ChildCount and no index shifts.
                while(node.ChildCount > 0)
                {
                    subNode = node.GetChild(node.ChildCount - 1);
                    node.RemoveChild(subNode);
                }

                var scanInfo = Controller.FindScannedSlave(slave.comParameters.stationAddress);
                AddSubNodes(node, scanInfo, slave);
            }
        }

        /// <summary>
        /// Linear search over the displayed roots; it returns the first row with that address, or
        /// null if there is none.
        /// </summary>
        private ScanTableNode FindNodeByStationAddress(ushort stationAddress)
        {
            foreach(var node in nodes)
            {
                if(node.ScanInfo.stationAddress == stationAddress)
                {
                    return node;
                }
            }
            return null;
        }
        #endregion


        /// <summary>
        /// Two passes over the same selection: the first collects ScanInfo objects from station
        /// rows, and the second collects ScanTableSubNode slot rows. Rows of any other type go into
        /// neither list.
        /// </summary>
        private void OnSelectionChanged(object sender, EventArgs e)
        {
            List<ScanInfo> selectedNodes = new List<ScanInfo>();
            IList<TreeTableViewNode> viewNodes = _treeTable.SelectedNodes;
            for(int i = 0; i < viewNodes.Count; i++)
            {
                TreeTableViewNode viewNode = viewNodes[i];
                ScanTableNode node = _treeTable.GetModelNode(viewNode) as ScanTableNode;
                if(node != null)
                {
                    selectedNodes.Add(node.ScanInfo);
                }
            }
            List<ScanTableSubNode> selectedSlots = new List<ScanTableSubNode>();
            for(int i = 0; i < viewNodes.Count; i++)
            {
                TreeTableViewNode viewNode = viewNodes[i];
                ScanTableSubNode node = _treeTable.GetModelNode(viewNode) as ScanTableSubNode;
                if(node != null)
                {
                    selectedSlots.Add(node);
                }
            }
            Controller.SelectedNodes = selectedNodes;
            Controller.SelectedModules = selectedSlots;
            
            // Both lists are handed to the controller first, so IsCopyEnabled sees the current
            // selection.
            _btCopyProject.Enabled = Controller.IsCopyEnabled;
        }

        private void _btClose_Click(object sender, EventArgs e)
        {
            Close();
        }

    }
}
