/*
 * Shows the scanner address settings of one connector in a WinForms page; the connector is found
 * by ConnectorId through the frame set in ConnectorEditorFrame. Reload builds, once, a control
 * group that matches the connector's module type (EtherNet/IP or DeviceNet master), adds it to the
 * flow panel and loads the connector's parameters into it. For an EtherNet/IP master that still
 * has a TCPStatistics parameter, Reload first turns that value into a TCPFlags bit mask. Edits in
 * the control group mark the page changed, and Save writes them back only when committing.
 * ParameterChanged from the frame only flags a reload, which runs the next time IsHidden becomes
 * false.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditorCIP.Ctrl;
using PELTELOR.ElreVia.DeviceEditorCIP.DeviceNet;
using PELTELOR.ElreVia.DeviceEditorCIP.EtherNetIP;
using PELTELOR.ElreVia.DeviceObject;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorCIP
{
    #region class ScannerEditorPage
    //Master ParaEditor
    [AssociatedOnlineHelpTopicAttribute("core_EthernetIP_Configuration_Editor.chm::/ethernetip_scanner_settings.htm")]
	public class ScannerEditorPage : System.Windows.Forms.UserControl, IEditorPage, IVisibleEditor
	{
        /// <summary>
        /// Frame that supplies connectors; assigning it subscribes this page to the frame's
        /// ParameterChanged event.
        /// </summary>
        private IConnectorEditorFrame   _ParentFrame;
        private int                     _ConnectorId;
        private CIPScannerEditorBase    _editor;
        /// <summary>
        /// Set by the frame's ParameterChanged; consumed and cleared when the page is made visible
        /// through IsHidden.
        /// </summary>
        private bool                    _bReload;
        /// <summary>
        /// True while Reload runs, so settings events raised by LoadParameter are not counted as
        /// user changes.
        /// </summary>
        private bool                    _bReloadActive;
        /// <summary>
        /// Set only by edits made outside Reload; Save writes to the connector only when this is
        /// set and then clears it.
        /// </summary>
        private bool                    _bChanged;
        private bool                    _bIsHidden = true;
        
        /// <summary>
        /// Created on the first Reload that finds a connector of a supported master type; stays
        /// null for any other module type.
        /// </summary>
        private IControlGroup _addressctrl; 
     

        #region Designer Vars
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.FlowLayoutPanel _pnScanner;
        #endregion

		#region ctors
		public ScannerEditorPage()
		{
			// Dieser Aufruf ist fuer den Windows Form-Designer erforderlich.
			InitializeComponent();
		}
		#endregion

        #region IEditorPage

        public Control Control
        {
            get { return(this); }
        }
        public Icon Icon
        {
            get 
            {
            	return( null );
            }
        }

        public string PageName
        {
            get { return Strings.ScannerPageName ; }
        }

        public CIPScannerEditorBase Editor
        {
            get
            {
                return _editor;
            }
            set
            {
                _editor = value;
            }
        }
        public PELTELOR.ElreVia.DeviceEditor.IConnectorEditorFrame ConnectorEditorFrame
		{
			get 
			{
				return( _ParentFrame ); 
			}		
			set 
			{
                // Assigning null while a frame is attached only unsubscribes; the stored reference
                // is kept, so the getter still returns that frame.
                if (value == null && _ParentFrame != null)
                {
                    _ParentFrame.ParameterChanged -= new PELTELOR.ElreVia.DeviceObject.ParameterChangedEventHandler(_ehParameterChanged);
                }
                else
                {
				    _ParentFrame = value; 
                    if (_ParentFrame != null)
                        _ParentFrame.ParameterChanged += new PELTELOR.ElreVia.DeviceObject.ParameterChangedEventHandler(_ehParameterChanged);
                }
			}
		}
        
        public int ConnectorId
		{
            get { return( _ConnectorId ); }
            set { _ConnectorId = value; }
		}
        
        
        public void Reload()
        {
            _bReloadActive = true;
            IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, false);
            if (connector != null)
            {
                // The control group is built only once; later calls skip straight to
                // LoadParameter.
                if (_addressctrl == null)
                {
                    ControlGroupBase controlgroup = null;
                    if (connector.ModuleType == (int)ModuleType.EthIPMaster)
                    {
                        if (connector.HostParameterSet.Contains((long)ParameterKeyHost.TCPStatistics))
                        {
                            BitArray flags = new BitArray(32);
                            
                            // Stays 0 when the parameter is null, empty or not an integer, and
                            // that case sets bit 10.
                            int tcpstatistics = 0;
                            string tcpstatisticsparam = ((IDataElement)connector.HostParameterSet.GetParameter((long)ParameterKeyHost.TCPStatistics)).Value;
                            if (tcpstatisticsparam != null && tcpstatisticsparam!= String.Empty)
                            {
                                int.TryParse((string)tcpstatisticsparam, out tcpstatistics);
                            }
                            
                            // Maps the value to flag bits: 0 gives bit 10, 2 gives bit 11, 3 gives
                            // bit 12, 4 gives bits 11 and 12, and 1 or any other value sets none.
                            switch (tcpstatistics)
                            {
                                case 0:
                                    flags.Set(10, true);
                                    break; 
                                case 1:
                                    break;
                                case 2:
                                    flags.Set(11, true);
                                    break; 
                                case 3:
                                    flags.Set(12, true);
                                    break; 
                                case 4:
                                    flags.Set(12, true);
                                    flags.Set(11, true);
                                    break;
                                default:
                                    break;  
                            }
                            // Bits 0 to 2 are set whatever the value. For example, "4" yields 2048
                            // + 4096 + 7 = 6151, and "0" yields 1024 + 7 = 1031.
                            flags.Set(0, true);
                            flags.Set(1, true);
                            flags.Set(2, true);
                            
                            int[] tmp;

                            IConnector cne = null;
                            // Any exception here is swallowed, so a failed conversion still lets
                            // the EtherNet/IP control group be created below.
                            try
                            {
                                cne = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                                if (cne != null)
                                {    cne.HostParameterSet.RemoveParameter((long)ParameterKeyHost.TCPStatistics);
                                    // TCPStatistics has just been removed. TCPFlags is added and
                                    // filled only when it is absent, so an existing TCPFlags value
                                    // is left as it is.
                                    if (!cne.HostParameterSet.Contains((long)ParameterKeyHost.TCPFlags))
                                    {
                                        IParameter pd = (IParameter)cne.HostParameterSet.AddParameter((long)ParameterKeyHost.TCPFlags, "TCPFlags", AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "std:DWORD");
                                        // BitArray.CopyTo packs the 32 bits into one int with bit
                                        // 0 as the lowest bit, and the value is stored as a
                                        // decimal string.
                                        tmp = new int[1];
                                        flags.CopyTo(tmp, 0);
                                        ((IDataElement)pd).Value = tmp[0].ToString();
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                        // Created for every EtherNet/IP master, whether or not a TCPStatistics
                        // conversion took place.
                        controlgroup =  new EthernetIPScannerAddressCtrl();
                    }
                    else if (connector.ModuleType == (int)ModuleType.DeviceNetMaster)
                    {
                        controlgroup = new DeviceNetScannerAddressCtrl();
                    }
                    if (controlgroup != null)
                    {
                        _pnScanner.Controls.Add(controlgroup);
                        controlgroup.Anchor = AnchorStyles.Left | AnchorStyles.Top;
                        // Edits in the group reach SetProjectChange through this handler.
                        controlgroup.OnSettingsChanged += new ControlGroupBase.SettingsChangedEvent(_adressctrl_OnSettingsChanged);
                        _addressctrl = controlgroup as IControlGroup;
                    }
                }
                if (_addressctrl != null)
                {
                    // Runs on every Reload; any settings events it raises are ignored because
                    // _bReloadActive is still true.
                    _addressctrl.LoadParameter(connector);
                }
            }
            // Cleared so that later edits in the control group count as changes again.
            _bReloadActive = false;
        }
        public void Save(bool bCommit)
        {
            // With bCommit false, or with no edits since the last save, nothing is written.
            if (bCommit && _bChanged)
            {
                // The flag is cleared before the connector is fetched, so when no connector is
                // returned the pending change is dropped.
                _bChanged = false;
                IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (connector == null)
                    return;
                if (_addressctrl != null)
                {
                    _addressctrl.SaveParameter(connector);
                }
            }
        }
        /// <summary>
        /// Does not reload at once; the reload waits until the page is shown again.
        /// </summary>
        private void _ehParameterChanged(object sender, PELTELOR.ElreVia.DeviceObject.ParameterChangedEventArgs e)
        {
            _bReload = true;
        }
        private void _adressctrl_OnSettingsChanged(object sender, EventArgs e)
        {
            SetProjectChange();
        }
        private void SetProjectChange()
        {
            // Only edits made outside Reload mark the page as changed.
            if (!_bReloadActive)
            {
                ConnectorEditorFrame.GetConnector(ConnectorId, true);
                _bChanged = true;
            }
        }   
        #endregion

        #region IVisibleEditor Members

        public bool IsHidden
        {
            get
            {
                return _bIsHidden;
            }
            // Only a change to visible with a pending reload triggers Reload; hiding the page
            // never reloads.
            set
            {
                _bIsHidden = value;
                if (!_bIsHidden && _bReload)
                {
                    _bReload = false;
                    this.Reload();
                }
            }
        }

        #endregion


        #region Dispose
        /// <summary>
        /// Releases the designer's component container before the base control disposes itself.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			
			base.Dispose( disposing );
		}
		#endregion
		#region Windows Form-Designer-generierter Code
		/// <summary>
		/// Erforderliche Methode fuer die Designerunterstuetzung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geaendert werden.
		/// </summary>
		private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PELTELOR.ElreVia.DeviceEditorCIP.ScannerEditorPage));
			this._pnScanner = new System.Windows.Forms.FlowLayoutPanel();
			this.SuspendLayout();
			// 
			// _pnScanner
			// 
			resources.ApplyResources(this._pnScanner, "_pnScanner");
			this._pnScanner.Name = "_pnScanner";
			// 
			// ScannerEditorPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._pnScanner);
			this.Name = "ScannerEditorPage";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
    }
    #endregion
	
}
