/*
 * Registers structured text implementation objects with the host by supplying a localized name, an
 * icon and new empty STImplementationObject instances. Description repeats Name, and LargeIcon
 * repeats SmallIcon.
 */
using System;
using System.Text;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.STObject
{
	[TypeGuid("{CC393387-A21C-4f68-A3E3-84C36951965D}")]
	public class STImplementationObjectFactory : IImplementationObjectFactory
	{
		#region IImplementationObjectFactory Members

		public static Guid Guid
		{
			// Reads the class's own TypeGuid attribute by reflection, so the returned Guid always
			// matches the attribute value.
			get { return ((TypeGuidAttribute)(typeof(STImplementationObjectFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0])).Guid; }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FactoryName"); }
		}

		public string Description
		{
			get { return Name;	}
		}

		public System.Drawing.Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.STObject.Resources.STSmall.ico"); }
		}

		public System.Drawing.Icon LargeIcon
		{
			get { return SmallIcon; }
		}

		public IImplementationObject Create()
		{
			return new STImplementationObject();
		}

		#endregion
	}
}
