// Part of the stand-in for the platform: a scanner plug-in for a kind of bus (its module type), which
// the scan dialog asks to name, check, convert and save what a scan found; the family of its versions.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceScan
{
    public interface IDeviceScannerFactory
    {
        /// <summary>Whether the factory handles the module type; bEnabled says whether scanning is offered.</summary>
        bool Enabled(int iDeviceType, out bool bEnabled);

        bool GetMatch(int iDeviceType);

        bool CheckInput(DeviceScanAdditionalParameters additionalParams, string stData);

        List<Control> GetAdditionalControls(int iDeviceType);

        List<DeviceScanAdditionalParameters> GetAdditionalParameters(int iDeviceType);

        bool SaveData(List<DeviceScanAdditionalParameters> paramlist, IDeviceObject device, IDeviceObject rootdevice);

        bool FilterData(List<DeviceScanAdditionalParameters> paramlist);

        void DeviceSelectChanged(List<DeviceScanAdditionalParameters> paramlist);

        bool IdentifyButtonAvailable(int iDeviceType);

        bool NominateButtonAvailable(int iDeviceType);

        bool UploadDeviceDescriptionAvailable(int iDeviceType);

        /// <summary>The value of a scanned parameter as text; clears bUseDefaultConverter when it converted it.</summary>
        string ConvertStringFromParameter(int iDeviceType, long lParameterID, IServiceTagReader str, ref bool bUseDefaultConverter);

        /// <summary>The bytes of a parameter value; clears bUseDefaultConverter when it converted it.</summary>
        byte[] ConvertParameterToData(int iDeviceType, DeviceScanAdditionalParameters param, ref bool bUseDefaultConverter);

        string GetDeviceType(int iDeviceType, int iVendorID, int iProductID, int iRevision, List<DeviceScanAdditionalParameters> paramlist);

        IDeviceDescriptionConverterFactory GetConverter();

        bool NominateButtonClicked(List<DeviceScanAdditionalParameters> paramlist, IDeviceDescription devdesc);

        bool IdentifyButtonClicked(List<DeviceScanAdditionalParameters> paramlist, IDeviceDescription devdesc);

        void UploadButtonClicked(List<DeviceScanAdditionalParameters> paramlist, IDeviceDescription devdesc);
    }

    public interface IDeviceScannerFactory2 : IDeviceScannerFactory
    {
        /// <summary>The name a scanned device gets in the project, or null/empty for the scanned name.</summary>
        string GetImportName(ScannerDeviceItem item);
    }

    public interface IDeviceScannerFactory3 : IDeviceScannerFactory2
    {
        /// <summary>A factory for one scan below the object.</summary>
        IDeviceScannerFactory3 GetInstance(int projectHandle, Guid rootGuid);
    }

    public interface IDeviceScannerFactory4 : IDeviceScannerFactory3
    {
        /// <summary>A factory for one scan below the object, in the scan dialog.</summary>
        IDeviceScannerFactory4 GetInstance(int projectHandle, Guid rootGuid, IScanDialogService dialogService);
    }

    /// <summary>A factory that arranges the scanned devices as a tree.</summary>
    public interface IDeviceScannerTree
    {
        List<IScannedDevice> ScanDevicesToTree(List<IScannedDevice> scannedDevices);
    }

    /// <summary>A factory whose devices are matched by name rather than by their bus position.</summary>
    public interface IScannerBusPositionIndependent
    {
        bool BusPositionIndependent { get; }

        /// <summary>The one of the configured devices that the scanned device is, Guid.Empty for none.</summary>
        Guid FindMatchingDevice(ScannerDeviceItem scannerDeviceItem, int nProjectHandle, Guid[] matchingDeviceGuids);

        /// <summary>Whether the scanned value equals the configured device's.</summary>
        bool GetParameterEquality(DeviceScanAdditionalParameters parameter, int nProjectHandle, Guid configObjectGuid);
    }

    /// <summary>A factory that reads the devices out of the connectors of a scan reply.</summary>
    public interface IScanResultProvider
    {
        List<ScannerDeviceItem> ReadResult(List<IScanConnector> connectors);
    }

    /// <summary>A factory that finds the device descriptions of a scanned device itself.</summary>
    public interface IScanDevdescProvider
    {
        List<IDeviceDescription> FindMatchingDevdescs(int scanIndex, ScannerDeviceItem scannerItem);
    }

    /// <summary>A factory that runs a scan of its own instead of the scan dialog.</summary>
    public interface ICustomDeviceScannerFactory
    {
        ICustomDeviceScanner CreateDeviceScanner(IDeviceObject rootdevice);
    }

    public interface ICustomDeviceScanner
    {
        void ScanDevice(IDeviceObject device);
    }

    /// <summary>A component that scans a bus in place of the controller's online scan service.</summary>
    public interface IScannerGateway
    {
        List<ScannerDeviceItem> ScanForDevices(IDeviceObject rootDevice);

        void IdentifyDevice(IDeviceObject rootDevice, ScannerDeviceItem device, bool bOn);

        void NominateDevice(IDeviceObject rootDevice, ScannerDeviceItem device);
    }
}
