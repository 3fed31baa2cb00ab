/*
 * Removes an installed package version, found by package id and version in the database.
 * Components come from the Ids recorded for the installation and are processed last to first, as
 * are the items within each component, which reverses the installer's order. For each item a
 * counter above 1 is only decremented; at 1 the target is deleted only if its checksum still
 * matches the one remembered at install time. The installation record is deleted and the log
 * stored in a finally block, even when a step throws.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.PackageManagement
{
    internal class Uninstaller
    {
        #region Construction
        internal Uninstaller(PackageInstallationContext context, AbstractItemExecutor itemExecutor, AbstractPackageDatabase database)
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
        /// Returns without doing anything, and writes no log, when no installation is recorded for
        /// this id and version. Progress results are not checked, so answering false to a report
        /// does not stop the removal.
        /// </summary>
        internal void Execute(string stAction)
        {
            string stKey = _database.GetInstallationKey(_context.Package.Id, _context.Package.Version);
            if (stKey == null)
            {
                return;
            }
            Logger logger = new Logger(_context, _database.FileStorageFolder, false);
            DateTime startTime = DateTime.Now;
            try
            {
                // A null Id list returns early, but the finally block still deletes the
                // installation and stores the log.
                int[] nIds = _database.GetSelectedComponentIds(stKey);
                if (nIds == null)
                    return;
                // A reverse walk with a forward progress index: for 3 Ids, i = 2, 1, 0 reports
                // steps 0, 1 and 2 of 4, and finalizing reports 3 of 4.
                for (int i = nIds.Length - 1; i >= 0; i--)
                {
                    // Ids no longer found in the package are skipped without any progress report.
                    IComponent component = _context.Package.FindComponent(nIds[i]);
                    if (component != null)
                    {
                        _context.ReportComponentProgress(component.Name.LocalizedString, nIds.Length - i - 1, nIds.Length + 1);
                        ExecuteComponent(component);
                    }
                }
                _context.ReportComponentProgress(Properties.Resources.Finalizing, nIds.Length, nIds.Length + 1);
                _context.DequeueAllFinalizations();
            }
            finally
            {
                // The installation record is removed even when the run ends with an exception.
                _database.DeleteInstallation(stKey);
                _context.Log = logger.GetLogInformation();
                _database.AddLog(_context.InstallationKey, stAction, startTime, _context.Log);
                logger.Dispose();
            }
        }
        #endregion
        #region Private
        /// <summary>
        /// Items run last to first while the progress index counts up: with 4 items, i = 3 reports
        /// 0 and i = 0 reports 3.
        /// </summary>
        private void ExecuteComponent(IComponent component)
        {
            Debug.Assert(component != null);
            if (component.Items != null)
            {
                for (int i = component.Items.Length - 1; i >= 0; i--)
                {
                    _context.ReportItemProgress(component.Name.LocalizedString, Common.GetDisplayText(component.Items[i]), component.Items.Length - i - 1, component.Items.Length);
                    bool bNeedRestart, bNeedOptionProtection;
                    ExecuteItem(component.Items[i], out bNeedRestart, out bNeedOptionProtection);
                    if (bNeedRestart)
                        _context.FlagNeedRestart();
                    if (bNeedOptionProtection)
                        _context.FlagNeedOptionProtection();
                }
            }
        }

        /// <summary>
        /// The same fan-out over profiles and call data values as in the installer, but no library
        /// or plugin records are touched here.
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
        }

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
        /// Decides per item. An unconditional item is always deleted. A missing target (null
        /// checksum) means no action, and an existing target without a counter is left alone. A
        /// counter other than 1 is decremented, for example 3 to 2. At exactly 1 the counter and
        /// the remembered checksum are removed, and the target is deleted only if its checksum
        /// equals the remembered one, so a target changed since installation is kept.
        /// </summary>
        private void DoExecuteItemInner(IItem item, out bool bNeedRestart, out bool bNeedOptionProtection)
        {
            Debug.Assert(item != null);
            bNeedRestart = false;
            bNeedOptionProtection = false;
            // Exceptions are logged and swallowed, so one failing item does not stop the removal.
            try
            {
                _context.ReportLogItem(item);
                if (item is IItemShouldBeExecutedUnconditionally)
                {
                    _context.ReportLogItemInfo(item, "Item should be executed unconditionally.");
                    _itemExecutor.DeleteTarget(item, _context, out bNeedRestart, out bNeedOptionProtection);
                    _context.ReportLogItemInfo(item, "==> Target item has been removed.");
                    return;
                }
                string stTargetChecksum = item.GetTargetChecksum(_context);
                if (stTargetChecksum != null)
                {
                    _context.ReportLogItemInfo(item, "Target item is existing. Checksum is '{0}'.", new object[] { stTargetChecksum });
                    int? nReferenceCount = GetReferenceCount(item);
                    if (nReferenceCount != null)
                    {
                        _context.ReportLogItemInfo(item, "Reference counter is existing. Value is '{0}'.", new object[] { nReferenceCount.Value });
                        if (nReferenceCount.Value == 1)
                        {
                            string stSourceChecksum = GetRememberedItemChecksum(item);
                            if (stTargetChecksum == stSourceChecksum)
                            {
                                _context.ReportLogItemInfo(item, "Target item is still identical to which was previously installed.");
                                // The target is deleted before the counter and checksum are
                                // forgotten, so if DeleteTarget throws, both records stay in the
                                // database.
                                _itemExecutor.DeleteTarget(item, _context, out bNeedRestart, out bNeedOptionProtection);
                                DeleteReferenceCounter(item);
                                ForgetRememberedChecksum(item);
                                _context.ReportLogItemInfo(item, "==> Target item has been removed.");
                                _context.ReportLogItemInfo(item, "==> Reference counter has been removed.");
                            }
                            else
                            {
                                _context.ReportLogItemInfo(item, "Target item is different to which was previously installed. Source checksum was '{0}'", new object[] { stSourceChecksum });
                                // The bookkeeping is dropped even though the target stays, so a
                                // later install finds no counter and starts it at 2.
                                DeleteReferenceCounter(item);
                                ForgetRememberedChecksum(item);
                                _context.ReportLogItemInfo(item, "==> Target item has NOT been removed.");
                                _context.ReportLogItemInfo(item, "==> Reference counter has been removed.");
                            }
                        }
                        else
                        {
                            DecrementReferenceCounter(item);
                            _context.ReportLogItemInfo(item, "==> Reference counter has been decremented.");
                        }
                    }
                    else
                    {
                        _context.ReportLogItemInfo(item, "Reference counter does not exist.");
                        _context.ReportLogItemInfo(item, "==> Target item has NOT been removed.");
                    }
                }
                else
                {
                    _context.ReportLogItemInfo(item, "Target item does not exist.");
                    _context.ReportLogItemInfo(item, "==> No action.");
                }
            }
            catch (Exception ex)
            {
                _context.ReportLogItemException(item, ex);
            }
            if (bNeedRestart)
                _context.ReportLogItemInfo(item, "==> The action requires a restart.");
        }

        /// <summary>
        /// These helpers use the same kind text and data id keys that the installer writes, so
        /// GetDataId must give the same value for the current profile and call data value as it did
        /// at install time.
        /// </summary>
        private void DecrementReferenceCounter(IItem item)
        {
            Debug.Assert(item != null);
            _database.DecrementReferenceCounter(item.GetKindText(), item.GetDataId(_context));
        }

        private void DeleteReferenceCounter(IItem item)
        {
            Debug.Assert(item != null);
            _database.DeleteReferenceCounter(item.GetKindText(), item.GetDataId(_context));
        }

        private string GetRememberedItemChecksum(IItem item)
        {
            Debug.Assert(item != null);
            return _database.GetRememberedItemChecksum(item.GetKindText(), item.GetDataId(_context));
        }

        private void ForgetRememberedChecksum(IItem item)
        {
            Debug.Assert(item != null);
            _database.ForgetRememberedChecksum(item.GetKindText(), item.GetDataId(_context));
        }

        private int? GetReferenceCount(IItem item)
        {
            Debug.Assert(item != null);
            return _database.GetReferenceCount(item.GetKindText(), item.GetDataId(_context));
        }
        #endregion
        #region Data
        /// <summary>
        /// Set once in the constructor; the context's current profile and call data value change as
        /// items run.
        /// </summary>
        private PackageInstallationContext _context;
        private AbstractItemExecutor _itemExecutor;
        private AbstractPackageDatabase _database;
        #endregion
    }
}
