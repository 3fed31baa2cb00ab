#region

using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

#endregion

namespace PELTELOR.ElreVia.TextList
{
    /// <summary>
    /// The command to add a language
    /// </summary>
    [TypeGuid("{1A26A308-9A8A-4e4e-94D9-BC40E2B92CAF}")]
    [AssociatedOnlineHelpTopic(@"core.Textlist.Textlistcommands.chm::/Add_language.htm")]
    public class AddLanguageCommand : IStandardCommand
    {
        #region IBatchCommand Members

        /// <summary>
        /// The batch command text.
        /// </summary>
        private static readonly String[] BATCH_COMMAND = new String[] {"textlist", "addlanguage"};

        /// <summary>
        /// Adds a language to the list in the active text list editor. No batch arguments are
        /// produced because ExecuteBatch rejects any argument.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            return new String[0];
        }

        #endregion

        #region ICommand Members

        /// <summary>
        /// Returns the Name of the command.
        /// </summary>
        public string ToolTipText
        {
            get { return Name; }
        }

        /// <summary>
        /// Is the command visible?
        /// </summary>
        /// <param name="bContextMenu">The command is called from a context menu</param>
        /// <returns>Returns true if the command is visible</returns>
        public bool IsVisible(bool bContextMenu)
        {
            // Shown only while a text list editor is active, but Enabled checks only that a
            // primary project is open.
            return TextListCommandHelper.TextListEditorActive;
        }

