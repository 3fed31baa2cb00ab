/*
 * Shows an application object's dynamic-memory size, download encryption choice, firm and product
 * codes, and application-content download flag as a WinForms page. Reload copies the object read
 * through the host editor into the controls while _bReloadActive is set, so the change events it
 * raises are ignored by the handlers. Each handler then writes its control's value back through
 * GetObjectToModify, and falls back to Reload when no ApplicationObject is returned.
 * UpdateEncryptionFields is shared by Reload and the encryption drop-down, and sets which code
 * fields show from the runtime version and target settings. Initialize must run before any member
 * that uses _editor.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.ApplicationObject
{
	public partial class DynamicMemorySettings : UserControl, IPropertiesEditorView, Core.Objects.IEditor
	{
		public DynamicMemorySettings()
		{
			InitializeComponent();
			// Items are added in the order the index fields below expect: 0 none, 1 simple, 2
			// license management. Reordering these calls would break the mapping that Reload and
			// the drop-down handler rely on.
			_dropSelection.Items.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"EncSelectionNoEncryption"));
			_dropSelection.Items.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EncSelectionSimpleEncryption"));
			_dropSelection.Items.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EncSelectionWithLicenseManagement"));

			_INDEX_NO_ENC = 0;
			_INDEX_SIMPLE_ENC = 1;
			_INDEX_EXT_ENX = 2;
		}

		#region IPropertiesEditorView Members

		public void Initialize(Core.Objects.IEditor editor)
		{
			// Later members dereference _editor without checks, so a null editor is refused here.
			// Any of them would throw if called before Initialize.
			if (editor == null)
			{
				throw new ArgumentNullException("editor");
			}

			this._editor = editor;
		}

		#endregion

		#region IDockableView Members

		public System.Windows.Forms.Control Control
		{
			get { return this; }
		}


		#endregion

		#region IDependentView Members

		public int ProjectHandle
		{
			get
			{
				return this._editor.ProjectHandle;
			}
		}

		public Guid ObjectGuid
		{
			get
			{
				return this._editor.ObjectGuid;
			}
		}

		public void SetObject(Int32 nProjectHandle, Guid objectGuid)
		{
		}

		#endregion

		#region IView Members

		public void Reload()
		{
			// Setting control values below raises change events; this flag stops a nested Reload,
			// and it makes the handlers skip writing back.
			if (this._bReloadActive)
			{
				return;
			}

			try
			{
				this._bReloadActive = true;
				Core.Objects.IMetaObject moappl = GetObjectToRead();
				// A missing object, or one that is not an ApplicationObject, leaves the controls
				// unchanged; finally still clears the flag.
				ApplicationObject appobj = moappl != null ? moappl.Object as ApplicationObject : null;
				if (appobj == null)
				{
					return;
				}

				// -1 means dynamic memory is off. Any other stored value, for example 4096, is
				// shown as text, checks the box and enables editing.
				if (appobj.SizeForDynamicMemory != -1)
				{
					this._tbSize.Text = appobj.SizeForDynamicMemory.ToString();
					this._cbSupport.Checked = true;
					this._tbSize.Enabled = true;
				}
				else
				{
					this._cbSupport.Checked = false;
					// When off, the box shows 1000, the smallest size the handlers accept, so
					// checking the box later stores 1000.
					this._tbSize.Text = "1000";
					this._tbSize.Enabled = false;
				}

				// Two flags map to three entries: EncryptedDownload false gives index 0 whatever
				// SimpleEncryption holds; true picks index 1 or 2 by SimpleEncryption.
				if (!appobj.EncryptedDownload)
				{
					this._dropSelection.SelectedIndex = _INDEX_NO_ENC;
				}
				else 
				{
					if (appobj.SimpleEncryption)
					{
						this._dropSelection.SelectedIndex = _INDEX_SIMPLE_ENC;
					}
					else
					{
						this._dropSelection.SelectedIndex = _INDEX_EXT_ENX;
					}
				}

				// Called after SelectedIndex is set, because field visibility depends on that
				// index and the method may force it back to 0.
				UpdateEncryptionFields(appobj);                

				// The checkbox starts cleared and disabled; only a device with target settings and
				// runtime 3.5 or later re-enables it below.
				this._checkGenerateAppContent.Checked = false;
				this._checkGenerateAppContent.Enabled = false;

				Core.Objects.IMetaObject moDevice = SystemInstances.ObjectMgr.GetObjectToRead(moappl.ProjectHandle, appobj.DeviceGuid);
				if (moDevice != null)
				{
					DeviceObject.IDeviceObject dev = moDevice.Object as DeviceObject.IDeviceObject;
					if (dev != null)
					{

						Core.TargetSettings.ITargetSettings ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(dev.DeviceIdentification);
						if (ts != null)
						{
							// A missing key defaults to true, so the size controls are locked only
							// on targets that explicitly report false.
							if (!ts.GetBoolValue("runtime_features\\dynamic_memory_supported", true))
							{
								this._cbSupport.Enabled = false;
								this._tbSize.Enabled = false;
							}

							Version v = appobj.GetRuntimeVersion();
							if (v >= new Version(3, 5, 0, 0))
							{
								this._checkGenerateAppContent.Enabled = true;
								this._checkGenerateAppContent.Checked = appobj.DownloadApplicationContent;
							}
							else
							{
								// Below 3.5 the flag is cleared on the object as well as in the
								// checkbox.
								appobj.DownloadApplicationContent = false;
								this._checkGenerateAppContent.Checked = false;
							}
						}
					}
				}
			}
			finally
			{
				// Cleared in finally so an early return or exception cannot leave the handlers
				// disabled for good.
				this._bReloadActive = false;
			}
		}

		private void UpdateEncryptionFields(ApplicationObject appobj)
		{
			// Hide encryption fields for runtimes < 3.5 or "compact download" devices
			System.Version runtimeVersion = appobj.GetRuntimeVersion();
			Core.TargetSettings.ITargetSettings targetsettings = appobj.GetTargetSettings();

			// A missing target settings object is treated like a compact-download target, and the
			// encryption fields are hidden.
			bool bOmitEncryption = (targetsettings == null || targetsettings.GetBoolValue("runtime_features\\compact_download", false));
			// Example: runtime 3.4 hides every code field, disables the drop-down and forces index
			// 0. Outside Reload, a change to index 0 raises SelectedIndexChanged, whose handler
			// sets both codes on the object to 0.
			if (runtimeVersion < new System.Version(3, 5, 0, 0) || bOmitEncryption)
			{
				this._textFirmCode.Visible = false;
				this._textProductCode.Visible = false;
				this._lbFirmCode.Visible = false;
				this._lbProductCode.Visible = false;
				this._btLoad.Visible = false;
				this._dropSelection.Enabled = false;
				this._dropSelection.SelectedIndex = _INDEX_NO_ENC;
				return;
			}

			// Setting Text raises the code TextChanged handlers; outside Reload they write the
			// parsed value back to the object.
			this._textFirmCode.Text = appobj.FirmCode.ToString();
			this._textProductCode.Text = appobj.ProductCode.ToString();
			this._btLoad.Enabled = false;

			if (this._dropSelection.SelectedIndex == _INDEX_NO_ENC)
			{
				this._textFirmCode.Visible = false;
				this._textProductCode.Visible = false;
				this._lbFirmCode.Visible = false;
				this._lbProductCode.Visible = false;
				this._btLoad.Visible = false;
			}
			else if (this._dropSelection.SelectedIndex == _INDEX_SIMPLE_ENC)
			{
				this._textFirmCode.Visible = true;
				// With simple encryption the firm code is shown but not editable, because the
				// drop-down handler sets it to ELREVIA_FIRMCODE; only the product code can be
				// typed.
				this._textFirmCode.Enabled = false;
				this._textProductCode.Visible = true;
				this._lbFirmCode.Visible = true;
				this._lbProductCode.Visible = true;
				this._btLoad.Visible = true;
			}
			else
			{
				this._textFirmCode.Visible = true;
				this._textFirmCode.Enabled = true;
				this._textProductCode.Visible = true;
				this._lbFirmCode.Visible = true;
				this._lbProductCode.Visible = true;
				this._btLoad.Visible = true;
			}
		}

		internal static bool TryToInsertImplicitLibrary(Core.Objects.IMetaObject moappl) 
		{
			LibManObject.ILibraryLoader loader = SystemInstances.Get<LibManObject.ILibraryLoader>();
			LibManObject.IManagedLibraryManager libmanager = (LibManObject.IManagedLibraryManager)Core.Components.ComponentManager.Singleton.CreateInstance(GUID_MANAGEDLIBRARYMANAGER);

			LibManObject.ILibraryLoader6 loader6;

			// Returns true only when the loader implements ILibraryLoader6 and
			// LoadPlaceholderLibrary returns a non-null name; otherwise false.
			if (loader is LibManObject.ILibraryLoader6)
			{
				string requested_user_lib = null;
				loader6 = (LibManObject.ILibraryLoader6)loader;
				requested_user_lib = loader6.LoadPlaceholderLibrary("CDS_MemMan", "CDS_MemMan, 3.3.2.0 (PELTELOR - Smart Software Solutions GmbH)", moappl.ProjectHandle, moappl.ObjectGuid, Guid.Empty, true);

				if (requested_user_lib != null)
				{
					string name, company, version;
					loader6.ParseDisplayName(requested_user_lib, out name, out company, out version);
					return true;
				}
			}
			return false;
		}


		#endregion

		#region IPersistable Members

		public void Save(Boolean bCommit)
		{

		}

		#endregion

		#region IEditor Members

		public Core.Objects.IMetaObject GetObjectToRead()
		{
			// Pass-throughs to the editor given to Initialize: Reload reads through
			// GetObjectToRead, and the handlers write through GetObjectToModify.
			return _editor.GetObjectToRead();
		}

		public Core.Objects.IMetaObject GetObjectToModify()
		{
			return _editor.GetObjectToModify();
		}

		#endregion

		/// <summary>
		/// Unchecking stores -1. Checking parses the box, and Int32.Parse throws on empty,
		/// non-numeric or overflowing text, which the catch maps to -1, as it does a size below 1000.
		/// </summary>
		private void _cbSupport_CheckedChanged(object sender, EventArgs e)
		{
			if (!this._bReloadActive)
			{
				try
				{
					Core.Objects.IMetaObject moappl = this.GetObjectToModify();
					if (moappl != null)
					{
						ApplicationObject appobj = moappl.Object as ApplicationObject;
						if (appobj != null)
						{
							if (this._cbSupport.Checked)
							{
								try
								{
									this._tbSize.Enabled = true;
									int nSize = Int32.Parse(this._tbSize.Text);
									appobj.SizeForDynamicMemory = nSize >= 1000 ? nSize : -1;
								}
								catch
								{
									appobj.SizeForDynamicMemory = -1;
								}
							}
							else
							{
								this._tbSize.Enabled = false;
								appobj.SizeForDynamicMemory = -1;
							}
						}
						else
						{
							// With no modifiable ApplicationObject, the edit is not stored and the
							// controls are refreshed from the read object.
							this.Reload();
						}
					}
					else
					{
						this.Reload();
					}
				}
				catch (Exception ex)
				{
					// Failures, including any from Reload, go to the message service instead of
					// leaving the event handler.
					Core.SystemInstances.Engine.MessageService.Error(ex.Message);
				}
			}
		}

		private void _tbSize_TextChanged(object sender, EventArgs e)
		{
			if (!this._bReloadActive)
			{
				try
				{
					Core.Objects.IMetaObject moappl = this.GetObjectToModify();
					if (moappl != null)
					{
						ApplicationObject appobj = moappl.Object as ApplicationObject;
						if (appobj != null)
						{
							// Reset to -1 first, so an unchecked box, unparsable text or a value
							// under 1000 leaves dynamic memory off. Example: "999" stores -1 and
							// shows the error; "2048" stores 2048 and clears it.
							appobj.SizeForDynamicMemory = -1;

							if (this._cbSupport.Checked)
							{
								int nSize;
								if ( Int32.TryParse(this._tbSize.Text, out nSize) && nSize >= 1000 )
								{
									appobj.SizeForDynamicMemory = nSize;
									this._errorProvider.SetError(this._tbSize, null);
								}
								else
								{
									// The message is formatted with the accepted range, 1000 to
									// Int32.MaxValue.
									this._errorProvider.SetError(this._tbSize,
										string.Format(
										Core.SystemInstances.Engine.ResourceManager.GetString(
											typeof(Strings), "ErrorInvalidMemorySize"),
											"1000", int.MaxValue.ToString()));
								}
							}
						}
						else
						{
							this.Reload();
						}
					}
					else
					{
						this.Reload();
					}
				}
				catch (Exception ex)
				{
					Core.SystemInstances.Engine.MessageService.Error(ex.Message);
				}
			}
		}

		private void OnDownloadAppInfo_CheckedChanged(object sender, EventArgs e)
		{
			if (!this._bReloadActive)
			{
				try
				{
					Core.Objects.IMetaObject moappl = this.GetObjectToModify();
					if (moappl != null)
					{
						ApplicationObject appobj = moappl.Object as ApplicationObject;
						if (appobj != null)
						{
							// The checkbox state is copied to the object directly, with no
							// runtime-version check here.
							appobj.DownloadApplicationContent = this._checkGenerateAppContent.Checked;
						}
						else
						{
							this.Reload();
						}
					}
					else
					{
						this.Reload();
					}
				}
				catch (Exception ex)
				{
					Core.SystemInstances.Engine.MessageService.Error(ex.Message);
				}
			}
		}

		private void _dropSelection_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!this._bReloadActive)
			{
				try
				{
					Core.Objects.IMetaObject moappl = this.GetObjectToModify();
					if (moappl != null)
					{
						ApplicationObject appobj = moappl.Object as ApplicationObject;
						if (appobj != null)
						{
							// None clears both codes; simple sets the firm code to
							// ELREVIA_FIRMCODE; license management keeps the codes the object
							// already has.
							if (this._dropSelection.SelectedIndex == _INDEX_NO_ENC)
							{
								appobj.FirmCode = 0;
								appobj.ProductCode = 0;
							}
							else if (this._dropSelection.SelectedIndex == _INDEX_SIMPLE_ENC)
							{
								appobj.FirmCode = ApplicationObject.ELREVIA_FIRMCODE;
							}

							// Reapplied so field visibility follows the new choice.
							UpdateEncryptionFields(appobj);
						}
						else
						{
							this.Reload();
						}
					}
					else
					{
						this.Reload();
					}
				}
				catch (Exception ex)
				{
					Core.SystemInstances.Engine.MessageService.Error(ex.Message);
				}
			}
		}

		private void _textFirmCode_TextChanged(object sender, EventArgs e)
		{
			if (!this._bReloadActive)
			{
				try
				{
					Core.Objects.IMetaObject moappl = this.GetObjectToModify();
					if (moappl != null)
					{
						ApplicationObject appobj = moappl.Object as ApplicationObject;
						if (appobj != null)
						{
							uint nFirmCode = 0;
							// Empty, negative, non-numeric or over-UInt32.MaxValue text, for
							// example "-5", leaves the stored firm code unchanged and puts an
							// error on the box.
							if (UInt32.TryParse(this._textFirmCode.Text, out nFirmCode))
							{
								appobj.FirmCode = nFirmCode;
								this._errorProvider.SetError(this._textFirmCode, null);
							}
							else
							{
								this._errorProvider.SetError(this._textFirmCode,
									string.Format(
									Core.SystemInstances.Engine.ResourceManager.GetString(
									typeof(Strings),
									"InvalidFirmCode")));
							}

						}
						else
						{
							this.Reload();
						}
					}
					else 
					{
						this.Reload();
					}
				}
				catch (Exception ex)
				{
					Core.SystemInstances.Engine.MessageService.Error(ex.Message);
				}
			}
		}

		private void _textProductCode_TextChanged(object sender, EventArgs e)
		{
			if (!this._bReloadActive)
			{
				try
				{
					Core.Objects.IMetaObject moappl = this.GetObjectToModify();
					if (moappl != null)
					{
						ApplicationObject appobj = moappl.Object as ApplicationObject;
						if (appobj != null)
						{
							uint nProductCode = 0;
							// Same parsing as the firm code: only text that parses as UInt32 is
							// stored, and anything else shows an error.
							if (UInt32.TryParse(this._textProductCode.Text, out nProductCode))
							{
								appobj.ProductCode = nProductCode;
								this._errorProvider.SetError(this._textProductCode, null);
							}
							else
							{
								this._errorProvider.SetError(this._textProductCode,
									string.Format(
									Core.SystemInstances.Engine.ResourceManager.GetString(
									typeof(Strings),
									"InvalidProductCode")));
							}

						}
						else
						{
							this.Reload();
						}
					}
					else
					{
						this.Reload();
					}
				}
				catch (Exception ex)
				{
					Core.SystemInstances.Engine.MessageService.Error(ex.Message);
				}
			}
		}
		/// <summary>
		/// Component id given to ComponentManager.CreateInstance in TryToInsertImplicitLibrary.
		/// </summary>
		private static readonly Guid GUID_MANAGEDLIBRARYMANAGER = new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");

	}
}
