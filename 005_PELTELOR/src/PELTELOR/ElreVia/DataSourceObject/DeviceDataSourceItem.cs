using System;
using System.Diagnostics;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;


namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>	Defines an item within a data source for a device. </summary>
	[TypeGuid("{F1049A14-DFBD-441f-A71F-0F196D569996}")]
	[StorageVersion("3.3.0.0")]
	[DebuggerDisplay("DeviceDataSourceItem: {Name}")]
	public class DeviceDataSourceItem : DataSourceItemBase
	{
        /// <summary>	create dummy object for creating with no-args constructor. </summary>
        public DeviceDataSourceItem()
			:base()
		{
			// This constructor is used for deserialization and by Duplicate. It always starts with
			// the generic device icon.
			_icon = DeviceProviderSourceNode.DEVICE_SOURCE_ICON;
		}

		/// <summary>	Creates a new DeviceDataSourceItem instance to represent a device source item. </summary>
		public DeviceDataSourceItem(string stName, string stQualifiedName, Guid objectGuid)
			:base(stName, stQualifiedName, objectGuid)
		{
            // The icon is looked up by object guid in the primary project. When none is found, the
            // generic device icon is used.
            int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            _icon = Common.GetIcon(projectHandle, objectGuid);
			if (_icon == null)
			{
				_icon = DeviceProviderSourceNode.DEVICE_SOURCE_ICON;
			}
		}
		
		#region DataSourceItemBase overrides
		/// <summary> Creates a new instance with the same values as this instance. </summary>
		/// <returns> Returns the new instance </returns>
		public override IDataSourceItem Duplicate()
		{
			// This class has no fields of its own. DuplicateBase copies the shared state, and the
			// icon comes from the parameterless constructor.
			DeviceDataSourceItem dup = new DeviceDataSourceItem();
			DuplicateBase(dup);
			return dup;
		}

		/// <summary>	Gets the html documentation of the item. </summary>
		public override string HtmlDocumentation
		{
			get
			{
				return null;
			}
		}

		/// <summary>	Returns an appropriate type specifier of the item if available. </summary>
		public override string Type
		{
			get
			{
				return null;
			}
		}
		#endregion
	}
}
