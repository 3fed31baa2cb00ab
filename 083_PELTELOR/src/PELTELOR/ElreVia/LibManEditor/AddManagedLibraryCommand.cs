/*
 * Lets the user add libraries or placeholders to the library manager in front, or drive the same
 * addition from batch arguments. CreateBatchArguments shows the add-library dialog and turns the
 * user's choice into a string array. ExecuteBatch parses such an array and hands it to the front
 * LibManControl. For a placeholder with a redirection, ExecuteBatch also sets the redirection,
 * binds unresolved dependencies through the recursive helper and saves. Both methods look up the
 * front editor themselves and share no state beyond the static command words.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;

namespace PELTELOR.ElreVia.LibManEditor
{
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.Commands;
    using PELTELOR.ElreVia.Core.OnlineHelp;
    using PELTELOR.ElreVia.Utilities;
    using PELTELOR.ElreVia.LibManObject;
    using PELTELOR.ElreVia.Controls.Common;

    /// <summary>
    /// command to add an external libraries to the current project
    /// </summary>
    [TypeGuid("{4F2952DF-747F-4c91-9F8D-46F87680FAA2}")]
    [AssociatedOnlineHelpTopic("core.LibManEditor.LibraryManager.chm::/Add_Library.htm")]
    public class AddManagedLibraryCommand : IStandardCommand
    {
        /// <summary>
        /// The two words naming this batch command; the same array instance is returned by
        /// BatchCommand and passed to AbstractAddInfo.ParseBatchArguments and to the batch
        /// exceptions.
        /// </summary>
        static readonly string[] BATCH_COMMAND = new[] { "libman", "add" };
        #region ICommand Members

        /// <summary>
        /// Returns null when the user cancels either dialog. Otherwise it returns the arguments
        /// produced by whichever dialog was confirmed.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            // These defaults, -1 and an empty GUID, are what the dialogs receive when the front
            // editor is not a library manager.
            int projectHandle = -1;
            Guid objectGuid = Guid.Empty;
            LibManControl ctrlActive = SystemInstances.Engine.Frame.EditorViewInFront as LibManControl;
            if (ctrlActive != null)
            {
                projectHandle = ctrlActive.Editor.ProjectHandle;
                objectGuid = ctrlActive.Editor.ObjectGuid;
            }

            AddManagedLibraryDialog2 dlg2 = new AddManagedLibraryDialog2();
            dlg2.Initialize(projectHandle, objectGuid);

            // Fixed key under which this dialog's layout and position are restored here and stored
            // again after it closes; both calls must use the same key.
            Guid guid2 = new Guid("{2B1E08F8-7BFA-46D5-91C8-B8C1D2F06C1B}");
            DialogHelper.RestoreStateWithPosition(dlg2, guid2);

            string[] result = null;

            // On cancel, result stays null and no legacy dialog is shown.
            if (dlg2.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
            {
                // the "real" new Add Library Dialog
                if (dlg2.DisplayLegacyDialog)
                {
                    // secret rollback to legacy
                    AddManagedLibraryDialog dlg = new AddManagedLibraryDialog();
                    // The legacy dialog gets the same project handle and object GUID as the first
                    // dialog, so both act on the same library manager.
                    dlg.Initialize(null, null, true, projectHandle, objectGuid);

                    // A separate key keeps the legacy dialog's stored position apart from the
                    // first dialog's.
                    Guid guid = new Guid("{72C8DEAB-487B-4822-91B0-EA054312B0F6}");
                    DialogHelper.RestoreStateWithPosition(dlg, guid);

                    if (dlg.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
                    {
                        // The legacy dialog's selection becomes the batch arguments as it is,
                        // without going through AddResult.
                        result = dlg.SelectedLibraries;
                    }

                    // State is stored and the dialog disposed whether it was confirmed or
                    // cancelled.
                    DialogHelper.StoreState(dlg, guid);
                    dlg.Dispose();
                }
                else
                {
                    // The new dialog builds its own arguments from AddResult.
                    result = dlg2.AddResult.CreateBatchArguments();
                }
            }

            // Runs only after any nested legacy dialog has closed and been disposed, and on every
            // outcome.
            DialogHelper.StoreState(dlg2, guid2);
            dlg2.Dispose();

            return result;
        }

        public string ToolTipText
        {
            get { return Name; }
        }

        /// <summary>
        /// In a context menu the command shows only while the library tree has focus. In other
        /// menus it shows whenever a library manager is the front editor.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            LibManControl ctrl = SystemInstances.Engine.Frame.EditorViewInFront as LibManControl;
            if (bContextMenu)
            {
                return ctrl != null && ctrl.IsLibraryTreeFocused;
            }
            else
            {
                return ctrl != null;
            }
        }

        #endregion

        #region IStandardCommand Members

        /// <summary>
        /// SmallIcon returns null, so this command has no large icon either.
        /// </summary>
        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public string Description
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),
                                                                            "AddManagedLibrary_Description"); }
        }

        public string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),
                                                                            "AddManagedLibrary_Name");
            }
        }

        /// <summary>
        /// Always true, so whether the command can run is decided by IsVisible and by the checks in
        /// ExecuteBatch.
        /// </summary>
        public bool Enabled
        {
            get { return true; }
        }

        /// <summary>
        /// Takes either the structured form that AbstractAddInfo parses or a plain list of names
        /// and "#" placeholder specs. The front editor must be a library manager; a batch error is
        /// reported when none is in front.
        /// </summary>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");
            // Without a frame there is no front editor to act on, so batch mode is refused.
            if (SystemInstances.Engine.Frame == null)
                throw new BatchInteractiveException(BatchCommand);

            LibManControl ctrl = SystemInstances.Engine.Frame.EditorViewInFront as LibManControl;
            // The assertion flags the missing library manager in debug builds. The exception below
            // is thrown in every build.
            Debug.Assert(ctrl != null);
            if (ctrl == null)
                throw new BatchInteractiveException(BatchCommand);

            // A null result sends the arguments down the plain-list branch below instead of the
            // structured one.
            AbstractAddInfo info = AbstractAddInfo.ParseBatchArguments(BatchCommand, arguments);
            if (info != null)
            {
                if (info is AddLibraryInfo)
                {
                    AddLibraryInfo libInfo = (AddLibraryInfo)info;
                    // A single library with its namespace; the final flag is false here but true
                    // in the plain-list branch.
                    ctrl.AddManagedLibraries(new[] { libInfo.Library }, new[] { libInfo.Namespace }, false);
                }
                else if (info is AddPlaceholderInfo)
                {
                    AddPlaceholderInfo libInfo = (AddPlaceholderInfo)info;
                    // Returns the item ids of the added placeholders. Only those ids are used for
                    // the redirection step below.
                    var itemIds = ctrl.AddPlaceholderLibraries(new[] { libInfo.Placeholder }, 
                                                                new[] { libInfo.DefaultResolution }, 
                                                                new[] { libInfo.Namespace });

                    // Redirection is applied only when exactly one item came back and its id is
                    // not -1; for example, ids {-1} or {4, 7} skip it, and no save happens then.
                    if (libInfo.Redirection != null && itemIds != null && itemIds.Length == 1 && itemIds[0] != -1)
                    {
                        try
                        {
                            // If the object does not implement ILibManObject5, no redirection is
                            // set, but the finally block still saves.
                            ILibManObject5 lmo5 = ctrl.GetLibManObject(true) as ILibManObject5;
                            if (lmo5 != null)
                            {
                                // set the redirection for the placeholder!
                                lmo5.PlaceholderRedirection.SetRedirectedPlaceholderResolution(libInfo.Placeholder, libInfo.Redirection); // always version independent!!

                                // @workaround: ELREVIA V3.5 SP1 (3.5.1.x)
                                // if the target is not bound yet, use heuristics to bind it to the newest available candidate
                                ResolveUnboundPlaceholdersRecursively(lmo5, itemIds[0]);
                            }
                        }
                        finally // if the target was not resolved, still the redirection was set and the intent was expressed, therefore save this as far as possible.
                        { ctrl.Save(true); }
                    }
                }
            }
            else
            {
                // Arguments starting with "#" are placeholder specs and all others are library
                // names; for example {"A", "#P", "B"} gives names A and B and one placeholder
                // entry.
                LList<string> libNames = new LList<string>();
                LList<string[]> placeholders = new LList<string[]>();

                string placeholder, resolution;
                foreach (string s in arguments)
                {
                    if (s.StartsWith("#"))
                    {
                        // Each pair is stored as name then resolution, which the loop below reads
                        // as element[0] and element[1].
                        Common.ParsePlaceholderSpec(s, out placeholder, out resolution);
                        placeholders.Add(new[] { placeholder, resolution });
                    }
                    else
                        libNames.Add(s);
                }

                // All names are added in one call with a namespace array of the same length whose
                // entries are all null. With no names, the call still runs with empty arrays.
                ctrl.AddManagedLibraries(libNames.ToArray(), new string[libNames.Count], true);
                foreach (string[] element in placeholders)
                {
                    // Each placeholder is added in its own call with a null namespace. The
                    // returned ids are not used, so no redirection or save follows here.
                    ctrl.AddPlaceholderLibraries(new[] { element[0] }, new[] { element[1] }, new string[1]);
                }
            }
        }

        /// <summary>
        /// Walks the dependencies of the given item depth first. For each placeholder dependency
        /// whose resolution is null or empty, it looks up the newest candidates and sets a
        /// redirection to that candidate only when there is exactly one. It recurses into every
        /// dependency, placeholder or not, and stops where Find returns null or an item has no
        /// dependencies.
        /// </summary>
        void ResolveUnboundPlaceholdersRecursively(ILibManObject5 lmo, long itemId)
        {
            ILibManItem rootItem = lmo.Find(itemId);
            if (rootItem != null)
            {
                ILibManItem[] lmis = rootItem.GetDependencies();
                if (lmis != null)
                {
                    string placeholderName;
                    string[] resolutions;
                    foreach (ILibManItem lmi in lmis)
                    {
                        if ((lmi is IPlaceholderLibManItem4) && string.IsNullOrEmpty(((IPlaceholderLibManItem4)lmi).EffectiveResolutionIgnoreRedirection)) // the placeholder is not resolved!
                        {
                            placeholderName = ((IPlaceholderLibManItem)lmi).PlaceholderName;
                            resolutions = Common.FindNewestCandidatesForPlaceholder(placeholderName);
                            // Zero or several candidates leave the placeholder unbound. Recursion
                            // into its dependencies still continues.
                            if (resolutions != null && resolutions.Length == 1) // found a unique and defined redirection target
                            { lmo.PlaceholderRedirection.SetRedirectedPlaceholderResolution(placeholderName, resolutions[0]); }
                        }

                        // drill-down
                        ResolveUnboundPlaceholdersRecursively(lmo, lmi.Id);
                    }
                }
            }
        }

        public void AddedToUI()
        {
        }

        public Icon SmallIcon
        {
            get
            { return null; }
        }

        public void RemovedFromUI()
        {
        }

        /// <summary>
        /// Shared with the other library manager commands; the GUID comes from the TypeGuid
        /// attribute on LibraryManagerCommandCategory.
        /// </summary>
        public Guid Category
        {
            get 
            {
                return LibraryManagerCommandCategory.TypeGuid;
            }
        }

        /// <summary>
        /// Returns the shared static array itself, not a copy.
        /// </summary>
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
