/*
 * Talks to a connected device through tagged services in group 29 to list the dongles attached to
 * it, read the licenses on one dongle, have the device build a context file that is copied into a
 * local temporary file, and send an updated context file back and activate it. Each of the four
 * operations calls Connect first and Disconnect in a finally block, and both use the share object
 * that Connect creates. Replies are parsed only when their header reports group 157 and the
 * command that was sent. A TAG_GLOBAL_ERROR tag in a reply means the firmware lacks the service
 * and becomes a NotSupportedException. LicenseItem holds the values read for one license as a
 * read-only ILicenseInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;

using PELTELOR.ElreVia.CodeMeter;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.PInvoke;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	#region LicenseItem class

	/// <summary>
	/// Read-only license info object used for license information on device
	/// </summary>
	internal class LicenseItem : ILicenseInfo
	{
		/// <summary>
		/// Leaves every field at its default, so the strings are null and the codes are zero.
		/// </summary>
		internal LicenseItem()
		{
		}

		/// <summary>
		/// Called by ReadLicensePerDongle once eight sub-tags of a license entry are read; the
		/// values are stored as given, with no checks.
		/// </summary>
		internal LicenseItem(string stName, string stCompany, uint nFirmCode, uint nProductCode, uint nFeatureMap, LicenseState state, string stActivationURL, string stDescription)
		{
			this._stName = stName;
			this._stCompany = stCompany;
			this._nFirmCode = nFirmCode;
			this._nProductCode = nProductCode;
			this._nFeatureMap = nFeatureMap;
			this._state = state;
			this._stActivationURL = stActivationURL;
			this._stDescription = stDescription;
		}

		#region Implementation of ILicenseInfo
		/// <summary>
		/// A device license carries no activation mail, so this is always the empty string.
		/// </summary>
		public string ActivationMail
		{
			get { return string.Empty;}
		}

		/// <summary>
		/// Activation and expiration times are not known here and always report DateTime.MinValue.
		/// </summary>
		public DateTime ActivationTime
		{
			get { return DateTime.MinValue; }
		}

		public string ActivationUrl
		{
			// The fallback applies only when the stored URL is null or empty and the firm code is
			// in FIRMCODES_3S. For example, firm code 101599 with no URL yields LICENSE_SERVER_3S,
			// while firm code 5 with no URL yields the stored empty string.
			get 
			{
				// set default url if not provided by vendor
				if (string.IsNullOrEmpty(this._stActivationURL) && LicenseHelper.FIRMCODES_3S.Contains(this._nFirmCode))
					return LicenseHelper.LICENSE_SERVER_3S;
				return this._stActivationURL; 
			}
		}

		public string Company
		{
			get { return this._stCompany; }
		}

		public string Description
		{
			get { return this._stDescription; }
		}

		public DateTime ExpirationTime
		{
			get { return DateTime.MinValue; }
		}

		public uint FeatureMap
		{
			get { return this._nFeatureMap; }
		}

		public uint FirmCode
		{
			get { return this._nFirmCode; }
		}

		/// <summary>
		/// Quantity is never available for a device license, so this returns false with zero and an
		/// empty addition.
		/// </summary>
		public bool GetQuantity(out uint nQuantity, out string stAddition)
		{
			nQuantity = 0;
			stAddition = string.Empty;
			return false;
		}

		public bool IsAPLicense
		{
			get { return false; }
		}

		public string Name
		{
			get { return this._stName; }
		}

		public uint ProductCode
		{
			get { return this._nProductCode; }
		}

		/// <summary>
		/// Holds Valid or Expired, as decided in ReadLicensePerDongle from the value of sub-tag 6.
		/// </summary>
		public LicenseState State
		{
			get 
			{
				return this._state; 
			}
		}

		/// <summary>
		/// Unit counter and usage period are not read from the device and stay fixed at zero.
		/// </summary>
		public uint UnitCounter
		{
			get { return 0; }
		}

		public uint UsagePeriod
		{
			get { return 0; }
		}
		#endregion

		#region Data

		/// <summary>
		/// Written only by the constructor, so an item never changes after creation.
		/// </summary>
		private string	_stName;
		private string	_stCompany;
		private uint	_nFirmCode;
		private uint	_nProductCode;
		private uint	_nFeatureMap;
		private LicenseState _state;
		private string	_stActivationURL;
		private string	_stDescription;

		#endregion

	}
	#endregion

	#region RTSCommunicationManager class

	/// <summary>
	/// Communication manager for "PELTELOR.ElreVia.RTS" services
	/// </summary>
	public class RTSCommunicationManager
	{
		/// <summary>
		/// Rejecting null here lets every other method use _onlineDevice without a check.
		/// </summary>
		public RTSCommunicationManager(IOnlineDevice5 onlineDevice)
		{
			if (onlineDevice == null)
				throw new ArgumentNullException("onlineDevice");
			_onlineDevice = onlineDevice;
		}

		/// <summary>
		/// Activate the given context file on the device.
		/// </summary>
		/// <param name="stFilename">Context file to upload, and then activate</param>
		/// <param name="dongle">Specific dongle interface to target</param>
		/// <param name="bDeviceAvailable">Indicator if device stays available after activation action</param>
		internal void ActivateUpdatedContextFile(string stFilename, DongleItem dongle, out bool bDeviceAvailable)
		{
			DownloadProgress status = default(DownloadProgress);
			ITaggedServiceWriter taggedServiceWriter;
			IServiceReader serviceReader;
			IDataNodeWriter dataNodeWriter;

			// Starts true and is overwritten by Connect; its final value becomes bDeviceAvailable
			// only when the method returns without throwing.
			bool bConnectingSuccess = true;
			string stTargetFilename_Device;

			bool bUploadSucceeded = false;
			object connect = null;
			try
			{
				// The || short-circuits, so Connect is skipped when the file is missing; connect
				// then stays null and the Disconnect in the finally block does nothing.
				if (File.Exists(stFilename) == false || Connect(out bConnectingSuccess, out connect) == false)
				{
					if (File.Exists(stFilename) == false)
						throw new FileNotFoundException(stFilename);
					else
						throw new ActivationFailedException("No connection to the device.");
				}

				// Name of context file on device
				stTargetFilename_Device = "CMLicenseNew.WibuCmRaU";

// upload context file to the device
				Stream stream = new FileStream(stFilename, FileMode.Open);
				try
				{
				// When the result does not cast to IFileDownload2, nothing is uploaded,
				// bUploadSucceeded stays false, no activation service is sent and the method
				// returns normally.
				IFileDownload2 fileUpload = _onlineDevice.CreateFileDownload(stream, stTargetFilename_Device) as IFileDownload2;
				if (fileUpload != null)
				{
					AsyncCallback callback = new AsyncCallback(DownloadCallback);
					// The callback does nothing, so completion is found by polling IsCompleted
					// below.
					IAsyncResult asyncResult = fileUpload.BeginDownload(true, callback, null);

					IProgressCallback progress = SystemInstances.Engine.StartLengthyOperation();
					progress.Abortable = true;
					try
					{
						long lBytesTransferred = 0;
						long lTotalBytesToTransfer = -1;

						long lBytesTransferredOld = 0;
						// Polls every 100 ms. The Download case reports the bytes moved since the
						// last poll: readings of 4096 and then 10240 give steps of 4096 and 6144.
						while (asyncResult.IsCompleted == false)
						{
							fileUpload.GetProgress(asyncResult, out status, out lBytesTransferred, out lTotalBytesToTransfer);
							switch (status)
							{
								case DownloadProgress.Initialize:
									progress.TaskProgress("Initialize", 0);
									break;
								case DownloadProgress.Download:
									progress.TaskProgress("Download", (int)(lBytesTransferred - lBytesTransferredOld));
									lBytesTransferredOld = lBytesTransferred;
									break;
								case DownloadProgress.Finish:
									progress.TaskProgress("Finish", 0);
									break;
							}
							// An abort only requests cancellation; the loop still waits for
							// IsCompleted before calling EndDownload.
							if (progress.Aborting)
							{
								fileUpload.CancelDownload(asyncResult);
							}
							System.Threading.Thread.Sleep(100);
						}
						fileUpload.EndDownload(asyncResult);

						// Set only after EndDownload returns, so an exception from the transfer
						// skips the activation step.
						bUploadSucceeded = true;
					}
					finally
					{
						// Ends the lengthy operation even when the transfer throws.
						progress.Finish();
						stream.Close();
					}
				}
				else
					stream.Close();	// Download not found (not supported)
				}
				finally
				{
					stream.Close();
				}


// service ActivateUpdatedContextFile to activate previously updated context
				if (bUploadSucceeded == true)
				{
					// Command 4 sends tag 1 with the device file name in ASCII and tag 2 with the
					// dongle handle, each padded with zero fill bytes.
					taggedServiceWriter = _onlineDevice.CreateService(29, 4);
					dataNodeWriter = taggedServiceWriter.AddDataTag(1, ContentAlignment.Align42);
					dataNodeWriter.Write(stTargetFilename_Device, Encoding.ASCII);
					dataNodeWriter.AlignWithFillByte(0x00);
					dataNodeWriter = taggedServiceWriter.AddDataTag(2, ContentAlignment.Align42);
					dataNodeWriter.Write(dongle.Handle);
					dataNodeWriter.AlignWithFillByte(0x00);
					serviceReader = _onlineDevice.ExecuteService(taggedServiceWriter);
					// A reply with any other header is ignored, and the method returns as if
					// activation succeeded.
					if (serviceReader.Header.CommandGroup == 157
						&& serviceReader.Header.Command == 4)
					{
						// MaxValue marks a value that was not received, so the check below can
						// tell a missing tag from a zero result.
						UInt32 nError = UInt32.MaxValue;
						UInt32 nResultWu = UInt32.MaxValue;
						String stResultText = string.Empty;

						foreach (IServiceTagReader tag in serviceReader)
						{
							switch (tag.TagId)
							{
								case 1:
									nError = tag.ReadUInt();
									break;
								case 2:
									nResultWu = tag.ReadUInt();
									break;
								case 3:
									stResultText = tag.ReadString(Encoding.ASCII);
									break;
								case LicenseHelper.TAG_GLOBAL_ERROR:
									//cm20 device firmware doesn't support service 
									bDeviceAvailable = false;
									throw new NotSupportedException(Strings.Lic_NotSupported);
							}

							//service failed if a result other than zero was received
							if ((nError != UInt32.MaxValue && nError != 0) || (nResultWu != UInt32.MaxValue && nResultWu != 0))
							{
								bDeviceAvailable = false;
								throw new ActivationFailedException(nError, nResultWu, stResultText);
							}
						}
					}
				}
			}
			finally
			{
				// Runs on every path, including after FileNotFoundException and the service
				// exceptions.
				Disconnect(connect);
			}
			// Reached only when no exception occurred, and reports the outcome of Connect.
			bDeviceAvailable = bConnectingSuccess;
		}

		/// <summary>
		/// Completion is handled by the polling loop in ActivateUpdatedContextFile, so the callback
		/// has nothing to do.
		/// </summary>
		private static void DownloadCallback(IAsyncResult asyncResult)
		{
			//do nothing, finishing of download and starting of reset will be done by calling process
		}

		/// <summary>
		/// Create a context file on the device
		/// </summary>
		/// <param name="dongle">The device hardware serving as the base for the context file</param>
		/// <param name="firmCodes">The firmcodes to be taken on the device context file</param>
		/// <param name="bDeviceAvailable">Indicator if device stays available after activation action</param>
		/// <returns>Filename of file transported from the device to the temporary folder.</returns>
		internal string CreateContextFile(DongleItem dongle, HashSet<uint> firmCodes, out bool bDeviceAvailable)
		{
			UploadProgress status = default(UploadProgress);
			ITaggedServiceWriter taggedServiceWriter;
			IServiceReader serviceReader;
			IDataNodeWriter dataNodeWriter;

			string stSourceFilename = string.Empty, stDestinationFilename = string.Empty;
			bool bConnectingSuccess = true;
			object connect = null;

			// check for empty parameters
			if (firmCodes == null)
				firmCodes = new HashSet<uint>();

			bool bInclExpired;
			// The PELTELOR firm codes are added only when IsHardDongle returns true with
			// bInclExpired false. A non-null set from the caller is modified in place.
			if (dongle.IsHardDongle(out bInclExpired) && !bInclExpired)
			{
				foreach (UInt32 firmCode in LicenseHelper.FIRMCODES_3S)
				{
					if (!firmCodes.Contains(firmCode))
						firmCodes.Add(firmCode);
				}
			}

			try
			{
				// When Connect fails, no service is sent and the method returns an empty string
				// with bDeviceAvailable false.
				if (Connect(out bConnectingSuccess, out connect))
				{
// service CreateContextFile to create context file on the device
					taggedServiceWriter = _onlineDevice.CreateService(29, 3);
					// Command 3 sends tag 1 with the dongle handle, tag 2 with firmCodes.Count,
					// then one tag 3 per firm code, so the count always matches the number of tag
					// 3 entries.
					dataNodeWriter = taggedServiceWriter.AddDataTag(1, ContentAlignment.Align42);
					dataNodeWriter.Write(dongle.Handle);
					dataNodeWriter.AlignWithFillByte(0x00);
					dataNodeWriter = taggedServiceWriter.AddDataTag(2, ContentAlignment.Align42);
					dataNodeWriter.Write(firmCodes.Count);
					dataNodeWriter.AlignWithFillByte(0x00);
					foreach (UInt32 firmCode in firmCodes)
					{
						dataNodeWriter = taggedServiceWriter.AddDataTag(3, ContentAlignment.Align42);
						dataNodeWriter.Write(firmCode);
						dataNodeWriter.AlignWithFillByte(0x00);
					}
					serviceReader = _onlineDevice.ExecuteService(taggedServiceWriter);
					// Only tag 1 of the reply is used; it names the file the device created. If it
					// is absent, nothing is transferred.
					if (serviceReader.Header.CommandGroup == 157
						&& serviceReader.Header.Command == 3)
					{
						foreach (IServiceTagReader tag in serviceReader)
						{
							switch (tag.TagId)
							{
								case 1:
									stSourceFilename = tag.ReadString(Encoding.ASCII);
									break;
								case LicenseHelper.TAG_GLOBAL_ERROR:
									//cm20 device firmware doesn't support service 
									bConnectingSuccess = false;
									throw new NotSupportedException(Strings.Lic_NotSupported);
							}
						}
					}
// upload context file
					if (stSourceFilename != string.Empty)
					{
						// Passed as the async state of BeginUpload; UploadCallback ignores it.
						Cursor hourGlassCursor = Cursor.Current;

						// Places the device's file name in the program's temporary directory and
						// throws ArgumentException if the name would resolve elsewhere.
						// FileMode.Create overwrites an existing file of that name.
						stDestinationFilename = LicenseHelper.GetTemporaryAbsoluteFilename(stSourceFilename);
						Stream stream = new FileStream(stDestinationFilename, FileMode.Create);
						try
						{
						IFileUpload2 fileDownload = _onlineDevice.CreateFileUpload(stream, stSourceFilename) as IFileUpload2;
						if (fileDownload != null)
						{
							AsyncCallback callback = new AsyncCallback(UploadCallback);
							IAsyncResult asyncResult = fileDownload.BeginUpload(true, callback, hourGlassCursor);

							IProgressCallback progress = SystemInstances.Engine.StartLengthyOperation();
							progress.Abortable = true;
							try
							{
								long lBytesTransferred = 0;
								long lTotalBytesToTransfer = -1;
								long lBytesTransferredOld = 0;
								// Same 100 ms polling and delta reporting as the download loop,
								// with the upload progress states.
								while (asyncResult.IsCompleted == false)
								{
									fileDownload.GetProgress(asyncResult, out status, out lBytesTransferred, out lTotalBytesToTransfer);
									switch (status)
									{
										case UploadProgress.Initialize:
											progress.TaskProgress("Initialize", 0);
											break;
										case UploadProgress.Upload:
											progress.TaskProgress("Upload", (int)(lBytesTransferred - lBytesTransferredOld));
											lBytesTransferredOld = lBytesTransferred;
											break;
										case UploadProgress.Finish:
											progress.TaskProgress("Finish", 0);
											break;
									}
									if (progress.Aborting)
									{
										fileDownload.CancelUpload(asyncResult);
									}
									System.Threading.Thread.Sleep(100);
								}
								fileDownload.EndUpload(asyncResult);
							}
							catch (Exception ex)
							{
								//clean destination filename if failed
								stDestinationFilename = string.Empty;

								// The exception is logged and shown, not rethrown, so the caller
								// sees the failure only as an empty return value.
								Debug.WriteLine(ex);
								SystemInstances.Engine.MessageService.Error(Strings.Lic_UploadFailed);
							}
							finally
							{
								progress.Finish();
								stream.Close();
							}
						}
						else
							stream.Close();	// Upload not found (not supported)
						}
						finally
						{
							stream.Close();
						}
					}
				}
			}
			finally
			{
				Disconnect(connect);
			}
			bDeviceAvailable = bConnectingSuccess;
			// The result is empty when Connect failed, when the reply had no tag 1, or when the
			// transfer threw.
			return stDestinationFilename;
		}

		/// <summary>
		/// Upload completion is found by polling in CreateContextFile, so the callback does
		/// nothing.
		/// </summary>
		private void UploadCallback(IAsyncResult asyncResult)
		{
		}

		/// <summary>
		/// Query the list of attached dongle interface on the device
		/// </summary>
		/// <param name="bDeviceAvailable">Indication if device stays available</param>
		/// <param name="windowHandle">The handle of the parent window</param>
		internal IList<DongleItem> ReadListOfDongles(IntPtr windowHandle, out bool bDeviceAvailable)
		{
			ITaggedServiceWriter taggedServiceWriter;
			IServiceReader serviceReader;
			// Collects the dongles in reply order; the caller receives them through AsReadOnly.
			LList<DongleItem> dongles = new LList<DongleItem>();

			bool bConnectingSuccess = true;
			object connect = null;
			
			try
			{
				if (Connect(out bConnectingSuccess, out connect))
				{
					// Command 1 carries no request tags.
					taggedServiceWriter = _onlineDevice.CreateService(29, 1);
					serviceReader = _onlineDevice.ExecuteService(taggedServiceWriter);
					if (serviceReader.Header.CommandGroup == 157
						&& serviceReader.Header.Command == 1)
					{
						foreach (IServiceTagReader tag in serviceReader)
						{
							if (tag.TagId == 1)
							{
								// A count of zero throws instead of returning an empty list.
								short nCount = tag.ReadShort();
								if (nCount == 0)
								{
									bDeviceAvailable = true;
									throw new Exception(Strings.Lic_NoDongleFoundOnDevice);
								}
							}
							else if (tag.IsDataTag == false && tag.TagId == 129)
							{
								// Sub-tags of container 129 are taken in pairs by position, not by
								// id. Sub-tags 1, 2, 1, 2 give two dongles, and a trailing
								// unpaired sub-tag is dropped. A pair of 1, 1 keeps the second
								// handle and the default info text.
								DongleItem dongle = new DongleItem();
								int nEntryFound = 0;
								foreach (IServiceTagReader tagDongle in tag)
								{
									nEntryFound++;
									if (tagDongle.TagId == 1)
									{
										dongle.Handle = tagDongle.ReadLong();
									}
									else if (tagDongle.TagId == 2)
									{
										dongle.InfoText = tagDongle.ReadString(Encoding.ASCII);
									}

									if (nEntryFound == 2)
									{
										dongles.Add(dongle);
										dongle = new DongleItem();
										nEntryFound = 0;
									}
								}
							}
							else if (tag.TagId == LicenseHelper.TAG_GLOBAL_ERROR)
							{
								//cm20 device firmware doesn't support service 
								bDeviceAvailable = false;
								throw new NotSupportedException(Strings.Lic_NotSupported);
							}
						}
					}
				}
			}
			finally
			{
				Disconnect(connect);
			}
			bDeviceAvailable = bConnectingSuccess;
			return dongles.AsReadOnly();
		}

		/// <summary>
		/// Calls SharedDisconnect only when the device reports it is connected and a share object
		/// exists, so a null connect from an early failure is skipped.
		/// </summary>
		private void Disconnect(object connect)
		{
			if (_onlineDevice != null && _onlineDevice.IsConnected && connect != null)
			{
				_onlineDevice.SharedDisconnect(connect);
				connect = null;
			}
		}

		/// <summary>
		/// Query the licenses on a device hardware dongle
		/// </summary>
		internal IList<LicenseItem> ReadLicensePerDongle(DongleItem dongle, out bool bDeviceAvailable)
		{
			ITaggedServiceWriter taggedServiceWriter;
			IDataNodeWriter dataNodeWriter;
			IServiceReader serviceReader;
			LList<LicenseItem> licenses = new LList<LicenseItem>();

			bool bConnectingSuccess = true;
			object connect = null;
			try
			{
				if (Connect(out bConnectingSuccess, out connect))
				{
					// Command 2 sends the dongle handle as tag 1.
					taggedServiceWriter = _onlineDevice.CreateService(29, 2);
					dataNodeWriter = taggedServiceWriter.AddDataTag(1, ContentAlignment.Align42);
					dataNodeWriter.Write(dongle.Handle);
					dataNodeWriter.AlignWithFillByte(0x00);
					serviceReader = _onlineDevice.ExecuteService(taggedServiceWriter);	
					if (serviceReader.Header.CommandGroup == 157
					    && serviceReader.Header.Command == 2)
					{
						foreach (IServiceTagReader tag in serviceReader)
						{
							if (tag.TagId == 1)
							{
								// The count is read and discarded, so a dongle without licenses
								// yields an empty list instead of an exception.
								tag.ReadShort();
							}
							else if (tag.IsDataTag == false && tag.TagId == 129)
							{
								// Each value starts at a marker such as empty or MaxValue, so a
								// sub-tag missing from a group leaves that marker in the item.
								string stName = String.Empty;
								string stVendor = String.Empty;
								uint nFirmCode = UInt32.MaxValue;
								uint nProductCode = UInt32.MaxValue;
								uint nFeatureMap = UInt32.MaxValue;
								ushort uiState = UInt16.MaxValue;
								string stActivationUrl = String.Empty;
								string stDescription = String.Empty;
								int nEntryFound = 0;
								foreach (IServiceTagReader tagLicense in tag)
								{
									nEntryFound++;
									if (tagLicense.TagId == 1)
									{
										stName = tagLicense.ReadString(Encoding.ASCII);
									}
									else if (tagLicense.TagId == 2)
									{
										stVendor = tagLicense.ReadString(Encoding.ASCII);
									}
									else if (tagLicense.TagId == 3)
									{
										nFirmCode = tagLicense.ReadUInt();
									}
									else if (tagLicense.TagId == 4)
									{
										nProductCode = tagLicense.ReadUInt();
									}
									else if (tagLicense.TagId == 5)
									{
										nFeatureMap = tagLicense.ReadUInt();
									}
									else if (tagLicense.TagId == 6)
									{
										uiState = tagLicense.ReadUInt().GetHighWord();
									}
									else if (tagLicense.TagId == 7)
									{
										stActivationUrl = tagLicense.ReadString(Encoding.ASCII);
									}
									else if (tagLicense.TagId == 8)
									{
										stDescription = tagLicense.ReadString(Encoding.ASCII);
									}

									// Every eight sub-tags close one license, counted by position
									// and not by id. The values are then reset so the next group
									// starts from the markers, and a trailing group shorter than
									// eight is dropped.
									if (nEntryFound == 8)
									{
										// Only a state value of 1 gives Valid. Any other value,
										// including the untouched marker 0xFFFF, gives Expired.
										licenses.Add(new LicenseItem(stName, stVendor, nFirmCode, nProductCode, nFeatureMap,
											uiState == 1 ? LicenseState.Valid : LicenseState.Expired, 
											stActivationUrl, stDescription));
										stName = String.Empty;
										stVendor = String.Empty;
										nFirmCode = UInt32.MaxValue;
										nProductCode = UInt32.MaxValue;
										nFeatureMap = UInt32.MaxValue;
										uiState = UInt16.MaxValue;
										stActivationUrl = String.Empty;
										stDescription = String.Empty;
										nEntryFound = 0;
									}
								}
							}
							else if (tag.TagId == LicenseHelper.TAG_GLOBAL_ERROR)
							{
								//cm20 device firmware doesn't support service 
								bDeviceAvailable = false;
								throw new NotSupportedException(Strings.Lic_NotSupported);
							}
						}
					}
				}
			}
			finally
			{
				Disconnect(connect);
			}
			bDeviceAvailable = bConnectingSuccess;
			return licenses.AsReadOnly();
		}

		/// <summary>
		/// A new share object is created on each call, and an already open connection is reported
		/// as available without connecting again.
		/// </summary>
		private bool Connect(out bool bDeviceAvailable, out object connect)
		{
			//Create share id
			connect = new object();
			if (!_onlineDevice.IsConnected)
			{
				IDeviceAddress adr = _onlineDevice.GetDeviceAddressInUse();
				// An invalid address is reported to the user and ends the attempt before
				// SharedConnect is tried.
				if (!DeviceAddressHandler.CheckIfValidAddressForConnection(adr))
				{
					SystemInstances.Engine.MessageService.Error(Strings.InvalidAddressSpecification);
					bDeviceAvailable = false;
					return false;
				}

				try
				{
					_onlineDevice.SharedConnect(connect);
				}
				catch (Exception)
				{
					// A connection exception is swallowed; the user sees the two resource texts
					// joined by a space, and the method returns false.
					SystemInstances.Engine.MessageService.Error(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LoadingDeviceDonglesFailed") + " " + SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrNotConnected"));
					bDeviceAvailable = false;
					return false;
				}

				// After SharedConnect, success is taken from IsConnected, not from the call
				// returning.
				bDeviceAvailable = _onlineDevice.IsConnected;
				return _onlineDevice.IsConnected;
			}
			else
			{
				bDeviceAvailable = true;
				return true;
			}
		}

		#region Data

		/// <summary>
		/// Set once in the constructor and never null.
		/// </summary>
		private IOnlineDevice5 _onlineDevice;

		#endregion
	}
	#endregion
}
