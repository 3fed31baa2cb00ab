/*
 * Provides the rows of a scan-result tree table: each row compares what a bus scan reported with
 * the projected configuration and shows the outcome as an icon and a text. AbstractTreeNode keeps
 * the child list and the owning model, and raises inserted and removed events on that model
 * whenever children change. ScanTableNode is a station row that checks the scanned ident number
 * and IO configuration against the projected slave. ScanTableSubNode and ScanTableCompactSubNode
 * are child rows for one module or for a whole compact device. Each child copies ScanInfo from its
 * parent when it is built, so the parent's ScanInfo must be set first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceEditorProfibus.Data;
using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Scan
{
    /// <summary>
    /// Base for the scan rows. It owns the child list, and any node that gains or loses children
    /// needs a non-null model, because every change is reported to that model.
    /// </summary>
    public abstract class AbstractTreeNode : ITreeTableNode
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="treeTableModel"></param>
        /// <param name="parent"></param>
        public AbstractTreeNode(ITreeTableModel treeTableModel, ITreeTableNode parent)
        {
            _model = treeTableModel;
            _parent = parent;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AbstractTreeNode()
        {
        }

        /// <summary>
        /// insert child node
        /// </summary>
        /// <param name="child"></param>
        public void AddChild(AbstractTreeNode child)
        {
            // Model and parent are set before the insert so the inserted event already sees a
            // fully linked child, and the child's own later children inherit the same model.
            child._model = this._model;
            child._parent = this;
            // The cast selects the ITreeTableNode overload; without it, overload resolution would
            // pick this method again and recurse endlessly.
            AddChild((ITreeTableNode)child);
        }

        /// <summary>
        /// insert child node
        /// </summary>
        /// <param name="child"></param>
        public void AddChild(ITreeTableNode child)
        {
            // This overload does not set the child's parent or model. Duplicates are accepted, and
            // GetIndex then reports the first occurrence.
            _children.Add(child);

            // The index is taken after the add, so it is normally the last position, e.g. Count 3
            // before the add gives 3.
            TreeTableModelEventArgs e = new TreeTableModelEventArgs(this,
                 GetIndex(child), child);

            // Needs _model; a node made with the parameterless constructor gets one only when a
            // parent adds it through the AbstractTreeNode overload.
            _model.RaiseInserted(e);
        }
        /// <summary>
        /// insert child node
        /// </summary>
        /// <param name="child"></param>
        public void InsertChild(int index, AbstractTreeNode child)
        {
            child._model = this._model;
            child._parent = this;
            // List.Insert throws ArgumentOutOfRangeException when index is below 0 or above
            // ChildCount; index equal to ChildCount appends.
            _children.Insert(index, child);

            // GetIndex returns the first match, so it equals index unless the same node already
            // sits earlier in the list.
            TreeTableModelEventArgs e = new TreeTableModelEventArgs(this,
                 GetIndex(child), child);

            _model.RaiseInserted(e);
        }

        /// <summary>
        /// remove child node
        /// </summary>
        /// <param name="child"></param>
        internal void RemoveChild(ITreeTableNode child)
        {
            // The position is read before removal because the removed event must carry the old
            // index; after Remove the node can no longer be found.
            int iIndex = GetIndex(child);
            // An absent child gives -1, so nothing is removed and no event is raised.
            if (iIndex >= 0)
            {
                _children.Remove(child);

                TreeTableModelEventArgs e = new TreeTableModelEventArgs(this,
                     iIndex, child);

                _model.RaiseRemoved(e);
            }
        }

        #region ITreeTableNode Members
        /// <summary>
        /// Property
        /// </summary>
        public bool HasChildren
        {
            get { return (ChildCount > 0); }
        }

        /// <summary>
        /// Property
        /// </summary>
        public int ChildCount
        {
            get { return _children.Count; }
        }

        /// <summary>
        /// return child at index
        /// </summary>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        public ITreeTableNode GetChild(int nIndex)
        {
            // Throws ArgumentOutOfRangeException for an index outside 0..ChildCount-1.
            return (ITreeTableNode)_children[nIndex];
        }
        /// <summary>
        /// return index of node
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public int GetIndex(ITreeTableNode node)
        {
            return _children.IndexOf(node);
        }
        /// <summary>
        /// By default no column can be edited; subclasses may override this.
        /// </summary>
        public virtual bool IsEditable(int nColumnIndex)
        {
            return false;
        }
        /// <summary>
        /// Property
        /// </summary>
        public ITreeTableNode Parent
        {
            // Null for a root node or one built with the parameterless constructor that has not
            // been added through the AbstractTreeNode overload.
            get { return _parent; }
        }
        /// <summary>
        /// swap children
        /// </summary>
        /// <param name="nIndex1"></param>
        /// <param name="nIndex2"></param>
        public void SwapChildren(int nIndex1, int nIndex2)
        {

        }

        #endregion

        /// <summary>
        /// Column indexes are compared with ColIndex values by the concrete rows.
        /// </summary>
        public abstract object GetValue(int nColumnIndex);
        public abstract void SetValue(int nColumnIndex, object value);

        /// <summary>
        /// child nodes
        /// </summary>
        protected List<ITreeTableNode> _children = new List<ITreeTableNode>();
        protected ITreeTableModel _model;
        protected ITreeTableNode _parent;
    }

    // first level that identifies modules and shows the identification number (= ModuleResponse)
    internal class ScanTableNode : AbstractTreeNode
    {
        /// <summary>
        /// Scan result for this station; GetValue and CheckStatus read it, and child rows copy it
        /// in their constructors.
        /// </summary>
        private Scan.ScanInfo _scanInfo;
        private ScanDialogController controller;
        /// <summary>
        /// Null means no projected slave was matched to this station, which CheckStatus shows as a
        /// new module.
        /// </summary>
        private SlaveConfig _projectedSlave;
        /// <summary>
        /// Passed to the controller to decide the extended IO parsing, and used to tell compact
        /// from modular devices.
        /// </summary>
        private GsdFile gsd;

        /// <summary>
        /// Shared by all station rows and set once in the static constructor.
        /// </summary>
        private static Image _emptyImage;
        private static Image _newImage;
        private static Image _okImage;
        private static Image _errorImage;

        internal Scan.ScanInfo ScanInfo
        {
            get
            {
                return _scanInfo;
            }
            set
            {
                _scanInfo = value;
            }
        }

        /// <summary>
        /// Projected Slave as a reference
        /// </summary>
        internal SlaveConfig ProjectedSlave
        {
            get { return _projectedSlave; }
            set { _projectedSlave = value; }
        }

        internal GsdFile Gsd
        {
            get { return gsd; }
            set { gsd = value; }
        }

        /// <summary>
        /// returns true, if a scan response contains a compact device
        /// </summary>
        internal bool IsCompactDevice 
        {
            get
            {
                // A missing GSD gives false, so the station is only treated as compact when a GSD
                // is known and is not modular.
                return gsd != null && !gsd.IsModularStation;
            }
        }

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public ScanTableNode(ScanDialogController controller, ITreeTableModel treeTableModel, ITreeTableNode parent)
            : base(treeTableModel, parent)
        {
            this.controller = controller;
        }
        #endregion

        public override object GetValue(int nColumnIndex)
        {
            // X4 pads to at least four hex digits, e.g. ident number 2057 becomes "0x0809".
            string strHex = "0x{0:X4}";
            switch (nColumnIndex)
            {
                case (int)ColIndex.Addr:
                    return ScanInfo.stationAddress;
                case (int)ColIndex.ID:
                    return String.Format(strHex, ScanInfo.identNr);
                case (int)ColIndex.Status:
                    return CheckStatus();
                case (int)ColIndex.IOConfig:
                    // When the scan supplies an IO configuration the station cell stays blank;
                    // otherwise it shows the not-available text.
                    if (ScanInfo.providesIOConfig)
                    {
                        return String.Empty;
                    }
                    return Strings.ScanConfigNotAvailable;
                default:
                    return String.Empty;
            }
        }

        static ScanTableNode()
        {
            // Blank 16x16 bitmaps are assigned first so every image is usable even if icon loading
            // fails. Loading stops at the first failure, so icons loaded before it stay and the
            // rest remain blank. _emptyImage is never replaced.
            _emptyImage = new Bitmap(16, 16);
            _newImage = new Bitmap(16, 16);
            _okImage = new Bitmap(16, 16);
            _errorImage = new Bitmap(16, 16);
            try
            {
                _newImage = Icons.Module_New.ToBitmap();
                _okImage = Icons.Module_Ok.ToBitmap();
                _errorImage = Icons.Module_Error.ToBitmap();
            }
            catch (Exception)
            {
                // eat it
            }

        }
        /// <summary>
        /// Function determines the status field info
        /// </summary>
        /// <returns></returns>
        private IconLabelTreeTableViewCellData CheckStatus()
        {
            Image img = _emptyImage;
            string strText = string.Empty;
            // Masters get no icon and a fixed label; no projected slave is compared.
            if (ScanInfo.isMaster)
            {
                strText = "(Master)";
            }
            else
            {
                // Decision order: no projected slave means new; equal ident numbers mean OK or a
                // config mismatch; different ident numbers mean an ident mismatch. E.g. projected
                // 0x1234 and scanned 0x1234 without a scanned IO config gives OK with no config
                // comparison.
                if (this.ProjectedSlave == null)
                {
                    img = _newImage;
                    strText = Strings.ScanModuleNew;
                }
                else if (this.ProjectedSlave.comParameters.identNumber == this.ScanInfo.identNr)
                {
                    // Ident. numbers match
                    string strSlaveName = this.ProjectedSlave.name;
                    // The IO configs are compared only when the scan actually delivered one, so a
                    // missing scanned config never produces a mismatch.
                    if (ScanInfo.providesIOConfig && 
                        !CheckConfigEqual(this.ProjectedSlave, this.ScanInfo))
                    {
                        img = _errorImage;
                        strText = String.Format(Strings.ScanConfigMissmatch, strSlaveName);
                    }
                    else
                    {
                        img = _okImage;
                        strText = String.Format(Strings.ScanModuleOk, strSlaveName);
                    }
                }
                else
                {
                    // Ident. numbers do not match
                    string strSlaveName = this.ProjectedSlave.name;
                    img = _errorImage;
                    strText = String.Format(Strings.ScanModuleIdentnumberMismatch, strSlaveName);
                }
            }
            return new IconLabelTreeTableViewCellData(img, strText);
        }

        /// <summary>
        /// check for equality of IO config
        /// </summary>
        /// <param name="slaveConfig">the projected slave</param>
        /// <param name="scanInfo">the scanned slave</param>
        /// <returns>true... config is equal; false... config is not equal</returns>
        internal bool CheckConfigEqual(SlaveConfig slaveConfig, ScanInfo scanInfo)
        {
            IdentifierFormat firstModuleInConfig = null;
            // The same extended flag is used to parse both the scanned and the projected bytes, so
            // the two lists are built the same way.
            bool extendedDevice = controller.CheckExtendedSIFenabled(this.Gsd, slaveConfig);
            List<IdentifierFormat> configIO = ScanIOConfig.GetIOChannels(scanInfo.ioConfig, extendedDevice, out firstModuleInConfig);
            // Only the scanned list is trimmed, and the Count check stops the loop on an empty
            // list. E.g. scanned [A, B, empty] against projected [A, B] becomes 2 against 2 and is
            // then compared item by item.
            while (configIO.Count > 0 && configIO[configIO.Count - 1].IsEmpty)
            {
                // Remove empty modules at the end
                configIO.RemoveAt(configIO.Count - 1);
            }

            List<IdentifierFormat> projectConfigIO = new List<IdentifierFormat>();
            // The modules' channels are concatenated in module order; the comparison below is
            // positional, so module order must match the scan order.
            foreach (ModuleDevice module in slaveConfig.modules)
            {
                IdentifierFormat firstModuleFormat = null;
                List<IdentifierFormat> moduleIOReverse = ScanIOConfig.GetIOChannels(module.module.ioConfig, extendedDevice, out firstModuleFormat);
                projectConfigIO.AddRange(moduleIOReverse);
            }            

            // A length difference returns false without comparing items; two empty lists count as
            // equal.
            if (configIO.Count == projectConfigIO.Count)
            {
                for (int i = 0; i < configIO.Count; i++)
                {
                    if (!configIO[i].IsEqual(projectConfigIO[i]))
                        return false;
                }
                //if we get here, everything matches
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Convert a lit of bytes into a hex string with leading '0x'
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        internal static string CreateArrayHex(byte[] data)
        {
            // E.g. {0x01, 0xAB} gives "0x01, 0xAB"; an empty array gives an empty string; a null
            // array throws.
            StringBuilder strData = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                strData.AppendFormat("0x{0:X2}", data[i]);
                if (i < data.Length - 1)
                {
                    strData.Append(", ");
                }
            }
            return strData.ToString();
        }


        /// <summary>
        /// Station rows are read-only in every column.
        /// </summary>
        public override bool IsEditable(int nColumnIndex)
        {
            return false;
        }
        public override void SetValue(int nColumnIndex, object value)
        {

        }
    }


    // second level that identifies physical modules of a station and shows the config.byte (= ModuleConfig)
    internal class ScanTableSubNode : AbstractTreeNode
    {
        private ScanTableNode _parentNode;

        // additional info associated with this node        
        private Scan.ScanInfo _scanInfo;
        /// <summary>
        /// One identifier format for a single physical module; null means the scan had no
        /// configuration for it, which CheckStatus reports as a mismatch.
        /// </summary>
        private IdentifierFormat _config;

        private static Image _emptyImage;
        private static Image _newImage;
        private static Image _okImage;
        private static Image _errorImage;
        private ModuleDevice _projectedModule;

        private ScanDialogController controller;

        /// <summary>
        /// ScanInfo is copied from the parent now, so assigning the parent's ScanInfo later does
        /// not update this row.
        /// </summary>
        public ScanTableSubNode(ScanDialogController controller, ITreeTableModel treeTableModel, ScanTableNode parent)
            : base(treeTableModel, parent)
        {
            _parentNode = parent;
            _scanInfo = parent.ScanInfo;
            this.controller = controller;
        }

        internal Scan.ScanInfo ScanInfo
        {
            get
            {
                return _scanInfo;
            }
            set
            {
                _scanInfo = value;
            }
        }

        internal IdentifierFormat IOConfig
        {
            get
            {
                return _config;
            }
            set
            {
                _config = value;
            }
        }

        /// <summary>
        /// Projected Module as a reference
        /// </summary>
        internal ModuleDevice ProjectedModule
        {
            get { return _projectedModule; }
            set { _projectedModule = value; }
        }

        public override object GetValue(int nColumnIndex)
        {
            // Any exception from the status or config text is turned into its message and shown in
            // the cell instead of reaching the table view.
            try
            {
                switch (nColumnIndex)
                {
                    case (int)ColIndex.Addr:
                        return string.Empty;
                    case (int)ColIndex.ID:
                        return string.Empty;
                    case (int)ColIndex.Status:
                        return CheckStatus();
                    case (int)ColIndex.IOConfig:
                        return GetIOConfig();
                    default:
                        return string.Empty;
                }
            }
            catch (Exception exc)
            {
                return exc.Message;
            }
        }

        static ScanTableSubNode()
        {
            // Same fallback scheme as the station row, but this class holds its own separate
            // copies of the images.
            _emptyImage = new Bitmap(16, 16);
            _newImage = new Bitmap(16, 16);
            _okImage = new Bitmap(16, 16);
            _errorImage = new Bitmap(16, 16);
            try
            {
                _newImage = Icons.Module_New.ToBitmap();
                _okImage = Icons.Module_Ok.ToBitmap();
                _errorImage = Icons.Module_Error.ToBitmap();
            }
            catch (Exception)
            {
                // eat it
            }

        }
        /// <summary>
        /// Function determines the status field info
        /// </summary>
        /// <returns></returns>
        private IconLabelTreeTableViewCellData CheckStatus()
        {
            Image img = _emptyImage;
            string strText = string.Empty;
            // A missing projected module wins over a missing scanned config, so that case is shown
            // as new, not as a mismatch.
            if (ProjectedModule == null)
            {
                img = _newImage;
                strText = Strings.ScanModuleNew;
            }
            else if (IOConfig == null)
            {
                img = _errorImage;
                strText = String.Format(Strings.ScanConfigMissmatch, ProjectedModule.name);
            }
            else
            {
                string strModuleName = ProjectedModule.name;
                // The scanned format of this one module is compared with the projected module's
                // own IO config, not with the whole station.
                if (IOConfig.IsEqual(ProjectedModule.module.ioConfig))
                {
                    // Configs match
                    img = _okImage;
                    strText = String.Format(Strings.ScanModuleOk, strModuleName);
                }
                else
                {
                    img = _errorImage;
                    strText = String.Format(Strings.ScanConfigMissmatch, strModuleName);
                }
            }
            return new IconLabelTreeTableViewCellData(img, strText);
        }

        /// <summary>
        /// returns the index of this node within its parent
        /// </summary>
        internal int Index
        {
            get
            {
                // Gives -1 if this row is not in its parent's list, and throws if Parent is null.
                int index = Parent.GetIndex(this);
                return index;
            }
        }

        private object GetIOConfig()
        {
            if (_config == null)
            {
                // Same not-available text the station row shows when the scan supplies no IO
                // config.
                return Strings.ScanConfigNotAvailable;
            }

            return _config.GetDescription();
        }

        public override bool IsEditable(int nColumnIndex)
        {
            return nColumnIndex == (int)ColIndex.Addr;
        }

        public override void SetValue(int nColumnIndex, object value)
        {

        }
    }

    // second level that identifies physical modules of a station and shows the config.byte (= ModuleConfig)
    internal class ScanTableCompactSubNode : AbstractTreeNode
    {
        private ScanTableNode _parentNode;

        // additional info associated with this node        
        private Scan.ScanInfo _scanInfo;
        /// <summary>
        /// All identifier formats of a compact device, shown together in one row.
        /// </summary>
        private List<IdentifierFormat> _config;

        private static Image _emptyImage;
        private static Image _newImage;
        private static Image _okImage;
        private static Image _errorImage;
        private ModuleDevice _projectedModule;

        private ScanDialogController controller;

        public ScanTableCompactSubNode(ScanDialogController controller, ITreeTableModel treeTableModel, ScanTableNode parent)
            : base(treeTableModel, parent)
        {
            _parentNode = parent;
            // Copied once, as in ScanTableSubNode, so the parent's ScanInfo must be set before
            // construction.
            _scanInfo = parent.ScanInfo;
            this.controller = controller;
        }

        internal Scan.ScanInfo ScanInfo
        {
            get
            {
                return _scanInfo;
            }
            set
            {
                _scanInfo = value;
            }
        }

        internal List<IdentifierFormat> IOConfigs
        {
            get
            {
                return _config;
            }
            set
            {
                _config = value;
            }
        }

        /// <summary>
        /// Projected Module as a reference
        /// </summary>
        internal ModuleDevice ProjectedModule
        {
            get { return _projectedModule; }
            set { _projectedModule = value; }
        }

        public override object GetValue(int nColumnIndex)
        {
            try
            {
                switch (nColumnIndex)
                {
                    case (int)ColIndex.Addr:
                        return string.Empty;
                    case (int)ColIndex.ID:
                        return string.Empty;
                    case (int)ColIndex.Status:
                        return CheckStatus();
                    case (int)ColIndex.IOConfig:
                        return GetIOConfig();
                    default:
                        return string.Empty;
                }
            }
            catch (Exception exc)
            {
                return exc.Message;
            }
        }

        static ScanTableCompactSubNode()
        {
            _emptyImage = new Bitmap(16, 16);
            _newImage = new Bitmap(16, 16);
            _okImage = new Bitmap(16, 16);
            _errorImage = new Bitmap(16, 16);
            try
            {
                _newImage = Icons.Module_New.ToBitmap();
                _okImage = Icons.Module_Ok.ToBitmap();
                _errorImage = Icons.Module_Error.ToBitmap();
            }
            catch (Exception)
            {
                // eat it
            }

        }
        /// <summary>
        /// Function determines the status field info
        /// </summary>
        /// <returns></returns>
        private IconLabelTreeTableViewCellData CheckStatus()
        {
            Image img = _emptyImage;
            string strText = string.Empty;
            if (ProjectedModule == null)
            {
                img = _newImage;
                strText = Strings.ScanModuleNew;
            }
            else if (IOConfigs == null)
            {
                img = _errorImage;
                strText = String.Format(Strings.ScanConfigMissmatch, ProjectedModule.name);
            }
            else
            {
                string strModuleName = ProjectedModule.name;
                // The result comes from the parent's whole-station comparison, not from IOConfigs,
                // which only has to be non-null. The parent's ProjectedSlave must be set;
                // otherwise the exception is caught in GetValue and shown as text.
                if (this._parentNode.CheckConfigEqual(this._parentNode.ProjectedSlave, this._parentNode.ScanInfo))
                {
                    // Configs match
                    img = _okImage;
                    strText = String.Format(Strings.ScanModuleOk, strModuleName);
                }
                else
                {
                    img = _errorImage;
                    strText = String.Format(Strings.ScanConfigMissmatch, strModuleName);
                }
            }
            return new IconLabelTreeTableViewCellData(img, strText);
        }

        /// <summary>
        /// returns the index of this node within its parent
        /// </summary>
        internal int Index
        {
            get
            {
                int index = Parent.GetIndex(this);
                return index;
            }
        }

        private object GetIOConfig()
        {
            if (_config == null)
            {
                return Strings.ScanConfigNotAvailable;
            }

            string moduleIoConfig = string.Empty;
            // The descriptions are joined with no separator, e.g. "A" and "B" give "AB"; an empty
            // list gives an empty string rather than the not-available text.
            foreach (IdentifierFormat format in _config)
            {
                moduleIoConfig += format.GetDescription();
            }

            return moduleIoConfig;
        }

        public override bool IsEditable(int nColumnIndex)
        {
            return nColumnIndex == (int)ColIndex.Addr;
        }

        public override void SetValue(int nColumnIndex, object value)
        {

        }
    }

}
