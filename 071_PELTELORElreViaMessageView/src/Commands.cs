using System;
using System.Text;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.MessageView
{
	/// <summary>
	/// Command to display the message view.
	/// </summary>
	[TypeGuid("{AC4E98FE-8FF9-4055-8002-93A451800bac}")]
	[AssociatedOnlineHelpTopic("core.MessageView.View.chm::/Messages.htm")]
	public class ViewMessagesCommand : IStandardCommand
	{
		#region ICommand Members

		/// <summary>
		/// Creates the batch arguments for this command.
		/// </summary>
		/// <returns>The batch arguments.</returns>
		public string[] CreateBatchArguments() { return new string[0]; }

		#endregion

		#region IStandardCommand Members

		/// <summary>
		/// Gets the ToolTip text for this command.
		/// </summary>
		public string ToolTipText
		{
			// The tooltip repeats the localized caption, so it changes whenever the
			// MessageView_Caption resource string changes.
			get { return this.Name; }
		}

		/// <summary>
		/// Determines whether this command is visible.
		/// </summary>
		/// <param name="bContextMenu"><see langword="true"/> to determine if this command should be visible in a context menu;
		///                              <see langword="false"/> to determine if this command should be visible in a menu, toolbar,
		///                              keyboard binding or batch.</param>
		/// <returns><see langword="true"/> if the command should be visible; <see langword="false"/> otherwise.</returns>
		public bool IsVisible(bool bContextMenu)
		{
			// Shown in menus, toolbars, keyboard bindings and batch, but never in a context menu.
			return !bContextMenu;
		}

		/// <summary>
		/// Determines whether this command is enabled.
		/// </summary>
		/// <value><see langword="true"/> if this command is enabled; <see langword="false"/> otherwise.</value>
		public bool Enabled
		{
			// Always enabled, because opening the view needs no message view to be open already.
			get { return true; }
		}

		/// <summary>
		/// Executes this command.
		/// </summary>
		/// <param name="arguments">The batch arguments.</param>
		public void ExecuteBatch(string[] arguments)
		{
			// The null check comes first so the length test below never dereferences null.
			if (arguments == null)
				throw new ArgumentNullException("arguments");

			// The command takes no arguments, and any argument is rejected rather than ignored.
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);

			// Without a frame there is no user interface to show a view in, so the command is
			// interactive-only and fails in batch.
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(this.BatchCommand);

			// OpenView may return null, and the view is activated only when one was obtained.
			IView view = SystemInstances.Engine.Frame.OpenView(MessageViewFactory.TypeGuid, null);
			if (view != null)
				SystemInstances.Engine.Frame.ActiveView = view;
		}

		/// <summary>
		/// Notifies that the command was added to a UI collection.
		/// </summary>
		public void AddedToUI()
		{
		}

		/// <summary>
		/// Notifies that the command was removed from a UI collection.
		/// </summary>
		public void RemovedFromUI()
		{
		}

		#endregion

		#region ICommand Members

		/// <summary>
		/// Gets the category of this command.
		/// </summary>
		/// <value>The category of this command.</value>
		public Guid Category
		{
			// This command is filed under the general view command category, not under
			// MessageViewCommandCategory like the navigation commands below.
			get { return GUID_VIEWCOMMANDCATEGORY; }
		}

		/// <summary>
		/// Gets the large icon of this command.
		/// </summary>
		/// <value>The large icon of this command or <see langword="null"/> if this command has no large icon.</value>
		public Icon LargeIcon
		{
			// There is no separate large icon, so the small icon is reused.
			get { return this.SmallIcon; }
		}

		/// <summary>
		/// Gets the description of this command.
		/// </summary>
		/// <value>The description of this command.</value>
		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MessageView_Description"); }
		}

		/// <summary>
		/// Gets the name of this command.
		/// </summary>
		/// <value>The name of this command.</value>
		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MessageView_Caption"); }
		}

		/// <summary>
		/// Gets the small icon of this command.
		/// </summary>
		/// <value>The small icon of this command or <see langword="null"/> if this command has no small icon.</value>
		public Icon SmallIcon
		{
			// The icon is looked up by its full embedded resource name, so renaming the resource
			// file or its namespace breaks this lookup.
			get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.MessageView.Resources.MessageViewSmall.ico"); }
		}

		/// <summary>
		/// Gets the batch command for this command.
		/// </summary>
		/// <value>The batch command for this command.</value>
		public string[] BatchCommand
		{
			// This returns the shared static array, so callers must not modify it; every instance
			// sees the same array.
			get { return ViewMessagesCommand.BATCH_COMMAND; }
		}

		#endregion

		/// <summary>
		/// the command category of this command
		/// </summary>
		private static readonly Guid GUID_VIEWCOMMANDCATEGORY = new Guid("{7550CC92-8A35-4635-A6A8-7B1882215928}");
		/// <summary>
		/// Batch command.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] {"view" ,"messages"};
	}

	/// <summary>
	/// Command to go to the source position of the selected message.
	/// </summary>
	[TypeGuid("{15D4C1AB-A1F4-44f4-BB71-A46B8B7355DB}")]
	[AssociatedOnlineHelpTopic("core.MessageView.MessageView.chm::/go_to_source_position.htm")]
	public class GoToSourcePositionCommand : IStandardCommand
	{
		#region ICommand Members

		/// <summary>
		/// Creates the batch arguments for this command.
		/// </summary>
		/// <returns>The batch arguments.</returns>
		public string[] CreateBatchArguments() { return new string[0]; }

		#endregion

		#region IStandardCommand Members

		/// <summary>
		/// Gets the ToolTip text for this command.
		/// </summary>
		public string ToolTipText
		{
			get { return this.Name; }
		}

		/// <summary>
		/// Determines whether this command is visible.
		/// </summary>
		/// <param name="bContextMenu"><see langword="true"/> to determine if this command should be visible in a context menu;
		///                              <see langword="false"/> to determine if this command should be visible in a menu, toolbar,
		///                              keyboard binding or batch.</param>
		/// <returns><see langword="true"/> if the command should be visible; <see langword="false"/> otherwise.</returns>
		public bool IsVisible(bool bContextMenu)
		{
			// Outside a context menu the command is always visible. In a context menu it is
			// visible only while the message view is the active view.
			if (!bContextMenu)
				return true;

			if (!Common.IsMessageViewFocused)
				return false;

			return true;
		}

		/// <summary>
		/// Gets the large icon of this command.
		/// </summary>
		/// <value>The large icon of this command or <see langword="null"/> if this command has no large icon.</value>
		public Icon LargeIcon
		{
			// This reuses SmallIcon, which is null for this command, so there is no large icon
			// either.
			get { return this.SmallIcon; }
		}

		/// <summary>
		/// Gets the description of this command.
		/// </summary>
		/// <value>The description of this command.</value>
		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GoToSourcePositionCommand_Description"); }
		}

		/// <summary>
		/// Gets the name of this command.
		/// </summary>
		/// <value>The name of this command.</value>
		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GoToSourcePositionCommand_Name"); }
		}

		/// <summary>
		/// Determines whether this command is enabled.
		/// </summary>
		/// <value><see langword="true"/> if this command is enabled; <see langword="false"/> otherwise.</value>
		public bool Enabled
		{
			get 
			{
				// The command is disabled while no message view is open; otherwise the view's
				// CanGotoSourcePosition decides.
				MessageView view = Common.TheMessageView;
				if (view == null)
					return false;

				return view.CanGotoSourcePosition();
			}
		}

		/// <summary>
		/// Executes this command.
		/// </summary>
		/// <param name="arguments">The batch arguments.</param>
		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");

			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);

			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(this.BatchCommand);

			// The cast yields null if the frame returns something other than a MessageView, and in
			// that case nothing happens.
			MessageView view = SystemInstances.Engine.Frame.OpenView(MessageViewFactory.TypeGuid, null) as MessageView;
			if (view != null)
				view.GotoSourcePosition();
		}

		/// <summary>
		/// Notifies that the command was added to a UI collection.
		/// </summary>
		public void AddedToUI()
		{
		}

		/// <summary>
		/// Gets the small icon of this command.
		/// </summary>
		/// <value>The small icon of this command or <see langword="null"/> if this command has no small icon.</value>
		public Icon SmallIcon
		{
			get { return null; }
		}

		/// <summary>
		/// Notifies that the command was removed from a UI collection.
		/// </summary>
		public void RemovedFromUI()
		{
		}

		#endregion

		#region ICommand Members

		/// <summary>
		/// Gets the category of this command.
		/// </summary>
		/// <value>The category of this command.</value>
		public Guid Category
		{
			// The category is shared with the next and previous message commands.
			get { return MessageViewCommandCategory.Guid; }
		}

		/// <summary>
		/// Gets the batch command for this command.
		/// </summary>
		/// <value>The batch command for this command.</value>
		public string[] BatchCommand
		{
			get { return GoToSourcePositionCommand.BATCH_COMMAND; }
		}

		#endregion

		/// <summary>
		/// Batch command.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] {"messages", "gotosourcepos"};
	}

	/// <summary>
	/// Command to select the next message.
	/// </summary>
	[TypeGuid("{126CBD4C-05DA-4ac8-94E8-8B6F8BFF23A7}")]
	[AssociatedOnlineHelpTopic("core.MessageView.MessageView.chm::/next_message.htm")]
	public class NextMessageCommand : IStandardCommand
	{
		#region ICommand Members

		/// <summary>
		/// Creates the batch arguments for this command.
		/// </summary>
		/// <returns>The batch arguments.</returns>
		public string[] CreateBatchArguments() { return new string[0]; }

		#endregion

		#region IStandardCommand Members

		/// <summary>
		/// Gets the ToolTip text for this command.
		/// </summary>
		public string ToolTipText
		{
			get { return this.Name; }
		}

		/// <summary>
		/// Determines whether this command is visible.
		/// </summary>
		/// <param name="bContextMenu"><see langword="true"/> to determine if this command should be visible in a context menu;
		///                              <see langword="false"/> to determine if this command should be visible in a menu, toolbar,
		///                              keyboard binding or batch.</param>
		/// <returns><see langword="true"/> if the command should be visible; <see langword="false"/> otherwise.</returns>
		public bool IsVisible(bool bContextMenu)
		{
			// This follows the same visibility rule as GoToSourcePositionCommand: always visible
			// outside context menus, and in a context menu only while the message view is active.
			if (!bContextMenu)
				return true;

			if (!Common.IsMessageViewFocused)
				return false;

			return true;
		}

		/// <summary>
		/// Gets the large icon of this command.
		/// </summary>
		/// <value>The large icon of this command or <see langword="null"/> if this command has no large icon.</value>
		public Icon LargeIcon
		{
			// Unlike ViewMessagesCommand this does not fall back to SmallIcon, which is null here
			// as well.
			get { return null; }
		}

		/// <summary>
		/// Gets the description of this command.
		/// </summary>
		/// <value>The description of this command.</value>
		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NextMessageCommand_Description"); }
		}

		/// <summary>
		/// Gets the name of this command.
		/// </summary>
		/// <value>The name of this command.</value>
		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NextMessageCommand_Name"); }
		}

		/// <summary>
		/// Determines whether this command is enabled.
		/// </summary>
		/// <value><see langword="true"/> if this command is enabled; <see langword="false"/> otherwise.</value>
		public bool Enabled
		{
			get 
			{
				// The command is disabled while no message view is open; otherwise the view's
				// CanNextMessage decides.
				MessageView view = Common.TheMessageView;
				if (view == null)
					return false;

				return view.CanNextMessage();
			}
		}

		/// <summary>
		/// Executes this command.
		/// </summary>
		/// <param name="arguments">The batch arguments.</param>
		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");

			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);

			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(this.BatchCommand);

			// This goes through OpenView, as ViewMessagesCommand does, rather than TheMessageView,
			// which returns null when no message view is open.
			MessageView view = SystemInstances.Engine.Frame.OpenView(MessageViewFactory.TypeGuid, null) as MessageView;
			if (view != null)
				view.NextMessage();
		}

		/// <summary>
		/// Notifies that the command was added to a UI collection.
		/// </summary>
		public void AddedToUI()
		{
		}

		/// <summary>
		/// Gets the small icon of this command.
		/// </summary>
		/// <value>The small icon of this command or <see langword="null"/> if this command has no small icon.</value>
		public Icon SmallIcon
		{
			get { return null; }
		}

		/// <summary>
		/// Notifies that the command was removed from a UI collection.
		/// </summary>
		public void RemovedFromUI()
		{
		}

		#endregion

		#region ICommand Members

		/// <summary>
		/// Gets the category of this command.
		/// </summary>
		/// <value>The category of this command.</value>
		public Guid Category
		{
			get { return MessageViewCommandCategory.Guid; }
		}

		/// <summary>
		/// Gets the batch command for this command.
		/// </summary>
		/// <value>The batch command for this command.</value>
		public string[] BatchCommand
		{
			get { return NextMessageCommand.BATCH_COMMAND; }
		}

		#endregion

		/// <summary>
		/// Batch command.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] {"messages", "next"};
	}

	/// <summary>
	/// Command to select the previous message.
	/// </summary>
	[AssociatedOnlineHelpTopic("core.MessageView.MessageView.chm::/previous_message.htm")]
	[TypeGuid("{213CEE13-E457-468b-9313-4279FC8E7134}")]
	public class PrevMessageCommand : IStandardCommand
	{
		#region ICommand Members

		/// <summary>
		/// Creates the batch arguments for this command.
		/// </summary>
		/// <returns>The batch arguments.</returns>
		public string[] CreateBatchArguments() { return new string[0]; }

		#endregion

		#region IStandardCommand Members

		/// <summary>
		/// Gets the ToolTip text for this command.
		/// </summary>
		public string ToolTipText
		{
			get { return this.Name; }
		}

		/// <summary>
		/// Determines whether this command is visible.
		/// </summary>
		/// <param name="bContextMenu"><see langword="true"/> to determine if this command should be visible in a context menu;
		///                              <see langword="false"/> to determine if this command should be visible in a menu, toolbar,
		///                              keyboard binding or batch.</param>
		/// <returns><see langword="true"/> if the command should be visible; <see langword="false"/> otherwise.</returns>
		public bool IsVisible(bool bContextMenu)
		{
			// This uses the same visibility rule as the other navigation commands.
			if (!bContextMenu)
				return true;

			if (!Common.IsMessageViewFocused)
				return false;

			return true;
		}

		/// <summary>
		/// Gets the large icon of this command.
		/// </summary>
		/// <value>The large icon of this command or <see langword="null"/> if this command has no large icon.</value>
		public Icon LargeIcon
		{
			// There is no large icon, and SmallIcon is null as well.
			get { return null; }
		}

		/// <summary>
		/// Gets the description of this command.
		/// </summary>
		/// <value>The description of this command.</value>
		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PrevMessageCommand_Description"); }
		}

		/// <summary>
		/// Gets the name of this command.
		/// </summary>
		/// <value>The name of this command.</value>
		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PrevMessageCommand_Name"); }
		}

		/// <summary>
		/// Determines whether this command is enabled.
		/// </summary>
		/// <value><see langword="true"/> if this command is enabled; <see langword="false"/> otherwise.</value>
		public bool Enabled
		{
			get 
			{
				// The command is disabled while no message view is open; otherwise the view's
				// CanPrevMessage decides.
				MessageView view = Common.TheMessageView;
				if (view == null)
					return false;

				return view.CanPrevMessage();
			}
		}

		/// <summary>
		/// Executes this command.
		/// </summary>
		/// <param name="arguments">The batch arguments.</param>
		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");

			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);

			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(this.BatchCommand);

			// The view is obtained the same way as in NextMessageCommand, and nothing happens if
			// it is not a MessageView.
			MessageView view = SystemInstances.Engine.Frame.OpenView(MessageViewFactory.TypeGuid, null) as MessageView;
			if (view != null)
				view.PrevMessage();
		}

		/// <summary>
		/// Notifies that the command was added to a UI collection.
		/// </summary>
		public void AddedToUI()
		{
		}

		/// <summary>
		/// Gets the small icon of this command.
		/// </summary>
		/// <value>The small icon of this command or <see langword="null"/> if this command has no small icon.</value>
		public Icon SmallIcon
		{
			get { return null; }
		}

		/// <summary>
		/// Notifies that the command was removed from a UI collection.
		/// </summary>
		public void RemovedFromUI()
		{
		}

		#endregion

		#region ICommand Members

		/// <summary>
		/// Gets the category of this command.
		/// </summary>
		/// <value>The category of this command.</value>
		public Guid Category
		{
			get { return MessageViewCommandCategory.Guid; }
		}

		/// <summary>
		/// Gets the batch command for this command.
		/// </summary>
		/// <value>The batch command for this command.</value>
		public string[] BatchCommand
		{
			get { return PrevMessageCommand.BATCH_COMMAND; }
		}

		#endregion

		/// <summary>
		/// Batch command.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] {"messages", "prev"};
	}

	#region Command categories

	/// <summary>
	/// Command category of the message view view.
	/// </summary>
	[TypeGuid("{6D26A0CC-3BFD-4dc8-9DF0-7617B5FE4001}")]
	public class MessageViewCommandCategory : PELTELOR.ElreVia.Core.Commands.ICommandCategory
	{
		#region ICommandCategory Members

		/// <summary>
		/// The description of the command category
		/// </summary>
		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MessageViewCommandCategory_Description"); }
		}

		/// <summary>
		/// The text of the command category
		/// </summary>
		public string Text
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MessageViewCommandCategory_Name"); }
		}

		/// <summary>
		/// The GUID of the command category
		/// </summary>
		public static Guid Guid
		{
			get
			{
				// The Guid is read by reflection from this class's own TypeGuid attribute on every
				// access, so the two cannot differ. Removing the attribute makes the [0] index
				// throw.
				return ((TypeGuidAttribute) typeof(MessageViewCommandCategory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
			}
		}


		#endregion
	}
	#endregion
}
