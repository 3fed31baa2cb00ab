using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls;

using PELTELOR.ElreVia.CAMObject;

namespace PELTELOR.ElreVia.CAMEditor
{
	#region WriteASCIICamCommand
	/// <summary>
	/// Write CAM-Data to an ASCII file.
	/// </summary>
	[TypeGuid("{18917806-7809-4176-9840-9170C61C4DB5}")]
	[AssociatedOnlineHelpTopic("core.CAMEditor.CAM.chm::/writecamdataintoasciitable.htm")]
    public class WriteASCIICamCommand : IStandardCommand
    {
        #region ICommand Members
        /// <summary>
        /// Nothing has to be done when the command was added to the user interface.
        /// </summary>
        public void AddedToUI() { }

        /// <summary>
        /// Nothing has to be done when the command was removed to the user interface.
        /// </summary>
        public void RemovedFromUI() { }

        /// <summary>
        /// Gets the arguments for executing the command in a batch.
        /// </summary>
        /// <value>
        /// <c>null</c> if this command cannot be executed in a batch.
        /// </value>
        public string[] BatchCommand
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the category of the command.
        /// </summary>
        /// <returns>
        /// Guid of the command category.
        /// </returns>
        public Guid Category
        {
            get { return CAMCommandCategory.Guid; }
        }

        /// <summary>
        /// Gets the description of the command.
        /// </summary>
        /// <value>
        /// Description of the command.
        /// </value>
        public string Description
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "WriteASCIICamDescription"); }
        }

        /// <summary>
        /// Gets a value indicating whether the command is enabled in the actual state of the ElreVia.
        /// </summary>
        /// <value>
        /// <c>true</c> if command is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool Enabled
        {
            get 
            {
                ICAMObject3 theObj = ASCIICAMhelper.GetCAMObject(false) as ICAMObject3;
                return (theObj != null); 
            }
        }

        /// <summary>
        /// Execute the command.
        /// </summary>
        /// <param name="arguments">The arguments for execution.</param>
        /// <exception cref="BatchTooManyArgumentsException">More arguments are given then required.</exception>
        /// <remarks>Nothing happens, if <paramref name="arguments"/> is null or has fewer than two entries.</remarks>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                // A null array is accepted quietly here, so both null and empty arguments end the
                // call without action.
                return;
            }

            // Two arguments are needed: the file path first, then the point count. A single
            // argument is ignored.
            if (arguments.Length < 2)
            {
                return;
            }

            if (arguments.Length > 2)
            {
                throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 2);
            }

            string fileName = arguments[0];
            // The count must be an integer in decimal text such as "500". Int32.Parse throws for
            // non-numeric or out-of-range text, and nothing here catches it.
            int points = Int32.Parse(arguments[1]);
            ASCIICAMhelper asciiCAM = new ASCIICAMhelper();

            // The object is looked up with false. Unlike the read commands, nothing is stored back
            // through ObjectMgr afterwards.
            if (!asciiCAM.WriteASCIIFile(ASCIICAMhelper.GetCAMObject(false),fileName,points))
            {
                Controls.MessageBoxes.DisplayMessage.Error(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CouldNotWriteASCIIFile"));
            }

        }


        /// <summary>
        /// Gets the large command icon.
        /// </summary>
        /// <value>
        /// Large command icon.
        /// </value>
        public Icon LargeIcon
        {
            get { return this.SmallIcon; }
        }

        /// <summary>
        /// Gets the name of the command.
        /// </summary>
        /// <value>
        /// The name of the command.
        /// </value>
        public string Name
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "WriteASCIICam"); }
        }

        /// <summary>
        /// Gets the small command icon.
        /// </summary>
        /// <value>
        /// Small command icon.
        /// </value>
        public Icon SmallIcon
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the text of the tooltip.
        /// </summary>
        /// <value>
        /// Tooltip text.
        /// </value>
        public string ToolTipText
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Determines whether this instance is visible.
        /// </summary>
        /// <param name="bContextMenu">if set to <c>true</c> [b context menu].</param>
        /// <returns>
        /// <c>true</c> if this instance is visible; otherwise, <c>false</c>.
        /// </returns>
        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu && this.Enabled;
        }
        #endregion
        #region IStandardCommand Members

        /// <summary>
        /// Create a string array containing the arguments that should be used 
        /// if the command is called in a batch.
        /// </summary>
        /// <returns>
        /// An array with strings containing the arguments for a batch execution.
        /// </returns>
        public string[] CreateBatchArguments()
        {
            string dialogTitle = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "WriteCamASCIITitle");

            SaveFileDialog dlg = new SaveFileDialog();
            // The cast to ICAMObject3 gives access to Properties.Points, which seeds the
            // point-count dialog.
            ICAMObject3 camObj = ASCIICAMhelper.GetCAMObject(false) as ICAMObject3;
            if (camObj != null)
            {
                dlg.FileName = camObj.Name + ".txt";
            }
            dlg.DefaultExt = ".txt";
            dlg.Filter = "ASCII files (*.txt)|*.txt";
            dlg.Title = dialogTitle;

            // Stays null when the file dialog is accepted but the point dialog is cancelled.
            // Cancelling the file dialog gives an empty array instead. ExecuteBatch returns on
            // both.
            string[] tmp = null;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                NumberPointsDialog numberDialog = new NumberPointsDialog();
                // The point count is limited to 2 through 100000. The dialog starts at the
                // object's current number of points.
                numberDialog.Min = 2;
                numberDialog.Max = 100000;
                numberDialog.Value = camObj.Properties.Points;
                // The dialog is shown modal to the main frame window.
                if (numberDialog.ShowDialog(SystemInstances.FrameForm) ==  DialogResult.OK)
                {
                    tmp = new string[2];
                    tmp[0] = dlg.FileName;
                    // The count travels as text: 500 becomes "500" and is parsed back by
                    // ExecuteBatch.
                    tmp[1] = numberDialog.Value.ToString();
                }
                numberDialog.Dispose();
            }
            else
            {
                tmp = new string[0];
            }

            dlg.Dispose();
            return tmp;
        }

        
        #endregion
    }
	#endregion
}
