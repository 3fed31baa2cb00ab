/*
 * Keeps the POU and device navigators around the "Online" perspective. On initialization it
 * reopens each of those two factories' views found among the recent view infos. OpenViews
 * contributes nothing. ShouldRemainOpen keeps a view only when the frame can report its info and
 * that info names one of the two factories.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DefaultNavigators
{
	/// <summary>
	/// This view initializer implementation opens the Online Perspective with an opened pou and device navigator.
	/// </summary>
	/// <since>2.2.0.0</since>
	[TypeGuid("{C6ECD42D-AD40-4C5C-933E-6B04C78560A6}")]
	public class NavigatorViewPerspectiveInitializer : IPerspectiveInitializer
	{
		/// <summary>
		/// Both constants must match the TypeGuid attributes of POUsNavigatorFactory and
		/// DeviceNavigatorFactory.
		/// </summary>
		private static readonly Guid GUID_POUSNAVIGATORFACTORY = new Guid("{21AF5390-2942-461a-BF89-951AAF6999F1}");
		private static readonly Guid GUID_DEVICENAVIGATORFACTORY = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");


		#region IPerspectiveInitializer Members

		public void InitializePerspective(IPerspective perspective, IViewInfo[] recentViewInfos)
		{
			// The perspective name is compared exactly and case-sensitively. When it matches,
			// recentViewInfos must not be null, or the foreach throws NullReferenceException.
			if (perspective != null && perspective.Name == "Online") {
				foreach (IViewInfo viewInfo in recentViewInfos) {
					if (viewInfo.FactoryGuid == GUID_POUSNAVIGATORFACTORY) {
						SystemInstances.Engine.Frame.OpenView(GUID_POUSNAVIGATORFACTORY, null);
					} else if (viewInfo.FactoryGuid == GUID_DEVICENAVIGATORFACTORY) {
						SystemInstances.Engine.Frame.OpenView(GUID_DEVICENAVIGATORFACTORY, null);
					}
				}
			}
		}

		/// <summary>
		/// An empty iterator: this initializer requests no views of its own.
		/// </summary>
		public IEnumerable<IView> OpenViews(IPerspective perspective)
		{
			yield break;
		}

		public bool ShouldRemainOpen(IPerspective perspective, IView view)
		{
			// If the frame is not an IFrame5, or it has no info for the view, the method returns
			// false.
			IFrame5 frame5 = SystemInstances.Engine.Frame as IFrame5;
			IViewInfo info = (frame5 != null) ? frame5.GetViewInfo(view) : null;
			return info != null && (info.FactoryGuid == GUID_POUSNAVIGATORFACTORY ||
				info.FactoryGuid == GUID_DEVICENAVIGATORFACTORY);
		}

		#endregion
	}
}
