/*
 * A command, reachable in batch mode as "internal updatedatasourceguids", that walks every
 * data-source object in the primary project and rewrites stored device and application GUIDs by
 * looking those objects up by name. For each device item whose OriginalName matches a device
 * object, the item's Guid is replaced. When that device item has exactly one child and it is an
 * application item, the matching application's GUID is written to the item and, for standard PLC
 * providers, to the provider. Each object obtained for modification is written back in finally,
 * even when an exception cut its update short.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DataSourceObject
{
	[AssociatedOnlineHelpTopic("core.DataSourceEditor.Editor.chm::/core_datasourceeditor_editor_home.htm")]
	[TypeGuid("{EBCBEF0D-2E08-4112-A63C-0C45D30A0E14}")]
	public class UpdateDataSourceGuids : PELTELOR.ElreVia.Core.Commands.IStandardCommand {
		public string[] CreateBatchArguments()
		{
			return new string[0];
		}
		
		public void AddedToUI()
		{
		}
		
		public void RemovedFromUI()
		{
		}
		
		public Guid Category
		{
			get
			{
				return new Guid("{A1E02DE2-F18A-4EA4-B2DC-56537264BC62}");
			}
		}
		
		public string Name
		{
			get
			{
				return "TODO: Update data source guids";
			}
		}
		
		public string Description
		{
			get
			{
				return this.Name;
			}
		}
		
		public string ToolTipText
		{
			get
			{
				return this.Description;
			}
		}
		
		public Icon SmallIcon
		{
			get
			{
				return null;
			}
		}
		
		public Icon LargeIcon
		{
			get
			{
				return null;
			}
		}
		
		public bool Enabled
		{
			get
			{
				// IsVisible(true) is always false, so this reduces to whether a primary project is
				// open.
				return IsVisible(true) || IsVisible(false);
			}
		}
		
		public bool IsVisible(bool bContextMenu)
		{
			return (!bContextMenu) && SystemInstances.Engine.Projects.PrimaryProject != null;
		}

		public string[] BatchCommand
		{
			get
			{
				return new string[] { "internal", "updatedatasourceguids" };
			}
		}

		/// <summary>
		/// An exception inside one data source ends only that object's update; the loop then moves
		/// on to the next stub.
		/// </summary>
		public void ExecuteBatch(string[] arguments)
		{
			foreach (IMetaObjectStub os in GetAllDataSourceStubs()) {
				IMetaObject metaObject = null;
				try {
					metaObject = SystemInstances.ObjectMgr.GetObjectToModify(os.ProjectHandle, os.ObjectGuid);
					DataSourceObject dataSourceObject = (DataSourceObject) metaObject.Object;
					IDataSourceItem[] dataSourceItems = ((IDataSource)dataSourceObject.Selection).GetItems(true);
					
					foreach (IDataSourceItem i in dataSourceItems) {
						if (i is DeviceDataSourceItem) {
							DeviceDataSourceItem deviceDataSourceItem = i as DeviceDataSourceItem;
							// Names are compared exactly and case-sensitively, and the first
							// device found with that name wins. An item with no match keeps its
							// GUID, and its children are not examined.
							Guid compDeviceGuid = FindGuidOfDevice(deviceDataSourceItem.OriginalName);
							if (compDeviceGuid != Guid.Empty) {
								deviceDataSourceItem.Guid = compDeviceGuid;
							} else {
								continue;
							}
							
							// Applications are updated only when the device item has exactly one
							// child and that child is an application item; any other shape is left
							// unchanged.
							if (deviceDataSourceItem.ChildCount == 1 && deviceDataSourceItem.GetChild(0) is ApplicationDataSourceItem) {
								ApplicationDataSourceItem applicationDataSourceItem = deviceDataSourceItem.GetChild(0) as ApplicationDataSourceItem;
								Guid compAppGuid = FindGuidOfDeviceApplication(deviceDataSourceItem.OriginalName, applicationDataSourceItem.OriginalName);
								if (compAppGuid != Guid.Empty) {
									if (dataSourceObject.Provider is StandardPLCDataSourceProviderBase) {
										StandardPLCDataSourceProviderBase standardPLCDataSourceProviderBase = (StandardPLCDataSourceProviderBase) dataSourceObject.Provider;
										standardPLCDataSourceProviderBase.ApplicationGuid = compAppGuid;
									}
									applicationDataSourceItem.Guid = compAppGuid;
								}
							}
						}
					}
				} catch (Exception) {
				} finally {
					if (metaObject != null) {
						SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
					}
				}
			}
		}
		
		/// <summary>
		/// Lazily yields stubs whose type is DataSourceObject or derived from it, so the
		/// enumeration runs interleaved with ExecuteBatch's modifications.
		/// </summary>
		IEnumerable<IMetaObjectStub> GetAllDataSourceStubs()
		{
			int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(projectHandle);
			
			foreach (Guid objectGuid in objectGuids) {
                IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, objectGuid);
				if (typeof(DataSourceObject).IsAssignableFrom(stub.ObjectType)) {
					yield return stub;
				}
			}
		}
		
		/// <summary>
		/// Scans every object in the primary project on each call and returns the first device
		/// object whose name equals stDevice, or Guid.Empty when there is none.
		/// </summary>
		Guid FindGuidOfDevice(string stDevice)
		{
			int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(projectHandle);
			foreach (Guid objectGuid in objectGuids) {
				IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, objectGuid);
				if (typeof(DeviceObject.IDeviceObject).IsAssignableFrom(stub.ObjectType) && stub.Name.Equals(stDevice)) {
					return objectGuid;
				}
			}
			return Guid.Empty;
		}
		
		/// <summary>
		/// Matches an application named stApp whose grandparent is named stDevice. For example, the
		/// chain Dev1 / X / App1 matches ("Dev1", "App1"). An App1 placed directly under Dev1
		/// matches only if Dev1's own parent is also named Dev1, and an application whose parent
		/// has no parent is skipped.
		/// </summary>
		Guid FindGuidOfDeviceApplication(string stDevice, string stApp)
		{
			int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(projectHandle);
			foreach (Guid objectGuid in objectGuids) {
				IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, objectGuid);
				if (typeof(ApplicationObject.IApplicationObject).IsAssignableFrom(stub.ObjectType) && stub.Name.Equals(stApp)) {
					IMetaObjectStub stubParent = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, stub.ParentObjectGuid);
					if (stubParent.ParentObjectGuid != Guid.Empty) {
						IMetaObjectStub stubParentDevice = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, stubParent.ParentObjectGuid);
						if (stubParentDevice.Name.Equals(stDevice)) {
							return objectGuid;
						}
					}
				}
			}
			return Guid.Empty;
		}
	}
}
