/*
 * Shows live values of five device variables (axis state, communication state, the first
 * function-block error and the drive interface error code and text) in read-only text boxes while
 * an application is logged in. Initialize wires an AppStateWatcher. Login enables the control and
 * creates watches, and logout disables it and releases them. m_ovrs holds the watch references
 * this control owns, so release, suspend and resume all act on the same list. Dispose releases
 * them before disposing the watcher.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
    internal partial class OnlineControlSML : UserControl
    {
        #region Fields

        private ISMDeviceContext m_smc;
        AppStateWatcher m_appStateWatcher;
        /// <summary>
        /// Filled by CreateWatches and emptied by ReleaseWatches. It is empty before login or when
        /// no watches could be created.
        /// </summary>
        List<IOnlineVarRef> m_ovrs;

        #endregion

        public OnlineControlSML()
        {
            InitializeComponent();
            m_smc = null;
            m_appStateWatcher = null;
            m_ovrs = new List<IOnlineVarRef>();
        }

        #region Initialization

        #region PublicMethodes

        public void Initialize(ISMDeviceContext smc)
        {
            m_smc = smc;
            m_appStateWatcher = new AppStateWatcher(smc);
            m_appStateWatcher.AfterLogin += new AppStateWatcher.AppStateEventHandler(OnAfterLogin);
            m_appStateWatcher.AfterLogout += new AppStateWatcher.AppStateEventHandler(OnAfterLogout);
            // The control starts disabled. If a login already happened before the handlers were
            // attached, calling OnAfterLogin directly brings it to the same state.
            this.Enabled = false;
            if (m_appStateWatcher.IsLoggedIn())
                OnAfterLogin(this, EventArgs.Empty);
        }

        public void SuspendWatches()
        {
            OCH.SuspendWatches(m_ovrs);
        }

        public void ResumeWatches()
        {
            OCH.ResumeWatches(m_ovrs);
        }

        #endregion

        private bool IsLoggedIn()
        {
            return m_appStateWatcher.IsLoggedIn();
        }

        private void OnAfterLogin(object sender, EventArgs e)
        {
            this.Enabled = true;
            CreateWatches();
        }

        private void OnAfterLogout(object sender, EventArgs e)
        {
            this.Enabled = false;
            ReleaseWatches();
        }

        void CreateWatches()
        {
            // Releasing first stops a second login from adding duplicate watches to m_ovrs.
            ReleaseWatches();

            // Each entry pairs a variable path with the handler that receives its updates.
            List<System.Tuple<string, OnlineVarRefEventHandler>> tReferences = new List<System.Tuple<string, OnlineVarRefEventHandler>>();
            tReferences.Add(new System.Tuple<string, OnlineVarRefEventHandler>("nAxisState", OnAxisStateChanged));
            tReferences.Add(new System.Tuple<string, OnlineVarRefEventHandler>("wCommunicationState", OnComStateChanged));
            tReferences.Add(new System.Tuple<string, OnlineVarRefEventHandler>("fbeFBError[0].eError", OnFBErrorChanged));
            tReferences.Add(new System.Tuple<string, OnlineVarRefEventHandler>("uiDriveInterfaceError", OnDriveInterfaceErrorChanged));
            tReferences.Add(new System.Tuple<string, OnlineVarRefEventHandler>("strDriveInterfaceError", OnDriveInterfaceErrorStrChanged));

            // Watches are created only when a device exists and the application GUID is not empty.
            // Otherwise m_ovrs stays empty and the boxes keep their last text.
            IDeviceObject tDevObj = m_smc.GetDevice(false);
            if (tDevObj != null)
            {
                Guid tID = m_smc.GetAppGuid();
                if (tID != Guid.Empty)
                {
                    m_ovrs.AddRange(OCH.CreateWatches(tReferences, m_smc, tDevObj.MetaObject.Name));
                }
            }
        }

        private void OnAxisStateChanged(IOnlineVarRef varRef)
        {
            // Each handler passes the reference through OCH.StateFilter wrapped around a
            // formatter. The state values go through translators, and the error fields are shown
            // as plain value strings.
            tbAxisState.Text = OCH.StateFilter(OCH.TranslateAxisState)(varRef);
        }

        private void OnComStateChanged(IOnlineVarRef varRef)
        {
            tbCommunicationState.Text = OCH.StateFilter(OCH.TranslateCommunicationState)(varRef);
        }

        private void OnFBErrorChanged(IOnlineVarRef varRef)
        {
            tbFBError.Text = OCH.StateFilter(OCH.VarRefValToStr)(varRef);
        }

        private void OnDriveInterfaceErrorChanged(IOnlineVarRef varRef)
        {
            tbDriveInterfaceError.Text = OCH.StateFilter(OCH.VarRefValToStr)(varRef);
        }

        private void OnDriveInterfaceErrorStrChanged(IOnlineVarRef varRef)
        {
            tbDriveInterfaceErrorStr.Text = OCH.StateFilter(OCH.VarRefValToStr)(varRef);
        }

        void ReleaseWatches()
        {
            OCH.ReleaseWatches(m_ovrs);
            // Cleared after release so that later release or suspend calls do not touch references
            // already handed back.
            m_ovrs.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Watches are released before the watcher is disposed. m_appStateWatcher is null
                // if Initialize never ran, which the check allows for.
                this.ReleaseWatches();
                if (m_appStateWatcher != null)
                    m_appStateWatcher.Dispose();
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

    }
}
