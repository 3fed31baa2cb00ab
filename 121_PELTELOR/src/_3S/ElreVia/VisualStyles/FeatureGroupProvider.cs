/*
 * Declares the feature group for visualization styles, with a fixed string id and localized name
 * and description. Its TypeGuid property exposes the GUID from the class's own attribute, so
 * feature settings can name this group as their GroupProvider.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;


namespace PELTELOR.ElreVia.VisualStyles
{
	[TypeGuid("{1358BD3D-D861-4481-A136-227D6631800E}")]
	public class FeatureGroupProvider : IFeatureGroupProvider
	{
		#region IFeatureGroupProvider members

		public string Id
		{
			get { return "visualization-styles"; }
		}

		public string Name
		{
			get { return Resources.Strings.FeatureGroupProvider_Name; }
		}

		public string Description
		{
			get { return Resources.Strings.FeatureGroupProvider_Description; }
		}

		#endregion

		#region Internal members

		internal static Guid TypeGuid
		{
			get
			{
				// The false argument skips inherited attributes, so only the attribute on this
				// class counts. The index [0] throws if that attribute is removed.
				return ((TypeGuidAttribute)(typeof(FeatureGroupProvider).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0])).Guid;
			}
		}

		#endregion
	}
}
