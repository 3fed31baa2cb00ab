using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Controls;

/// Defines the <see cref="R:ElementPropertiesCommand"/> type as an <see cref="T:IStandardCommand"/>.
namespace PELTELOR.ElreVia.PropertyView
{
    /// <summary>
    /// Command to show the ElementPropertiesView.
    /// </summary>
    [AssociatedOnlineHelpTopic("core.SFCObject.View.chm::/SFC_Element_Properties.htm")]
    [TypeGuid("{79D46924-F2B6-454d-8C0E-500222A234F0}")]
    public class ElementPropertiesCommand : IStandardCommand
    {
        #region Constructors (1) 

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementPropertiesCommand"/> class.
        /// </summary>
        public ElementPropertiesCommand()
        {
        }

        #endregion Constructors 

        #region IStandardCommand Members (10) 
        /// <summary>
        /// Returns the arguments for calls to ExecuteBatch. 
        /// </summary>
        /// <returns></returns>
        public string[] CreateBatchArguments()
        {
            // No arguments, matching ExecuteBatch, which rejects any.
            return new string[] {};
        }
        /// <summary>
        /// Gets a string containing the tooltip text of this command.
        /// </summary>


        public string ToolTipText { get { return Name; } }

        /// <summary>
        /// Retrieves visibility information for this command. This visibility is to be
        /// used in the indicated context.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            // Hidden in context menus and visible in every other context.
            return !bContextMenu;
        }
        
        /// <summary>
        /// Gets a value indicating whether the command is enabled, i.e, able to be invoked.
        /// </summary>
        public bool Enabled
        {
            // Always enabled, but ExecuteBatch still throws when no frame exists.
            get { return true; }
        }

		/// <summary>
		/// Executes a batch command.
		/// </summary>
		/// <param name="arguments">The arguments for this invocation, see BatchCommand</param>
		public void ExecuteBatch(string[] arguments)
		{
			// Batch use takes no arguments and needs an interactive frame to open the view in;
			// anything else throws.
			if (arguments == null)
				throw new ArgumentNullException("arguments");

			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0); 

			if (Core.SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);

			// Only a view that was actually opened is activated. On null the active view stays
			// unchanged.
			IView view = Core.SystemInstances.Engine.Frame.OpenView(GUID_VIEWPROPERTIEFACTORY, null);
			if (view != null)
                Core.SystemInstances.Engine.Frame.ActiveView = view;
		}

		/// <summary>
        /// Call when this command has just been added to the User inerface.
        /// </summary>
        public void AddedToUI() { }
        
        /// <summary>
        /// Call when the command is no longer part of any of the User interface.
        /// </summary>
        public void RemovedFromUI() { }
        /// <summary>
        /// Gets a globally unique identifier that can be used to categorize the command.
        /// </summary>

        public Guid Category { get { return GUID_VIEWCOMMANDCATEGORY; } }

        /// <summary>
        /// Gets the large (32x32) icon for this command.
        /// </summary>

        public Icon LargeIcon { get { return SmallIcon; } }

        /// <summary>
        /// Gets a string containing the descriptive text of this command.
        /// </summary>
        ///
        public string Description { get { return Strings.GetString("Command.ElementProperties.Description"); } }




        /// <summary>
        /// Gets a string containing the name of this command.
        /// </summary>

        public string Name { get { return Strings.GetString("Command.ElementProperties.Caption"); } }

        /// <summary>
        /// Gets the small (16x16) icon for this command.
        /// </summary>
        public Icon SmallIcon { get { return Strings.GetIcon("ElementPropertiesSmall.ico"); } }
        #endregion IStandardCommand Members 

		/// <summary>
		/// Returns the batch command text that invokes this command. This must contain
		/// some identifier that can be parsed by CommandManager.InvokeBatch.
		/// </summary>
		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		#region Member Variables  (3) 

		private static readonly Guid GUID_VIEWCOMMANDCATEGORY = new Guid("{7550CC92-8A35-4635-A6A8-7B1882215928}");
		/// <summary>
		/// These are the tokens of the batch command that invokes this command. Changing them
		/// changes the command text callers must use.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "view", "elementproperties" };
		/// <summary>
		/// Identifies the view factory that OpenView uses to create the properties view.
		/// </summary>
		private static readonly Guid GUID_VIEWPROPERTIEFACTORY = new Guid("{458169A4-3ABD-4340-AB70-8B75496D76AA}");

		#endregion Member Variables 
	}
}
