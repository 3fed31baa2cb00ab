/*
 * Connects the PROFIBUS scan dialog to the device scan framework. CreateDeviceScanner hands out
 * this same object as the scanner, but only for root devices that have a DP master parent
 * connector. ScanDevice wires a new DeviceScanForm to a new ScanDialogController and shows the
 * form modelessly over the main frame. The scanDialog field keeps at most one dialog open until
 * FormClosed clears it and disposes the controller.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceScan;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Scan
{
    [TypeGuid("{407B7B8C-9C36-49fe-BCC7-37FF68928481}")]
    internal class ProfibusScannerFactory : DefaultDeviceScannerFactory, ICustomDeviceScannerFactory, ICustomDeviceScanner
    {
        /// <summary>
        /// Non-null while a dialog is open; it blocks a second ScanDevice call and makes Enabled
        /// return false.
        /// </summary>
        private DeviceScanForm scanDialog;

        public override bool Enabled(int iType, out bool bMatch)
        {
            bMatch = GetMatch(iType);
            // bMatch comes from the base GetMatch, and the scanner counts as enabled only while no
            // dialog is open and that value is true.
            return scanDialog == null && bMatch;
        }

        public ICustomDeviceScanner CreateDeviceScanner(IDeviceObject rootdevice)
        {
            var scanner = new DeviceScanner();

            IDeviceManagerInfo deviceInfo = scanner.DeviceManager.CreateInfo(rootdevice);
            // Returns on the first matching connector, so a single DP master parent connector is
            // enough; with none, null is returned.
            foreach (var connector in deviceInfo.FindConnectors((int)ModuleTypeIds.DpMaster, ConnectorRole.Parent))
            {
                return this;
            }
            return null;
        }

        public void ScanDevice(IDeviceObject device)
        {
            if (scanDialog == null)
            {
                ScanDialogController controller = null;
                try 
                {
                    scanDialog = new DeviceScanForm();
                    controller = new ScanDialogController(device);
                    controller.ScanDialog = scanDialog;
                    scanDialog.Controller = controller;

                    // Existing slaves are loaded before the form is shown, because showing it
                    // triggers Load and a scan.
                    controller.ReloadExistingSlaves();
                    scanDialog.FormClosed += delegate(object sender, FormClosedEventArgs e)
                    {
                        scanDialog = null;
                        controller.Dispose();
                       
                    };
                    scanDialog.Show(SystemInstances.FrameForm);
                }
                catch (Exception ex)
                {
                    // Cleanup errors are swallowed so that the original error is still reported
                    // and scanDialog is reset.
                    try
                    {
                        scanDialog.Close();
                        if(controller != null)
                        {
                            controller.Dispose();
                        }
                    }
                    catch
                    {
                    }
                    SystemInstances.Engine.MessageService.Error(string.Format(Strings.UnexpectedError, ex.Message));
                    scanDialog = null;
                }
               
            }
        }
    }

}
