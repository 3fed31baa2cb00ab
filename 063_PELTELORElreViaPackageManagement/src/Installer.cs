/*
 * Installs a package's selected components, or adds one more target profile to an existing
 * installation, and records the result in the package database. Execute registers the
 * installation, orders the components so that required ones come before the ones needing them,
 * runs every item through the item executor, then drains the queued finalizations and, outside
 * Simulate mode, runs post-install actions. An item's target is created when absent, overwritten
 * when its checksum differs, and otherwise only reference-counted, so a later uninstall can decide
 * whether to remove it. A Logger captures the context's log events during the run, and its text is
 * stored under the installation key in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>
    /// Holds the context, item executor and database for one run; the executor is either the
    /// effective or the simulating one, so the same decision path serves both real and simulated
    /// runs.
    /// </summary>
    internal class Installer
    {
        #region Construction
        /// <summary>
        /// All three collaborators are required, and a null argument throws ArgumentNullException
        /// before any field is set.
        /// </summary>
        internal Installer(PackageInstallationContext context, AbstractItemExecutor itemExecutor, AbstractPackageDatabase database)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            if (itemExecutor == null)
                throw new ArgumentNullException("itemExecutor");
            if (database == null)
                throw new ArgumentNullException("database");

            _context = context;
            _itemExecutor = itemExecutor;
            _database = database;
        }
        #endregion
        #region Internals
        /// <summary>
        /// Returns false as soon as a progress report or the finalization queue answers false, and
        /// the remaining components are then not run; returns true after all components, the
        /// finalizations and, outside Simulate mode, the post-install actions. stAction is only the
        /// label stored with the log.
        /// </summary>
        internal bool Execute(string stAction)
        {
            // The logger must exist before the first item runs, because its constructor subscribes
            // to the context's log events; true selects the install log file name.
            Logger logger = new Logger(_context, _database.FileStorageFolder, true);
            DateTime startTime = DateTime.Now;
            try
            {
                // The new key is put on the context before any item runs, because reference
                // counters, checksums and library or plugin records are all filed under it.
                string stKey = _database.AddInstallation(_context);
                _context.InstallationKey = stKey;
                IComponent[] components = EvaluateExecutionOrder();
                for (int i = 0; i < components.Length; i++)
                {
                    // The total is one more than the component count, to leave a step for
                    // finalizing: with 3 components the reports are 0, 1 and 2 of 4, and
                    // finalizing is 3 of 4.
                    if (_context.ReportComponentProgress(components[i].Name.LocalizedString, i, components.Length + 1) == false)
                        return false;
                    // ExecuteComponent returns false only when an item progress report answers
                    // false; item failures are logged lower down and do not end the loop.
                    if (ExecuteComponent(components[i]) == false)
                        return false;
                }
                if (_context.ReportComponentProgress(Properties.Resources.Finalizing, components.Length, components.Length + 1) == false)
                    return false;
                if (_context.DequeueAllFinalizations() == false)
                    return false;
                // true lets FirstTimeOnly actions run as well as EveryTime ones; the result of
                // this call does not change the true returned below.
                if (_context.Mode != InstallationMode.Simulate)
                    ExecutePostInstallActions(components, true);
                return true;
            }
            finally
            {
                // The finally block stores the log even when a step returns false or throws; the
                // text has to be read before Dispose, which deletes the temporary file.
                _context.Log = logger.GetLogInformation();
                _database.AddLog(_context.InstallationKey, stAction, startTime, _context.Log);
                logger.Dispose();
            }
        }

        /// <summary>
        /// Runs the package again for one extra profile on the installation already named by
        /// _context.InstallationKey, so that key must be set beforehand. Returns false without
        /// writing a log when the context requires no target profile or the profile is already
        /// recorded; otherwise it returns like Execute, but no post-install actions run.
        /// </summary>
        internal bool AddProfile(string stAction, string profile)
        {
            // check whether any install has a profile
            if (!_context.RequiresTargetProfile())
                return false;
            // check whether this profile is already installed
            foreach (string installedProfile in _database.GetSelectedTargetProfiles(_context.InstallationKey))
            {
                // Plain string equality, so a profile differing only in letter case counts as new.
                if (profile == installedProfile)
                    return false;
            }
            // do the install
            Logger logger = new Logger(_context, _database.FileStorageFolder, true);
            DateTime startTime = DateTime.Now;
            try
            {
                // update the context
                _database.AddTargetProfile(_context.InstallationKey, profile);
                // By this point the profile is recorded in the database, before any of its items
                // have run.
                IComponent[] components = EvaluateExecutionOrder();
                for (int i = 0; i < components.Length; i++)
                {
                    if (_context.ReportComponentProgress(components[i].Name.LocalizedString, i, components.Length + 1) == false)
                        return false;
                    // This overload executes only items that need a target profile, and only for
                    // this one profile.
                    if (ExecuteComponent(components[i], profile) == false)
                        return false;
                }
                if (_context.ReportComponentProgress(Properties.Resources.Finalizing, components.Length, components.Length + 1) == false)
                    return false;
                if (_context.DequeueAllFinalizations() == false)
                    return false;
                return true;
            }
            finally
            {
                _context.Log = logger.GetLogInformation();
                _database.AddLog(_context.InstallationKey, stAction, startTime, _context.Log);
                logger.Dispose();
            }
        }

        /// <summary>
        /// Runs post-install actions for the current selection without installing anything; the
        /// false argument means only EveryTime actions run.
        /// </summary>
        internal bool ExecutePostInstallActions(string stAction)
        {
            IComponent[] components = EvaluateExecutionOrder();
            return ExecutePostInstallActions(components, false);
        }
        #endregion
        #region Private
        /// <summary>
        /// Returns the selected components in run order, each at most once; the dictionary serves
        /// only as a set of visited component Ids.
        /// </summary>
        private IComponent[] EvaluateExecutionOrder()
        {
            List<IComponent> list = new List<IComponent>();
            Dictionary<int, object> dict = new Dictionary<int, object>();
            EvaluateExecutionOrder(list, dict);
            return list.ToArray();
        }

        /// <summary>
        /// Walks each top-level component of the package; a null Components array yields an empty
        /// order.
        /// </summary>
        private void EvaluateExecutionOrder(List<IComponent> list, Dictionary<int, object> dict)
        {
            Debug.Assert(list != null);
            Debug.Assert(dict != null);
            if (_context.Package.Components != null)
            {
                foreach (IComponent childComponent in _context.Package.Components)
                {
                    EvaluateExecutionOrder(childComponent, list, dict);
                }
            }
        }

        /// <summary>
        /// Bei den Prerequisites handelt es sich um eine Hierarchie. Der Prerequisite mit dem kleinsten Index in der Liste
        /// ist ganz unten in der Hierarchie. Die Hierarchie ist einseitig ausgelegt und es darf keine
        /// Doppeldeutigkeiten in dem Baum geben (wird wohl nie vorkommen, da die Struktur für Prerequisites vom
        /// Kaschierer vorab festgelegt wird).
        /// </summary>
        private void EvaluateExecutionOrder(IComponent component, List<IComponent> list, Dictionary<int, object> dict)
        {
            // Depth-first: required components are placed before the component and child
            // components after it. Example: A requires B and has child C, all selected; the list
            // becomes B, A, C. A component reached a second time by Id is not added again.
            Debug.Assert(component != null);
            Debug.Assert(list != null);
            Debug.Assert(dict != null);
            // An unselected component returns here, so its required and child components are not
            // visited along this path, though they can still be reached from elsewhere.
            if (_context.IsComponentSelected(component.Id) == false)
                return;
            if (dict.ContainsKey(component.Id))
                return;
            if (component.RequiredComponents != null)
            {
                foreach (IComponent requiredComponent in component.RequiredComponents)
                {
                    EvaluateExecutionOrder(requiredComponent, list, dict);
                }
            }
            // Checked again because the Id can have been added while visiting the required
            // components.
            if (dict.ContainsKey(component.Id) == false)
            {
                list.Add(component);
                dict.Add(component.Id, null);
            }
            if (component.ChildComponents != null)
            {
                foreach (IComponent childComponent in component.ChildComponents)
                {
                    EvaluateExecutionOrder(childComponent, list, dict);
                }
            }
        }

        /// <summary>
        /// Runs the component's items in array order and raises the context's restart and
        /// option-protection flags for each item that asks for them.
        /// </summary>
        private bool ExecuteComponent(IComponent component)
        {
            Debug.Assert(component != null);
            if (component.Items != null)
            {
                for (int i = 0; i < component.Items.Length; i++)
                {
                    // The item index counts from 0 within the component, and the total is the
                    // component's item count.
                    if (_context.ReportItemProgress(component.Name.LocalizedString, Common.GetDisplayText(component.Items[i]), i, component.Items.Length) == false)
                        return false;
                    bool bNeedRestart, bNeedOptionProtection;
                    ExecuteItem(component.Items[i], out bNeedRestart, out bNeedOptionProtection);
                    if (bNeedRestart)
                        _context.FlagNeedRestart();
                    if (bNeedOptionProtection)
                        _context.FlagNeedOptionProtection();
                }
            }
            return true;
        }

        /// <summary>
        /// Same loop as the overload above, but it passes one profile through to the profile
        /// overload of ExecuteItem; AddProfile uses it.
        /// </summary>
        private bool ExecuteComponent(IComponent component, string profile)
        {
            Debug.Assert(component != null);
            if (component.Items != null)
            {
                for (int i = 0; i < component.Items.Length; i++)
                {
                    if (_context.ReportItemProgress(component.Name.LocalizedString, Common.GetDisplayText(component.Items[i]), i, component.Items.Length) == false)
                        return false;
                    bool bNeedRestart, bNeedOptionProtection;
                    ExecuteItem(component.Items[i], out bNeedRestart, out bNeedOptionProtection, profile);
                    if (bNeedRestart)
                        _context.FlagNeedRestart();
                    if (bNeedOptionProtection)
                        _context.FlagNeedOptionProtection();
                }
            }
            return true;
        }

        /// <summary>
        /// An item needing a target profile runs once per selected profile, with
        /// CurrentTargetProfile set before each run, and the flags are ORed, so if any run needs a
        /// restart the item does. Any other item runs once with the profile cleared to null.
        /// </summary>
        private void ExecuteItem(IItem item, out bool bNeedRestart, out bool bNeedOptionProtection)
        {
            bNeedRestart = false;
            bNeedOptionProtection = false;
            if (item is IItemRequiresTargetProfile)
            {
                string[] profiles = _context.GetSelectedTargetProfiles();
                foreach (string profile in profiles)
                {
                    _context.CurrentTargetProfile = profile;
                    bool bNeedRestart2, bNeedOptionProtection2;
                    DoExecuteItemOuter(item, out bNeedRestart2, out bNeedOptionProtection2);
                    bNeedRestart |= bNeedRestart2;
                    bNeedOptionProtection |= bNeedOptionProtection2;
                }
            }
            else
            {
                _context.CurrentTargetProfile = null;
                DoExecuteItemOuter(item, out bNeedRestart, out bNeedOptionProtection);
            }
            // Library and plugin records are added after the item ran, whatever the flags and even
            // if a run logged an exception.
            AddLibraryAndPluginInfosToDatabase(item);
        }

        /// <summary>
        /// Runs the item only when it needs a target profile, and then only for the given profile;
        /// the out flags stay false for other items. Library and plugin records are still added for
        /// every item.
        /// </summary>
        private void ExecuteItem(IItem item, out bool bNeedRestart, out bool bNeedOptionProtection, string profile)
        {
            bNeedRestart = false;
            bNeedOptionProtection = false;
            if (item is IItemRequiresTargetProfile)
            {
                _context.CurrentTargetProfile = profile;
                bool bNeedRestart2, bNeedOptionProtection2;
                DoExecuteItemOuter(item, out bNeedRestart2, out bNeedOptionProtection2);
                bNeedRestart |= bNeedRestart2;
                bNeedOptionProtection |= bNeedOptionProtection2;
            }
            AddLibraryAndPluginInfosToDatabase(item);
        }

        /// <summary>
        /// An action is taken when its mode is EveryTime, or FirstTimeOnly in the installation's
        /// own run. A component's actions are all collected before any runs so the progress total
        /// is known. Returns false when a progress report answers false.
        /// </summary>
        private bool ExecutePostInstallActions(IComponent[] components, bool bInstallation)
        {
            Debug.Assert(components != null);
            for (int i1 = 0; i1 < components.Length; i1++)
            {
                // Only components implementing IComponent5 carry post-install actions; other
                // components are passed over.
                if (components[i1] is IComponent5)
                {
                    IComponent5 component5 = components[i1] as IComponent5;
                    if (component5.PostInstallActions != null)
                    {
                        List<IPostInstallAction> list = new List<IPostInstallAction>();
                        for (int i2 = 0; i2 < component5.PostInstallActions.Length; i2++)
                        {
                            // With bInstallation false, as from the parameterless-list overload
                            // above, FirstTimeOnly actions are left out.
                            if (component5.PostInstallActions[i2].ExecutionMode == ExecutionMode.EveryTime ||
                                (component5.PostInstallActions[i2].ExecutionMode == ExecutionMode.FirstTimeOnly && bInstallation))
                                list.Add(component5.PostInstallActions[i2]);
                        }
                        for (int i2 = 0; i2 < list.Count; i2++)
                        {
                            // The component step stays at components.Length of components.Length +
                            // 1, the step used for finalizing, while the action index and count of
                            // the filtered list form the inner progress.
                            if (_context.ReportPostInstallActionProgress(components[i1].Name.LocalizedString, components.Length, components.Length + 1, Common.GetDisplayText(list[i2]), i2, list.Count) == false)
                                return false;
                            list[i2].Execute(_context);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Records which libraries and plugins this installation brought, filed under the
        /// installation key.
        /// </summary>
        private void AddLibraryAndPluginInfosToDatabase(IItem item)
        {
            if (item is LibraryItem)
            {
                LibraryItem libraryItem = item as LibraryItem;
                string displayName = null;
                // Reading DisplayName can throw; the exception is swallowed and the library then
                // goes unrecorded, just as with a null or empty name.
                try
                {
                    displayName = libraryItem.DisplayName;
                }
                catch (Exception)
                {
                    // ignore
                }
                if (string.IsNullOrEmpty(displayName) == false)
                    _database.AddLibraryInfo(_context.InstallationKey, displayName);
            }
            else if (item is PlugInItem)
            {
                PlugInItem plugInItem = item as PlugInItem;
                // A plugin is recorded only when its source info, its name and its version are all
                // present; the GUID and version are stored as strings.
                if (plugInItem.SourcePlugInInfo != null && plugInItem.SourcePlugInInfo.Name != null)
                {
                    Guid guid = plugInItem.SourcePlugInInfo.Name.Guid;
                    if (plugInItem.SourcePlugInInfo.Name.Version != null)
                        _database.AddPluginInfo(_context.InstallationKey, plugInItem.SourcePlugInInfo.Name.Guid.ToString(), plugInItem.SourcePlugInInfo.Name.Version.ToString());
                }
            }
        }

        /// <summary>
        /// An item needing multiple calls runs once per call data value, set on the context before
        /// each run, with the flags ORed. Combined with profiles, an item with 2 selected profiles
        /// and 3 call data values runs 6 times. Any other item runs once with CurrentCallDataValue
        /// null.
        /// </summary>
        private void DoExecuteItemOuter(IItem item, out bool bNeedRestart, out bool bNeedOptionProtection)
        {
            bNeedRestart = false;
            bNeedOptionProtection = false;
            if (item is IItemRequiresMultipleCalls)
            {
                string[] callDataValues = ((IItemRequiresMultipleCalls)item).GetCallDataValues();
                foreach (string callDataValue in callDataValues)
                {
                    _context.CurrentCallDataValue = callDataValue;
                    bool bNeedRestart2, bNeedOptionProtection2;
                    DoExecuteItemInner(item, out bNeedRestart2, out bNeedOptionProtection2);
                    bNeedRestart |= bNeedRestart2;
                    bNeedOptionProtection |= bNeedOptionProtection2;
                }
            }
            else
            {
                _context.CurrentCallDataValue = null;
                DoExecuteItemInner(item, out bNeedRestart, out bNeedOptionProtection);
            }
        }

        /// <summary>
        /// Decides per item. An unconditional item is always created. Otherwise a null target
        /// checksum means no target, which is created with counter 1. An existing target with the
        /// same checksum as the source is left untouched, and a different one is overwritten; in
        /// both cases the counter is created at 2 when none exists, or else incremented, for
        /// example from 2 to 3.
        /// </summary>
        private void DoExecuteItemInner(IItem item, out bool bNeedRestart, out bool bNeedOptionProtection)
        {
            Debug.Assert(item != null);
            bNeedRestart = false;
            bNeedOptionProtection = false;
            // Any exception from the executor or the database is logged through the context and
            // swallowed, so one failing item does not stop the install.
            try
            {
                _context.ReportLogItem(item);
                if (item is IItemShouldBeExecutedUnconditionally)
                {
                    _context.ReportLogItemInfo(item, "Item should be executed unconditionally.");
                    // No checksum is remembered and no counter is created for unconditional items;
                    // the uninstaller likewise deletes such items without checking.
                    _itemExecutor.CreateTarget(item, _context, out bNeedRestart, out bNeedOptionProtection);
                    _context.ReportLogItemInfo(item, "==> Target item has been created.");
                    return;
                }
                // A null target checksum is taken to mean that the target does not exist yet.
                string stTargetChecksum = item.GetTargetChecksum(_context);
                if (stTargetChecksum != null)
                {
                    _context.ReportLogItemInfo(item, "Target item is existing. Checksum is '{0}'.", new object[] { stTargetChecksum });
                    string stSourceChecksum = item.GetSourceChecksum(_context);
                    // When source and target match, nothing is written to the target, and only the
                    // reference counter changes.
                    if (stSourceChecksum == stTargetChecksum)
                    {
                        _context.ReportLogItemInfo(item, "Source item is identical to target item.");
                        int? nReferenceCount2 = GetReferenceCount(item);
                        if (nReferenceCount2 != null)
                        {
                            _context.ReportLogItemInfo(item, "Reference counter is already existing. Value is '{0}'.", new object[] { nReferenceCount2.Value });
                            IncrementReferenceCounter(item);
                            _context.ReportLogItemInfo(item, "==> Reference counter has been incremented.");
                        }
                        else
                        {
                            _context.ReportLogItemInfo(item, "Reference counter does not yet exist.");
                            // The count starts at 2 because the target was present before this
                            // run, so uninstalling this package later only takes it down to 1 and
                            // leaves the target in place.
                            InitializeReferenceCounter(item, 2);
                            _context.ReportLogItemInfo(item, "==> Reference counter has been created. Initial value is '2'.");
                        }
                    }
                    else
                    {
                        _context.ReportLogItemInfo(item, "Source item is different to target item. Checksum is '{0}'.", new object[] { stSourceChecksum });
                        _itemExecutor.OverwriteTarget(item, _context, out bNeedRestart, out bNeedOptionProtection);
                        // The checksum is taken from the target after the overwrite, so the
                        // uninstaller can later tell whether the target changed since.
                        RememberItemChecksum(item);
                        _context.ReportLogItemInfo(item, "==> Target item has been overwritten.");
                        int? nReferenceCount = GetReferenceCount(item);
                        if (nReferenceCount != null)
                        {
                            _context.ReportLogItemInfo(item, "Reference counter is already existing. Value is '{0}'.", new object[] { nReferenceCount.Value });
                            IncrementReferenceCounter(item);
                            _context.ReportLogItemInfo(item, "==> Reference counter has been incremented.");
                        }
                        else
                        {
                            _context.ReportLogItemInfo(item, "Reference counter does not yet exist.");
                            InitializeReferenceCounter(item, 2);
                            _context.ReportLogItemInfo(item, "==> Reference counter has been created. Initial value is '2'.");
                        }
                    }
                }
                else
                {
                    _context.ReportLogItemInfo(item, "Target item is not yet existing.");
                    _itemExecutor.CreateTarget(item, _context, out bNeedRestart, out bNeedOptionProtection);
                    RememberItemChecksum(item);
                    // A fresh target starts at 1, so uninstalling this installation deletes it,
                    // provided its checksum still matches the one remembered just above.
                    InitializeReferenceCounter(item, 1);
                    _context.ReportLogItemInfo(item, "==> Target item has been created.");
                    _context.ReportLogItemInfo(item, "==> Reference counter has been created. Initial value is '1'.");
                }
            }
            catch (Exception ex)
            {
                _context.ReportLogItemException(item, ex);
            }
            // Placed after the catch, so a restart flag set before a failure is still logged.
            if (bNeedRestart)
                _context.ReportLogItemInfo(item, "==> The action requires a restart.");
        }

        /// <summary>
        /// Checksum and counter entries are keyed by the item's kind text and its data id, which is
        /// computed with the context as it stands during the current run.
        /// </summary>
        private void RememberItemChecksum(IItem item)
        {
            Debug.Assert(item != null);
            // Reads the target checksum again, so this must run after the target has been written.
            _database.RememberItemChecksum(item.GetKindText(), item.GetDataId(_context), item.GetTargetChecksum(_context));
        }

        private void InitializeReferenceCounter(IItem item, int nRefCount)
        {
            Debug.Assert(item != null);
            _database.InitializeReferenceCounter(item.GetKindText(), item.GetDataId(_context), nRefCount);
        }

        private void IncrementReferenceCounter(IItem item)
        {
            Debug.Assert(item != null);
            _database.IncrementReferenceCounter(item.GetKindText(), item.GetDataId(_context));
        }

        /// <summary>
        /// Null means that no counter exists for this kind and data id.
        /// </summary>
        private int? GetReferenceCount(IItem item)
        {
            Debug.Assert(item != null);
            return _database.GetReferenceCount(item.GetKindText(), item.GetDataId(_context));
        }
        #endregion
        #region Data
        /// <summary>
        /// Set once in the constructor; the context also carries per-run state (installation key,
        /// current profile, current call data value) that the item methods change as they go.
        /// </summary>
        private PackageInstallationContext _context;
        private AbstractItemExecutor _itemExecutor;
        private AbstractPackageDatabase _database;
        #endregion
    }
}
