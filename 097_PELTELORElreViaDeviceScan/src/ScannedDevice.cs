/*
 * Models one device found by a device scan: its identifiers, slot, status flags and sub-devices,
 * plus a list of candidate device descriptions from which one is selected. MultipleDevDesc holds
 * the candidates and the selected index, and ScannedDevice routes its description and
 * identification properties through it. AddMultiDevDesc chooses the candidate whose
 * DeviceInfo.Name equals DeviceType. BuildIecIdentifier turns a raw name into an identifier, and
 * CreateUniqueIdentifier appends a counter until no device object in the project has that name.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;


namespace PELTELOR.ElreVia.DeviceScan
{
	public class MultipleDevDesc
	{
		// List of all device descriptions found in the repositories that fit the knwon device identifiers
		public int iSelectedListIndex = 0;
		public LList<IDeviceDescription> liDevsDesc = new LList<IDeviceDescription>();

		/// <summary>
		/// Both getters read the entry at iSelectedListIndex, which starts at 0, so the first added
		/// candidate is the selection until something changes the index.
		/// </summary>
		public IDeviceIdentification DevIdent
		{
			get
			{
				// The null check is needed here because DeviceIdentification is read from the
				// entry, while DevsDesc below only checks the range and can return a null entry.
				if (liDevsDesc.Count > iSelectedListIndex && liDevsDesc[iSelectedListIndex] != null)
					return liDevsDesc[iSelectedListIndex].DeviceIdentification;
				return null;
			}
		}

		public IDeviceDescription DevsDesc
		{
			get
			{
				if (liDevsDesc.Count > iSelectedListIndex)
					return liDevsDesc[iSelectedListIndex];
				return null;
			}
			set
			{
				// Adding does not move the selection: with A selected at index 0, assigning B
				// appends it at index 1 and DevsDesc still returns A.
				if (!liDevsDesc.Contains(value))
					liDevsDesc.Add(value);
			}
		}

		public int Count
		{
			get
			{ return liDevsDesc.Count; }
		}
	}

	/// <summary>
	/// Meldungsobjekt eines erkannten Moduls
	/// </summary>
	public class ScannedDevice : IScannedDevice
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public ScannedDevice()
		{
			// iSlotnumber starts at -1, like iExplicitConnectorID, so a device never given a slot
			// is distinct from slot 0.
			bDeviceError = false;
			bIdentifyAvailable = false;
			bNominateAvailable = false;
			bUploadDescriptionAvailable = false;
			bDeviceIsEqual = false;
			iSlotnumber = -1;
			uiModuleType = 0;
		}

		/// <summary>
		/// Reference fields (AdditionalParams, AdditionalControls, AdditionalInfo, multiDevDesc)
		/// are assigned, so both devices then share those objects. subDevices, GuidDevice,
		/// OriginDevices, _bIsEmptySlot, bIdentifyActive, bShouldInserted and
		/// bShowDifferencesActive are not copied.
		/// </summary>
		public void CopyTo(ScannedDevice dest)
		{
			dest.iDeviceType = iDeviceType;
			dest.DeviceName = DeviceName;
			dest.iSlotnumber = iSlotnumber;
			dest.uiModuleType = uiModuleType;
			dest.iVendorId = iVendorId;
			dest.iProductID = iProductID;
			dest.iRevision = iRevision;
			dest.iIndex = iIndex;
			dest.DeviceID = DeviceID;
			dest.DeviceType = DeviceType;
			dest.AdditionalParams = AdditionalParams;
			dest.AdditionalControls = AdditionalControls;
			dest.AdditionalInfo = AdditionalInfo;
			dest.bDeviceError = bDeviceError;
			dest.bIdentifyAvailable = bIdentifyAvailable;
			dest.bNominateAvailable = bNominateAvailable;
			dest.bUploadDescriptionAvailable = bUploadDescriptionAvailable;
			dest.ConverterType = ConverterType;
			dest.bDeviceIsEqual = bDeviceIsEqual;
			dest.multiDevDesc = multiDevDesc;
			dest.guidConfig = guidConfig;
			dest.iExplicitConnectorID = ExplicitConnectorID;
		}

		public IDeviceIdentification devIdent
		{
			get
			{
				// After any assignment to this property, each read returns a new
				// EmptySlotIdentification instead of the selected candidate's identification.
				if (_bIsEmptySlot)
					return new EmptySlotIdentification() as IDeviceIdentification;

				return multiDevDesc.DevIdent as IDeviceIdentification;
			}

			set
			{
				// The assigned value is not stored; any assignment only switches the device into
				// empty-slot mode.
				_bIsEmptySlot = true;
			}
		}


		public IDeviceDescription devsdesc
		{
			get
			{ return multiDevDesc.DevsDesc as IDeviceDescription; }
			set
			{ multiDevDesc.DevsDesc = value; }
		}

		public int DevDescCount
		{
			get
			{ return multiDevDesc.Count; }
		}

		/// <summary>
		/// Unlike the DevsDesc setter, this appends without checking for duplicates. It then
		/// rescans the whole list, so the last match wins and no match keeps the old index: with
		/// [A, B, A] and DeviceType "A", index 2 is selected.
		/// </summary>
		public void AddMultiDevDesc(LList<IDeviceDescription> liDevsDesc)
		{
			if (liDevsDesc != null)
				multiDevDesc.liDevsDesc.AddRange(liDevsDesc);

			// get correct device (and with it the correct device description)
			for (int i = 0; i < multiDevDesc.liDevsDesc.Count; i++)
			{
				if (multiDevDesc.liDevsDesc[i].DeviceInfo.Name == DeviceType)
					multiDevDesc.iSelectedListIndex = i;
			}
		}

		public LList<IDeviceDescription> MultiDevDesc
		{ get { return multiDevDesc.liDevsDesc; } }

		public void SelectMultiDevDesc(int iIndex)
		{
			// An out-of-range index is ignored, and the previous selection stays.
			if (iIndex >= 0 && iIndex < multiDevDesc.Count)
				multiDevDesc.iSelectedListIndex = iIndex;
		}

		#region non-interface members
		
		public int iSlotnumber;
		public UInt32 uiModuleType;
		public System.Guid GuidDevice;
		public int iDeviceType;
		public string DeviceName;
		public string DeviceType;		// the module type of a device as displayed by the scanner
		public string DeviceID;
		public int iVendorId;
		public int iProductID;
		public int iRevision;
		public int iIndex;
		public ScannedDevice OriginDevices = null;
		/// <summary>
		/// Only the devIdent setter sets this, and nothing here clears it.
		/// </summary>
		bool _bIsEmptySlot;

		public bool bShouldInserted = true;

		public bool bDeviceError;
		public bool bIdentifyAvailable;
		public bool bNominateAvailable;
		public bool bUploadDescriptionAvailable;
		public bool bDeviceIsEqual;

		public bool bIdentifyActive;

		/// <summary>
		/// Filled through IScannedDevice.AddSubDevice.
		/// </summary>
		public LList<ScannedDevice> subDevices = new LList<ScannedDevice>();

		private MultipleDevDesc multiDevDesc = new MultipleDevDesc();

		public string ConverterType;
		public Guid guidConfig;

		// Additional scan parameters that might be stored in scanner settings.
		public List<DeviceScanAdditionalParameters> AdditionalParams = new List<DeviceScanAdditionalParameters>();

		/// <summary>
		/// The dictionary stores all additional scan parameters in relation to their values of DeviceScanParameters.
		/// </summary>
		public LDictionary<DeviceScanAdditionalParameters, DeviceScanAdditionalInfo> AdditionalInfo = new LDictionary<DeviceScanAdditionalParameters, DeviceScanAdditionalInfo>();
		/// <summary>
		/// This is a list of controls related to the additional parameters.
		/// </summary>
		public LList<System.Windows.Forms.Control> AdditionalControls = new LList<System.Windows.Forms.Control>();

		public bool bShowDifferencesActive = false;
		
		#endregion non-interface members

		/// <summary>
		/// stBase must be non-empty because stBase[0] is read first. Runs of characters other than
		/// ASCII letters and digits collapse to one underscore, and a leading digit gets an
		/// underscore prefix: "3-Phase  Mod" becomes "_3_Phase_Mod".
		/// </summary>
		public static string BuildIecIdentifier(string stBase)
		{
			bool bLastUnderscore = false;
			LStringBuilder stbIdentifier = new LStringBuilder();
			if ("0123456789".IndexOf(stBase[0]) >= 0)
			{
				stbIdentifier.Append('_');
				bLastUnderscore = true;
			}
			for (int i = 0; i < stBase.Length; ++i)
			{
				char c = stBase[i];
				if ((c >= '0' && c <= '9') || (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
				{
					stbIdentifier.Append(c);
					bLastUnderscore = false;
				}
				else
				{
					if (!bLastUnderscore)
					{
						stbIdentifier.Append('_');
						bLastUnderscore = true;
					}
				}
			}
			string stResult = stbIdentifier.ToString();
			// Because underscores are never doubled, at most one trailing underscore exists to
			// trim.
			if (stResult.EndsWith("_"))
				stResult = stResult.Substring(0, stResult.Length - 1);
			// The result is tokenized with the language scanner. If its first token is a keyword,
			// an underscore is appended so the name does not read as that keyword.
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stResult, false, false, false, false);
			IToken token;
			scanner.GetNext(out token);
			if (token.Type == TokenType.KeyWord)
			{
				return stResult + '_';
			}
			return stResult;
		}

		/// <summary>
		/// An empty name is never unique. Same-named objects that are not IDeviceObject types do
		/// not count as conflicts.
		/// </summary>
		public bool CheckUniqueIdentifier(int nProjectHandle, string stIdentifier)
		{
			if (stIdentifier == "")
				return false;
			Guid[] idents = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle, stIdentifier);
			foreach(Guid guid in idents)
			{
				IMetaObjectStub metaStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
				if (typeof(IDeviceObject).IsAssignableFrom(metaStub.ObjectType))
					return false;
			}
			return true;
		}

		/// <summary>
		/// The counter is always appended to stBaseName, not to the previous attempt. With "Drive"
		/// and "Drive_1" taken, the result is "Drive_2". A base of "Drive_" yields "Drive_1" with
		/// no doubled underscore.
		/// </summary>
		public string CreateUniqueIdentifier(int nProjectHandle, string stBaseName)
		{
			int nCount = 1;
			string stResult = stBaseName;
			while (!CheckUniqueIdentifier(nProjectHandle, stResult))
			{
				if (stBaseName.EndsWith("_"))
					stResult = stBaseName + nCount.ToString();
				else
					stResult = stBaseName + "_" + nCount.ToString();
				nCount++;
			}
			return stResult;
		}

		internal ScannerDeviceItem ToScannerItem()
		{
			return ToScannerItem(this);
		}

		/// <summary>
		/// item.DeviceType receives DeviceID, not the DeviceType display string, and the
		/// AdditionalParams list is shared with the item.
		/// </summary>
		private static ScannerDeviceItem ToScannerItem(ScannedDevice scannedDevice)
		{
			ScannerDeviceItem item = new ScannerDeviceItem();
			item.iVendorId = scannedDevice.iVendorId;
			item.iProductID = scannedDevice.iProductID;
			item.iRevision = scannedDevice.iRevision;
			item.iSlotnumber = scannedDevice.iSlotnumber;
			item.DeviceType = scannedDevice.DeviceID;
			item.ConverterType = scannedDevice.ConverterType;
			item.AdditionalParams = scannedDevice.AdditionalParams;
			item.iDeviceType = scannedDevice.iDeviceType;
			return item;
		}

		#region IScannedDevice Members

		List<DeviceScanAdditionalParameters> IScannedDevice.AdditionalParams
		{
			get { return AdditionalParams; }
		}

		string IScannedDevice.DeviceID
		{
			get
			{
				return DeviceID;
			}
			set
			{
				DeviceID = value;
			}
		}

		int IScannedDevice.DeviceType
		{
			get
			{
				return iDeviceType;
			}
			set
			{
				iDeviceType = value;
			}
		}

		int IScannedDevice.VendorId
		{
			get { return iVendorId; }
		}

		int IScannedDevice.ProductID
		{
			get { return iProductID; }
		}

		int IScannedDevice.Revision
		{
			get { return iRevision; }
		}

		IDeviceDescription IScannedDevice.DevDesc
		{
			get { return devsdesc; }
		}

		string IScannedDevice.DeviceName
		{
			get
			{
				return DeviceName;
			}
			set
			{
				DeviceName = value;
			}
		}

		bool IScannedDevice.DeviceError
		{
			get
			{
				return bDeviceError;
			}
			set
			{
				bDeviceError = value;
			}
		}

		int IScannedDevice.Slotnumber
		{
			get
			{
				return iSlotnumber;
			}
			set
			{
				iSlotnumber = value;
			}
		}

		/// <summary>
		/// Assigning through the interface goes to devIdent, so it marks the slot empty whatever
		/// value is passed.
		/// </summary>
		IDeviceIdentification IScannedDevice.DevIdentification
		{
			get
			{
				return devIdent;
			}
			set
			{
				devIdent = value;
			}
		}

		string IScannedDevice.DeviceTypeName
		{
			get
			{
				return DeviceType;
			}
			set
			{
				DeviceType = value;
			}
		}

		int IScannedDevice.Index
		{
			get
			{
				return iIndex;
			}
			set
			{
				iIndex = value;
			}
		}


		/// <summary>
		/// Implementations other than ScannedDevice are ignored without an error.
		/// </summary>
		void IScannedDevice.AddSubDevice(IScannedDevice subDevice)
		{
			if (subDevice is ScannedDevice)
				subDevices.Add(subDevice as ScannedDevice);
		}

		void IScannedDevice.AddMultiDevDesc(List<DeviceObject.IDeviceDescription> liDevsDesc)
		{
			// A null input becomes an empty list, so the selection is still re-run over the
			// existing candidates.
			LList<IDeviceDescription> castedList = new LList<IDeviceDescription>();
			if (liDevsDesc != null)
				castedList.AddRange(liDevsDesc);
			AddMultiDevDesc(castedList);
		}

		string IScannedDevice.BuildIecIdentifier(string stBase)
		{
			return BuildIecIdentifier(stBase);
		}

		#endregion

		/// <summary>
		/// Wraps the public field iExplicitConnectorID, which defaults to -1.
		/// </summary>
		public int ExplicitConnectorID
		{
			get
			{
				return iExplicitConnectorID;
			}
			set
			{
				iExplicitConnectorID = value;
			}
		}
		public int iExplicitConnectorID = -1;
	}

	/// <summary>
	/// This is a wrapper-class for scan-parameters.
	/// </summary>
	public class DeviceScanAdditionalInfo
	{
		/// <summary>
		/// Stored per parameter as values in ScannedDevice.AdditionalInfo. Both flags default to
		/// false, and nothing in this file sets them.
		/// </summary>
		public bool bEdited;

		public bool bValueEqualToConfig;
			
	}
}
