/*
 * Describes the text-list command category: its GUID is read back from the class's own TypeGuid
 * attribute, and its display text and description are looked up by key in the Strings resources.
 */
using System;
using System.Resources;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.TextList
{
	#region TextListCommandCategory

	[TypeGuid("{C9D546B1-4E1F-47ac-91A8-DA252AE3927A}")]
	public class TextListCommandCategory : ICommandCategory
	{
		private ResourceManager _resourceMgr = new ResourceManager(typeof(Strings));

		#region Command Handling

		/// <summary>
		/// The GUID identifying this category.
		/// </summary>
		public static Guid Guid
		{
			get
			{
				// Reads the attribute again on every access; indexing [0] relies on the TypeGuid
				// attribute being present on this class.
				return ((TypeGuidAttribute)typeof(TextListCommandCategory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
			}
		}

		/// <summary>
		/// see <see cref="ICommandCategory.Description"/>
		/// </summary>
		public string Description
		{
			get { return _resourceMgr.GetString("TextListCommandCategory_Description"); }
		}

		/// <summary>
		/// see <see cref="ICommandCategory.Text"/>
		/// </summary>
		public string Text
		{
			get { return _resourceMgr.GetString("TextListCommandCategory_Name"); }
		}

		#endregion
	}

	#endregion
}
