/*
 * Supplies the properties editor page for application objects. Create returns a new
 * DynamicMemorySettings whatever stub it is given, and AcceptsObjectType limits the page to
 * ApplicationObject and its subclasses. Name, Description and the icons are read from the engine's
 * resource manager, and the large icon reuses the small one.
 */
using System;
using System.Text;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;


namespace PELTELOR.ElreVia.ApplicationObject
{
	[TypeGuid("{355B3E47-BB74-47d3-9578-F33B890728DA}")]
	public class DynamicMemoryFactory : IPropertiesEditorViewFactory, IEditorViewFactory
	{
		
		#region IPropertiesEditorViewFactory Members

		public IPropertiesEditorView Create(IMetaObjectStub mos)
		{
			return new DynamicMemorySettings();
		}

		#endregion

		#region IEditorViewFactory Members

		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			// embeddedObjectTypes is not consulted; a null type returns false before
			// IsAssignableFrom is reached.
			return (objectType != null) && (typeof(ApplicationObject).IsAssignableFrom(objectType));
		}

		public Icon LargeIcon
		{
			get { return this.SmallIcon; }
		}

		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ApplicationBuildOptionsDescription");
			}
		}

		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ApplicationBuildOptions");
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.ApplicationObject.Resources.ApplicationSmall.ico");
			}
		}

		#endregion
	}
}
