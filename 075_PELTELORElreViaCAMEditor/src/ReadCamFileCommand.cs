using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls;

using PELTELOR.ElreVia.CAMObject;

namespace PELTELOR.ElreVia.CAMEditor
{
	#region ReadCamFileCommand
	/// <summary>
	/// Read data from a .cam file.
	/// </summary>
	[AssociatedOnlineHelpTopic("core.CAMEditor.CAM.chm::/readcamonlinefile.htm")]
	[TypeGuid("{894AA1F7-7E5B-4a72-BB74-93E5BB829D06}")]
    public class ReadCamFileCommand : IStandardCommand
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
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ReadCamDescription"); }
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
        /// <remarks>Nothing happens, if <paramref name="arguments"/> is empty.</remarks>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                // A null array is an error here, but an empty array is a silent no-op.
                // CreateBatchArguments returns an empty array on cancel or a missing file.
                throw new ArgumentNullException("arguments");
            }

            if (arguments.Length < 1)
            {
                return;
            }

            // Only one argument is accepted: the path of the .cam file.
            if (arguments.Length > 1)
            {
                throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 1);
            }

            string fileName = arguments[0];
            ASCIICAMhelper asciiCAM = new ASCIICAMhelper();

            // This lookup passes true, while Enabled and the dialog pass false. The finally block
            // checks IsToModify on the object fetched here.
            ICAMObject theCAM = ASCIICAMhelper.GetCAMObject(true);
            // Whether ReadCamFile returns false or throws, control still reaches the finally
            // block.
            try
            {
                if (!asciiCAM.ReadCamFile(theCAM, fileName))
                {
                    Controls.MessageBoxes.DisplayMessage.Error(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImportNotSuccessful"));
                }
            }
            catch
            {
                Controls.MessageBoxes.DisplayMessage.Error(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImportNotSuccessful"));
            }
            finally
            {
                // The object is written back through ObjectMgr only if its meta-object is marked
                // for modification. This runs after a successful read as well as a failed one.
                if (theCAM != null && theCAM.MetaObject.IsToModify)
                {
                    SystemInstances.ObjectMgr.SetObject(theCAM.MetaObject, true, null);
                }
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
            // SmallIcon returns null, so no icon is shown in either size.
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
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ReadCamFile"); }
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
            // The command is hidden in context menus. Otherwise it is visible whenever it is
            // enabled.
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
            string dialogTitle = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ReadCamTitle");

            OpenFileDialog dlg = new OpenFileDialog();
            ICAMObject obj = ASCIICAMhelper.GetCAMObject(false);
            if (obj != null)
            {
                // The proposed file name comes from the object. An object named Cam1 gives
                // Cam1.cam.
                dlg.FileName = obj.Name + ".cam";
            }
            dlg.DefaultExt = ".cam";
            dlg.Filter = "Cam files (*.cam)|*.cam";
            dlg.Title = dialogTitle;

            // An empty array means nothing to do. ExecuteBatch returns at once on it.
            string[] tmp = new string[0];
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // The file is checked before any batch arguments exist. A missing file shows an
                // error and leaves the array empty.
                if (!File.Exists(dlg.FileName))
                {
                    Controls.MessageBoxes.DisplayMessage.Error(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileNotFound"));
                }
                else
                {
                    tmp = new string[1];
                    tmp[0] = dlg.FileName;
                }
            }

            dlg.Dispose();
            return tmp;
        }


        #endregion
    }
	#endregion
}
