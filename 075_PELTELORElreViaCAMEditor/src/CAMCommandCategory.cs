using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.CAMEditor
{
	#region CAMCommandCategory
	/// <summary>
	/// The CAMCommandCategory offers some commands for import or export CAM-Data.
	/// </summary>
	[TypeGuid("{D5742EFC-F5E7-4afa-80AA-70F0D0946949}")]
	public class CAMCommandCategory : ICommandCategory
	{
		#region ICommandCategory Members

		/// <summary>
		/// Get the GUID of the category.
		/// </summary>
		/// <value>GUID</value>
		public static Guid Guid
		{
			get
			{
				// The GUID is read from this class's own TypeGuid attribute, so the category's
				// identity and the commands' Category value share one source. Index 0 throws if
				// the attribute is removed.
				return ((TypeGuidAttribute)typeof(CAMCommandCategory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
			}
		}

		/// <summary>
		/// Gibt eine Beschreibung der Kategorie zurück.
		/// </summary>
		public string Description
		{
			// Both texts are looked up in the resources on every access.
			get{return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"CamCategoryDescription");}
		}

		/// <summary>
		/// Gibt den Namen der Kategorie zurück.
		/// </summary>
		public string Text
		{
			get{return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"CamCategoryText");}
		}

		#endregion
	}
	#endregion
}
