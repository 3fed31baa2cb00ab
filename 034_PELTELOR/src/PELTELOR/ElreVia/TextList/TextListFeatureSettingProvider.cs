/*
 * Declares a boolean feature setting with ID "text-list", grouped under a fixed group-provider
 * GUID, named and described from resources and off by default. The hooks pass values through
 * unchanged, so reading and writing the setting is not altered here.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.TextList
{
	#region TextListFeatureSettingProvider

	[TypeGuid("{CA8B1080-5BD2-4cdd-9F5A-0D01F9861154}")]
	public class TextListFeatureSettingProvider : IFeatureSettingProvider
	{
		#region IFeatureSettingProvider Members

		static readonly Guid GUID_OBJECTTYPESGROUPPROVIDER = new Guid("{9F8DD862-5ACD-45e3-BC9E-44A56F3A2C2B}");

		public string Id
		{
			get { return "text-list"; }
		}
		
		public Guid GroupProvider
		{
			get { return GUID_OBJECTTYPESGROUPPROVIDER; }
		}
		
		public string Name
		{
			get { return Strings.TextListFeatureSettingProvider_Name; }
		}

		public string Description
		{
			get { return Strings.TextListFeatureSettingProvider_Description; }
		}

		public bool DefaultValue
		{
			get { return false; }
		}
		public FeatureSettingAccess Access
		{
			// Returns the FeatureSettingAccess value whose underlying number is 0.
			get { return 0; }
		}

		public bool HookBeforeSet(bool bValue)
		{
			return bValue;
		}

		public void HookAfterSet(bool bValue)
		{
		}

		public bool HookGet(bool bValue)
		{
			return bValue;
		}

		#endregion
	}

	#endregion
}
