/*
 * Configures the POU navigator exactly like the device one, except for the POUs resource names,
 * Filter.POUs and its own GUID, which is used for persistence, structured view and type GUID. It
 * adds no event subscriptions beyond those of the base class.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.DefaultNavigators
{
	/// <summary>
	/// Factory class for POU navigator.
	/// </summary>
	/// <since>2.2.0.0</since>
	[TypeGuid("{21AF5390-2942-461a-BF89-951AAF6999F1}")]
	public class POUsNavigatorFactory : AbstractNavigatorFactory
	{
		public POUsNavigatorFactory()
			: base("POUs_Name", "POUs_Description", "PELTELOR.ElreVia.DefaultNavigators.Resources.POUsSmall.ico",
				"PELTELOR.ElreVia.DefaultNavigators.Resources.POUsLarge.ico", DockingPosition.Left,
				(new Guid("{21AF5390-2942-461a-BF89-951AAF6999F1}")), false,
				Filter.POUs, (new Guid("{21AF5390-2942-461a-BF89-951AAF6999F1}")))
		{
		}
	}
}
