/*
 * Provides the properties editor view for text list objects. AcceptsObjectType admits any type
 * assignable to ITextListObject, and Create then returns a new TextListPropertiesControl. That
 * control has no editor until Initialize(IEditor) is called on it.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.TextList
{
	#region class TextListPropertiesEditorViewFactory
	/// <summary>
	/// Textlisten-Attributfabrik.
	/// </summary>
	[TypeGuid("{18C375A3-D90F-4945-8817-4E0BDE03FE81}")]
	public class TextListPropertiesEditorViewFactory : IPropertiesEditorViewFactory
	{
		#region IPropertiesEditorViewFactory Members
		/// <summary>
		/// The stub is ignored, and every call builds a separate control instance.
		/// </summary>
		public IPropertiesEditorView Create(IMetaObjectStub mos)
		{
			return new TextListPropertiesControl();
		}
		#endregion

		#region IEditorViewFactory Members
		public string Name { get { return Strings.TextListPropertyControlFactory_Name; } }
		public string Description { get { return Strings.TextListPropertyControlFactory_Description; } }
		public Icon SmallIcon { get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.TextList.Resources.TextListSmall.ico"); } }
		public Icon LargeIcon
		{ get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.TextList.Resources.TextListLarge.ico"); } }
		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			// A null type yields false instead of an exception. The embedded object types play no
			// part in the decision.
			return (objectType != null) ? typeof(ITextListObject).IsAssignableFrom(objectType) : false;
		}
		#endregion
	}
	#endregion
}
