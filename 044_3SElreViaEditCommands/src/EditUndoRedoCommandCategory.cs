using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.EditCommands
{
	/// <summary>
	/// Represents the command category for the Undo and Redo commands.
	/// </summary>
	[TypeGuidAttribute("{5B8B9130-D935-4c5b-A7B8-C2C0A10FFD52}")]
	public class EditUndoRedoCommandCategory : ICommandCategory
	{
		/// <summary>
		/// The Guid of this type.  Retrieved from the TypeGuidAttribute that was set on this type.
		/// </summary>
		public static Guid Guid
		{
			get
			{
				// Undo and redo return this value from Category, so changing the attribute moves
				// both commands.
				return ((TypeGuidAttribute)typeof(EditUndoRedoCommandCategory).GetCustomAttributes(
													typeof(TypeGuidAttribute), false)[0]).Guid;
			}
		}

        #region ICommandCategory Members

        public string Description
		{
			// Text and description are looked up by resource name under the Strings type.
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditUndoRedoCategoryDescription"); }
		}

        public string Text
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditUndoRedoCategoryText"); }
		}

		#endregion
	}
}
