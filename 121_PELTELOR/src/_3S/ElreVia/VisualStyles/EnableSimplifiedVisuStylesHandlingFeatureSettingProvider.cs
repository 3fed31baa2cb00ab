/*
 * Declares a boolean feature setting with a fixed string id, on by default and publicly
 * accessible. It joins the visualization-styles feature group through that group's type GUID, and
 * its hooks leave values untouched.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.VisualStyles
{
	[TypeGuid("{3942B825-3D04-41b8-8A79-B4A51188D0EB}")]
	public class EnableSimplifiedVisuStylesHandlingFeatureSettingProvider : IFeatureSettingProvider
	{

		#region IFeatureSettingProvider Members

		public string Id
		{
			get { return "enable-simplified-visualization-styles-handling"; }
		}

		public Guid GroupProvider
		{
			// Read from FeatureGroupProvider's TypeGuid attribute by reflection, which keeps this
			// setting grouped with the enable-repository-dialog setting.
			get { return FeatureGroupProvider.TypeGuid; }
		}

		public string Name
		{
			get { return Resources.Strings.EnableSimplifiedVisuStylesHandlingFeatureSettingProvider_Name; }
		}

		public string Description
		{
			get { return Resources.Strings.EnableSimplifiedVisuStylesHandlingFeatureSettingProvider_Description; }
		}

		public bool DefaultValue
		{
			// Unlike the repository dialog setting, this one starts enabled.
			get { return true; }
		}

		public FeatureSettingAccess Access
		{
			get { return FeatureSettingAccess.Public; }
		}

		/// <summary>
		/// The value is passed back unchanged; with HookGet also passing through and HookAfterSet
		/// empty, no extra action follows a change.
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
