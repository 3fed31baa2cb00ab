using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceScan;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorIOLink
{
    /// <summary>
    /// <para>Scanner für I/O Link</para>
    /// </summary>
    [TypeGuid("{CA1FF67B-541D-4074-9A2A-AC29A5237D93}")]
    class ScanFactory : IDeviceScannerFactory
    {

        /// <summary>
        /// The one list returned by GetAdditionalControls for every device type; nothing in this
        /// class adds to it.
        /// </summary>
        private List<System.Windows.Forms.Control> _controlslist = new List<System.Windows.Forms.Control>();

        /// <summary>
        /// <para>Konstruktor der ScanFactory
        /// </para>        
        /// </summary>
        public ScanFactory()
            : base()
        {
        }

        /// <summary>
        /// <para>Enabled is used by the DeviceScanDlg to check whether the scanner is Enabled
        /// </para>        
        /// </summary>        
        /// <param name="iType">Type</param>
        /// <param name="bMatch">Match</param>
        /// <returns>bool</returns>
        public bool Enabled(int iType, out bool bMatch)
        {
            // The scanner always reports itself enabled; only bMatch tells whether this scanner
            // handles the given type.
            bMatch = GetMatch(iType);
            return true;
        }

        /// <summary>
        /// <para>Get Match
        /// </para>        
        /// </summary>        
        /// <param name="iType">Type</param>
        /// <returns>bool</returns>
        public bool GetMatch(int iType)
        {
            // Only this one device type constant counts as a match.
            return iType == PELTELOR.ElreVia.DeviceEditorIOLink.Constants.CT_IOLINK_DEVICE_101;
        }

        /// <summary>
        /// <para>Determines iff the AddtionalControlProvider wants to display a button to identify the selected device</para>
        /// </summary>
        /// <returns>bool</returns>        
        public bool IdentifyButtonAvailable(int iDeviceType)
        {
            return false;
        }

        /// <summary>
        /// <para>Determines iff the AddtionalControlProvider wants to display a button to nominate the selected device</para>
        /// </summary>
        /// <returns>bool</returns>
        public bool NominateButtonAvailable(int iDeviceType)
        {
            return false;
        }

        /// <summary>
        /// <para>Nominate device
        /// </para>        
        /// </summary>        
        public bool NominateButtonClicked(List<DeviceScanAdditionalParameters> paramlist, IDeviceDescription devdesc)
        {
            return false;
        }

        /// <summary>
        /// <para>Identify device
        /// </para>        
        /// </summary>        
        public bool IdentifyButtonClicked(List<DeviceScanAdditionalParameters> paramlist, IDeviceDescription devdesc)
        {
            // Does no work and reports true.
            return true;
        }

        /// <summary>
        /// <para>Upload Factory
        /// </para>        
        /// </summary>        
        public void UploadButtonClicked(List<DeviceScanAdditionalParameters> paramlist, IDeviceDescription devdesc)
        {            
        }

        /// <summary>
        /// <para>Upload</para>
        /// </summary>
        /// <returns>Upload availibility</returns>
        public bool UploadDeviceDescriptionAvailable(int iDeviceType)
        {
            return false;
        }

        /// <summary>
        /// factory for a converter; SCAN_DESC_CONVERTER
        /// </summary>
        /// <returns></returns>
        public IDeviceDescriptionConverterFactory GetConverter()
        {
            // No converter is offered, so callers get null.
            return null;
        }

        /// <summary>
        /// additional parameters
        /// </summary>
        /// <param name="iType"></param>
        /// <returns></returns>
        public List<DeviceScanAdditionalParameters> GetAdditionalParameters(int iType)
        {
            return new List<DeviceScanAdditionalParameters>();
        }

        public List<System.Windows.Forms.Control> GetAdditionalControls(int iDeviceType)
        {
            return _controlslist;
        }

        public bool FilterData(List<DeviceScanAdditionalParameters> paramlist)
        {
            return true;
        }

        public bool CheckInput(DeviceScanAdditionalParameters param, string stData)
        {
            return true;
        }

        public bool SaveData(List<DeviceScanAdditionalParameters> paramslist, IDeviceObject device, IDeviceObject rootdevice)
        {
            // A missing device or one without connectors reports false to the caller; otherwise
            // the result is always true.
            if ((device == null) || device.Connectors.Count == 0)
            {
                return false;
            }
            foreach (DeviceScanAdditionalParameters param in paramslist)
            {
            }
            return true;
        }

        /// <summary>
        /// Returns an empty string and leaves bUseDefaultConverter as the caller set it.
        /// </summary>
        public string ConvertStringFromParameter(int iDeviceType, long lParameterID, PELTELOR.ElreVia.Core.Online.IServiceTagReader str, ref bool bUseDefaultConverter)
        {
            string strResult = string.Empty;
            return strResult;
        }

        public byte[] ConvertParameterToData(int iDeviceType, DeviceScanAdditionalParameters param, ref bool bUseDefaultConverter)
        {
            byte[] bresult = null;
            // Unlike ConvertStringFromParameter, this clears bUseDefaultConverter while returning
            // null.
            bUseDefaultConverter = false;
            return bresult;
        }

        public string GetDeviceType(int iDeviceType, int iVendorID, int iProductID, int iRevision, List<DeviceScanAdditionalParameters> paramlist)
        {
            // Plain concatenation with no separator: type 5 with vendor 123 and type 51 with
            // vendor 23 both give "5123".
            return iDeviceType + "" + iVendorID;
        }

        public void DeviceSelectChanged(List<DeviceScanAdditionalParameters> paramlist)
        {
        }
    }
}
