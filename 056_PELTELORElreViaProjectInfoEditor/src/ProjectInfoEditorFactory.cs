using System;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.ProjectInfoEditor
{
	/// <summary>
	/// Creates the Project Information dialog for the project information object (its type GUID
	/// below), which ProjectInfoCommand opens as the object's default editor.
	/// </summary>
	[TypeGuid("{47C5B69B-721E-415B-8858-5B9AA16B7C8F}")]
	public class ProjectInfoEditorFactory : IModalEditorViewFactory
	{
		private static readonly Guid GUID_PROJECTINFOOBJECTTYPE = new Guid("{085AFE48-C5D8-4ea5-AB0D-B35701FA6009}");

		public IModalEditorView Create()
		{
			return new ProjectInfoEditor();
		}

		/// <summary>
		/// Only the project information object itself, without embedded objects.
		/// </summary>
		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			TypeGuidAttribute attr = objectType == null ? null : TypeGuidAttribute.FromType(objectType);
			return attr != null && attr.Guid == GUID_PROJECTINFOOBJECTTYPE
				&& (embeddedObjectTypes == null || embeddedObjectTypes.Length == 0);
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ProjectInfoCommand_Name"); }
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ProjectInfoCommand_Description"); }
		}

		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.ProjectInfoEditor.Resources.ProjectInfoSmall.ico"); }
		}

		public Icon LargeIcon
		{
			get { return SmallIcon; }
		}
	}
}
