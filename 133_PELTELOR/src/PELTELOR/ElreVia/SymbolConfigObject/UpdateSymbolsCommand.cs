/*
 * Describes a command for the standard command UI: a fixed category, a localized name and
 * description, no icon, and it is always enabled and visible. Its batch members do no work.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
	[AssociatedOnlineHelpTopic("core.symbolconfigobject.symbolconfiguration.chm::/core_symbolconfigobject_symbolconfiguration_home.htm")]
	[TypeGuid("{E3E55EEB-4706-4834-A075-4BC2188C7313}")]
	public class UpdateSymbolsCommand : IStandardCommand
	{
		#region IStandardCommand Members

		public void AddedToUI()
		{
		}

		public void RemovedFromUI()
		{
		}

		/// <summary>
		/// Fixed category Guid that Category returns unchanged.
		/// </summary>
		private static readonly Guid ONLINE_COMMAND_CATEGORY_GUID = new Guid("{8DDBE3C7-2966-4ba9-A27B-7DB46265241D}");

		public Guid Category
		{
			get { return ONLINE_COMMAND_CATEGORY_GUID; }
		}

		public string Name
		{
			get { return Strings.GetString("SymbolConfig.Command.Update.Name"); }
		}

		public string Description
		{
			get { return Strings.GetString("SymbolConfig.Command.Update.Description"); }
		}

		public string ToolTipText
		{
			// The tooltip reuses the localized name.
			get { return this.Name; }
		}

		public System.Drawing.Icon SmallIcon
		{
			get { return null; }
		}

		public System.Drawing.Icon LargeIcon
		{
			// The large icon follows SmallIcon, so both are null.
			get { return this.SmallIcon; }
		}

		public bool Enabled
		{
			get { return true; }
		}

		public bool IsVisible(bool bContextMenu)
		{
			return true;
		}

		public string[] BatchCommand
		{
			// There is no batch command; ExecuteBatch does nothing and CreateBatchArguments
			// returns an empty array.
			get { return null; }
		}

		public void ExecuteBatch(string[] arguments)
		{
		}

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		#endregion
	}
}
