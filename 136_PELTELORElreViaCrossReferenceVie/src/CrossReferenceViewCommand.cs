using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.BrowserCommands;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.WatchList;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CrossReferenceView
{
    /// <summary>
    /// Command of the "Cross Reference View".
    /// This command can be used to execute the command via a batch file.
    /// </summary>
    [TypeGuid("{5ED0375D-1278-4af6-B4C8-29BEAFF95F43}")]
    [AssociatedOnlineHelpTopic("core.CrossReferenceView.View.chm::/Cross_Reference_View.htm")]
    public class ViewCrossReferenceCommand : IStandardCommand
    {
        /// <summary>
        /// Category GUID under which the customizing dialog lists this command;
        /// BrowseCrossReferences uses a different category.
        /// </summary>
        private static readonly Guid GUID_VIEWCOMMANDCATEGORY = new Guid("{7550CC92-8A35-4635-A6A8-7B1882215928}");
        /// <summary>
        /// Batch tokens for this command; BatchCommand returns them and the batch exceptions report
        /// them.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "view", "crossref" };
        
        #region IBatchCommand

        /// <summary>
        /// Create a set of command line arguments for the batch command.
        /// </summary>
        /// <returns>The created command line arguments.</returns>
        public string[] CreateBatchArguments()
        {
            // Always empty, because ExecuteBatch rejects any argument with
            // BatchTooManyArgumentsException.
            return new string[0];
        }
        #endregion IBatchCommand

        #region ICommand
        /// <summary>
        /// Gets the tooltip text of the command.
        /// </summary>
        public string ToolTipText
        {
            get
            {
                return Name;
            }
        }

        /// <summary>
        /// Checks if the command should be visible in the provided context.
        /// </summary>
        /// <param name="bContextMenu"><c>true</c> if the command is visible in a context menu, <c>false</c> otherwise.</param>
        /// <returns><c>true</c> if the command is visible, <c>false</c> otherwise.</returns>
        public bool IsVisible(bool bContextMenu)
        {
            // The command appears in menus and toolbars but never in a context menu.
            return !bContextMenu;
        }
        #endregion ICommand

        #region IStandardCommand Members

        /// <summary>
        /// Gets the large icon of the command.
        /// </summary>
        public Icon LargeIcon
        {
            get
            {
                return SmallIcon;
            }
        }

        /// <summary>
        /// Gets the description of the command.
        /// </summary>
        public string Description
        {
            get
            {
                return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CrossRefViewFactoryDescription");
            }
        }

        /// <summary>
        /// Gets the name of the command.
        /// </summary>
        public string Name
        {
            get
            {
                return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CrossRefViewFactoryName");
            }
        }

        /// <summary>
        /// Checks if the command is enabled in the current situation.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return true;
            }
        }

        #endregion IStandardCommand Members

        #region IAliasBatchCommand Members

        /// <summary>
        /// This command can be executed as a batch.
        /// </summary>
        /// <param name="arguments">Arguments from the batch file. Empty array in this case.</param>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }
            // The command takes no arguments. Any positive count is rejected before the frame is
            // touched.
            if (arguments.Length > 0)
            {
                throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);
            }
            // Without a frame there is no interactive user interface to open the view in, so the
            // batch fails with an exception rather than doing nothing.
            if (Core.SystemInstances.Engine.Frame == null)
            {
                throw new BatchInteractiveException(this.BatchCommand);
            }

            IView crossRefView = Core.SystemInstances.Engine.Frame.OpenView(CrossReferenceViewFactory.TypeGuid, null);
            
            // The active view only changes when OpenView actually returned a view.
            if ( crossRefView != null )
            {
                Core.SystemInstances.Engine.Frame.ActiveView = crossRefView;
            }
        }

        /// <summary>
        /// Executed after the command was added to the user interface.
        /// </summary>
        public void AddedToUI()
        {
        }

        /// <summary>
        /// Gets the small icon of the command.
        /// </summary>
        public System.Drawing.Icon SmallIcon
        {
            get
            {
                return Core.SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.CrossReferenceView.Resources.CrossRefSmall.ico");
            }
        }

        /// <summary>
        /// Executed before the command is removed from the user interface.
        /// </summary>
        public void RemovedFromUI()
        {
        }

        /// <summary>
        /// The category under which the command will be shown in the customizing dialog.
        /// </summary>
        public Guid Category
        {
            get
            {
                return ViewCrossReferenceCommand.GUID_VIEWCOMMANDCATEGORY;
            }
        }

        /// <summary>
        /// Gets the batch command without arguments.
        /// </summary>
        public string[] BatchCommand
        {
            get
            {
                return ViewCrossReferenceCommand.BATCH_COMMAND;
            }
        }
        #endregion // IAliasBatchCommand
    }
    #region BrowseCrossReferences
    /// <summary>
    /// Command initiates a cross-reference search for an character string.
    /// </summary>
    [TypeGuid("{2D499D13-AF93-43b4-AFDA-E98349935B51}")]
    [AssociatedOnlineHelpTopic("core.CrossReferenceView.View.chm::/Cross_Reference_View.htm")]
    public class BrowseCrossReferences : IStandardCommand
    {
        /// <summary>
        /// Batch tokens for this command; BatchCommand returns them and the batch exceptions report
        /// them.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "browse", "crossreferences" };
        private static readonly Guid GUID_BROWSINGCOMMANDCATEGORY = new Guid("{17416da3-1630-4ab1-b220-0325594825f3}");
        private static readonly Guid GUID_CROSSREFERENCEVIEW = new Guid("{2DB0A98A-C05D-41c7-99E6-B6D97D45AF55}");

        #region IStandardCommand Members

        /// <summary>
        /// Executed after the command was added to the user interface.
        /// </summary>
        public void AddedToUI()
        {
        }

        /// <summary>
        /// Executed before the command is removed from the user interface.
        /// </summary>
        public void RemovedFromUI()
        {
        }

        /// <summary>
        /// The category under which the command will be shown in the customizing dialog.
        /// </summary>
        public Guid Category
        {
            get
            {
                return GUID_BROWSINGCOMMANDCATEGORY;
            }
        }

        /// <summary>
        /// Gets the name of the command.
        /// </summary>
        public string Name
        {
            get
            {
                return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "BrowseCrossReferencesCommandName");
            }
        }

        /// <summary>
        /// Gets the description of the command.
        /// </summary>
        public string Description
        {
            get
            {
                return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "BrowseCrossReferencesCommandDescription");
            }
        }


        #endregion IStandardCommand Members

        #region ICommand Members

        /// <summary>
        /// Gets the tooltip text of the command.
        /// </summary>
        public string ToolTipText
        {
            get
            {
                return Name;
            }
        }


        /// <summary>
        /// Gets the small icon of the command.
        /// </summary>
        public System.Drawing.Icon SmallIcon
        {
            get
            {
                return Core.SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.CrossReferenceView.Resources.CrossRefSmall.ico");
            }
        }

        /// <summary>
        /// Gets the large icon of the command.
        /// </summary>
        public System.Drawing.Icon LargeIcon
        {
            get
            {
                return SmallIcon;
            }
        }

        #endregion ICommand Members

        #region IEnableCommand Members

        /// <summary>
        /// Checks if the command is enabled in the current situation.
        /// </summary>
        public bool Enabled
        {
            get
            {
                // Enabled follows context-menu visibility. Menu and toolbar entries are therefore
                // enabled only while a searchable selection exists.
                return IsVisible(true);
            }
        }

        #endregion IEnableCommand Members

        #region IContextMenuCommand Members

        /// <summary>
        /// Checks if the command should be visible in the provided context.
        /// </summary>
        /// <param name="bContextMenu"><c>true</c> if the command is visible in a context menu, <c>false</c> otherwise.</param>
        /// <returns><c>true</c> if the command is visible, <c>false</c> otherwise.</returns>
        public bool IsVisible(bool bContextMenu)
        {
            // In a context menu the command needs a usable selection. Everywhere else it is always
            // visible, as the final return shows.
            if (bContextMenu)
            {
                // Editor case: a primary project must be open, and the editor in front must also
                // be the active view. Otherwise the selection of an editor without focus would
                // count.
                if (Core.SystemInstances.Engine.Projects.PrimaryProject != null
                    && Core.SystemInstances.Engine.Frame != null
                    && Core.SystemInstances.Engine.Frame.EditorViewInFront != null
                    && Core.SystemInstances.Engine.Frame.ActiveView == Core.SystemInstances.Engine.Frame.EditorViewInFront)
                {
                    long pPos;
                    int pLength;
                    // Position and length go by reference into GetContentString, starting from the
                    // raw editor selection.
                    Core.SystemInstances.Engine.Frame.EditorViewInFront.GetSelection(out pPos, out pLength);

                    IMetaObject mo = Core.SystemInstances.Engine.Frame.EditorViewInFront.Editor.GetObjectToRead();
                    // If no readable object stands behind the editor, there is nothing to search.
                    if (mo == null)
                    {
                        return false;
                    }
                    string stSelectionNew = mo.Object.GetContentString(ref pPos, ref pLength, true);
                    // The command is hidden when the content at the selection is empty.
                    if (string.IsNullOrEmpty(stSelectionNew))
                    {
                        return false;
                    }

                    return true;
                }
                // Browser case: the active view may supply an expression and the GUID of its
                // object through IBrowserCommandsTarget.
                if (Core.SystemInstances.Engine.Projects.PrimaryProject != null
                    && Core.SystemInstances.Engine.Frame != null
                    && Core.SystemInstances.Engine.Frame.ActiveView != null)
                {
                    IView activeView = Core.SystemInstances.Engine.Frame.ActiveView;
                    string expression = "";
                    Guid meta = Guid.Empty;
                    if (activeView is IBrowserCommandsTarget && (activeView as IBrowserCommandsTarget).GetSelectionForCrossReferenceCommand(ref expression, ref meta))
                    {
                        // Both parts are required: a non-empty expression and a non-empty object
                        // GUID.
                        if (!string.IsNullOrEmpty(expression) && Guid.Empty != meta)
                        {

                            return true;
                        }
                    }
                }
                return false;
            }
            return true;

        }

        #endregion IContextMenuCommand Members

        #region IAliasBatchCommand Members

        /// <summary>
        /// Gets the batch command without arguments.
        /// </summary>
        public string[] BatchCommand
        {
            get
            {
                return BATCH_COMMAND;
            }
        }

        /// <summary>
        /// This command can be executed as a batch.
        /// The CrossReference View is opened and the identifier, which is selected
        /// (in the editor and projectorganizer) when starting the batch command, is used
        /// as a search expression.
        /// If cursor/selection is not on an identifier the command stops without any result.
        /// </summary>
        /// <param name="arguments">Arguments from the batch file. Empty array in this case.</param>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }
            // The argument and frame checks match those of ViewCrossReferenceCommand.ExecuteBatch.
            if (arguments.Length > 0)
            {
                throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);
            }
            if (Core.SystemInstances.Engine.Frame == null)
            {
                throw new BatchInteractiveException(this.BatchCommand);
            }


            // Search text. It stays empty unless one of the sources below supplies it.
            string stSelectionOld = string.Empty;

            Guid guidExpressionMeta = Guid.Empty;
            IMetaObject mo = null;

            IView activeView = Core.SystemInstances.Engine.Frame.ActiveView;
            // A browser selection takes precedence over the editor. It yields both the expression
            // and the GUID of the object to read.
            if (activeView is IBrowserCommandsTarget && (activeView as IBrowserCommandsTarget).GetSelectionForCrossReferenceCommand(ref stSelectionOld, ref guidExpressionMeta))
            {

                // Without a primary project, mo stays null and the command ends just below without
                // a result.
                if (Core.SystemInstances.Engine.Projects.PrimaryProject != null)
                {
                    mo = Core.SystemInstances.ObjectMgr.GetObjectToRead(Core.SystemInstances.Engine.Projects.PrimaryProject.Handle, guidExpressionMeta);
                }
                // The view is not opened when the object cannot be read.
                if (mo == null)
                {
                    return;
                }

            }
            else
            {

                // Fallback to the editor in front. It must exist and have a readable object, even
                // when the text finally comes from a focused watch list.
                IEditorView editorView = Core.SystemInstances.Engine.Frame.EditorViewInFront;
                if (editorView == null)
                {
                    return;
                }

                mo = editorView.Editor.GetObjectToRead();
                if (mo == null)
                {
                    return;
                }

                IWatchListView4 wl = null;
                // A focused watch list overrides the editor selection. The first focused control
                // that is a watch list wins.
                Control[] controls = UIHelper.GetFocusedControls();
                foreach (Control c in controls)
                {
                    if (c is IWatchListView)
                    {
                        wl = c as IWatchListView4;
                        break;
                    }
                }

                if (wl != null)
                {
                    bool bIsAddress = false;
                    string stExpression = wl.GetSelectedExpression(false, out bIsAddress);
                    // Only the last member of a dotted path is searched. For example, "a.b.c"
                    // gives "c", and "a." gives an empty string, which ends the command below.
                    if (stExpression.Contains("."))
                    {

                        string[] stValues = stExpression.Split(new Char[] { '.' });

                        if (stValues.Length > 1)
                        {
                            stSelectionOld = stValues[stValues.Length - 1];

                        }

                    }
                    else
                    {
                        stSelectionOld = stExpression;
                    }


                }
                else
                {
                    // Without a watch list, the text at the editor selection is used, the same way
                    // IsVisible reads it.
                    long pPos;
                    int pLength;
                    editorView.GetSelection(out pPos, out pLength);
                    stSelectionOld = mo.Object.GetContentString(ref pPos, ref pLength, true);

                }


                // Empty text from the watch list or the editor ends the command before any view is
                // opened.
                if (string.IsNullOrEmpty(stSelectionOld))
                {
                    return;
                }
            }

            // Activate CrossRefView if existing, if not open new one.
            IView view = Core.SystemInstances.Engine.Frame.OpenView(CrossReferenceViewFactory.TypeGuid, null);
            if (view != null)
            {
                Core.SystemInstances.Engine.Frame.ActiveView = view;
                CrossReferenceView pView = (CrossReferenceView)view;
                if (pView != null)
                {
                    // The search receives both the text and the object it was taken from.
                    pView.ShowCrossReferences(stSelectionOld, mo);
                }

            }
        }

        /// <summary>
        /// Create a set of command line arguments for the batch command.
        /// </summary>
        /// <returns>The created command line arguments.</returns>
        public string[] CreateBatchArguments()
        {
            string[] args = new string[0];

            return args;
        }

        #endregion // IAliasBatchCommand
    }
    #endregion
}
