/*
 * Command category for object commands. Its Guid is read by reflection from the TypeGuid attribute
 * on the class, and its text and description come from localized resources.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.ObjectCommands
{
	[TypeGuid("{02ABB186-7154-49dd-9B61-6357AC0D60EE}")]
	public class ObjectCommandCategory : ICommandCategory
	{
		#region ICommandCategory Members

		public static Guid Guid
		{
			get
			{
				// The attribute is looked up on each call without inheritance, so the result is
				// the GUID declared on this class.
				object[] attrs = typeof(ObjectCommandCategory).GetCustomAttributes(
					typeof(TypeGuidAttribute), false);
				return ((TypeGuidAttribute)attrs[0]).Guid;
			}
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(
				typeof(Strings), "ObjectCategoryDescription"); }
		}

		public string Text
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(
				typeof(Strings), "ObjectCategoryText"); }
		}

		#endregion
	}
}
