/*
 * Opens no views when a perspective is initialized, and reports a view as one that should remain
 * open only when it is a MessageView.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.MessageView
{
	[TypeGuid("{BF56B8CC-6394-4C4A-840F-83D8FC9011F1}")]
	public class MessageViewPerspectiveInitializer : IPerspectiveInitializer
	{
		#region IPerspectiveInitializer Members

		public IEnumerable<IView> OpenViews(IPerspective perspective)
		{
			yield break;
		}

		public bool ShouldRemainOpen(IPerspective perspective, IView view)
		{
			return (view as MessageView) != null;
		}

		#endregion
	}
}
