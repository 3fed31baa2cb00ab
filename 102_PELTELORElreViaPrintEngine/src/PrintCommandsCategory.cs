/*
 * Defines the command category that the print commands report as their Category, with localized
 * text and description.
 */
using System;
using System.Drawing; // Icon

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.PrintEngine
{
	[TypeGuid("{21ED0FEE-175D-48ac-AFB4-18A6B1FD884F}")]
	public class PrintCommandsCategory : ICommandCategory
	{
		#region Implementation of ICommandCategory
		public string Description
		{
			get
			{
				
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PrintCommandsCategoryDescription");
			}
		}

		public string Text
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PrintCommandsCategoryText");
			}
		}
		#endregion

		public static Guid TypeGuid
		{
			// Reads the GUID from the class's own TypeGuid attribute by reflection on each call;
			// index 0 relies on that attribute being present.
			get { return ((TypeGuidAttribute)typeof(PrintCommandsCategory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid; }
		}
	}
}
