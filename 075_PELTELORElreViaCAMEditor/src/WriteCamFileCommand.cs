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
	#region WriteCamFileCommand
	/// <summary>
	/// Write CAM-Data to a .cam file.
	/// </summary>
	[AssociatedOnlineHelpTopic("core.CAMEditor.CAM.chm::/writecamonlinefile.htm")]
	[TypeGuid("{85E190B2-8534-4041-A719-185616504303}")]
    public class WriteCamFileCommand : IStandardCommand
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
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "WriteCamDescription"); }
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
                // A null array throws, while an empty one returns without writing anything.
                throw new ArgumentNullException("arguments");
            }

            if (arguments.Length < 1)
            {
                return;
            }

            // One argument only: the target path of the .cam file.
            if (arguments.Length > 1)
            {
                throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 1);
            }

            string fileName = arguments[0];
            ASCIICAMhelper asciiCAM = new ASCIICAMhelper();

            // This lookup passes true, as in the read commands, so the finally block may store the
            // object back even though this command writes a file.
            ICAMObject theCAM = ASCIICAMhelper.GetCAMObject(true);
            // Both a false result and an exception from WriteCamFile end in the finally block.
            try
            {
                if (!asciiCAM.WriteCamFile(theCAM, fileName))
                {
                    Controls.MessageBoxes.DisplayMessage.Error(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImportNotSuccessful"));
                }
            }
            catch (Exception ex)
            {
                Controls.MessageBoxes.DisplayMessage.Error(ex.Message);
            }
            finally
            {
                // The object is stored through ObjectMgr only when its meta-object is flagged
                // IsToModify.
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
            // LargeIcon mirrors SmallIcon, which is null.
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
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "WriteCamFile"); }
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
            // The command is never offered in a context menu. Otherwise it follows Enabled.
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
            string dialogTitle = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "WriteCamFileTitle");

            SaveFileDialog dlg = new SaveFileDialog();
            ICAMObject obj = ASCIICAMhelper.GetCAMObject(false);
            if (obj != null)
            {
                // The suggested name is the object's name with .cam appended. For example, Cam1
                // becomes Cam1.cam.
                dlg.FileName = obj.Name + ".cam";
            }
            dlg.DefaultExt = ".cam";
            dlg.Filter = "Cam files (*.cam)|*.cam";
            dlg.Title = dialogTitle;

            string[] tmp = new string[0];
            // Unlike the read commands, existence is not checked, since a save target may be new.
            // SaveFileDialog asks before overwriting by default.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                tmp = new string[1];
                tmp[0] = dlg.FileName;
            }

            return tmp;
        }


        #endregion
    }
	#endregion
}
