using System.Collections.Generic;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceScan;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Scan
{
    /// <summary>
    /// DefaultDeviceScannerFactory class for DefaultDevice
    /// </summary>
    internal abstract class DefaultDeviceScannerFactory : IDeviceScannerFactory
   	{
        /// <summary>
        /// Determines if the crated DeviceScanner is accessible and if a MATCH-button is available.
        /// </summary>
        /// <param name="iType">product id to determine if the DeviceScanner is enabled </param>
        /// <param name="bMatch">return if a MATCH-button is available. Default: false</param>
        /// <returns> true if the scanner is accessible</returns>
        public abstract bool Enabled(int iType, out bool bMatch);

        /// <summary>
        /// Determines if a MATCH-button is available
        /// </summary>
        /// <param name="iType">device type (i.e. product id)</param>
        /// <returns> true if a MATCH-button is available</returns>
        public bool GetMatch(int iType)
        {
            return false;
        }

        /// <summary>
        /// Determines if the DEVICE-button is available
        /// </summary>
        /// <param name="iDeviceType">product type </param>
        /// <returns> always false</returns>
        public bool IdentifyButtonAvailable(int iDeviceType)
        {
            return false;
        }

        /// <summary>
        /// Determines if the NOMINATE button is available.
        /// </summary>
        /// <param name="iDeviceType">product type </param>
        /// <returns>always false</returns>
        public bool NominateButtonAvailable(int iDeviceType)
        {
            return false;
        }

        /// <summary>
        /// If a 'NOMINATE'-button is available the scanner code have to execute the corresponding action here.
        /// </summary>
        /// <param name="paramlist">list of scanned parameters</param>
        /// <param name="devdesc">device description</param>
        /// <returns> true if the dialog should be closed.</returns>
        public bool NominateButtonClicked(List<DeviceScanAdditionalParameters> paramlist, IDeviceDescription devdesc)
        {
            return false;
        }

        /// <summary>
        /// If an 'IDENTIFY'-button is available the scanner code have to execute the corresponding action here.
        /// </summary>
        /// <param name="paramlist">list of scanned parameters</param>
        /// <param name="devdesc">device description</param>
        /// <returns>true if the dialog should be closed or false if the dialog should still be open.</returns>
        public bool IdentifyButtonClicked(List<DeviceScanAdditionalParameters> paramlist, IDeviceDescription devdesc)
        {
            return true;
        }

        public void UploadButtonClicked(List<DeviceScanAdditionalParameters> paramlist, IDeviceDescription devdesc)
        {
        }

        /// <summary>
        /// Determines if the upload device button is enabled
        /// </summary>
        /// <param name="iDeviceType"> product id </param>
        /// <returns> true if the upload button is enabled, false otherwise </returns>
        public bool UploadDeviceDescriptionAvailable(int iDeviceType)
        {
            return false;
        }

        /// <summary>
        /// Gets a new converter created from the DeviceScanner.
        /// </summary>
        /// <returns>Create new converter with the help of DeviceScanner or null if to converter is available.</returns>
        public IDeviceDescriptionConverterFactory GetConverter()
        {
            return null;
        }

        /// <summary>
        /// Returns a list of additional parameters retrieved from the device
        /// </summary>
        /// <param name="iType">the product id</param>
        /// <returns>a list of additional parameters or null if no additional parameters are available</returns>
        public List<DeviceScanAdditionalParameters> GetAdditionalParameters(int iType)
        {
            return null;
        }

        public List<Control> GetAdditionalControls(int iDeviceType)
        {
            return null;
        }

        public bool FilterData(List<DeviceScanAdditionalParameters> paramlist)
        {
            return false;
        }

        /// <summary>
        /// Determines if the data of the DeviceScanAdditionalParameters are valid
        /// </summary>
        /// <param name="param">the DeviceScanAdditionalParamaters </param>
        /// <param name="stData">the data as string(i.e. as shown in the UI)</param>
        /// <returns>true if the data is validate, false otherwise</returns>
        public bool CheckInput(DeviceScanAdditionalParameters param, string stData)
        {
            return false;
        }

        /// <summary>
        /// Determines if the data successfully saved
        /// </summary>
        /// <param name="paramslist">the list of DeviceScanAdditionAlparameters</param>
        /// <param name="device">the device data</param>
        /// <param name="rootdevice">the root device of the tree</param>
        /// <returns>true if the data is saved, false otherwise </returns>
        public bool SaveData(List<DeviceScanAdditionalParameters> paramslist, IDeviceObject device, IDeviceObject rootdevice)
        {
            return false;
        }

        /// <summary>
        /// Converts the data of the DeviceScanAdditionalParameter object into a readable string
        /// which is shown in the UI e.g. in a column.
        /// </summary>
        /// <param name="iDeviceType">device type (i.e. prouct id)</param>
        /// <param name="lParameterID">the id of the given parameter </param>
        /// <param name="str">the stream with the scanned values</param>
        /// <param name="bUseDefaultConverter">true if no scanner code specific conversion should be used otherwise false</param>
        /// <returns>the string value which should be shown in the UI</returns>
        public string ConvertStringFromParameter(int iDeviceType, long lParameterID, IServiceTagReader str,
                                                 ref bool bUseDefaultConverter)
        {
            return string.Empty;
        }

        /// <summary>
        /// Converts the data of the DeviceScanAdditionalParameter object into byte data which could be usefull for
        /// a scanner code specific converter
        /// </summary>
        /// <param name="iDeviceType">device type</param>
        /// <param name="param">the DeviceScanAditionalParameter object</param>
        /// <param name="bUseDefaultConverter">the flag if to use the default converter or not.</param>
        /// <returns>the converted byte array</returns>
        public byte[] ConvertParameterToData(int iDeviceType, DeviceScanAdditionalParameters param,
                                             ref bool bUseDefaultConverter)
        {
            return null;
        }

        /// <summary>
        /// Returns the string which represents the deviceType in the DeviceScan-UI.
        /// </summary>
        /// <param name="iDeviceType">the DeviceType</param>
        /// <param name="iVendorID">the vendorID of the device</param>
        /// <param name="iProductID">the productId of the device</param>
        /// <param name="iRevision"> the revision id of the device</param>
        /// <param name="paramlist">the list of additional (scanned) parameters</param>
        /// <returns> the string value displayed in the UI</returns>
        public string GetDeviceType(int iDeviceType, int iVendorID, int iProductID, int iRevision, List<DeviceScanAdditionalParameters> paramlist)
        {
            return string.Empty;
        }

        public void DeviceSelectChanged(List<DeviceScanAdditionalParameters> paramlist)
        {
        }

    }

}
