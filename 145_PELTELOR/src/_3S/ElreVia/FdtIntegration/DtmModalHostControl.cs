/*
 * Hosts a DTM user interface in a modal WinForms dialog and runs the close handshake with the DTM.
 * A caller builds the dialog, passes the DTM callback through SetCallback and loads the DTM's
 * control through AddActiveXControl, then calls ShowModal. A managed Control type is created
 * directly. Any other registered type is wrapped in an ActiveXHost. When the user closes the
 * window, OnClosing asks the DTM through the callback and keeps the window open until the DTM
 * calls CloseWindow. The shared _bCloseRequested flag makes sure the close sequence and the
 * TriggerDtmEditorClosed notification run at most once.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Microsoft.Win32;

using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;
using OEMFDTContainer.Runtime.ActiveX;

using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.FdtIntegration
{
    public class DtmModalHostControl : Form, IEnvironmentDialog, IEnvironmentWindow
    {
        #region Members

        /// <summary>
        /// Starts false and is only ever set to true, so after the first completed close request
        /// every later closing skips the DTM handshake.
        /// </summary>
        private bool _bCloseRequested = false;

        /// <summary>
        /// Set only on the COM path of AddActiveXControl; the managed path sets _activeXControl
        /// instead.
        /// </summary>
        private ActiveXHost _activeXHost = null;

        private Control _activeXControl = null;

        /// <summary>
        /// While this is null, OnClosing lets the window close without asking the DTM and without
        /// raising TriggerDtmEditorClosed.
        /// </summary>
        private IEnvironmentWindowCallback _callback;

        private FdtIntegration _fdt;

        #endregion Members

        #region Construction

        public DtmModalHostControl(string stDtmNameInBrackets, string stCaption, bool bSizable, Guid objectGuid)
        {
            InitializeComponent();
            Text = stDtmNameInBrackets + stCaption;
            Sizable = bSizable;
            _bSizable = bSizable;

            // Strips the first character and the last two, e.g. "[Pump] " (length 7) gives
            // Substring(1, 4) = "Pump"; strings of three characters or fewer leave the name empty.
            if (stDtmNameInBrackets != String.Empty && stDtmNameInBrackets.Length > 3)
            {
                _stDtmName = stDtmNameInBrackets.Substring(1, stDtmNameInBrackets.Length - 3);
            }

            _fdt = FdtHelper.GetFdtIntegration();
            _objectGuid = objectGuid;
        }

        #endregion Construction

        #region Implementation of IEnvironmentDialog

        /// <summary>
        /// Any exception thrown while showing or running the dialog is swallowed, so the caller
        /// cannot tell a normal close from a failure.
        /// </summary>
        public void ShowModal()
        {
            try
            {
                ShowDialog(Owner);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the managed control itself, or the OCX object behind the ActiveXHost, or null
        /// when the ProgID is not registered.
        /// </summary>
        public Object AddActiveXControl(string progID)
        {
            SuspendLayout();
            Type type = Type.GetTypeFromProgID(progID);

            //Native dotnet Controls are also loaded as ProgID and accessible via application callback AddActiveXControl (DTMExplorer)
            if (type != null && type.IsSubclassOf(typeof(Control)))
            {
                // load Control
                using (RegistryKey inKey = Registry.ClassesRoot.OpenSubKey(String.Format("CLSID\\{0}\\InProcServer32", type.GUID.ToString("B"))))
                {
                    if (inKey != null)
                    {
                        object oRuntimeVersion = inKey.GetValue("RuntimeVersion");
                        if (oRuntimeVersion != null)
                        {
                            string stRuntimeVersion = (string)inKey.GetValue("RuntimeVersion");
                            // The InProcServer32 RuntimeVersion value has the form "v4.0.30319";
                            // dropping the leading character leaves "4.0.30319", and the control
                            // is refused when the running CLR is older.
                            Version minVersion = new Version(stRuntimeVersion.Substring(1));
                            if (System.Environment.Version < minVersion)
                            {
                                ResumeLayout();
                                throw new InvalidOperationException(Strings.ErrorWrongDotNetVersion);
                            }
                        }
                    }
                }
                _activeXControl = (Control)Activator.CreateInstance(type);

                if (_activeXControl!=null)
                {    
                    _activeXControl.TabIndex = 0;
                    _activeXControl.Dock = DockStyle.Fill;
                    // Sizes the dialog's client area to the control's default size so the DTM UI
                    // first appears at its designed dimensions.
                    ClientSize = new Size(_activeXControl.Size.Width, _activeXControl.Size.Height);

                    Controls.Add(_activeXControl);
                    ResumeLayout();
                    return _activeXControl;
                }
            }
            else if (type != null)
            {
                // The registered class GUID identifies the COM control that ActiveXHost
                // instantiates.
                _activeXHost = new ActiveXHost(type.GUID.ToString());
                // BeginInit/EndInit bracket the host's addition to Controls so the OCX is created
                // while the host is already parented to this form.
                _activeXHost.BeginInit();
                _activeXHost.TabIndex = 0;
                Controls.Add(_activeXHost);
                _activeXHost.EndInit();
                _activeXHost.Dock = DockStyle.Fill;

                this.ClientSize = new Size(_activeXHost.Size.Width, _activeXHost.Size.Height);

                ResumeLayout();
                return _activeXHost.GetOcx();
            }
            return null;
        }

        #endregion Implementation of IEnvironmentDialog

        #region Overridden Protected Methods of Form

        protected override void OnClosing(CancelEventArgs e)
        {
            // The flag is set by CloseWindow or a forced close. Until then, a closing asks the DTM
            // and waits for CloseWindow; once set, closings skip the callback and CloseWindow does
            // nothing, so the close sequence runs at most once.
            if (!_bCloseRequested)
            {
                if (_callback != null)
                {
                    try
                    {
                        IEnvironmentWindowCallback2 dlg2 = _callback as IEnvironmentWindowCallback2;
                        if (dlg2 != null)
                        {
                            dlg2.CloseRequest(false, true);
                        }
                        else
                        {
                            _callback.CloseRequest(false);
                        }
                        // CloseWindow called synchronously from inside CloseRequest has already
                        // set the flag, so the close goes ahead; otherwise it is cancelled and the
                        // form waits for the DTM to call CloseWindow later.
                        e.Cancel = !_bCloseRequested;
                    }
                    catch
                    {
                        // If the DTM refuses or fails, the user decides. OK forces the close,
                        // disposes the control and reports the editor closed. Cancel keeps the
                        // dialog open.
                        string stError = string.Format(Strings.ErrorClosingDtmGui, _stDtmName);
                        FdtHelper.LogFdtMessage(LogEventTypeEnum.Error, this.ToString(), stError);
                        PromptResult result = SystemInstances.Engine.Frame.MessageService.Prompt(stError, PromptChoice.OKCancel, PromptResult.OK);
                        if (result == PromptResult.OK)
                        {
                            _bCloseRequested = true;
                            _callback.CloseRequest(true);
                            DisposeActiveX();
                            DialogResult = DialogResult.OK;
                            _fdt.TriggerDtmEditorClosed(_objectGuid);
                        }
                        else
                        {
                            e.Cancel = true;
                        }
                    }
                }
            }
            base.OnClosing(e);
        }

        #endregion Overridden Protected Methods of Form

        #region Implementation of IEnvironmentWindow

        /// <summary>
        /// Called by the DTM to confirm the close; on a modal form, setting DialogResult closes it
        /// and re-enters OnClosing, which then skips the callback because the flag is already set.
        /// </summary>
        public void CloseWindow()
        {
            if (!_bCloseRequested)
            {
                _bCloseRequested = true;
                DialogResult = DialogResult.OK;
                _fdt.TriggerDtmEditorClosed(_objectGuid);
            }
        }

        #endregion Implementation of IEnvironmentWindow


        /// <summary>
        /// Used only on the forced-close path; it disposes the managed control, or disposes the
        /// host only when its OCX is a COM object, and ignores any exception.
        /// </summary>
        private void DisposeActiveX()
        {
            try
            {
                if (_activeXControl != null)
                {
                    if (!_activeXControl.Disposing)
                    {
                        _activeXControl.Dispose();
                    }
                }
                else if (_activeXHost != null)
                {
                    object axhost = _activeXHost.GetOcx();
                    if ((axhost != null) && Marshal.IsComObject(axhost))
                    {
                        if (!_activeXHost.Disposing)
                        {
                            _activeXHost.Dispose();
                        }
                        _activeXHost = null;
                    }
                }
            }
            catch
            {
            }
        }

        #region IEnvironmentWindow Members

        /// <summary>
        /// The first argument becomes the client width and the second the height; the request is
        /// ignored for dialogs that are not sizable.
        /// </summary>
        public void Resize(int length, int width)
        {
            if (_bSizable)
            {
                ClientSize = new Size(length, width);
            }
        }

        #endregion

        #region IEnvironmentDialog Members

        public bool Sizable
        {
            get { return _bSizable; }
            set { _bSizable = value; }
        }

        #endregion

        private bool _bSizable = true;
        private string _stDtmName = String.Empty;
        private Guid _objectGuid = Guid.Empty;

        /// <summary>
        /// Must be called before the user can close the window, or OnClosing closes without the
        /// handshake.
        /// </summary>
        internal void SetCallback(IEnvironmentWindowCallback callback)
        {
            _callback = callback;
        }

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        System.ComponentModel.IContainer components;
        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DtmModalHostControl));
            this.SuspendLayout();
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "DtmModalHostControl";
            this.ResumeLayout(false);

        }

        #endregion Windows Form Designer generated code
        #endregion IDisposable Members
    }
}
