using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>	Defines an item within a data source for an application. </summary>
	[DebuggerDisplay("ApplicationDataSourceItem: {Name}")]
	[TypeGuid("{474A52E6-4F25-4cc9-91C3-048711F4BCEE}")]
	[StorageVersion("3.3.0.0")]
	public class ApplicationDataSourceItem : DataSourceItemBase
	{
        /// <summary>	create dummy object for creating with no-args constructor. </summary>
        public ApplicationDataSourceItem()
			:base()
		{
			// This constructor is used for deserialization and by Duplicate. It always starts with
			// the generic application icon.
			_icon = ApplicationProviderSourceNode.APPLICATION_SOURCE_ICON;
		}

		/// <summary>	Creates a new ApplicationDataSourceItem instance to represent an application source item. </summary>
		public ApplicationDataSourceItem(string stName, string stQualifiedName, Guid objectGuid)
			:base(stName, stQualifiedName, objectGuid)
		{
            // The icon is looked up by object guid in the primary project. A null result falls
            // back to the generic application icon.
            int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            _icon = Common.GetIcon(projectHandle, objectGuid);

			if (_icon == null)
			{
				_icon = ApplicationProviderSourceNode.APPLICATION_SOURCE_ICON;
			}
		}

		
		#region DataSourceItemBase overrides
		/// <summary> Creates a new instance with the same values as this instance. </summary>
		/// <returns> Returns the new instance </returns>
		public override IDataSourceItem Duplicate()
		{
			// There are no class-specific fields, so DuplicateBase plus the default icon make the
			// full copy.
			ApplicationDataSourceItem dup = new ApplicationDataSourceItem();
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
