using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.EditCommands
{
	/// <summary>
	/// Represents the command category for the clipboard commands
	/// </summary>
	[TypeGuidAttribute("{0E4FE93E-CEDA-46d8-ABE8-4CFA20D57EC5}")]
	public class EditClipboardCommandCategory : ICommandCategory
	{
		/// <summary>
		/// The Guid of this type.  Retrieved from the TypeGuidAttribute that was set on this type.
		/// </summary>
		public static Guid Guid
		{
			get
			{
				// Cut, copy, paste, delete and select all return this GUID, and AnyEnabled lists
				// the commands registered under it.
				return ((TypeGuidAttribute)typeof(EditClipboardCommandCategory).GetCustomAttributes(
													typeof(TypeGuidAttribute), false)[0]).Guid;
			}
		}

        #region ICommandCategory Members

        public string Description
		{
            // Text and description are looked up by resource name under the Strings type.
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditClipboardCategoryDescription"); }
		}

        public string Text
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditClipboardCategoryText"); }
		}

		#endregion
	}
}
