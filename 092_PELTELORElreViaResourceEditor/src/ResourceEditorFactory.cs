/*
 * Supplies three modal editor factories, chosen by object type. Plain resource objects get a
 * ResourceEditorForm initialized with true, and resource clone objects get one initialized with
 * false. Application clone objects are accepted, but Create returns no view. Each factory accepts
 * only when no embedded object types are given, and loads its icons and localized texts through
 * the engine resource manager, keyed on its own type for icons and on the Strings type for texts.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.ResourceObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ApplicationObject;

namespace PELTELOR.ElreVia.ResourceEditor
{
	[TypeGuid("{B4FAFB9C-7E16-479b-9FD0-559EB1A482BD}")]
	public class ResourceEditorFactory : IModalEditorViewFactory
	{		
		public bool AcceptsObjectType(Type objectItfType, Type[] embeddedObjectItfTypes)
		{
			// Clone objects are excluded, so a type implementing both IResourceObject and
			// IResourceCloneObject goes to ResourceCloneEditorFactory. Embedded types that are
			// null or an empty array pass, while a single entry causes rejection.
			return typeof(IResourceObject).IsAssignableFrom(objectItfType) && 
				!typeof(IResourceCloneObject).IsAssignableFrom(objectItfType) &&
				(embeddedObjectItfTypes == null || embeddedObjectItfTypes.Length == 0);
		}

		public Icon LargeIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(
					  GetType(), "PELTELOR.ElreVia.ResourceEditor.Resources.ResourcesLarge.ico"); }
		}

		public string Description
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ResourceEditorFactory_Description");
			}
		}

		public string Name
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ResourceEditorFactory_Name");
			}
		}

		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(
					  GetType(), "PELTELOR.ElreVia.ResourceEditor.Resources.ResourcesSmall.ico"); }
		}

		public IModalEditorView Create()
		{
			ResourceEditorForm form = new ResourceEditorForm();

			// Passing true here versus false in ResourceCloneEditorFactory is the only difference
			// between the two created forms.
			form.Initialize(true);
			
			// The as cast yields null if the form does not implement IModalEditorView.
			return form as IModalEditorView;
		}
	}

	[TypeGuid("{F2AD4516-EE14-4b95-A51C-C3037BD993A1}")]
	public class ResourceCloneEditorFactory : IModalEditorViewFactory
	{
		#region IModalEditorViewFactory Members

		public IModalEditorView Create()
		{	
			ResourceEditorForm form = new ResourceEditorForm();

			form.Initialize(false);
			
			return form as IModalEditorView;
		}

		#endregion

		#region IEditorViewFactory Members

		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			return typeof(IResourceCloneObject).IsAssignableFrom(objectType) &&
				(embeddedObjectTypes == null || embeddedObjectTypes.Length == 0);		
		}

		public Icon LargeIcon
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(
					GetType(), "PELTELOR.ElreVia.ResourceEditor.Resources.ResourceCloneLarge.ico");
			}
		}

		public string Description
		{
			get 
			{
				// Shares the Name and Description resource keys with ResourceEditorFactory, so
				// both show the same texts; only the icons differ.
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ResourceEditorFactory_Description");
			}
		}

		public string Name
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ResourceEditorFactory_Name");
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(
					GetType(), "PELTELOR.ElreVia.ResourceEditor.Resources.ResourceCloneSmall.ico");
			}
		}

		#endregion
	}

	[TypeGuid("{BA404EF6-64DE-4fd6-BA22-2ABF2E9487F3}")]
	public class ApplicationCloneEditorFactory : IModalEditorViewFactory
	{
		#region IModalEditorViewFactory Members

		public IModalEditorView Create()
		{	
			// No view is created for application clone objects, even though AcceptsObjectType
			// admits them.
			return null;
		}

		#endregion

		#region IEditorViewFactory Members

		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			// Checks only for IApplicationCloneObject, plus the same empty-embedded-types rule.
			return typeof(IApplicationCloneObject).IsAssignableFrom(objectType) &&
				(embeddedObjectTypes == null || embeddedObjectTypes.Length == 0);		
		}

		public Icon LargeIcon
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(
					GetType(), "PELTELOR.ElreVia.ResourceEditor.Resources.ApplicationCloneLarge.ico");
			}
		}

		public string Description
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ApplicationCloneEditorFactory_Description");
			}
		}

		public string Name
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ApplicationCloneEditorFactory_Name");
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(
					GetType(), "PELTELOR.ElreVia.ResourceEditor.Resources.ApplicationCloneSmall.ico");
			}
		}

		#endregion
	}
}
