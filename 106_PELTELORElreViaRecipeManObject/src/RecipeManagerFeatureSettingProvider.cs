/*
 * Registers a feature setting with the id "recipe-manager" under a fixed group provider GUID. The
 * setting is off by default, has access FeatureSettingAccess.None, and its hooks pass values
 * through unchanged.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.RecipeManObject
{
		#region RecipeManagerFeatureSettingProvider
		[TypeGuid("{E0FEE4CF-613F-4982-B578-B9ED6298A010}")]
		public class RecipeManagerFeatureSettingProvider : IFeatureSettingProvider
		{
				/// <summary>
				/// The group provider GUID under which this setting is listed, returned by
				/// GroupProvider.
				/// </summary>
				private static readonly Guid GUID_OBJECTTYPESGROUPPROVIDER = new Guid("{9F8DD862-5ACD-45e3-BC9E-44A56F3A2C2B}");

				#region IFeatureSettingProvider Members

				public string Id
				{
						get { return "recipe-manager"; }
				}

				public Guid GroupProvider
				{
						get { return GUID_OBJECTTYPESGROUPPROVIDER; }
				}

				public String Name
				{
						get { return Strings.RecipeManagerFeatureSettingProvider_Name; }
				}

				public String Description
				{
						get { return Strings.RecipeManagerFeatureSettingProvider_Description; }
				}

				public bool DefaultValue
				{
						get { return false; }
				}

				public FeatureSettingAccess Access
				{
						get { return FeatureSettingAccess.None; }
				}

				/// <summary>
				/// HookBeforeSet and HookGet return their input untouched, and HookAfterSet does
				/// nothing, so the stored value is used exactly as set.
				/// </summary>
				public bool HookBeforeSet(bool bValue)
				{
						return bValue;
				}

				public void HookAfterSet(bool bValue)
				{ }

				public bool HookGet(bool bValue)
				{
						return bValue;
				}

				#endregion
		}
		#endregion
}
