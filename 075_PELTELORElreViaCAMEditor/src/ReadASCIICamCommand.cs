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
	#region ReadASCIICAMCommand
	/// <summary>
	/// Import CAM-Data from ASCII file
	/// </summary>
	[AssociatedOnlineHelpTopic("core.CAMEditor.CAM.chm::/readcamdatafromasciitable.htm")]
	[TypeGuid("{3CF0021B-6732-4212-95FF-B8800D92DE14}")]
    public class ReadASCIICAMCommand : IStandardCommand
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
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ReadASCIICamDescription"); }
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
                // The "as" cast yields null for an object that is only an ICAMObject, so the
                // command is enabled only when the current CAM object also implements ICAMObject3.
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
            // A null array is an error here, but an empty array is a silent no-op.
            // CreateBatchArguments returns an empty array when the dialog is cancelled or the file
            // is missing.
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }

            if (arguments.Length < 1)
            {
                return;
            }

            // Exactly one argument is accepted: the path of the table file.
            if (arguments.Length > 1)
            {
                throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 1);
            }

            string fileName = arguments[0];
            ASCIICAMhelper asciiCAM = new ASCIICAMhelper();

            // This lookup passes true, while Enabled and the dialog pass false. The finally block
            // checks MetaObject.IsToModify on the object fetched here.
            ICAMObject theCAM = ASCIICAMhelper.GetCAMObject(true);
            // The finally block runs whether the read returns true, returns false or throws.
            try
            {
                if (!asciiCAM.ReadASCIIFile(theCAM, fileName))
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
                // The object is stored back through ObjectMgr only when its meta-object is marked
                // for modification. This happens whether the read succeeded or not.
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
            // SmallIcon is null, so the command has no icon in either size.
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
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ReadASCIICam"); }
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
            // The command never appears in a context menu. Elsewhere it is visible exactly when it
            // is enabled.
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
            string dialogTitle = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ReadCamASCIITitle");

            OpenFileDialog dlg = new OpenFileDialog();
            ICAMObject obj = ASCIICAMhelper.GetCAMObject(false);
            if (obj != null)
            {
                // The name is proposed from the current object. For an object named Cam1 the
                // dialog starts at Cam1.txt.
                dlg.FileName = obj.Name + ".txt";
            }
            dlg.DefaultExt = ".txt";
            dlg.Filter = "ASCII files (*.txt)|*.txt";
            dlg.Title = dialogTitle;

            // Stays empty when the dialog is cancelled or the file is missing, and ExecuteBatch
            // then does nothing.
            string[] tmp = new string[0];
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // Existence is checked here, before batch execution. A missing file shows an error
                // and produces no arguments.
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
