/*
 * Two commands that open the breakpoint view and the call stack view, usable from menus or as the
 * batch commands "view breakpoints" and "view callstack". Both share one command category, take no
 * batch arguments, stay hidden in context menus and are always enabled. Name, description and icon
 * come from resources, with the name doubling as tooltip and the small icon as large icon.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.Breakpoints
{
	[ TypeGuid( "{8008CD5A-234D-49f6-B2FC-9F6C5D6C87A7}" ) ]
	[ AssociatedOnlineHelpTopic( "core.Breakpoints.View.chm::/breakpoints_dialog.htm" ) ]
	public class ViewBreakpointsCommand : IStandardCommand
	{
		/// <summary>
		/// The call stack command below reports this same category GUID.
		/// </summary>
		private static readonly Guid GUID_VIEWCOMMANDCATEGORY = new Guid( "{7550CC92-8A35-4635-A6A8-7B1882215928}" );
		private static readonly String[] BATCH_COMMAND = new string[] { "view",
                                                                        "breakpoints"
                                                                      };
		#region IStandardCommand Members

		/// <summary>
		/// No arguments are produced, which matches ExecuteBatch rejecting any.
		/// </summary>
		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		public string ToolTipText
		{
			get
			{
				return this.Name; // for this command name == tooltiptext
			}
		}

		/// <summary>
		/// Shown in regular menus but never in a context menu.
		/// </summary>
		public bool IsVisible( bool bContextMenu )
		{
			return !bContextMenu;
		}

		public System.Drawing.Icon LargeIcon
		{
			get
			{
				return this.SmallIcon; // for this command smallicon == largeicon
			}
		}

		#endregion
		#region IExtendedCommand Members

		public string Description
		{
			get
			{
                return SystemInstances.Engine.ResourceManager.GetString( typeof( Strings ),
							"ViewBreakpointsCommandDescription" );
			}
		}

		public string Name
		{
			get
			{
                return SystemInstances.Engine.ResourceManager.GetString( typeof( Strings ),
							"ViewBreakpointsCommandName" );
			}
		}

		public bool Enabled
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Executes this command in batch mode.
		/// </summary>
		/// <param name="arguments">The arguments for this command.</param>
		public void ExecuteBatch( string[] arguments )
		{
			// Rejects null and any argument at all, and refuses to run when no frame exists.
			if ( arguments == null )
			{
				throw new ArgumentNullException( "arguments" );
			}

			if ( arguments.Length > 0 )
			{
				throw new BatchTooManyArgumentsException( this.BatchCommand, arguments.Length, 0 );
			}

			if ( SystemInstances.Engine.Frame == null )
			{
				throw new BatchInteractiveException( this.BatchCommand );
			}

			// open the breakpoint view
			PELTELOR.ElreVia.Core.Views.IView view = SystemInstances.Engine.Frame.OpenView( BreakpointViewFactory.TypeGuid, null );
			// The view is opened by its factory type GUID with a null second argument, and becomes
			// the active view only when OpenView returns one.
			if ( view != null )
				SystemInstances.Engine.Frame.ActiveView = view;
		}
		#endregion
		#region IStandardCommand Members
		public void AddedToUI()
		{
		}

		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon( this.GetType(),
					"PELTELOR.ElreVia.Breakpoints.Resources.BreakpointViewSmall.ico" );
			}
		}

		public void RemovedFromUI()
		{
		}

		#endregion

		#region ICommand Members

		public Guid Category
		{
			get
			{
				return GUID_VIEWCOMMANDCATEGORY;
			}
		}
		
		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}
		#endregion
	}

	/// <summary>
	/// Open the callstack window
	/// </summary>
	[ TypeGuid( "{E4B1FA4F-62FD-4972-9242-43F6828A3EBB}" ) ]
	[ AssociatedOnlineHelpTopic( "core.Breakpoints.View.chm::/Call_Stack.htm" ) ]
	public class ViewCallstackCommand : IStandardCommand
	{
        /// <summary>
        /// Equal to the category of the breakpoints command, so both report one category.
        /// </summary>
        private static readonly Guid GUID_VIEWCOMMANDCATEGORY = new Guid("{7550CC92-8A35-4635-A6A8-7B1882215928}");
		private static readonly string[] BATCH_COMMAND = new string[] { "view", "callstack" };

		#region IStandardCommand Members

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		public string ToolTipText
		{
			get
			{
				return this.Name; // for this command name == tooltiptext
			}
		}

		/// <summary>
		/// Like the breakpoints command, hidden in context menus.
		/// </summary>
		public bool IsVisible( bool bContextMenu )
		{
			return !bContextMenu;
		}

		public System.Drawing.Icon LargeIcon
		{
			get
			{
				return this.SmallIcon; // for this command smallicon == largeicon
			}
		}

		#endregion
		#region IExtendedCommand Members

		public string Description
		{
			get
			{
                return SystemInstances.Engine.ResourceManager.GetString( typeof( Strings ),
							"ViewCallstackCommandDescription" );
			}
		}

		public string Name
		{
			get
			{
                return SystemInstances.Engine.ResourceManager.GetString( typeof( Strings ),
							"ViewCallstackCommandName" );
			}
		}

		public bool Enabled
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Executes this command in batch mode.
		/// </summary>
		/// <param name="arguments">The arguments for this command.</param>
		public void ExecuteBatch( string[] arguments )
		{
			// Same checks as the breakpoints command: null, any argument, and a missing frame each
			// throw.
			if ( arguments == null )
			{
				throw new ArgumentNullException( "arguments" );
			}

			if ( arguments.Length > 0 )
			{
				throw new BatchTooManyArgumentsException( this.BatchCommand, arguments.Length, 0 );
			}

			if ( SystemInstances.Engine.Frame == null )
			{
				throw new BatchInteractiveException( this.BatchCommand );
			}

			// open the callstack view
			PELTELOR.ElreVia.Core.Views.IView view = SystemInstances.Engine.Frame.OpenView( CallstackViewFactory.TypeGuid, null );
			// Activation happens only when OpenView returned a view.
			if ( view != null )
				SystemInstances.Engine.Frame.ActiveView = view;
		}
		#endregion
		#region IStandardCommand Members
		public void AddedToUI()
		{
		}

		/// <summary>
		/// Loaded from the embedded resource by this type's assembly; LargeIcon returns the same
		/// icon.
		/// </summary>
		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon( this.GetType(),
					"PELTELOR.ElreVia.Breakpoints.Resources.CallstackViewSmall.ico" );
			}
		}

		public void RemovedFromUI()
		{
		}

		#endregion

		#region ICommand Members

		public Guid Category
		{
			get
			{
				return GUID_VIEWCOMMANDCATEGORY;
			}
		}
		
		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}
		#endregion
	}
}
