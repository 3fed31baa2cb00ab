/*
 * Configures the device navigator: docked on the left, editable, filtered to devices, with one
 * GUID that serves as persistence key, structured view and type GUID. The constructor adds
 * subscriptions for primary-project switches, online login, logout and application-state events,
 * and device controller module status changes. Each handler forwards to one of the base
 * UpdateDecorations overloads. The online events pass -1, so the primary project's views are the
 * ones refreshed.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DefaultNavigators
{
	/// <summary>
	/// Factory class for device navigator.
	/// </summary>
	/// <since>2.2.0.0</since>
	[TypeGuid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}")]
	public class DeviceNavigatorFactory : AbstractNavigatorFactory
	{
		/// <summary>
		/// The GUID used here twice must stay equal to the TypeGuid attribute and to
		/// GUID_DEVICENAVIGATORFACTORY in NavigatorViewPerspectiveInitializer.
		/// </summary>
		public DeviceNavigatorFactory()
			: base("Device_Name", "Device_Description", "PELTELOR.ElreVia.DefaultNavigators.Resources.DevicesSmall.ico",
				"PELTELOR.ElreVia.DefaultNavigators.Resources.DevicesLarge.ico", DockingPosition.Left,
				(new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}")), false,
				Filter.Devices, (new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}")))
		{
			SystemInstances.Engine.Projects.PrimaryProjectSwitched += OnPrimaryProjectSwitched;

			SystemInstances.OnlineMgr.AfterApplicationLogin += OnAfterApplicationLogin;
			SystemInstances.OnlineMgr.AfterApplicationLogout += OnAfterApplicationLogout;
			SystemInstances.OnlineMgr.AfterDeviceLogin += OnAfterDeviceLogin;
			SystemInstances.OnlineMgr.AfterDeviceLogout += OnAfterDeviceLogout;
			SystemInstances.OnlineMgr.ApplicationStateChanged += OnApplicationStateChanged;

			// Module status changes are heard only if a device controller exists when the factory
			// is constructed.
			if (Common.DeviceController != null) {
				Common.DeviceController.ModuleStatusChanged += OnDeviceControllerModuleStatusChanged;
			}
		}

		/// <summary>
		/// Moves the ActiveApplicationChanged subscription from the old primary project to the new
		/// one and then fully refreshes the new project's views. A switch to null only
		/// unsubscribes.
		/// </summary>
		private void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			if (oldProject != null) {
				oldProject.ActiveApplicationChanged -= OnActiveApplicationChanged;
			}
			if (newProject != null) {
				newProject.ActiveApplicationChanged += OnActiveApplicationChanged;
				UpdateDecorations(newProject);
			}
		}


		/// <summary>
		/// The event carries only the project and no object GUIDs, so every visible node of that
		/// project's views is refreshed.
		/// </summary>
		private void OnActiveApplicationChanged(IProject project)
		{
			UpdateDecorations(project);
		}


		/// <summary>
		/// The handle -1 is resolved to the primary project inside UpdateDecorations.
		/// </summary>
		private void OnAfterApplicationLogin(object sender, OnlineEventArgs e)
		{
			UpdateDecorations(-1, new Guid[] { e.GuidObject });
		}


		private void OnAfterApplicationLogout(object sender, OnlineEventArgs e)
		{
			UpdateDecorations(-1, new Guid[] { e.GuidObject });
		}


		private void OnAfterDeviceLogin(object sender, OnlineEventArgs e)
		{
			UpdateDecorations(-1, new Guid[] { e.GuidObject });
		}


		private void OnAfterDeviceLogout(object sender, OnlineEventArgs e)
		{
			UpdateDecorations(-1, new Guid[] { e.GuidObject });
		}


		private void OnApplicationStateChanged(object sender, OnlineEventArgs e)
		{
			UpdateDecorations(-1, new Guid[] { e.GuidObject });
		}


		/// <summary>
		/// Unlike the online events, this one uses the project handle carried by the event.
		/// </summary>
		private void OnDeviceControllerModuleStatusChanged(object sender, IModuleStatusEventArgs e)
		{
			UpdateDecorations(e.ProjectHandle, new Guid[] { e.ObjectGuid });
		}
	}
}
