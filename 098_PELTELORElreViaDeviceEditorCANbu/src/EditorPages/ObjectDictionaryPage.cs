/*
 * Hosts an ODView as an editor page that shows a device's object dictionary and answers the editor
 * framework's questions about name, identifier and online mode. Assigning SlaveParams passes the
 * parameters' dictionary on to the view. The remaining properties either hold values the framework
 * sets (connector id, frame, editor, online flag) or return fixed answers. The page reports no
 * online mode of its own but still lists its view as a control to exclude while online.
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
    public class ObjectDictionaryPage : UserControl, IEditorPage, IEditorPageAppearance3, IEditorPageAppearance2, IEditorPageAppearance
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ObjectDictionaryPage()
        {
            InitializeComponent();
        }
        #endregion

        #region inherited methods and properties

        /// <summary>
        /// Eigenschafft zum setzen der Slaveparameter
        /// </summary>
        public CANSlaveParams SlaveParams 
        {
            set 
            { 
                _slaveparams = value;
                // Reads OD from the new value, so assigning null throws a NullReferenceException
                // after the field has already been overwritten. Unlike PDOPage, no rebuild is
                // triggered here; only the view's OD property is set.
                _ODView.OD = _slaveparams.OD; 
            }
        }

        /// <summary>
        /// Liefert den Anzeigenamen dieser Editor-Seite.
        /// </summary>
        public string PageName
        {
            get { return Strings.ObjectDictionaryPage; }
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
            // Constant key for this page; it differs from both keys PDOPage returns, so the pages
            // can be told apart.
            get { return "CANbusLocalDeviceODPage"; }
        }

        public int ConnectorId
        {
            get { return _nConnectorID;}
            set { _nConnectorID = value;}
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

        public void Reload()
        {
            try
            {
                // Any exception thrown by the refresh is caught and discarded, so Reload never
                // passes an error on to its caller.
                _ODView.Refresh();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Liefert die List der Kontrollelemente, die im onlinemode nicht editierbar sind
        /// </summary>
        public IList<Control> OnlineModeExcludeList
        {
            get
            {
                // A new list is built on every read, so a caller that changes it does not affect
                // the page or later reads.
                List<Control> controlList = new List<Control>();
                controlList.Add(_ODView);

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
        private CANBusLocalDeviceEditor _editor;

        private IConnectorEditorFrame _frame;

        private CANSlaveParams _slaveparams;

        private int _nConnectorID;

        private bool _bIsOnline;

        #endregion

        #region OD Liste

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

        private System.ComponentModel.IContainer components;
        private ODView _ODView;

        /// <summary>
        /// Creates the ODView with no dictionary and takes its layout, and the page's own, from the
        /// ObjectDictionaryPage resources; the view only receives data once SlaveParams is
        /// assigned.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ObjectDictionaryPage));
            this._ODView = new ODView();
			this.SuspendLayout();
			// 
			// _ODView
			// 
			resources.ApplyResources(this._ODView, "_ODView");
			this._ODView.Name = "_ODView";
			this._ODView.OD = null;
			// 
			// ObjectDictionaryPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._ODView);
			this.Name = "ObjectDictionaryPage";
			this.ResumeLayout(false);

        }
        #endregion
    }
}
