/*
 * A read-only leaf node for one command in the commands view, supplying an icon and a display
 * name. The name is resolved through ICommandManager5, then ICommandManager3, and otherwise comes
 * from the command object; the icon comes through ICommandManager3 or otherwise from the command.
 * GetValue builds fresh cell data, including a new bitmap, on every call.
 */
namespace PELTELOR.ElreVia.PackageManagement
{
	using System;
	using System.Drawing;

	using PELTELOR.ElreVia.Controls.Controls;

	using PELTELOR.ElreVia.Core.Commands;
	using PELTELOR.ElreVia.Core.Components;

	using PELTELOR.ElreVia.Core;


	internal class CommandPanelCommandTreeTableNode : ITreeTableNode
	{
		private Guid _commandGuid;
		private ICommand _command;

		internal CommandPanelCommandTreeTableNode(Guid commandGuid, ICommand command)
		{
			// Null is rejected because the fallbacks for both the name and the icon read from the
			// command.
			if (command == null)
				throw new ArgumentNullException("command");

			_commandGuid = commandGuid;
			_command = command;
		}

		internal string GetText()
		{
			string commandText;

			// Checks in this order: the context-less name from ICommandManager5, then
			// ICommandManager3's name by GUID, then the command's own Name.
			if (SystemInstances.Engine.CommandManager is ICommandManager5)
				commandText = ((ICommandManager5)SystemInstances.Engine.CommandManager).GetCommandContextlessName(_commandGuid);
			else
			{
				if (SystemInstances.Engine.CommandManager is ICommandManager3)
					commandText = ((ICommandManager3)SystemInstances.Engine.CommandManager).GetCommandName(_commandGuid);
				else
					commandText = _command.Name;
			}

			// Every '&' is stripped from the chosen name, so "&Open" becomes "Open". A null name
			// from any of the sources throws here.
			return commandText.Replace("&", "");
		}

		internal Image GetImage()
		{
			System.Drawing.Icon smallIcon;
			// When the manager implements ICommandManager3 the icon is fetched by GUID; otherwise
			// the command's SmallIcon is used.
			if (SystemInstances.Engine.CommandManager is ICommandManager3)
				smallIcon = ((ICommandManager3)SystemInstances.Engine.CommandManager).GetCommandSmallIcon(_commandGuid);
			else
			{
				smallIcon = _command.SmallIcon;
			}

			// A missing icon is replaced with the NoIcon.ico resource from this assembly, so rows
			// without an icon still get a placeholder image.
			if (smallIcon == null)
				smallIcon = SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.PackageManagement.Resources.NoIcon.ico");

			// Bitmap.FromHicon creates a new Image from the icon handle on each call.
			return System.Drawing.Bitmap.FromHicon(smallIcon.Handle);
		}

		internal Guid CommandGuid
		{
			get
			{
				return _commandGuid;
			}
		}
		#region ITreeTableNode

		public int ChildCount
		{
			get
			{
				return 0;
			}
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public object GetValue(int nColumnIndex)
		{
			// Calls GetImage and GetText each time the cell value is requested, so the row shows
			// whatever the command manager currently returns.
			return new IconLabelTreeTableViewCellData(this.GetImage(), this.GetText());
		}

		public bool HasChildren
		{
			get
			{
				return false;
			}
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get
			{
				return null;
			}
		}

		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("This node is read-only.");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new ArgumentOutOfRangeException("nIndex1");
		}
		#endregion
	}
}
