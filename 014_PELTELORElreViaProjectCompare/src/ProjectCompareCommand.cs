/*
 * Offers a command that compares the primary project with a second project, taken either from a
 * project file on disk or from source control. CreateBatchArguments runs the dialog and encodes
 * the user's choices as a string array. ExecuteBatch parses that same layout, opens or creates the
 * second project read-only, finishes loading both projects and shows them side by side in a diff
 * view. The two methods must agree on argument order: "FILE" takes five entries and "SC" takes
 * seven.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.SourceControl;
using PELTELOR.ElreVia.ProjectCompare.Properties;

namespace PELTELOR.ElreVia.ProjectCompare
{
	/// <summary>
	/// Main class for the project compare unit.
	/// </summary>
	/// <remarks>
	/// This command lets the user compare the current project with another project, right from the ElreVia user interface.
	/// The other project is either a project file on disk or, if source control is installed, a project in source control.
	/// </remarks>
	[TypeGuid( "{2ACA1CFD-C5B0-420f-904E-96EE3754D8F4}" )]
	[AssociatedOnlineHelpTopic( "core.FileCommands.File.chm::/project_compare.htm" )]
	public class ProjectCompareCommand : IStandardCommand
	{
		public string[] CreateBatchArguments()
		{
			ProjectCompareDialog dialog = new ProjectCompareDialog();
			// The dialog's settings and position are restored from this fixed key, and written
			// back under it only when the user confirms with OK.
			Guid dialogStateGuid = new Guid( "{5055CFF0-F1E5-4159-A65F-FE7C702C540C}" );
			DialogHelper.RestoreStateWithPosition( dialog, dialogStateGuid );
			if( dialog.ShowDialog( SystemInstances.FrameForm ) == DialogResult.OK )
			{
				DialogHelper.StoreState( dialog, dialogStateGuid );

				string[] batchArgs;
				if( dialog.ProjectOnDisk )
				{
					// bool.ToString yields "True" or "False", which bool.TryParse in ExecuteBatch
					// reads back; the layout is kind, path, then the whitespace, comments and
					// properties flags.
					batchArgs = new[] { "FILE", dialog.FileLocation, dialog.IgnoreWhitespace.ToString(), dialog.IgnoreComments.ToString(), dialog.IgnoreProperties.ToString() };
				}
				else
				{
					// The layout is kind, host, port, location, then the same three flags, so here
					// the flags sit at indexes 4 to 6 instead of 2 to 4.
					batchArgs = new[]{ "SC", dialog.SCHost, dialog.SCPort.ToString(), dialog.SCLocation, dialog.IgnoreWhitespace.ToString(), dialog.IgnoreComments.ToString(), dialog.IgnoreProperties.ToString() };
				}
				return batchArgs;
			}
			else
				return null;
		}

		public void AddedToUI()
		{
		}

		public void RemovedFromUI()
		{
		}

		public Guid Category => GUID_FILECOMMANDCATEGORY;

		public string Name => Resources.ProjectCompareCommandName;

		public string Description => Resources.ProjectCompareCommandDescription;

		public string ToolTipText => Name;

		public Icon SmallIcon => Resources.DiffViewSmallIcon;

		public Icon LargeIcon => SmallIcon;

		/// <summary>
		/// Enabled only while a primary project exists, because ExecuteBatch always uses it as the
		/// first side of the comparison.
		/// </summary>
		public bool Enabled => SystemInstances.Engine.Projects.PrimaryProject != null;

		/// <summary>
		/// Visible everywhere except in context menus.
		/// </summary>
		public bool IsVisible( bool bContextMenu )
		{
			return !bContextMenu;
		}

		#region IBatchCommand

		public string[] BatchCommand => BATCH_COMMAND;
		#endregion

		public void ExecuteBatch( string[] arguments )
		{
			if( arguments == null )
			{
				throw new ArgumentNullException( nameof(arguments) );
			}

			// Guarantees that arguments[0] exists before it is compared with "FILE" or "SC".
			if( arguments.Length < 1 )
			{
				throw new BatchTooFewArgumentsException( BatchCommand, arguments.Length, 1 );
			}
			
			if( SystemInstances.Engine.Frame == null )
			{
				// mxc diff ist not supported in non-interactive mode
				throw new BatchInteractiveException( BatchCommand );
			}

			// Each accepted branch assigns all of these, so the shared display code below sees
			// them set; the first side is always the writable primary project and the second side
			// is read-only.
			int handle1;
            string header1;
			bool readOnly1;
			bool isSourceControl1;
			int handle2;
            string header2;
			bool readOnly2;
			bool isSourceControl2;
			bool isWhiteSpaceInsignificant;
			bool isCommentsInsignificant;
			bool isPropertiesInsignificant;

			if( arguments[0] == "FILE" )
			{
				if( arguments.Length < 5 )
				{
					throw new BatchTooFewArgumentsException( BatchCommand, arguments.Length, 5 );
				}
				if( arguments.Length > 5 )
				{
					throw new BatchTooManyArgumentsException( BatchCommand, arguments.Length, 5 );
				}

				string filePath = arguments[1];
				// The index reported in each exception is the position in the array, where index 0
				// holds the kind.
				if( !bool.TryParse( arguments[2], out isWhiteSpaceInsignificant ) )
				{
					throw new BatchWrongArgumentTypeException( BatchCommand, 2, "bool" );
				}
				if( !bool.TryParse( arguments[3], out isCommentsInsignificant ) )
				{
					throw new BatchWrongArgumentTypeException( BatchCommand, 3, "bool" );
				}
				if (!bool.TryParse(arguments[4], out isPropertiesInsignificant))
				{
					throw new BatchWrongArgumentTypeException(BatchCommand, 4, "bool");
				}

				handle1 = SystemInstances.Engine.Projects.PrimaryProject.Handle;
				header1 = Resources.CurrentProject;
				readOnly1 = false;
				isSourceControl1 = false;

				handle2 = SystemInstances.Engine.Projects.OpenProject( filePath, new[] { ProjectAttributes.ReadOnly } ).Handle;
				// For example, "C:\work\b.project" gives the header "b.project (C:\work)".
				header2 = string.Format("{0} ({1})", Path.GetFileName(filePath), Path.GetDirectoryName(filePath));
				readOnly2 = true;
				isSourceControl2 = false;
			} else if( arguments[0] == "SC" )
			{
				if( arguments.Length < 7 )
				{
					throw new BatchTooFewArgumentsException( BatchCommand, arguments.Length, 7 );
				}
				if( arguments.Length > 7 )
				{
					throw new BatchTooManyArgumentsException( BatchCommand, arguments.Length, 7 );
				}

				// Availability is checked before the port and flags are parsed, so a missing
				// source-control component is reported ahead of any argument type error.
				if( !ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable( typeof( ISourceControl ).FullName ) )
				{
					throw new BatchExecutionException(BatchCommand, "Source control is not available in the current version profile.");
				}
				string host = arguments[1];
				string location = arguments[3];
				int port;
				if( !int.TryParse( arguments[2], out port ) )
				{
					throw new BatchWrongArgumentTypeException( BatchCommand, 2, "int" );
				}
				if (!bool.TryParse(arguments[4], out isWhiteSpaceInsignificant))
				{
					throw new BatchWrongArgumentTypeException(BatchCommand, 4, "bool");
				}
				if( !bool.TryParse( arguments[5], out isCommentsInsignificant ) )
				{
					throw new BatchWrongArgumentTypeException( BatchCommand, 5, "bool" );
				}
				if( !bool.TryParse( arguments[6], out isPropertiesInsignificant ) )
				{
					throw new BatchWrongArgumentTypeException( BatchCommand, 6, "bool" );
				}

				// The instance must also implement ISourceControl3, which provides
				// CreateNewProjectFromSourceControl.
				var sc = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ISourceControl).FullName) as ISourceControl3;
				if (sc == null)
				{
					throw new InvalidOperationException("This operation requires at least ISourceControl3");
				}
				
				handle1 = SystemInstances.Engine.Projects.PrimaryProject.Handle;
				header1 = Resources.CurrentProject;
				readOnly1 = false;
				isSourceControl1 = false;
								
				// The project is written to the temp folder under a random file name with a
				// .project extension, so each compare gets a fresh file; this side has an empty
				// header.
				handle2 = sc.CreateNewProjectFromSourceControl(host,port,location,Path.GetTempPath(),Path.ChangeExtension(Path.GetRandomFileName(),".project"));
				header2 = "";
				readOnly2 = true;
				isSourceControl2 = true;

				if (handle2 < 0)
				{
					// project not open, just return
					return;
				}

			} else
			{
				throw new BatchWrongArgumentTypeException( BatchCommand, 0, "FILE/SC" );
			}

			// Only projects that opened or were created successfully reach this point, since the
			// negative-handle case has already returned.
			SystemInstances.ObjectMgr.FinishLoadProject( handle1 );
			SystemInstances.ObjectMgr.FinishLoadProject( handle2 );

			// If OpenView returns null, no comparison is shown and no error is raised.
			var diffView = (IDiffView) SystemInstances.Engine.Frame.OpenView( GUID_DIFFVIEWFACTORY, null );
			if( diffView != null )
			{
				ICompareProject compareProject1 = diffView.CreateCompareProject( handle1, header1,readOnly1,isSourceControl1 );
				ICompareProject compareProject2 = diffView.CreateCompareProject( handle2, header2,readOnly2,isSourceControl2 );
				// The three flags choose which differences count as insignificant: whitespace,
				// comments and properties.
				diffView.DisplayTwoProjects( compareProject1, compareProject2, isWhiteSpaceInsignificant, isCommentsInsignificant, isPropertiesInsignificant );
				diffView.Control.Focus();
			}
		}
		
		private static readonly Guid GUID_FILECOMMANDCATEGORY = new Guid( "{933FD0D8-81EA-4955-B480-24146F7DDD40}" );
		private static readonly Guid GUID_DIFFVIEWFACTORY = new Guid( "{D88D5B21-A5A3-44be-9A00-A0C03DAB7E84}" );
		/// <summary>
		/// These words name this batch command and are passed into every batch exception thrown
		/// above.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = { "project", "compare" };
	}
}
