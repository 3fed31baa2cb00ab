/*
 * Provides one editor page for either the receive or the transmit PDOs of a device, chosen once by
 * the PDOType passed to the constructor. That type decides the page name and identifier. Whenever
 * SlaveParams is assigned, the type is pushed into the embedded PDOView together with the
 * dictionary, and the view then rebuilds its tree. The page also creates four buttons placed from
 * resources next to the view. The other members store values the editor framework sets or return
 * fixed answers.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.EditorPages
{
    /// <summary>
    /// Editorpage zur Darstellung von RxPDO's und TxPDO's.
    /// </summary>
    public class PDOPage : UserControl, IEditorPage, IEditorPageAppearance3, IEditorPageAppearance2, IEditorPageAppearance
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public PDOPage(PDOType eType)
        {
            // Stored before InitializeComponent runs. The designer code then sets the view's eType
            // to RxPDO regardless, so the stored type only reaches the view through the
            // SlaveParams setter.
            _ePdotype = eType;
            InitializeComponent();
        }
        #endregion

        #region inherited methods and properties

        /// <summary>
        /// Eigenschafft zum setzen der Slaveparameter, Aktualisiert das TreeTable
        /// </summary>
        public CANSlaveParams SlaveParams 
        {
            set 
            {
                // The three view calls must stay in this order because UpdateModel reads both
                // eType and OD. A null value throws at the OD read, after eType is set but before
                // the tree is rebuilt.
                _slaveparams = value;
                _pdoView.eType = _ePdotype;
                _pdoView.OD = _slaveparams.OD;
                _pdoView.UpdateModel();
            }
        }

        /// <summary>
        /// Liefert den Anzeigenamen dieser Editor-Seite.
        /// </summary>
        public string PageName
        {
            get 
            {
                // Only RxPDO gives the receive name; any other type value, TxPDO included, gives
                // the transmit name.
                if (_ePdotype == PDOType.RxPDO)
                    return Strings.RxPDOPage;
                else
                    return Strings.TxPDOPage;
            }
        }

        /// <summary>
        /// Liefert ein Icon für diese Editor-Seite.
        /// </summary>
        public Icon Icon
        {
            get { return null; }
        }

        /// <summary>
        /// Liefert ein .NET-Windows-Forms-Control mit der eigentlichen GUI der Editor-Seite.
        /// </summary>
        public Control Control
        {
            get { return this; }
        }

        public string PageIdentifier
        {
            get 
            {
                // Uses the same Rx-or-otherwise test as PageName, so an Rx page and a Tx page
                // always report different keys.
                if (_ePdotype == PDOType.RxPDO)
                    return "CANbusLocalDeviceRxPDO"; 
                else
                    return "CANbusLocalDeviceTxPDO"; 
            }
        }

        public int ConnectorId
        {
            get { return _nConnectorID; }
            set { _nConnectorID = value; }
        }

        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get { return _frame; }
            set { _frame = value; }
        }

        /// <summary>
        /// Liefert den aktuellen AddOn-Editor
        /// </summary>
        public CANBusLocalDeviceEditor Editor
        {
            get { return _editor; }
            set { _editor = value; }
        }

        /// <summary>
        /// Does nothing; the PDO tree is rebuilt only when SlaveParams is assigned.
        /// </summary>
        public void Reload()
        {
        }

        /// <summary>
        /// Liefert die List der Kontrollelemente, die im onlinemode nicht editierbar sind
        /// </summary>
        public IList<Control> OnlineModeExcludeList
        {
            get
            {
                // A fresh list is returned on each read and holds only the PDO view, not the four
                // buttons.
                List<Control> controlList = new List<Control>();
                controlList.Add(_pdoView);

                return controlList;
            }
        }

        /// <summary>
        /// Eigenschafft wird auf true gesetzt, falls OnlineMode aktiv ist.
        /// </summary>
        public bool IsOnline
        {
            set
            {
                _bIsOnline = value;
            }
        }

        public bool HasOnlineMode
        {
            get { return false; }
        }

        #endregion

        #region Fields
        private PDOType _ePdotype;

        private CANBusLocalDeviceEditor _editor;

        private IConnectorEditorFrame _frame;

        private int _nConnectorID;

        private CANSlaveParams _slaveparams;

        private bool _bIsOnline;

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button _btNewPDO;
        private System.Windows.Forms.Button _btEdit;
        private System.Windows.Forms.Button _btDelete;
        private System.Windows.Forms.Button _btInsert;
        private PDOView _pdoView;

        #region TreetableView

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the view with no dictionary and eType RxPDO, so it shows nothing until
        /// SlaveParams calls UpdateModel. The layout of each control comes from the PDOPage
        /// resources through ApplyResources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PDOPage));
            this._btNewPDO = new System.Windows.Forms.Button();
            this._btEdit = new System.Windows.Forms.Button();
            this._btDelete = new System.Windows.Forms.Button();
            this._btInsert = new System.Windows.Forms.Button();
            this._pdoView = new PDOView();
            this.SuspendLayout();
			// 
			// _btNewPDO
			// 
			resources.ApplyResources(this._btNewPDO, "_btNewPDO");
			this._btNewPDO.Name = "_btNewPDO";
			// 
			// _btEdit
			// 
			resources.ApplyResources(this._btEdit, "_btEdit");
			this._btEdit.Name = "_btEdit";
			// 
			// _btDelete
			// 
			resources.ApplyResources(this._btDelete, "_btDelete");
			this._btDelete.Name = "_btDelete";
			// 
			// _btInsert
			// 
			resources.ApplyResources(this._btInsert, "_btInsert");
			this._btInsert.Name = "_btInsert";
			// 
			// _pdoView
			// 
			resources.ApplyResources(this._pdoView, "_pdoView");
			this._pdoView.eType = PDOType.RxPDO;
			this._pdoView.Name = "_pdoView";
			this._pdoView.OD = null;
			// 
			// PDOPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._pdoView);
			this.Controls.Add(this._btNewPDO);
			this.Controls.Add(this._btEdit);
			this.Controls.Add(this._btDelete);
			this.Controls.Add(this._btInsert);
			this.Name = "PDOPage";
			this.ResumeLayout(false);

        }
        #endregion
    }
}
