/*
 * Offers the visual editor for any object whose type implements IVisualObject, ignoring the
 * embedded object types; names come from localized strings and both icons are the one embedded
 * .ico resource.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisualEditor
{
	/// <summary>
	/// Creates the visual editor for a visualization object.
	/// </summary>
	[TypeGuid("{5D2B7C61-0E8A-4F3B-A1C4-9B7E2D6F3A18}")]
	public class VisualEditorFactory : IModelessEditorViewFactory
	{
		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			return typeof(IVisualObject).IsAssignableFrom(objectType);
		}

		public IEditorView Create()
		{
			// Each call returns a new editor, so opened objects never share an editor instance.
			return new VisualEditor();
		}

		public string Name
		{
			get { return Strings.VisualEditorFactory_Name; }
		}

		public string Description
		{
			get { return Strings.VisualEditorFactory_Description; }
		}

		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.VisualEditor.Resources.VisualEditor.ico"); }
		}

		public Icon LargeIcon
		{
			get { return this.SmallIcon; }
		}
	}
}
