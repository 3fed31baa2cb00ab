/*
 * Names the "SFC" command menu from string resources and exposes its Guid, read from the TypeGuid
 * attribute on this class.
 */
using System;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// The "SFC" menu that holds the SFC editor's commands.
	/// </summary>
	[TypeGuid("{A70B959C-1FBB-4A52-BF48-6ECF25248FA8}")]
	public class SFCCommandCategory : ICommandCategory
	{
		public static Guid TypeGuid
		{
			get
			{
				object[] attrs = typeof(SFCCommandCategory).GetCustomAttributes(typeof(TypeGuidAttribute), false);
				// The attribute is declared on this class, so index 0 exists.
				return ((TypeGuidAttribute)attrs[0]).Guid;
			}
		}

		public string Description
		{
			get { return Strings.GetString("SFCCommandCategory_Description"); }
		}

		public string Text
		{
			get { return Strings.GetString("SFCCommandCategory_Text"); }
		}
	}
}
