/*
 * Shows the DTMs found by a catalog update and turns the ones the user selects into device
 * identifications. Initialize shows a please-wait row, hooks the catalog's found, progress and
 * updated events and starts the update. OnFoundDtm lets FdtIntegration filter DTMs and supply
 * display labels. OnCatalogUpdated saves the catalog and fills DtmListViewModel with one read-only
 * DtmListViewNode per DTM, sorted by DtmListViewNodeComparer. On OK, each device type of each
 * selected DTM goes to device description factories loaded as plug-ins, and the devices they
 * return are exposed through InstalledDevices.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using PELTELOR.ElreVia.Core.Components;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.FdtCommunicationManager;
using PELTELOR.ElreVia.Core.Device;
using OEMFDTContainer.Runtime;
using DTMCatalogData = OEMFDTContainer.Runtime.DTMCatalogData;

namespace PELTELOR.ElreVia.FdtIntegration
{
    public partial class InstallDtmDialog : Form
    {
        /// <summary>
        /// Bound to the view in the constructor, this model switches between the placeholder row
        /// and the DTM list.
        /// </summary>
        DtmListViewModel _model = new DtmListViewModel();
        IDTMCatalog _catalog;
        bool _bCreateTempDevdescFiles;
        IDeviceIdentification[] _result;
        FdtIntegration _fdt;
        // Maps DTM ProgID's to their override label,
        // in case the DTM defines another label than usual.
        //
        Dictionary<string, string> _dictProgIDtoOverrideLabel = new Dictionary<string, string>();

        /// <summary>
        /// Static, so the factory plug-ins are created once on the first OK click and shared by
        /// every later dialog; s_genericFactory holds the one whose bus category is
        /// FdtConstants.FDTUUID_GENERIC.
        /// </summary>
        static Dictionary<Guid, IFdtCreateDevDescFactory3> s_factories;
        static IFdtCreateDevDescFactory3 s_genericFactory;

        public InstallDtmDialog()
        {
            InitializeComponent();
            _listView.Model = _model;
        }

        /// <summary>
        /// All three buttons stay disabled until OnCatalogUpdated re-enables them. The handlers are
        /// attached before Update is called so that events raised during the update reach them.
        /// </summary>
        internal void Initialize(IDTMCatalog catalog, bool bCreateTempDevdescFiles)
        {
            if (catalog == null)
            {
                throw new ArgumentNullException("catalog");
            }
            _progressBar.Visible = true;
            _progressLabel.Visible = true;
            _okButton.Enabled = false;
            _cancelButton.Enabled = false;
            _btSelectAll.Enabled = false;
            try
            {
                this.Cursor = Cursors.WaitCursor;
                // BeginUpdate and EndUpdate bracket the model change so the view redraws once, and
                // the finally restores the cursor even if the model throws.
                _listView.BeginUpdate();
                _model.SetPleaseWait();
            }
            finally
            {
                _listView.EndUpdate();
                this.Cursor = Cursors.Default;
            }
            _catalog = catalog;
            _fdt = FdtHelper.GetFdtIntegration();
            _catalog.Events.FoundDtm += OnFoundDtm;
            _catalog.Events.Updated += OnCatalogUpdated;
            _catalog.Events.Progress += OnProgress;
            _catalog.Update();
            _bCreateTempDevdescFiles = bCreateTempDevdescFiles;
        }

        /// <summary>
        /// Runs for each DTM the catalog finds. FdtIntegration subscribers may set IgnoreDtm to
        /// keep the DTM out of the catalog and OverrideDisplayLabel to show instead of its ProgID.
        /// The label is stored under the ProgID, and a later report for the same ProgID replaces
        /// it. Nothing happens when no FdtIntegration was found.
        /// </summary>
        private void OnFoundDtm(object sender, FoundDtmEventArgs e)
        {
            if (_fdt != null)
            {
                FdtFoundDtmArgs args = new FdtFoundDtmArgs();
                args.DtmProgID = e.ProgID;
                _fdt.RaiseDtmFoundDuringCatalogUpdate(args);
                e.UseForDtmCatalogue = !args.IgnoreDtm;
                _dictProgIDtoOverrideLabel[args.DtmProgID] = args.OverrideDisplayLabel;
            }
        }

        private void OnProgress(object sender, ProgressEventArgs args)
        {
            // Catalog events may arrive on another thread; Invoke reruns the handler on the UI
            // thread and waits for it, and this call then returns.
            if (this.InvokeRequired)
            {
                this.Invoke(new ProgressEventHandler(OnProgress), sender, args);
                return;
            }
            // Any exception from setting the bar, such as a value outside its range, is dropped,
            // so a progress report never stops the update.
            try
            {
                // Only fake_progress reports marked Show move the bar; DoEvents processes pending
                // messages so the bar and label repaint.
                if (args.Show && args.ProgressingType == ProgressEventArgs.ProgressType.fake_progress)
                {
                    _progressBar.Value = args.Progress;
                    _progressLabel.Text = args.Message;
                    Application.DoEvents();
                }
            }
            catch
            {
            }
        }

        private void OnCatalogUpdated(object sender, string resultMessage)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DTMCatalogUpdatedEventHandler(OnCatalogUpdated), sender, resultMessage);
                return;
            }
            // The update is complete here. The catalog is saved, the progress and updated handlers
            // are removed and the controls are restored. The list is then filled from
            // DTMInfoQuery, called with empty strings for both arguments.
            IDTMCatalog catalog = (IDTMCatalog)sender;
            catalog.Save();
            catalog.Events.Updated -= OnCatalogUpdated;
            catalog.Events.Progress -= OnProgress;
            _progressBar.Visible = false;
            _progressLabel.Visible = false;
            _okButton.Enabled = true;
            _cancelButton.Enabled = true;
            _btSelectAll.Enabled = true;
            try
            {
                this.Cursor = Cursors.WaitCursor;
                _listView.BeginUpdate();
                _model.SetList(catalog.DTMInfoQuery(String.Empty, String.Empty), _dictProgIDtoOverrideLabel);
            }
            finally
            {
                _listView.EndUpdate();
                this.Cursor = Cursors.Default;
                // UpdateControlStates runs last, so OK, enabled just above, stays enabled only if
                // a row is already selected.
                UpdateControlStates();
            }
        }

        /// <summary>
        /// Null until OK has been clicked. After that it holds every device the factories returned,
        /// which may be none.
        /// </summary>
        internal IDeviceIdentification[] InstalledDevices
        {
            get { return _result; }
        }

        private void _listView_SelectionChanged(object sender, EventArgs e)
        {
            UpdateControlStates();
        }

        private void UpdateControlStates()
        {
            // OK needs at least one selected row and a real DTM list; while the placeholder row is
            // shown, PleaseWait keeps it disabled.
            _okButton.Enabled = _listView.SelectedNodes.Count > 0 && !_model.PleaseWait;
        }

        private void _okButton_Click(object sender, EventArgs e)
        {
            // Initialize the factories
            //
            if (s_factories == null)
            {
                s_factories = new Dictionary<Guid, IFdtCreateDevDescFactory3>();
                // Each plug-in implementing IFdtCreateDevDescFactory3 is instantiated; a failing
                // one is written to Debug output and skipped. Factories sharing a bus category
                // overwrite each other, so the last one created is kept.
                foreach (Guid plugInGuid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IFdtCreateDevDescFactory3).FullName, null))
                {
                    try
                    {
                        IFdtCreateDevDescFactory3 factory =
                            (IFdtCreateDevDescFactory3)ComponentManager.Singleton.CreateInstance(plugInGuid);
                        if (factory.GetBusCategory == FdtConstants.FDTUUID_GENERIC)
                        {
                            s_genericFactory = factory;
                        }
                        else
                        {
                            s_factories[factory.GetBusCategory] =
                                (IFdtCreateDevDescFactory3)factory;
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(GetType().Name + " - Could not create factory: " +
                            plugInGuid.ToString() + " (" + ex.Message + ")");
                    }
                }
            }
            string stTempDirectory = null;
            // A temp directory is prepared only when Initialize asked for temporary device
            // description files; any failure leaves the path null, and the factories then receive
            // null.
            if (_bCreateTempDevdescFiles)
            {
                try
                {
                    stTempDirectory = FdtHelper.GetTempDirectory();
                    if (!Directory.Exists(stTempDirectory))
                    {
                        Directory.CreateDirectory(stTempDirectory);
                    }
                }
                catch
                {
                    stTempDirectory = null;
                }
            }
            _progressBar.Visible = true;
            _progressLabel.Visible = true;
            _progressBar.Minimum = 0;
            // The bar counts selected rows: with three rows selected, Maximum is 3 and each row
            // adds 1 before its device types are processed.
            _progressBar.Maximum = _listView.SelectedNodes.Count;
            _progressBar.Value = 0;
            _okButton.Enabled = false;
            _cancelButton.Enabled = false;
            _btSelectAll.Enabled = false;
            List<IDeviceIdentification> devices = new List<IDeviceIdentification>();
            foreach (TreeTableViewNode selectedNode in _listView.SelectedNodes)
            {
                // Rows that are not DtmListViewNode, or that have no Info, are skipped without
                // moving the bar.
                DtmListViewNode node = _listView.GetModelNode(selectedNode) as DtmListViewNode;
                if (node != null && node.Info != null)
                {
                    _progressLabel.Text = node.Info.Name;
                    _progressBar.Value += 1;
                    Application.DoEvents();
                    for (int nDeviceIdx = 0; nDeviceIdx < node.Info.DeviceTypes.Length; nDeviceIdx++)
                    {
                        DTMCatalogData.DeviceTypeInfo deviceType = node.Info.DeviceTypes[nDeviceIdx];
                        // Port adapter device types go only to the generic factory, and are
                        // dropped if none was loaded.
                        if (deviceType.DTMType == DTMType.portadapter)
                        {
                            if (s_genericFactory != null)
                            {
                                IDeviceIdentification device = s_genericFactory.AddDtmToDeviceRepository(
                                    node.Info, nDeviceIdx, stTempDirectory);
                                if (device != null)
                                {
                                    devices.Add(device);
                                }
                            }
                        }
                        else
                        {
                            List<string> protocolsNeeded = new List<string>();
                            foreach (DTMCatalogData.ProtocolInfo protocol in deviceType.RequiredProtocols)
                            {
                                protocolsNeeded.Add(protocol.ProtocolID.ToLowerInvariant());
                            }
                            // Iterate all specialized device description factories.
                            //
                            foreach (IFdtCreateDevDescFactory3 factory in s_factories.Values)
                            {
                                // Every primary factory whose protocol check returns anything but
                                // Unsupported adds the device type, so one type can produce
                                // several devices.
                                if (factory.CheckRequiredProtocols(deviceType.RequiredProtocols) != FdtProtocolSupport.Unsupported
                                    && factory.IsPrimaryFactory)
                                {
                                    IDeviceIdentification device = factory.AddDtmToDeviceRepository(
                                        node.Info, nDeviceIdx, stTempDirectory);
                                    if (device != null)
                                    {
                                        devices.Add(device);
                                    }
                                }
                            }
                            // Fallback: Use generic device descriptor factory.
                            //
                            if (s_genericFactory != null)
                            {
                                // The generic factory runs as well, whether or not a specialised
                                // factory added a device, so with one matching primary factory a
                                // device type yields up to two entries.
                                IDeviceIdentification device = s_genericFactory.AddDtmToDeviceRepository(
                                    node.Info, nDeviceIdx, stTempDirectory);
                                if (device != null)
                                {
                                    devices.Add(device);
                                }
                            }
                        }
                    }
                }
            }
            // The caller reads this array through InstalledDevices; the OK button's DialogResult
            // closes the dialog after this handler returns.
            _result = devices.ToArray();
        }

        private void _btSelectAll_Click(object sender, EventArgs e)
        {
            _listView.BeginUpdate();
            // Every row is selected inside one BeginUpdate/EndUpdate pair so the view redraws
            // once.
            for (int i = 0; i < _listView.Nodes.Count; i++)
            {
                _listView.GetNodeAtRow(i).Selected = true;
            }
            _listView.EndUpdate();
        }
    }

    /// <summary>
    /// Table model for the dialog: four fixed columns, and a root level holding either the single
    /// placeholder row or one row per DTM.
    /// </summary>
    internal class DtmListViewModel : AbstractTreeTableModel
    {
        /// <summary>
        /// These indices must match the order of the AddColumn calls below; the last column, headed
        /// Information, shows the override label or the ProgID.
        /// </summary>
        internal const int COLIDX_NAME       = 0;
        internal const int COLIDX_VERSION    = 1;
        internal const int COLIDX_VENDOR     = 2;
        internal const int COLIDX_PROGID     = 3;

        private bool _bPleaseWait;

        internal DtmListViewModel()
        {
            UnderlyingModel.AddColumn(Strings.Name,
                HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.Version,
                HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.Vendor,
                HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.Information,
                HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
        }

        /// <summary>
        /// Replaces all rows with the placeholder and sets PleaseWait, which keeps OK disabled
        /// until SetList runs.
        /// </summary>
        internal void SetPleaseWait()
        {
            UnderlyingModel.ClearRootNodes();
            UnderlyingModel.AddRootNode(new DtmPleaseWaitListViewNode());
            _bPleaseWait = true;
        }

        internal bool PleaseWait
        {
            get { return _bPleaseWait; }
        }

        /// <summary>
        /// Rebuilds the root rows from the catalog; a null array leaves the list empty but still
        /// sorted and marked ready.
        /// </summary>
        internal void SetList(DTMCatalogData.DTMInfo[] infos, Dictionary<string,string> dictProgIDtoOverrideLabel)
        {
            UnderlyingModel.ClearRootNodes();
            if (infos != null)
            {
                foreach (DTMCatalogData.DTMInfo info in infos)
                {
                    // Find an override display label for the DTM.
                    //
                    string stOverrideLabel = String.Empty;
                    // An exact ProgID key is tried first; on a miss TryGetValue leaves the label
                    // null. Any key longer than two characters that equals the ProgID once its
                    // last two characters are dropped is then used, e.g. key "Abc.Dtm.1" matches
                    // ProgID "Abc.Dtm". With no match the null label is treated like an empty one.
                    if (!dictProgIDtoOverrideLabel.TryGetValue(info.ProgID, out stOverrideLabel))
                    {
                        foreach (KeyValuePair<string,string> kvp in dictProgIDtoOverrideLabel)
                        {
                            if (kvp.Key.Length > 2 && kvp.Key.Substring(0, kvp.Key.Length-2) == info.ProgID)
                            {
                                stOverrideLabel = kvp.Value;
                                break;
                            }
                        }
                    }
                    UnderlyingModel.AddRootNode(new DtmListViewNode(info, stOverrideLabel));
                }
            }
            // The sort orders rows by name, then version, vendor and shown label; PleaseWait is
            // cleared only after the list is in place.
            Sort(null, true, DtmListViewNodeComparer.SINGLETON);
            _bPleaseWait = false;
        }
    }

    /// <summary>
    /// Read-only leaf row for one DTM, holding its display strings as taken at construction.
    /// </summary>
    internal class DtmListViewNode : ITreeTableNode, IComparable
    {
        DTMCatalogData.DTMInfo _info;
        private string _stName;
        private string _stVersion;
        private string _stVendor;
        private string _stProgID;

        /// <summary>
        /// A null name, version, vendor or ProgID becomes an empty string, so GetValue and
        /// CompareTo never see null. A non-empty override label replaces the ProgID in the last
        /// column.
        /// </summary>
        internal DtmListViewNode(DTMCatalogData.DTMInfo info, string stOverrideLabel)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            _info = info;
            _stName = info.Name;
            if (_stName == null) { _stName = String.Empty; }
            _stVersion = info.Version;
            if (_stVersion == null) { _stVersion = String.Empty; }
            _stVendor = (info.Vendor != null ? info.Vendor.Name : String.Empty);
            if (_stVendor == null) { _stVendor = String.Empty; }
            if (stOverrideLabel != null && stOverrideLabel != String.Empty)
            {
                _stProgID = stOverrideLabel;
            }
            else
            {
                _stProgID = info.ProgID;
            }
            if (_stProgID == null) { _stProgID = String.Empty; }
        }

        internal DTMCatalogData.DTMInfo Info
        {
            get { return _info; }
        }

        #region ITreeTableNode Members

        public int ChildCount
        {
            get { return 0; }
        }

        /// <summary>
        /// Rows have no children, so every index is out of range.
        /// </summary>
        public ITreeTableNode GetChild(int nIndex)
        {
            throw new ArgumentOutOfRangeException("nIndex");
        }

        /// <summary>
        /// No node is ever a child of this row, so the index is always -1.
        /// </summary>
        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        /// <summary>
        /// Indices follow DtmListViewModel's column constants; any other index throws.
        /// </summary>
        public object GetValue(int nColumnIndex)
        {
            switch(nColumnIndex)
            {
                case DtmListViewModel.COLIDX_NAME       : return _stName;
                case DtmListViewModel.COLIDX_VERSION    : return _stVersion;
                case DtmListViewModel.COLIDX_VENDOR     : return _stVendor;
                case DtmListViewModel.COLIDX_PROGID     : return _stProgID;
            }
            throw new ArgumentOutOfRangeException("nColumnIndex");
        }

        public bool HasChildren
        {
            get { return false; }
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        public ITreeTableNode Parent
        {
            get { return null; }
        }

        /// <summary>
        /// The row is read-only, and IsEditable reports false for every column to match.
        /// </summary>
        public void SetValue(int nColumnIndex, object value)
        {
            throw new InvalidOperationException("This node is read-only.");
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            throw new ArgumentOutOfRangeException("nIndex1");
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Compares name, then version, vendor and shown label, each with culture-sensitive
        /// string.CompareTo. An argument that is not a DtmListViewNode throws InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            DtmListViewNode other = (DtmListViewNode)obj;
            int nRet = _stName.CompareTo(other._stName);
            if (nRet != 0) return nRet;
            nRet = _stVersion.CompareTo(other._stVersion);
            if (nRet != 0) return nRet;
            nRet = _stVendor.CompareTo(other._stVendor);
            if (nRet != 0) return nRet;
            return _stProgID.CompareTo(other._stProgID);
        }

        #endregion
    }

    /// <summary>
    /// Placeholder row shown while the catalog update runs: the name column shows the
    /// collecting-information text and the other columns are empty. SetList clears it before
    /// sorting, so it never reaches the comparer.
    /// </summary>
    internal class DtmPleaseWaitListViewNode : ITreeTableNode
    {
        #region ITreeTableNode Members

        public int ChildCount
        {
            get { return 0; }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            throw new ArgumentOutOfRangeException("nIndex");
        }

        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        public object GetValue(int nColumnIndex)
        {
            switch(nColumnIndex)
            {
                case DtmListViewModel.COLIDX_NAME       : return Strings.CollectingInformation;
                case DtmListViewModel.COLIDX_VERSION    : return String.Empty;
                case DtmListViewModel.COLIDX_VENDOR     : return String.Empty;
                case DtmListViewModel.COLIDX_PROGID     : return String.Empty;
            }
            throw new ArgumentOutOfRangeException("nColumnIndex");
        }

        public bool HasChildren
        {
            get { return false; }
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        public ITreeTableNode Parent
        {
            get { return null; }
        }

        public void SetValue(int nColumnIndex, object value)
        {
            throw new InvalidOperationException("This node is read-only.");
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            throw new ArgumentOutOfRangeException("nIndex1");
        }

        #endregion
    }

    /// <summary>
    /// Adapts DtmListViewNode.CompareTo to IComparer for the model's Sort; SINGLETON is the shared
    /// instance that SetList passes.
    /// </summary>
    internal class DtmListViewNodeComparer : IComparer
    {
        internal static readonly IComparer SINGLETON = new DtmListViewNodeComparer();
        #region IComparer Members

        public int Compare(object x, object y)
        {
            DtmListViewNode node1 = (DtmListViewNode)x;
            DtmListViewNode node2 = (DtmListViewNode)y;
            return node1.CompareTo(node2);
        }

        #endregion
    }
}
