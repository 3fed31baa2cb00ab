/*
 * Groups the device communication commands, each of which returns COMMUNICATION_CATEGORY as its
 * Category. Description and Text show the same localized name.
 */
using System;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceEditor;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	[TypeGuidAttribute("{35B7BDBB-0CDE-4d4a-A81B-09A7CB73D0A7}")]
	public class DeviceCommunicationCommandCategory : ICommandCategory
	{
		public DeviceCommunicationCommandCategory()
		{
		}
		internal static readonly Guid COMMUNICATION_CATEGORY = new Guid("{35B7BDBB-0CDE-4d4a-A81B-09A7CB73D0A7}");

		public string Description
		{
			get
			{
				return Strings.Command_Category_Name;
			}
		}
		
		public string Text
		{
			get
			{			
				return Strings.Command_Category_Name;
			}
		}
		
		/// <summary>
		/// Reads the Guid from the class's own TypeGuidAttribute by reflection on every access.
		/// obs[0] exists only while that attribute stays on the class.
		/// </summary>
		public static Guid Guid
		{
			get
			{
				object[] obs = typeof(DeviceCommunicationCommandCategory).GetCustomAttributes(typeof(TypeGuidAttribute),false);
				return ((TypeGuidAttribute)obs[0]).Guid;
			}
		}
	}
}
