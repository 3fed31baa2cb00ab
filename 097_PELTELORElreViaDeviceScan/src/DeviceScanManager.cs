namespace PELTELOR.ElreVia.DeviceScan {
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Controls.Controls;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.Utilities;
using System.Diagnostics.CodeAnalysis;
using PELTELOR.ElreVia.DeviceObject;

public class ScanDialogModel : IScanViewModel2
{
	
	#region IScanViewModel2 Members

	public event ScanViewEventHandler ScannedDevicesChanged;

	public event ScanViewEventHandler SelectedScannedDevicesChanged;

	internal static LList<ScannerDeviceItem> CreateScannerItemList(LList<ScannedDevice> scannedDevices) 
	{
		LList<ScannerDeviceItem> scannedDevices2 = new LList<ScannerDeviceItem>();
		if (scannedDevices != null)
		{
			foreach (ScannedDevice device in scannedDevices)
				scannedDevices2.Add(device.ToScannerItem());
		}
		return scannedDevices2;
	}

	public List<ScannerDeviceItem> ScannedDevices
	{
		get 
		{
			List<ScannerDeviceItem> foundDev = new List<ScannerDeviceItem>();
			if (_ScannedDevices != null)
				foundDev.AddRange(_ScannedDevices);
			return foundDev;
		}
	}

	public LList<ScannerDeviceItem> ScannedDevicesInternal
	{
		get { return _ScannedDevices; }
		internal set 
		{
			_ScannedDevices = value;
			if (ScannedDevicesChanged != null)
				ScannedDevicesChanged.Invoke(this, new EventArgs());
		}
	}

	public LList<ScannerDeviceItem> SelectedScannedDevicesInternal
	{
		get { return _SelectedScannedDevices; }
		internal set 
		{
			_SelectedScannedDevices = value;
			if (SelectedScannedDevicesChanged != null)
				SelectedScannedDevicesChanged.Invoke(this, new EventArgs());
		}
	}

	public List<ScannerDeviceItem> SelectedScannedDevices
	{
		get 
		{
			List<ScannerDeviceItem> foundDev = new List<ScannerDeviceItem>();
			if (_SelectedScannedDevices != null)
				foundDev.AddRange(_SelectedScannedDevices);
			return foundDev;
		}
	}

	private LList<ScannerDeviceItem> _ScannedDevices = new LList<ScannerDeviceItem>();
	private LList<ScannerDeviceItem> _SelectedScannedDevices = new LList<ScannerDeviceItem>();

	public event ScanViewEventHandler SelectedConfiguredDeviceChanged;

	public Guid SelectedConfiguredDevice
	{
		get { return _SelectedConfiguredDevice; }
		internal set 
		{
			_SelectedConfiguredDevice = value;
			if (SelectedConfiguredDeviceChanged != null)
				SelectedConfiguredDeviceChanged.Invoke(this, new EventArgs());
		}
	}

	#endregion

	private Guid _SelectedConfiguredDevice = Guid.Empty;
	#region HelperMethods
	internal void UpdateSelectedConfiguredNodes(TreeTableView configuredDevices) 
	{
		if (configuredDevices != null && configuredDevices.SelectedNodes != null) 
		{
			foreach (TreeTableViewNode node in configuredDevices.SelectedNodes)
			{
				DeviceScanNode dsnode = configuredDevices.GetModelNode(node) as DeviceScanNode;
				ScannedDevice item = dsnode.ItemData;
				if (item == null)
					break;
				SelectedConfiguredDevice = item.guidConfig;
				return;
			}
		}
		SelectedConfiguredDevice = Guid.Empty;
	}
	#endregion
}

[GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCodeAttribute(), CompilerGeneratedAttribute()]
internal class strings {
	
	   
	private static global::System.Resources.ResourceManager resourceMan;
	
	
	private static global::System.Globalization.CultureInfo resourceCulture;

  	internal strings() {
	}
	
	/// <summary>
	///   Returns the cached ResourceManager instance used by this class.
	/// </summary>
	[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
	internal static global::System.Resources.ResourceManager ResourceManager {
		get {
			if (object.ReferenceEquals(resourceMan, null)) {
				global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.DeviceScan.strings", typeof(strings).Assembly);
				resourceMan = temp;
			}
			return resourceMan;
		}
	}
	
	/// <summary>
	///   Overrides the current thread's CurrentUICulture property for all
	///   resource lookups using this strongly typed resource class.
	/// </summary>
	[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
	internal static global::System.Globalization.CultureInfo Culture {
		get {
			return resourceCulture;
		}
		set {
			resourceCulture = value;
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to Cancel.
	/// </summary>
	internal static string ButtonTextCancel {
		get {
			return ResourceManager.GetString("ButtonTextCancel", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to Close.
	/// </summary>
	internal static string ButtonTextClose {
		get {
			return ResourceManager.GetString("ButtonTextClose", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to OK.
	/// </summary>
	internal static string ButtonTextOK {
		get {
			return ResourceManager.GetString("ButtonTextOK", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to Device Name.
	/// </summary>
	internal static string ColumnDeviceName {
		get {
			return ResourceManager.GetString("ColumnDeviceName", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to Device Type.
	/// </summary>
	internal static string ColumnDeviceType {
		get {
			return ResourceManager.GetString("ColumnDeviceType", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to Copy all selected devices.
	/// </summary>
	internal static string CopyAllDevices {
		get {
			return ResourceManager.GetString("CopyAllDevices", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to Copy selected devices.
	/// </summary>
	internal static string CopyDevices {
		get {
			return ResourceManager.GetString("CopyDevices", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to Attention:.
	/// </summary>
	internal static string DeviceAttention {
		get {
			return ResourceManager.GetString("DeviceAttention", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to not found.
	/// </summary>
	internal static string DeviceNotFound {
		get {
			return ResourceManager.GetString("DeviceNotFound", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to Scan for Devices.
	/// </summary>
	internal static string DeviceScanCommandDescription {
		get {
			return ResourceManager.GetString("DeviceScanCommandDescription", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to Scan Network....
	/// </summary>
	internal static string DeviceScanCommandName {
		get {
			return ResourceManager.GetString("DeviceScanCommandName", resourceCulture);
		}
	}
	
	
	internal static string Error {
		get {
			return ResourceManager.GetString("Error", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to An error occured adding selected devices to project..
	/// </summary>
	internal static string ErrorAddDevice {
		get {
			return ResourceManager.GetString("ErrorAddDevice", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to Attention:.
	/// </summary>
	internal static string ErrorAttention {
		get {
			return ResourceManager.GetString("ErrorAttention", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to Function is not supported..
	/// </summary>
	internal static string ErrorCommmandNotSupported {
		get {
			return ResourceManager.GetString("ErrorCommmandNotSupported", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to Error at function login..
	/// </summary>
	internal static string ErrorFunctionLogin {
		get {
			return ResourceManager.GetString("ErrorFunctionLogin", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to Not connected to a Gateway!.
	/// </summary>
	internal static string ErrorNotConnected {
		get {
			return ResourceManager.GetString("ErrorNotConnected", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to Failed to initialize internal scan.
	///Please check your tools installation..
	/// </summary>
	internal static string ErrorScanFactory {
		get {
			return ResourceManager.GetString("ErrorScanFactory", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to Blink.
	/// </summary>
	internal static string FunctionIdentify {
		get {
			return ResourceManager.GetString("FunctionIdentify", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to Assign IP Address....
	/// </summary>
	internal static string FunctionNominate {
		get {
			return ResourceManager.GetString("FunctionNominate", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to Scan for devices on {0} ....
	/// </summary>
	internal static string FunctionScan {
		get {
			return ResourceManager.GetString("FunctionScan", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to Upload Descriptions.
	/// </summary>
	internal static string FunctionUploadDescription {
		get {
			return ResourceManager.GetString("FunctionUploadDescription", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to Important.
	/// </summary>
	internal static string MessageImportant {
		get {
			return ResourceManager.GetString("MessageImportant", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to IP Address does not conform the net mask. Do you really want to overwrite the existing IP Address?.
	/// </summary>
	internal static string MessageNominateQuestion {
		get {
			return ResourceManager.GetString("MessageNominateQuestion", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to There is currently no active Gateway..
	/// </summary>
	internal static string No_Gateway {
		get {
			return ResourceManager.GetString("No_Gateway", resourceCulture);
		}
	}
	
	/// <summary>
	///   Looks up a localized string similar to Device description for {0} might be missing. Please check device repository..
	/// </summary>
	internal static string SomeDevdescsMissing {
		get {
			return ResourceManager.GetString("SomeDevdescsMissing", resourceCulture);
		}
	}
}
}
