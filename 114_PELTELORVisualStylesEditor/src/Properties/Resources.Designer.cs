namespace PELTELOR.VisualStylesEditor.Properties
{

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PELTELOR.VisualStylesEditor.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unable to start Visual Styles Editor.
        /// </summary>
        internal static string CannotStartVisualStylesEditor
        {
            get
            {
                return ResourceManager.GetString("CannotStartVisualStylesEditor", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Edit.
        /// </summary>
        internal static string Edit
        {
            get
            {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Copy.
        /// </summary>
        internal static string EditCopy_Name
        {
            get
            {
                return ResourceManager.GetString("EditCopy_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Copy.
        /// </summary>
        internal static string EditCopy_Tooltip
        {
            get
            {
                return ResourceManager.GetString("EditCopy_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cut.
        /// </summary>
        internal static string EditCut_Name
        {
            get
            {
                return ResourceManager.GetString("EditCut_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cut.
        /// </summary>
        internal static string EditCut_Tooltip
        {
            get
            {
                return ResourceManager.GetString("EditCut_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Delete.
        /// </summary>
        internal static string EditDelete_Name
        {
            get
            {
                return ResourceManager.GetString("EditDelete_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Delete.
        /// </summary>
        internal static string EditDelete_Tooltip
        {
            get
            {
                return ResourceManager.GetString("EditDelete_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Paste.
        /// </summary>
        internal static string EditPaste_Name
        {
            get
            {
                return ResourceManager.GetString("EditPaste_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Paste.
        /// </summary>
        internal static string EditPaste_Tooltip
        {
            get
            {
                return ResourceManager.GetString("EditPaste_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Redo.
        /// </summary>
        internal static string EditRedo_Name
        {
            get
            {
                return ResourceManager.GetString("EditRedo_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Redo.
        /// </summary>
        internal static string EditRedo_Tooltip
        {
            get
            {
                return ResourceManager.GetString("EditRedo_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Undo.
        /// </summary>
        internal static string EditUndo_Name
        {
            get
            {
                return ResourceManager.GetString("EditUndo_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Undo.
        /// </summary>
        internal static string EditUndo_Tooltip
        {
            get
            {
                return ResourceManager.GetString("EditUndo_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to File.
        /// </summary>
        internal static string File
        {
            get
            {
                return ResourceManager.GetString("File", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A file with the specified name already exists.&#xd;&#xa;Do you want to overwrite the existing file?.
        /// </summary>
        internal static string FileAlreadyExisting
        {
            get
            {
                return ResourceManager.GetString("FileAlreadyExisting", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Close.
        /// </summary>
        internal static string FileClose_Name
        {
            get
            {
                return ResourceManager.GetString("FileClose_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Close.
        /// </summary>
        internal static string FileClose_Tooltip
        {
            get
            {
                return ResourceManager.GetString("FileClose_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ElreVia Visual Styles File|*.visustyle.xml.
        /// </summary>
        internal static string FileDlgFilter
        {
            get
            {
                return ResourceManager.GetString("FileDlgFilter", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exit.
        /// </summary>
        internal static string FileExit_Name
        {
            get
            {
                return ResourceManager.GetString("FileExit_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exit.
        /// </summary>
        internal static string FileExit_Tooltip
        {
            get
            {
                return ResourceManager.GetString("FileExit_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to New.
        /// </summary>
        internal static string FileNew_Name
        {
            get
            {
                return ResourceManager.GetString("FileNew_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to New.
        /// </summary>
        internal static string FileNew_Tooltip
        {
            get
            {
                return ResourceManager.GetString("FileNew_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Open....
        /// </summary>
        internal static string FileOpen_Name
        {
            get
            {
                return ResourceManager.GetString("FileOpen_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Open.
        /// </summary>
        internal static string FileOpen_Title
        {
            get
            {
                return ResourceManager.GetString("FileOpen_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Open.
        /// </summary>
        internal static string FileOpen_Tooltip
        {
            get
            {
                return ResourceManager.GetString("FileOpen_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        internal static string FileSave_Name
        {
            get
            {
                return ResourceManager.GetString("FileSave_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        internal static string FileSave_Tooltip
        {
            get
            {
                return ResourceManager.GetString("FileSave_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Save and install.
        /// </summary>
        internal static string FileSaveAndInstall_Name
        {
            get
            {
                return ResourceManager.GetString("FileSaveAndInstall_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Save and install.
        /// </summary>
        internal static string FileSaveAndInstall_Tooltip
        {
            get
            {
                return ResourceManager.GetString("FileSaveAndInstall_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Save as....
        /// </summary>
        internal static string FileSaveAs_Name
        {
            get
            {
                return ResourceManager.GetString("FileSaveAs_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Save as.
        /// </summary>
        internal static string FileSaveAs_Title
        {
            get
            {
                return ResourceManager.GetString("FileSaveAs_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Save as....
        /// </summary>
        internal static string FileSaveAs_Tooltip
        {
            get
            {
                return ResourceManager.GetString("FileSaveAs_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Localization.
        /// </summary>
        internal static string Localization
        {
            get
            {
                return ResourceManager.GetString("Localization", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Add new LCID....
        /// </summary>
        internal static string LocalizationAddLanguage_Name
        {
            get
            {
                return ResourceManager.GetString("LocalizationAddLanguage_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Add new LCID.
        /// </summary>
        internal static string LocalizationAddLanguage_Tooltip
        {
            get
            {
                return ResourceManager.GetString("LocalizationAddLanguage_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Remove LCID....
        /// </summary>
        internal static string LocalizationRemoveLanguage_Name
        {
            get
            {
                return ResourceManager.GetString("LocalizationRemoveLanguage_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Remove LCID.
        /// </summary>
        internal static string LocalizationRemoveLanguage_Tooltip
        {
            get
            {
                return ResourceManager.GetString("LocalizationRemoveLanguage_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rename LCID....
        /// </summary>
        internal static string LocalizationRenameLanguage_Name
        {
            get
            {
                return ResourceManager.GetString("LocalizationRenameLanguage_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rename LCID.
        /// </summary>
        internal static string LocalizationRenameLanguage_Tooltip
        {
            get
            {
                return ResourceManager.GetString("LocalizationRenameLanguage_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An entry of the visual styles file refers to a non-existent location: &quot;{0}&quot;. This entry has been removed..
        /// </summary>
        internal static string LocationNotExisting
        {
            get
            {
                return ResourceManager.GetString("LocationNotExisting", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Neither directly nor via a &quot;#define&quot; element does an entry of the visual styles file specify a valid location..
        /// </summary>
        internal static string LocationNotSpecified
        {
            get
            {
                return ResourceManager.GetString("LocationNotSpecified", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No file name has been specified..
        /// </summary>
        internal static string NoFileNameSpecified
        {
            get
            {
                return ResourceManager.GetString("NoFileNameSpecified", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No visualization profile has been specified..
        /// </summary>
        internal static string NoVisuProfile
        {
            get
            {
                return ResourceManager.GetString("NoVisuProfile", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Opening the file &quot;{0}&quot; has failed.&#xd;&#xa;Do you want to edit another file?.
        /// </summary>
        internal static string OpeningFileFailedPrompt
        {
            get
            {
                return ResourceManager.GetString("OpeningFileFailedPrompt", resourceCulture);
            }
        }

        internal static System.Drawing.Icon PleaseWait0
        {
            get
            {
                object obj = ResourceManager.GetObject("PleaseWait0", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon PleaseWait1
        {
            get
            {
                object obj = ResourceManager.GetObject("PleaseWait1", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon PleaseWait2
        {
            get
            {
                object obj = ResourceManager.GetObject("PleaseWait2", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon PleaseWait3
        {
            get
            {
                object obj = ResourceManager.GetObject("PleaseWait3", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon PleaseWait4
        {
            get
            {
                object obj = ResourceManager.GetObject("PleaseWait4", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon PleaseWait5
        {
            get
            {
                object obj = ResourceManager.GetObject("PleaseWait5", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon PleaseWait6
        {
            get
            {
                object obj = ResourceManager.GetObject("PleaseWait6", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon PleaseWait7
        {
            get
            {
                object obj = ResourceManager.GetObject("PleaseWait7", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Recent Files.
        /// </summary>
        internal static string RecentFiles_Name
        {
            get
            {
                return ResourceManager.GetString("RecentFiles_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Recent Files.
        /// </summary>
        internal static string RecentFiles_Tooltip
        {
            get
            {
                return ResourceManager.GetString("RecentFiles_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Child Entry.
        /// </summary>
        internal static string StyleCreateChildEntry_Name
        {
            get
            {
                return ResourceManager.GetString("StyleCreateChildEntry_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Add a new entry as child of the currently selected entry.
        /// </summary>
        internal static string StyleCreateChildEntry_Tooltip
        {
            get
            {
                return ResourceManager.GetString("StyleCreateChildEntry_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sibling Entry.
        /// </summary>
        internal static string StyleCreateSiblingEntry_Name
        {
            get
            {
                return ResourceManager.GetString("StyleCreateSiblingEntry_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Add a new entry as sibling of the currently selected entry.
        /// </summary>
        internal static string StyleCreateSiblingEntry_Tooltip
        {
            get
            {
                return ResourceManager.GetString("StyleCreateSiblingEntry_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Move Down.
        /// </summary>
        internal static string StyleMoveDown_Name
        {
            get
            {
                return ResourceManager.GetString("StyleMoveDown_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moves the currently selected entry down..
        /// </summary>
        internal static string StyleMoveDown_Tooltip
        {
            get
            {
                return ResourceManager.GetString("StyleMoveDown_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Move Up.
        /// </summary>
        internal static string StyleMoveUp_Name
        {
            get
            {
                return ResourceManager.GetString("StyleMoveUp_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moves the currently selected entry up..
        /// </summary>
        internal static string StyleMoveUp_Tooltip
        {
            get
            {
                return ResourceManager.GetString("StyleMoveUp_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Styles.
        /// </summary>
        internal static string Styles
        {
            get
            {
                return ResourceManager.GetString("Styles", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sort Entries.
        /// </summary>
        internal static string StyleSortOrder_Name
        {
            get
            {
                return ResourceManager.GetString("StyleSortOrder_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sorts all siblings of the currently selected entry..
        /// </summary>
        internal static string StyleSortOrder_Tooltip
        {
            get
            {
                return ResourceManager.GetString("StyleSortOrder_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Changes have been made but have not been saved to a file. So far you have only modified the selected user interface style, but cannot see the effects of this modification.&#xd;&#xa;&#xd;&#xa;Do you want to view your changes?.
        /// </summary>
        internal static string StyleUnsavedChanges
        {
            get
            {
                return ResourceManager.GetString("StyleUnsavedChanges", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Validate.
        /// </summary>
        internal static string StyleValidate_Name
        {
            get
            {
                return ResourceManager.GetString("StyleValidate_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Validate the format of the drawing file..
        /// </summary>
        internal static string StyleValidate_Tooltip
        {
            get
            {
                return ResourceManager.GetString("StyleValidate_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The user interface definitions (*.visurep.xml) file cannot be found..
        /// </summary>
        internal static string SystemReposNotFound
        {
            get
            {
                return ResourceManager.GetString("SystemReposNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to [Untitled].
        /// </summary>
        internal static string Untitled
        {
            get
            {
                return ResourceManager.GetString("Untitled", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No problem detected..
        /// </summary>
        internal static string Validation_Ok
        {
            get
            {
                return ResourceManager.GetString("Validation_Ok", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Style Editor.
        /// </summary>
        internal static string VisualStylesEditor
        {
            get
            {
                return ResourceManager.GetString("VisualStylesEditor", resourceCulture);
            }
        }
    }
}