        /// <summary>
        /// Returns the Icon of the command
        /// </summary>
        public Icon LargeIcon
        {
            // The same icon serves both sizes.
            get { return SmallIcon; }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return Strings.TextListAddLanguage_Description; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return Strings.TextListAddLanguage_Name; }
        }

        /// <summary>
        /// Is the command enabled?
        /// </summary>
        /// <returns>Returns true if the command is enabled</returns>
        public bool Enabled
        {
            // Only requires an open primary project. The import and export commands read its
            // handle without a further null check.
            get { return (SystemInstances.Engine.Projects.PrimaryProject != null); }
        }

        /// <summary>
        /// Execute the command.
        /// </summary>
        /// <param name="arguments">
        /// The run-time arguments specified for this command.  These
        /// must not be <see langword="null"/>.
        /// </param>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException(@"arguments");
            }
            // This command takes no arguments. Any argument is an error, reported with 0 as the
            // expected count.
            if (arguments.Length > 0)
            {
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            }

            // When no text list editor is current, the command does nothing.
            TextListEditor textListEditor = TextListCommandHelper.CurrentTextListEditor;
            if (textListEditor != null)
            {
                textListEditor.AddLanguage();
            }
        }

        /// <summary>
        /// Is called after the command was added in UI
        /// </summary>
        public void AddedToUI()
        {
            // Do nothing.
        }

        /// <summary>
        /// Return the Icon of the command
        /// </summary>
        public Icon SmallIcon
        {
            get
            {
                // Loads an icon embedded in this assembly by its manifest resource name. The
                // string must match the resource name the build gives the file.
                return ResourceHelper.LoadIcon(GetType(),
                                               @"PELTELOR.ElreVia.TextList.Resources.AddLanguageSmall.ico");
            }
        }

        /// <summary>
        /// Is called after the command was removed from UI
        /// </summary>
        public void RemovedFromUI()
        {
            // Do nothing.
        }

        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <value>The category.</value>
        public Guid Category
        {
            get { return TextListCommandCategory.Guid; }
        }

        /// <summary>
        /// Gets the batch command.
        /// </summary>
        /// <value>The batch command.</value>
        public string[] BatchCommand
        {
            // Returns the same static array on every call.
            get { return BATCH_COMMAND; }
        }

        #endregion
    }

    /// <summary>
    /// The command to remove a language
    /// </summary>
    [TypeGuid("{A36E8F54-4CD8-44c5-B8B4-E537AC822BEF}")]
    [AssociatedOnlineHelpTopic(@"core.Textlist.Textlistcommands.chm::/Remove_language.htm")]
    public class RemoveLanguageCommand : IStandardCommand
    {
        #region IBatchCommand Members

        /// <summary>
        /// The batch command text.
        /// </summary>
        private static readonly String[] BATCH_COMMAND = new String[] {"textlist", "removelanguage"};

        /// <summary>
        /// Removes a language from the list in the active text list editor. No batch arguments are
        /// produced because ExecuteBatch rejects any argument.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            return new String[0];
        }

        #endregion

        #region ICommand Members

        /// <summary>
        /// Returns the Name of the command.
        /// </summary>
        public string ToolTipText
        {
            get { return Name; }
        }

        /// <summary>
        /// Is the command visible?
        /// </summary>
        /// <param name="bContextMenu">The command is called from a context menu</param>
        /// <returns>Returns true if the command is visible</returns>
        public bool IsVisible(bool bContextMenu)
        {
            return TextListCommandHelper.TextListEditorActive;
        }

        /// <summary>
        /// Returns the Icon of the command.
        /// </summary>
        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return Strings.TextListRemoveLanguage_Description; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return Strings.TextListRemoveLanguage_Name; }
        }

        /// <summary>
        /// Is the command enabled?
        /// </summary>
        /// <returns>Returns true if the command is enabled</returns>
        public bool Enabled
        {
            get { return (SystemInstances.Engine.Projects.PrimaryProject != null); }
        }

        /// <summary>
        /// Execute the command.
        /// </summary>
        /// <param name="arguments">
        /// The run-time arguments specified for this command.  These
        /// must not be <see langword="null"/>.
        /// </param>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException(@"arguments");
            }
            if (arguments.Length > 0)
            {
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            }

            // When no text list editor is current, the command does nothing.
            TextListEditor textListEditor = TextListCommandHelper.CurrentTextListEditor;
            if (textListEditor != null)
            {
                textListEditor.RemoveLanguage();
            }
        }

        /// <summary>
        /// Is called after the command was added in UI
        /// </summary>
        public void AddedToUI()
        {
            // Do nothing.
        }

        /// <summary>
        /// Returns the Icon of the command
        /// </summary>
        public Icon SmallIcon
        {
            get
            {
                return ResourceHelper.LoadIcon(GetType(),
                                               @"PELTELOR.ElreVia.TextList.Resources.RemoveLanguageSmall.ico");
            }
        }

        /// <summary>
        /// Is called after the command was removed from UI
        /// </summary>
        public void RemovedFromUI()
        {
            // Do nothing.
        }

        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <value>The category.</value>
        public Guid Category
        {
            get { return TextListCommandCategory.Guid; }
        }

        /// <summary>
        /// Gets the batch command.
        /// </summary>
        /// <value>The batch command.</value>
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }

    /// <summary>
    /// The command to insert a text
    /// </summary>
    [TypeGuid("{BF3179BE-A7D9-4214-8FA7-56AF10E7FE9E}")]
    [AssociatedOnlineHelpTopic(@"elrevia.chm::/insert_text.htm")]
    public class InsertTextCommand : IStandardCommand
    {
        #region IBatchCommand Members

        /// <summary>
        /// Inserts a new text into the list shown in the active text list editor. No batch
        /// arguments are produced.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            return new String[0];
        }

        /// <summary>
        /// Is called after the command was added in UI
        /// </summary>
        public void AddedToUI()
        {
            // Do nothing.
        }

        /// <summary>
        /// Is called after the command was removed from UI
        /// </summary>
        public void RemovedFromUI()
        {
            // Do nothing.
        }

        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <value>The category.</value>
        public Guid Category
        {
            get { return TextListCommandCategory.Guid; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return Strings.InsertTextCommand_Name; }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return Strings.InsertTextCommand_Description; }
        }

        /// <summary>
        /// Returns the description of the command.
        /// </summary>
        public string ToolTipText
        {
            // This command shows its description as the tool tip, while the other text list
            // commands here show their name.
            get { return Description; }
        }

        /// <summary>
        /// Returns the Icon of the command
        /// </summary>
        public Icon SmallIcon
        {
            get
            {
                return ResourceHelper.LoadIcon(GetType(),
                                               @"PELTELOR.ElreVia.TextList.Resources.AddTextSmall.ico");
            }
        }

        /// <summary>
        /// Returns the Icon of the command
        /// </summary>
        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        /// <summary>
        /// Is the command enabled?
        /// </summary>
        /// <returns>Returns true if the command is enabled</returns>
        public bool Enabled
        {
            get
            {
                // The checks short-circuit, so CurrentTextListEditor is only read while an editor
                // is active. Exactly one selected row is required because ExecuteBatch inserts at
                // SelectedRowIndices[0].
                return TextListCommandHelper.TextListEditorActive &&
                       !TextListCommandHelper.CurrentTextListEditor.ReadOnly &&
                       TextListCommandHelper.CurrentTextListEditor.SelectedRowIndices.Length == 1;
            }
        }

        /// <summary>
        /// Is the command visible?
        /// </summary>
        /// <param name="bContextMenu">The command is called from a context menu</param>
        /// <returns>Returns true if the command is visible</returns>
        public bool IsVisible(bool bContextMenu)
        {
            // Shown only for lists that implement ITextListObject2 and are not global text lists,
            // so the global list editor never offers this command.
            return TextListCommandHelper.TextListEditorActive &&
                   TextListCommandHelper.CurrentTextListEditor.GetObjectToRead().Object is ITextListObject2 &&
                   !(TextListCommandHelper.CurrentTextListEditor.GetObjectToRead().Object is IGlobalTextListObject);
        }

        /// <summary>
        /// Returns the command as an array of strings for batch mode execution.
        /// </summary>
        /// <value>The batch command.</value>
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        /// <summary>
        /// The batch command text.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new String[] {"textlist", "inserttext"};

        /// <summary>
        /// Execute the command.
        /// </summary>
        /// <param name="arguments">
        /// The run-time arguments specified for this command.  These
        /// must not be <see langword="null"/>.
        /// </param>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException(@"arguments");
            }
            // Inserting needs the interactive main window. Without a frame, as in a pure batch
            // run, the command refuses with BatchInteractiveException.
            if (SystemInstances.Engine.Frame == null)
            {
                throw new BatchInteractiveException(BatchCommand);
            }

            // Does nothing without a current editor or a selected row. The new text goes in at
            // the first selected row.
            TextListEditor textListEditor = TextListCommandHelper.CurrentTextListEditor;
            if (textListEditor != null && textListEditor.SelectedRowIndices.Length > 0)
            {
                textListEditor.InsertNewText(textListEditor.SelectedRowIndices[0]);
            }
        }

        #endregion
    }

    /// <summary>
    /// The command to import all txt Text lists
    /// </summary>
    [TypeGuid("{79F702F4-A03F-4a0d-B7EA-D0F50C0F3113}")]
    [AssociatedOnlineHelpTopic(@"core.Textlist.Textlistcommands.chm::/Import_all_Unicode_txt_Text_List_Files.htm")]
    public class ImportAllTxtFilesTextListCommand : IStandardCommand
    {
        #region IBatchCommand Members

        /// <summary>
        /// The batch command text.
        /// </summary>
        private static readonly String[] BATCH_COMMAND = new String[] {"textlist", "importalltxtfiles"};

        /// <summary>
        /// Imports every text list in the primary project from a txt file named after the list.
        /// Failures are gathered into one error message at the end.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            return new String[0];
        }

        #endregion

        #region ICommand Members

        /// <summary>
        /// Returns the Name of the command.
        /// </summary>
        public string ToolTipText
        {
            get { return Name; }
        }

        /// <summary>
        /// Is the command visible?
        /// </summary>
        /// <param name="bContextMenu">The command is called from a context menu</param>
        /// <returns>Returns true if the command is visible</returns>
        public bool IsVisible(bool bContextMenu)
        {
            // Shown only while a text list editor is active, although the command works on every
            // text list in the project.
            return TextListCommandHelper.TextListEditorActive;
        }

        /// <summary>
        /// Return the Icon of the command
        /// </summary>
        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return Strings.TextListImportAllTxt_Description; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return Strings.TextListImportAllTxt_Name; }
        }

        /// <summary>
        /// Is the command enabled?
        /// </summary>
        /// <returns>Returns true if the command is enabled</returns>
        public bool Enabled
        {
            get { return (SystemInstances.Engine.Projects.PrimaryProject != null); }
        }

        /// <summary>
        /// Execute the command.
        /// </summary>
        /// <param name="arguments">
        /// The run-time arguments specified for this command.  These
        /// must not be <see langword="null"/>.
        /// </param>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException(@"arguments");
            }
            if (arguments.Length > 0)
            {
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            }

            // Enabled makes sure a primary project exists for UI calls; this line needs it.
            int projektHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(projektHandle);
            ArrayList errors = new ArrayList();

            // A null result is treated as a project without objects. Nothing is imported and no
            // message is shown.
            if (objectGuids != null)
            {
                foreach (Guid objectGuid in objectGuids)
                {
                    IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(projektHandle,
                                                                                                 objectGuid);
                    // The type is tested on the stub, so only text lists are loaded in full.
                    if (typeof (ITextListObject).IsAssignableFrom(
                            metaObjectStub.ObjectType))
                    {
                        // The stub's project handle and guid are the same values used for the
                        // lookup above.
                        IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(
                            metaObjectStub.ProjectHandle,
                            metaObjectStub.ObjectGuid);
                        // The name is the one that the txt exports write: a list below another
                        // object gets the parent's name in front. For example, parent Device and
                        // list Errors give Device.Errors.txt, a list without a parent Errors.txt.
                        string fileName = metaObject.Name + @".txt";
                        if (metaObjectStub.ParentObjectGuid != Guid.Empty)
                            fileName = SystemInstances.ObjectMgr.GetMetaObjectStub(projektHandle, metaObjectStub.ParentObjectGuid).Name + "." + fileName;

                        // Uses the same path rule, with false, as the export commands, so an
                        // exported file is found again when the file names match.
                        string filePathName = Utilities.GetGlobalTextListFilePath(fileName, false);

                        // Every file is passed to Import as UCSASCII, whatever encoding it was
                        // written in; the reader below decides how bytes become text.
                        TextListFileType fileType = TextListFileType.UCSASCII;

                        try
                        {
                            // Import changes the list, so it needs the modifiable copy. A read
                            // copy that already counts as modifiable is used as is, without a
                            // second fetch.
                            if (!SystemInstances.ObjectMgr.IsObjectToModify(metaObject))
                            {
                                // get Object to Modify
                                metaObject = SystemInstances.ObjectMgr.GetObjectToModify(projektHandle,
                                                                                         objectGuid);
                            }
                            // An object whose stub type matches but whose content is not an
                            // ITextListObject is skipped without an error.
                            ITextListObject textListObject = metaObject.Object as ITextListObject;

                            if (textListObject != null)
                            {
                                // FileMode.Open throws when the file is missing. The exception is
                                // caught below and reported, and the remaining lists are still
                                // imported.
                                using (FileStream fileStream = new FileStream(filePathName, FileMode.Open, FileAccess.Read))
                                {
                                    // This reader detects a byte order mark, so a file from the
                                    // Unicode export (UTF-16 with a mark) and a UTF-8 file with a mark
                                    // both decode correctly. A file without a mark is decoded as
                                    // UTF-8.
                                    StreamReader reader = new StreamReader(fileStream);

                                    // The whole file is read into one string before Import sees any of
                                    // it.
                                    string buff = reader.ReadToEnd();

                                    textListObject.Import(buff, fileType);

                                    // Closing the reader also closes the underlying stream, so the
                                    // second Close has nothing left to do.
                                    reader.Close();
                                    fileStream.Close();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Failures are collected instead of rethrown, so one bad file never
                            // stops the remaining lists.
                            errors.Add(e.Message);
                        }
                        finally
                        {
                            // Runs after a successful import and after a failure alike, so a list
                            // fetched for modification is always handed back before the next list
                            // is processed. A copy that is not held for modification skips this
                            // step.
                            if (metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(metaObject))
                            {
                                // cancel ObjectToModify
                                SystemInstances.ObjectMgr.SetObject(metaObject, true, this);
                                // metaObject is declared inside the loop, so this reset affects
                                // only the current list.
                                metaObject = null;
                            }
                        }
                    }
                }
            }

            // The message is built only after every list was tried, and only when at least one
            // import failed. When all imports succeed, nothing is shown.
            if (errors.Count > 0)
            {
                // Joins the collected failure messages under the ImportAllTxtFilesFailed heading
                // into one text for a single error box.
                string message = TextListCommandHelper.BuildMessageBoxText(errors, Strings.ImportAllTxtFilesFailed, 10);
                SystemInstances.Engine.MessageService.Error(message);
            }
        }

        /// <summary>
        /// Is called after the command was added in UI
        /// </summary>
        public void AddedToUI()
        {
            // Do nothing.
        }

        /// <summary>
        /// Returns the Icon of the command
        /// </summary>
        public Icon SmallIcon
        {
            get
            {
                return ResourceHelper.LoadIcon(GetType(),
                                               @"PELTELOR.ElreVia.TextList.Resources.ImportSmall.ico");
            }
        }

        /// <summary>
        /// Is called after the command was removed from UI
        /// </summary>
        public void RemovedFromUI()
        {
            // Do nothing.
        }

        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <value>The category.</value>
        public Guid Category
        {
            get { return TextListCommandCategory.Guid; }
        }

        /// <summary>
        /// Gets the batch command.
        /// </summary>
        /// <value>The batch command.</value>
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }


    /// <summary>
    /// The command to export all unicode text lists
    /// </summary>
    [TypeGuid("{71775307-438E-4d4e-896A-A9F3082A9AA2}")]
    [AssociatedOnlineHelpTopic(@"core.Textlist.Textlistcommands.chm::/Export_All_Unicode_txt_Text_List_Files.htm")]
    public class ExportAllUnicodeTxtFilesTextListCommand : IStandardCommand
    {
        #region IBatchCommand Members

        /// <summary>
        /// The batch command text.
        /// </summary>
        private static readonly String[] BATCH_COMMAND = new String[]
                                                             {"textlist", "exportallunicodetxtfiles"};

        /// <summary>
        /// Writes each text list in the primary project to a UTF-16 txt file whose name combines
        /// the parent name and the list name.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            return new String[0];
        }

        #endregion

        #region ICommand Members

        /// <summary>
        /// Returns the Name of the command.
        /// </summary>
        public string ToolTipText
        {
            get { return Name; }
        }

        /// <summary>
        /// Is the command visible?
        /// </summary>
        /// <param name="bContextMenu">The command is called from a context menu</param>
        /// <returns>Returns true if the command is visible</returns>
        public bool IsVisible(bool bContextMenu)
        {
            return TextListCommandHelper.TextListEditorActive;
        }

        /// <summary>
        /// Return the Icon of the command
        /// </summary>
        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return Strings.TextListExportAllUnicodeTxt_Description; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return Strings.TextListExportAllUnicodeTxt_Name; }
        }

        /// <summary>
        /// Is the command enabled?
        /// </summary>
        /// <returns>Returns true if the command is enabled</returns>
        public bool Enabled
        {
            get { return (SystemInstances.Engine.Projects.PrimaryProject != null); }
        }

        /// <summary>
        /// Execute the command.
        /// </summary>
        /// <param name="arguments">
        /// The run-time arguments specified for this command.  These
        /// must not be <see langword="null"/>.
        /// </param>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException(@"arguments");
            }
            if (arguments.Length > 0)
            {
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            }

            int projektHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(projektHandle);
            ArrayList errors = new ArrayList();

            if (objectGuids != null)
            {
                foreach (Guid objectGuid in objectGuids)
                {
                    IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(projektHandle,
                                                                                                 objectGuid);

                    if (typeof (ITextListObject).IsAssignableFrom(
                            metaObjectStub.ObjectType))
                    {
                        // Export only reads the list, so no modifiable copy is fetched and none
                        // has to be released.
                        IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(projektHandle, objectGuid);

                        string fileName = metaObject.Name + @".txt";
                        // Lists below another object get the parent's name in front. For example,
                        // parent Device and list Errors give Device.Errors.txt, while a list
                        // without a parent stays Errors.txt.
                        if (metaObjectStub.ParentObjectGuid != Guid.Empty)
                        {
                            IMetaObjectStub metaObjectStubParent =
                                SystemInstances.ObjectMgr.GetMetaObjectStub(projektHandle,
                                                                            metaObjectStub.ParentObjectGuid);
                            //insert the name of the parent object
                            fileName = metaObjectStubParent.Name + "." + fileName;
                        }

                        string filePathName = Utilities.GetGlobalTextListFilePath(fileName, false);

                        try
                        {
                            ITextListObject textListObject = metaObject.Object as ITextListObject;

                            if (textListObject != null)
                            {
                                // FileMode.Create replaces an existing file of the same name or
                                // creates a new one.
                                using (FileStream fileStream = new FileStream(filePathName, FileMode.Create))
                                {
                                    // Encoding.Unicode writes UTF-16 little-endian with a byte order
                                    // mark, which the all-files import reader recognises.
                                    StreamWriter writer = new StreamWriter(fileStream, Encoding.Unicode);

                                    textListObject.Dump(writer);

                                    // The writer is flushed first so its buffered, encoded text
                                    // reaches the stream before the stream itself is flushed.
                                    writer.Flush();
                                    fileStream.Flush();

                                    // Closing the writer also closes the file stream; the second Close
                                    // does nothing more.
                                    writer.Close();
                                    fileStream.Close();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Errors such as a write-protected file go to the debug output and are
                            // reported at the end, and the loop goes on with the next list.
                            Debug.WriteLine(e.ToString());
                            errors.Add(e.Message);
                            //catch exception in case of write protection
                        }
                    }
                }
            }

            if (errors.Count > 0)
            {
                string message = String.Join(Environment.NewLine, (string[]) errors.ToArray(typeof (string)));
                SystemInstances.Engine.MessageService.Error(message);
            }
        }

        /// <summary>
        /// Is called after the command was added in UI
        /// </summary>
        public void AddedToUI()
        {
            // Do nothing.
        }

        /// <summary>
        /// Returns the Icon of the command
        /// </summary>
        public Icon SmallIcon
        {
            get
            {
                return ResourceHelper.LoadIcon(GetType(),
                                               @"PELTELOR.ElreVia.TextList.Resources.ImportSmall.ico");
            }
        }

        /// <summary>
        /// Is called after the command was removed from UI
        /// </summary>
        public void RemovedFromUI()
        {
            // Do nothing.
        }

        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <value>The category.</value>
        public Guid Category
        {
            get { return TextListCommandCategory.Guid; }
        }

        /// <summary>
        /// Gets the batch command.
        /// </summary>
        /// <value>The batch command.</value>
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }

    /// <summary>
    /// The command to export all Text lists as txt
    /// </summary>
    [TypeGuid("{91CC8D4F-EB03-48ec-B54D-6D6FD92C2623}")]
    [AssociatedOnlineHelpTopic(@"core.Textlist.Textlistcommands.chm::/Export_All_txt_Text_List_Files.htm")]
    public class ExportAllTxtFilesTextListCommand : IStandardCommand
    {
        #region IBatchCommand Members

        /// <summary>
        /// The batch command text.
        /// </summary>
        private static readonly String[] BATCH_COMMAND = new String[]
                                                             {"textlist", "exportalltxtfiles"};

        /// <summary>
        /// Writes each text list in the primary project to an ANSI txt file whose name combines the
        /// parent name and the list name.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            return new String[0];
        }

        #endregion

        #region ICommand Members

        /// <summary>
        /// Returns the Name of the command.
        /// </summary>
        public string ToolTipText
        {
            get { return Name; }
        }

        /// <summary>
        /// Is the command visible?
        /// </summary>
        /// <param name="bContextMenu">The command is called from a context menu</param>
        /// <returns>Returns true if the command is visible</returns>
        public bool IsVisible(bool bContextMenu)
        {
            return TextListCommandHelper.TextListEditorActive;
        }

        /// <summary>
        /// Return the Icon of the command
        /// </summary>
        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return Strings.TextListExportAllTxt_Description; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return Strings.TextListExportAllTxt_Name; }
        }

        /// <summary>
        /// Is the command enabled?
        /// </summary>
        /// <returns>Returns true if the command is enabled</returns>
        public bool Enabled
        {
            get { return (SystemInstances.Engine.Projects.PrimaryProject != null); }
        }

        /// <summary>
        /// Execute the command.
        /// </summary>
        /// <param name="arguments">
        /// The run-time arguments specified for this command.  These
        /// must not be <see langword="null"/>.
        /// </param>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException(@"arguments");
            }
            if (arguments.Length > 0)
            {
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            }

            int projektHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(projektHandle);
            ArrayList errors = new ArrayList();

            if (objectGuids != null)
            {
                foreach (Guid objectGuid in objectGuids)
                {
                    IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(projektHandle,
                                                                                                 objectGuid);
                    if (typeof (ITextListObject).IsAssignableFrom(
                            metaObjectStub.ObjectType))
                    {
                        IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(projektHandle, objectGuid);

                        string fileName = metaObject.Name + @".txt";
                        // Same naming rule as the Unicode txt export. For example, parent Device
                        // and list Errors give Device.Errors.txt.
                        if (metaObjectStub.ParentObjectGuid != Guid.Empty)
                        {
                            IMetaObjectStub metaObjectStubParent =
                                SystemInstances.ObjectMgr.GetMetaObjectStub(projektHandle,
                                                                            metaObjectStub.ParentObjectGuid);
                            //insert the name of the parent object
                            fileName = metaObjectStubParent.Name + "." + fileName;
                        }

                        string filePathName = Utilities.GetGlobalTextListFilePath(fileName, false);

                        try
                        {
                            ITextListObject textListObject = metaObject.Object as ITextListObject;

                            if (textListObject != null)
                            {
                                using (FileStream fileStream = new FileStream(filePathName, FileMode.Create))
                                {
                                    // Encoding.Default is the system's ANSI code page, so characters
                                    // outside that page are not kept as written.
                                    StreamWriter writer = new StreamWriter(fileStream, Encoding.Default);

                                    textListObject.Dump(writer);

                                    writer.Flush();
                                    fileStream.Flush();

                                    writer.Close();
                                    fileStream.Close();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // As in the Unicode export, a failed file is logged for debugging and
                            // reported at the end, and the other lists are still written.
                            Debug.WriteLine(e.ToString());
                            errors.Add(e.Message);
                            //catch exception in case of write protection
                        }
                    }
                }
            }

            if (errors.Count > 0)
            {
                string message = String.Join(Environment.NewLine, (string[]) errors.ToArray(typeof (string)));
                SystemInstances.Engine.MessageService.Error(message);
            }
        }

        /// <summary>
        /// Is called after the command was added in UI
        /// </summary>
        public void AddedToUI()
        {
            // Do nothing.
        }

        /// <summary>
        /// Returns the Icon of the command
        /// </summary>
        public Icon SmallIcon
        {
            get
            {
                return ResourceHelper.LoadIcon(GetType(),
                                               @"PELTELOR.ElreVia.TextList.Resources.ImportSmall.ico");
            }
        }

        /// <summary>
        /// Is called after the command was removed from UI
        /// </summary>
        public void RemovedFromUI()
        {
            // Do nothing.
        }

        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <value>The category.</value>
        public Guid Category
        {
            get { return TextListCommandCategory.Guid; }
        }

        /// <summary>
        /// Gets the batch command.
        /// </summary>
        /// <value>The batch command.</value>
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }

    /// <summary>
    /// The command to export all xml text lists
    /// </summary>
    [TypeGuid("{78599C10-E4DE-4521-9653-257F02F520FB}")]
    [AssociatedOnlineHelpTopic(@"core.Textlist.Textlistcommands.chm::/Export_all_xml_text_list_files.htm")]
    public class ExportAllXmlFilesTextListCommand : IStandardCommand
    {
        #region IBatchCommand Members

        /// <summary>
        /// The batch command text.
        /// </summary>
        private static readonly String[] BATCH_COMMAND = new String[]
                                                             {"textlist", "exportallxmlfiles"};

        /// <summary>
        /// Writes each text list in the primary project as XML to a UTF-8 file whose name combines
        /// the parent name and the list name.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            return new String[0];
        }

        #endregion

        #region ICommand Members

        /// <summary>
        /// Returns the Name of the command.
        /// </summary>
        public string ToolTipText
        {
            get { return Name; }
        }

        /// <summary>
        /// Is the command visible?
        /// </summary>
        /// <param name="bContextMenu">The command is called from a context menu</param>
        /// <returns>Returns true if the command is visible</returns>
        public bool IsVisible(bool bContextMenu)
        {
            return TextListCommandHelper.TextListEditorActive;
        }

        /// <summary>
        /// Return the Icon of the command
        /// </summary>
        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return Strings.TextListExportAllXML_Description; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return Strings.TextListExportAllXML_Name; }
        }

        /// <summary>
        /// Is the command enabled?
        /// </summary>
        /// <returns>Returns true if the command is enabled</returns>
        public bool Enabled
        {
            get { return (SystemInstances.Engine.Projects.PrimaryProject != null); }
        }

        /// <summary>
        /// Execute the command.
        /// </summary>
        /// <param name="arguments">
        /// The run-time arguments specified for this command.  These
        /// must not be <see langword="null"/>.
        /// </param>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException(@"arguments");
            }
            if (arguments.Length > 0)
            {
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            }

            int projektHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(projektHandle);
            ArrayList errors = new ArrayList();

            if (objectGuids != null)
            {
                foreach (Guid objectGuid in objectGuids)
                {
                    IMetaObjectStub metaObjectStub =
                        SystemInstances.ObjectMgr.GetMetaObjectStub(projektHandle, objectGuid);
                    if (typeof (ITextListObject).IsAssignableFrom(
                            metaObjectStub.ObjectType))
                    {
                        IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(projektHandle, objectGuid);

                        // Same naming rule as the txt exports. For example, parent Device and list
                        // Errors give Device.Errors.xml.
                        string fileName = metaObject.Name + @".xml";
                        if (metaObjectStub.ParentObjectGuid != Guid.Empty)
                        {
                            IMetaObjectStub metaObjectStubParent =
                                SystemInstances.ObjectMgr.GetMetaObjectStub(projektHandle,
                                                                            metaObjectStub.ParentObjectGuid);
                            //insert the name of the parent object
                            fileName = metaObjectStubParent.Name + "." + fileName;
                        }

                        string filePathName = Utilities.GetGlobalTextListFilePath(fileName, false);

                        try
                        {
                            ITextListObject textListObject = metaObject.Object as ITextListObject;

                            if (textListObject != null)
                            {
                                using (FileStream fileStream = new FileStream(filePathName, FileMode.Create))
                                {
                                    // Without an encoding argument, StreamWriter writes UTF-8 without
                                    // a byte order mark.
                                    StreamWriter writer = new StreamWriter(fileStream);
                                    // Dump gets the XML writer, which sends its output through the
                                    // stream writer above into the file.
                                    XmlTextWriter xmlWriter = new XmlTextWriter(writer);

                                    textListObject.Dump(xmlWriter);

                                    writer.Flush();
                                    fileStream.Flush();

                                    writer.Close();
                                    fileStream.Close();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure is logged for debugging and reported at the end; the
                            // remaining lists are still exported.
                            Debug.WriteLine(e.ToString());
                            errors.Add(e.Message);
                            //catch exception in case of write protection
                        }
                    }
                }
            }

            if (errors.Count > 0)
            {
                string message = String.Join(Environment.NewLine, (string[]) errors.ToArray(typeof (string)));
                SystemInstances.Engine.MessageService.Error(message);
            }
        }

        /// <summary>
        /// Is called after the command was added in UI
        /// </summary>
        public void AddedToUI()
        {
            // Do nothing.
        }

        /// <summary>
        /// Returns the Icon of the command
        /// </summary>
        public Icon SmallIcon
        {
            get
            {
                return ResourceHelper.LoadIcon(GetType(),
                                               @"PELTELOR.ElreVia.TextList.Resources.ExportXMLSmall.ico");
            }
        }

        /// <summary>
        /// Is called after the command was removed from UI
        /// </summary>
        public void RemovedFromUI()
        {
            // Do nothing.
        }

        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <value>The category.</value>
        public Guid Category
        {
            get { return TextListCommandCategory.Guid; }
        }

        /// <summary>
        /// Gets the batch command.
        /// </summary>
        /// <value>The batch command.</value>
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }

    /// <summary>
    /// The command to export all unicode xml text lists
    /// </summary>
    [TypeGuid("{5FE4C666-C36B-4885-AA1F-A814604143AD}")]
    [AssociatedOnlineHelpTopic(@"core.Textlist.Textlistcommands.chm::/Export_All_Unicode_xml_Text_List_Files.htm")]
    public class ExportAllUnicodeXmlFilesTextListCommand : IStandardCommand
    {
        #region IBatchCommand Members

        /// <summary>
        /// The batch command text.
        /// </summary>
        private static readonly String[] BATCH_COMMAND = new String[]
                                                             {"textlist", "exportallunicodexmlfiles"};

        /// <summary>
        /// Writes each text list in the primary project as XML to a UTF-16 file whose name
        /// combines the parent name and the list name.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            return new String[0];
        }

        #endregion

        #region ICommand Members

        /// <summary>
        /// Returns the Name of the command.
        /// </summary>
        public string ToolTipText
        {
            get { return Name; }
        }

        /// <summary>
        /// Is the command visible?
        /// </summary>
        /// <param name="bContextMenu">The command is called from a context menu</param>
        /// <returns>Returns true if the command is visible</returns>
        public bool IsVisible(bool bContextMenu)
        {
            return TextListCommandHelper.TextListEditorActive;
        }

        /// <summary>
        /// Return the Icon of the command
        /// </summary>
        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return Strings.TextListExportAllUnicodeXML_Description; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return Strings.TextListExportAllUnicodeXML_Name; }
        }

        /// <summary>
        /// Is the command enabled?
        /// </summary>
        /// <returns>Returns true if the command is enabled</returns>
        public bool Enabled
        {
            get { return (SystemInstances.Engine.Projects.PrimaryProject != null); }
        }

        /// <summary>
        /// Execute the command.
        /// </summary>
        /// <param name="arguments">
        /// The run-time arguments specified for this command.  These
        /// must not be <see langword="null"/>.
        /// </param>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException(@"arguments");
            }
            if (arguments.Length > 0)
            {
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            }

            int projektHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(projektHandle);
            ArrayList errors = new ArrayList();

            if (objectGuids != null)
            {
                foreach (Guid objectGuid in objectGuids)
                {
                    IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(projektHandle,
                                                                                                 objectGuid);
                    if (typeof (ITextListObject).IsAssignableFrom(
                            metaObjectStub.ObjectType))
                    {
                        IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(projektHandle, objectGuid);

                        // Same naming rule as the txt exports, so parent Device and list Errors
                        // give Device.Errors.xml.
                        string fileName = metaObject.Name + @".xml";
                        if (metaObjectStub.ParentObjectGuid != Guid.Empty)
                        {
                            IMetaObjectStub metaObjectStubParent =
                                SystemInstances.ObjectMgr.GetMetaObjectStub(projektHandle,
                                                                            metaObjectStub.ParentObjectGuid);
                            //insert the name of the parent object
                            fileName = metaObjectStubParent.Name + "." + fileName;
                        }

                        string filePathName = Utilities.GetGlobalTextListFilePath(fileName, false);

                        try
                        {
                            ITextListObject textListObject = metaObject.Object as ITextListObject;

                            if (textListObject != null)
                            {
                                using (FileStream fileStream = new FileStream(filePathName, FileMode.Create))
                                {
                                    // UTF-16 little-endian with a byte order mark, the same encoding
                                    // as the Unicode txt export.
                                    StreamWriter writer = new StreamWriter(fileStream, Encoding.Unicode);
                                    XmlTextWriter xmlWriter = new XmlTextWriter(writer);

                                    textListObject.Dump(xmlWriter);

                                    writer.Flush();
                                    fileStream.Flush();

                                    writer.Close();
                                    fileStream.Close();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure is logged for debugging and reported at the end; the
                            // remaining lists are still exported.
                            Debug.WriteLine(e.ToString());
                            errors.Add(e.Message);
                            //catch exception in case of write protection
                        }
                    }
                }
            }

            if (errors.Count > 0)
            {
                string message = String.Join(Environment.NewLine, (string[]) errors.ToArray(typeof (string)));
                SystemInstances.Engine.MessageService.Error(message);
            }
        }

        /// <summary>
        /// Is called after the command was added in UI
        /// </summary>
        public void AddedToUI()
        {
            // Do nothing.
        }

        /// <summary>
        /// Returns the Icon of the command
        /// </summary>
        public Icon SmallIcon
        {
            get
            {
                return ResourceHelper.LoadIcon(GetType(),
                                               @"PELTELOR.ElreVia.TextList.Resources.ExportXMLSmall.ico");
            }
        }

        /// <summary>
        /// Is called after the command was removed from UI
        /// </summary>
        public void RemovedFromUI()
        {
            // Do nothing.
        }

        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <value>The category.</value>
        public Guid Category
        {
            get { return TextListCommandCategory.Guid; }
        }

        /// <summary>
        /// Gets the batch command.
        /// </summary>
        /// <value>The batch command.</value>
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }

    /// <summary>
    /// The command to import a Text list unicode file
    /// </summary>
    [TypeGuid("{96FFC394-37E6-4438-A5D6-D77983A6354B}")]
    [AssociatedOnlineHelpTopic(@"core.Textlist.Textlistcommands.chm::/Import_Unicode_txt_Text_List.htm")]
    public class ImportTextListCommand : IStandardCommand
    {
        #region IBatchCommand Members

        /// <summary>
        /// The batch command text.
        /// </summary>
        private static readonly String[] BATCH_COMMAND = new String[] {"textlist", "import"};

        /// <summary>
        /// Imports a file into the list in the active text list editor; ImportFromFile handles the
        /// file itself.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            return new String[0];
        }

        #endregion

        #region ICommand Members

        /// <summary>
        /// Returns the Name of the command.
        /// </summary>
        public string ToolTipText
        {
            get { return Name; }
        }

        /// <summary>
        /// Is the command visible?
        /// </summary>
        /// <param name="bContextMenu">The command is called from a context menu</param>
        /// <returns>Returns true if the command is visible</returns>
        public bool IsVisible(bool bContextMenu)
        {
            return TextListCommandHelper.TextListEditorActive;
        }

        /// <summary>
        /// Return the Icon of the command
        /// </summary>
        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return Strings.TextListImport_Description; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return Strings.TextListImport_Name; }
        }

        /// <summary>
        /// Is the command enabled?
        /// </summary>
        /// <returns>Returns true if the command is enabled</returns>
        public bool Enabled
        {
            get { return (SystemInstances.Engine.Projects.PrimaryProject != null); }
        }

        /// <summary>
        /// Execute the command.
        /// </summary>
        /// <param name="arguments">
        /// The run-time arguments specified for this command.  These
        /// must not be <see langword="null"/>.
        /// </param>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException(@"arguments");
            }
            if (arguments.Length > 0)
            {
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            }

            // When no text list editor is current, the command does nothing.
            TextListEditor textListEditor = TextListCommandHelper.CurrentTextListEditor;
            if (textListEditor != null)
            {
                textListEditor.ImportFromFile();
            }
        }

        /// <summary>
        /// Is called after the command was added in UI
        /// </summary>
        public void AddedToUI()
        {
            // Do nothing.
        }

        /// <summary>
        /// Returns the Icon of the command
        /// </summary>
        public Icon SmallIcon
        {
            get
            {
                return ResourceHelper.LoadIcon(GetType(),
                                               @"PELTELOR.ElreVia.TextList.Resources.ImportSmall.ico");
            }
        }

        /// <summary>
        /// Is called after the command was removed from UI
        /// </summary>
        public void RemovedFromUI()
        {
            // Do nothing.
        }

        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <value>The category.</value>
        public Guid Category
        {
            get { return TextListCommandCategory.Guid; }
        }

        /// <summary>
        /// Gets the batch command.
        /// </summary>
        /// <value>The batch command.</value>
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }
}
