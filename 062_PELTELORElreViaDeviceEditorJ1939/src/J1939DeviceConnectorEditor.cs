/*
 * Connector editor for a J1939 ECU device, built from a general page and transmit and receive
 * signal pages. Registration with the pages happens once, on the first Reload, and every Reload
 * then refreshes all three pages. Pages shows the receive page only when the device is marked
 * local. Save passes a commit through to every page and does nothing when bCommit is false.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    internal class J1939DeviceConnectorEditor : J1939EditorBase
    {
        #region container controls

        private ECUEditorPage _GeneralPage = new ECUEditorPage();
        private SignalEditorPage _TxSignalPage = new SignalEditorPage(true);
        /// <summary>
        /// The constructor flag picks the transmit (true) or receive (false) variant of the signal
        /// page.
        /// </summary>
        private SignalEditorPage _RxSignalPage = new SignalEditorPage(false);

        private bool _bInit = false;
        #endregion

        public override IEditorPage[] Pages
        {
            get
            {
                bool islocal = J1939Helper.IsLocalDevice(this.ConnectorEditorFrame.GetAssociatedDeviceObject(false));
                IParameter local = this.ConnectorEditorFrame.GetConnector(this.ConnectorId, false).HostParameterSet.GetParameter(J1939Constants.ECU_LOCALDEVICE);

                // The receive page is left out for non-local devices, even though Reload and Save
                // still process it.
                if (islocal) return new IEditorPage[] { _GeneralPage, _TxSignalPage, _RxSignalPage };
                else return new IEditorPage[] { _GeneralPage, _TxSignalPage };

            }
        }

        public override void Reload()
        {
            try
            {
                // This guard keeps the registration and the Disposed handler from being added more
                // than once when Reload is called repeatedly.
                if (_bInit == false)
                {
                    _GeneralPage.register(this);
                    _GeneralPage.Disposed += delegate(object sender, System.EventArgs aArgs)
                    {
                        _GeneralPage.unregister();
                    };

                    _RxSignalPage.SetEditor(this);
                    _TxSignalPage.SetEditor(this);

                    _bInit = true;
                }

                _GeneralPage.Reload();
                _TxSignalPage.Reload();
                _RxSignalPage.Reload();
            }
            catch (System.Exception e)
            {
                // Errors are reported to the user as text instead of propagating to the host
                // frame.
                SystemInstances.Engine.MessageService.Information(e.ToString());
            }
        }

        public override void Save(bool bCommit)
        {
            if (bCommit == true)
            {
                if (_GeneralPage != null)
                {
                    _GeneralPage.Save(bCommit);
                }

                if (_TxSignalPage != null)
                {
                    _TxSignalPage.Save(bCommit);
                }

                if (_RxSignalPage != null)
                {
                    _RxSignalPage.Save(bCommit);
                }
            }
        }
    }
}
