/*
 * Declares a boolean feature setting with a fixed string id, off by default and publicly
 * accessible. It joins the visualization-styles feature group through that group's type GUID, and
 * its hooks pass values through without changing them.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.VisualStyles
{
	[TypeGuid("{76C4DEA9-99B7-4228-8EBD-EE2C077E2E0D}")]
	public class EnableRepositoryDialogFeatureSettingsProvider : IFeatureSettingProvider
	{
		#region IFeatureSettingProvider Members

		public string Id
		{
			get { return "enable-repository-dialog"; }
		}

		public Guid GroupProvider
		{
			// Taken from the TypeGuid attribute on FeatureGroupProvider by reflection, so this
			// setting stays linked to the group even if that GUID is changed.
			get { return FeatureGroupProvider.TypeGuid; }
		}

		public string Name
		{
			get { return Resources.Strings.EnableRepositoryDialogFeatureSettingsProvider_Name; }
		}

		public string Description
		{
			get { return Resources.Strings.EnableRepositoryDialogFeatureSettingsProvider_Description; }
		}

		public bool DefaultValue
		{
			get { return false; }
		}

		public FeatureSettingAccess Access
		{
			get { return FeatureSettingAccess.Public; }
		}

		/// <summary>
		/// Returns the value as given, HookGet does the same and HookAfterSet does nothing, so
		/// reading or changing this setting has no side effects here.
		/// </summary>
		public bool HookBeforeSet(bool bValue)
		{
			return bValue;
		}

		public void HookAfterSet(bool bValue)
		{
			// nothing todo
		}

		public bool HookGet(bool bValue)
		{
			return bValue;
		}

		#endregion
	}
}
