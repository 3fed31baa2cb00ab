using System;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualEditor
{
	/// <summary>
	/// The category of the visual editor's commands (select, align, background, trace replacement).
	/// </summary>
	[TypeGuid("{8C8FE9D4-7E4B-4A6A-9C2F-6D3A0E5B1F42}")]
	public class VisualEditorCommandCategory : ICommandCategory
	{
		/// <summary>The GUID of the category, read from its TypeGuid attribute.</summary>
		public static Guid Guid
		{
			get { return TypeGuidAttribute.FromType(typeof(VisualEditorCommandCategory)).Guid; }
		}

		public string Text
		{
			get { return Strings.VisualEditorCommandCategory_Text; }
		}

		public string Description
		{
			get { return Strings.VisualEditorCommandCategory_Description; }
		}
	}
}
