/*
 * Registers the application-info panel as a properties editor for objects whose type implements
 * IApplicationObject. Create returns a new ApplicationInfoPropertiesControl for each request
 * without using the stub. Name, description and icon are loaded from the engine's resource
 * manager, and the large icon reuses the small one.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.ApplicationObject
{
	[TypeGuid("{E28DCB8D-767F-4192-85CA-3C6BE2251051}")]

	public class ApplicationInfoPropertiesEditorFactory : IPropertiesEditorViewFactory {
		#region IPropertiesEditorViewFactory Members

		public IPropertiesEditorView Create(IMetaObjectStub mos) {
			return new ApplicationInfoPropertiesControl();
		}

		public string Name {
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ApplicationInfoPropertiesName"); }
		}

		public string Description {
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ApplicationInfoPropertiesDescription"); }
		}

		public Icon SmallIcon {
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.ApplicationObject.Resources.ApplicationSmall.ico"); }
		}

		public Icon LargeIcon {
			get { return SmallIcon; }
		}
		
		/// <summary>
		/// A null object type is rejected before the interface check; embedded object types do not
		/// affect the result.
		/// </summary>
		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes) {
			return objectType != null && typeof(IApplicationObject).IsAssignableFrom(objectType);
		}
		
		
		#endregion
	}
}
