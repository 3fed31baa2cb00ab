using System;
using PELTELOR.ElreVia.Core;
using System.Text;
using System.ComponentModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;

namespace PELTELOR.ElreVia.FindReplace
{
	/// <summary>
	/// The class implementing the FindReplaceCommandCategory.
	/// </summary>
	[TypeGuid("{D805D57C-8B85-4d83-9437-BCC81C4DFCA3}")]
	public class FindReplaceCommandCategory : ICommandCategory
	{
		#region ICommandCategory Members

		/// <summary>
		/// Returns the description to the command.
		/// </summary>
		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"FindReplaceCommandCategory_Description"); }
		}

		/// <summary>
		/// Returns the Text to the command.
		/// </summary>
		public string Text
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"FindReplaceCommandCategory_Name"); }
		}

		#endregion

		#region Property TypeGuid

		/// <summary>
		/// Returns the TypeGuid of the class.
		/// </summary>
		public static Guid TypeGuid
		{
			get
			{
				// The Guid is read through reflection on every call. All find and replace commands
				// report this value as their category.
				object[] attributes = typeof(FindReplaceCommandCategory).GetCustomAttributes(typeof(TypeGuidAttribute), false);
				// Relies on the TypeGuid attribute on this class; without it, indexing the empty
				// array throws.
				return ((TypeGuidAttribute)attributes[0]).Guid;
			}
		}

		#endregion
	}
}
