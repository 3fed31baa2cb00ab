using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Engine;

namespace PELTELOR.ElreVia.UserManagementUI
{
	/// <summary>
	/// The command category of the user management commands.
	/// </summary>
	[TypeGuidAttribute("{EC6D0A8D-67EC-4fe5-BF8A-2E1D83BE1847}")]
	public class UserManagementCommandCategory : ICommandCategory
	{
		/// <summary>
		/// See ICommandCategory.Description.
		/// </summary>
		public String Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "UserManagementCommandCategoryDescription");
			}
		}


		/// <summary>
		/// See ICommandCategory.Text.
		/// </summary>
		public String Text
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "UserManagementCommandCategoryName");
			}
		}


		/// <summary>
		/// Gets the type unique identifier of this category.
		/// </summary>
		public static Guid TypeGuid
		{
			get
			{
				// Read from this class's own TypeGuidAttribute, so every command's Category
				// follows the attribute. Index [0] requires the attribute to stay on the class.
				return ((TypeGuidAttribute) typeof(UserManagementCommandCategory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
			}
		}
	}
}
