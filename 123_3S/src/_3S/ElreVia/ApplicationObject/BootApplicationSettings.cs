/*
 * Persistent holder of three boot application flags: create on download, create on online change
 * and remind at project close. Each flag is a plain field that is serialized under its own name
 * and copied on duplication. The properties read and write these fields with no other effect. The
 * device constructor seeds the flags from the device's target settings, while the parameterless
 * constructor leaves them false.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.ApplicationObject
{
	[TypeGuid("{2C29EA75-7CEA-4f41-BAB2-3128068C5387}")]
	[StorageVersion("3.3.0.20")]
	public class BootApplicationSettings : GenericObject2, IBootApplicationSettings
	{
		[StorageVersion("3.3.0.20")]
		[DefaultSerialization("CreateAtDownload")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private bool _bCreateAtDownload;

		[StorageVersion("3.3.0.20")]
		[DefaultSerialization("CreateAtOnlineChange")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private bool _bCreateAtOnlineChange;

		/// <summary>
		/// Serialized under the name EnableSystemCall, so the stored data for the reminder flag is
		/// keyed by that name.
		/// </summary>
		[StorageVersion("3.3.0.20")]
		[DefaultSerialization("EnableSystemCall")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private bool _bRemindAtProjectClose;

		/// <summary>
		/// Same guid as the TypeGuid attribute on the class.
		/// </summary>
		public static readonly System.Guid My_Guid = new System.Guid("{2C29EA75-7CEA-4f41-BAB2-3128068C5387}");
		public static System.Guid Guid
		{
			get{return My_Guid;}
		}

		public BootApplicationSettings()
		{			
		}
		/// <summary>
		/// Each flag falls back to false when its target setting key is missing. If no target
		/// settings exist for the device, or if a lookup throws, the catch ends the constructor,
		/// and any flags not yet set stay false.
		/// </summary>
		public BootApplicationSettings(IDeviceObject devobj)
		{
			try
			{
				if (devobj != null)
				{
					Core.TargetSettings.ITargetSettings ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devobj.DeviceIdentification);
					CreateBootApplicationOnDownload = ts.GetBoolValue(@"runtime_features\boot_project\boot_project_on_download_default", false);
					CreateBootApplicationOnOnlineChange = ts.GetBoolValue(@"runtime_features\boot_project\boot_project_on_online_change_default", false);
					RemindBootApplicationOnProjectClose = ts.GetBoolValue(@"runtime_features\boot_project\remind_boot_project_default", false);
				}
			}
			catch{}
		}
		#region IBootApplicationSettings Members

		public bool CreateBootApplicationOnDownload
		{
			get
			{
				return _bCreateAtDownload;
			}
			set
			{
				_bCreateAtDownload = value;
			}
		}

		public bool CreateBootApplicationOnOnlineChange
		{
			get
			{
				
				return _bCreateAtOnlineChange;
			}
			set
			{
				_bCreateAtOnlineChange = value;

			}
		}

		public bool RemindBootApplicationOnProjectClose
		{
			get
			{
				return _bRemindAtProjectClose;
			}
			set
			{
				_bRemindAtProjectClose = value;
			}
		}
		#endregion
	}
}
