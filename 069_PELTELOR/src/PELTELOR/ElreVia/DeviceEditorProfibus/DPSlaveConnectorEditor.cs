/*
 * Connector editor for a plain DP slave. Its constructor registers a diagnosis page with the
 * device and connector at once, prepares a user-parameter factory and a parameters page, and adds
 * an F-parameter page when the slave parameter data holds a non-empty F block under its user
 * parameter data. The parameters page is bound to its factory only on the first Reload. Errors
 * raised during Reload are shown through the message service instead of propagating.
 */
using System;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceEditorProfibus.OnlineStatus;
using PELTELOR.ElreVia.DeviceEditorProfibus.Util;


namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    internal class DPSlaveConnectorEditor : DPConnectorEditor
    {
        #region Members

        private DPSlaveParametersPage _parameterpage;
        private DeviceEditorProfibus.OnlineStatus.DiagMessageControl _diagPage = new DeviceEditorProfibus.OnlineStatus.DiagMessageControl();
        private IUsrPrmFactory _factory = null;
        /// <summary>
        /// Set after the first registration of the parameters page, so later Reload calls neither
        /// register it again nor add another Disposed handler.
        /// </summary>
        private bool _bInit = false;

        #endregion

        #region IConnectorEditor Members

        public DPSlaveConnectorEditor(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
        {
            this._diagPage.Register(deviceObject, connector);
            // Unregistration is tied to the control's disposal, so the diagnosis page stays
            // registered for as long as it exists.
            this._diagPage.Disposed += delegate(object c, EventArgs e) { _diagPage.Unregister(); };

            var helper = new DPEditorPageHelper(this);

            IUsrPrmFactory factoryziel = null;
            DPFParameterPage page2 = null;
            String[] path = new String[] { SlavePrmDataComponents.userPrmData.Name };
            // The F-parameter path sits one level under the user parameter data, so the filter can
            // hide it separately from the user page.
            String[] path2 = new String[] { SlavePrmDataComponents.userPrmData.Name, UsrPrmDataComponents.FParameter.Name };

            if (paramFilter == null || paramFilter(SlaveParams.SlavePrmData.Id, path) == false)
            {
                this._factory = new SlaveUsrPrmFactory(helper, SlaveParams.SymbolicValues.Id, false);
                this._parameterpage = new DPSlaveParametersPage();
            }

            if (paramFilter == null || paramFilter(SlaveParams.SlavePrmData.Id, path2) == false)
            {
                // This is read from the passed connector, since the editor frame that helper
                // lookups need is not set during construction.
                var parameter = connector.HostParameterSet.GetParameter((uint)SlaveParams.SlavePrmData.Id);
                if (parameter != null)
                {
                    var component = helper.GetComponent(parameter, SlavePrmDataComponents.userPrmData.Name);
                    if (component != null)
                    {
                        var f_parameter = helper.GetComponent(component, UsrPrmDataComponents.FParameter.Name);
                        if (f_parameter != null && f_parameter.GetBitSize() > 0) // schmeiße unnötige (hartkodiert auf F-Parameter) ab
                        {
                            factoryziel = new SlaveUsrPrmFactory(helper, SlaveParams.SymbolicValues.Id, true); // mit Filter auf Fsafety
                            page2 = new DPFParameterPage(this, factoryziel);
                        }
                    }
                }
            }


            //************* zusammen packen *****************************
            if (this._parameterpage != null)
            {
                if (page2 == null)
                {
                    _pages = new IDPEditorPage[] { _parameterpage, _diagPage };
                }
                else
                {
                    _pages = new IDPEditorPage[] { _parameterpage, _diagPage, page2 };
                }
            }
            else if (page2 != null)
            {

                _pages = new IDPEditorPage[] { page2 };
            }
            else
            {
                _pages = new IDPEditorPage[] { };
            }

            return;
        }


        private static Guid GUID_SAFETYCONNECTOR = new Guid("{c487c7ed-4480-43ff-a0c4-fb5336be6ddf}");

        public override void Reload()
        {
            try
            {
                // Registering must come before base.Reload, because the page's Reload uses the
                // model and update handler that register creates.
                if (!this._bInit && this._parameterpage != null)
                {
                    this._parameterpage.register(this, this._factory);
                    this._parameterpage.Disposed += delegate(Object c, EventArgs e) { this._parameterpage.unregister(this); };
                    this._bInit = true;
                }
                base.Reload();
            }
            catch (Exception ex)
            {
                PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error("Unexpected Error:\n" + ex.Message);
            }
        }
        #endregion
    }
}
