/*
 * Collects an install or uninstall log in a temporary file while a run is in progress. The
 * constructor writes a header listing the machine's users and subscribes to the context's three
 * log events; each handler then appends one formatted block. The caller must read the text with
 * GetLogInformation before Dispose, which unsubscribes and deletes the file.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;

namespace PELTELOR.ElreVia.PackageManagement
{
    internal class Logger : IDisposable
    {
        internal Logger(IPackageInstallationContext context, string stFileStorageFolder, bool bInstall)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            _context = context;
            // From here until Dispose, every ReportLogItem, ReportLogItemInfo and
            // ReportLogItemException call on the context is written to the file.
            _context.LogItem += new EventHandler<LogItemEventArgs>(OnLogItem);
            _context.LogItemInfo += new EventHandler<LogItemInfoEventArgs>(OnLogItemInfo);
            _context.LogItemException += new EventHandler<LogItemExceptionEventArgs>(OnLogItemException);
            // The file name is fixed per direction, and WriteAllText replaces any existing
            // content, so a new logger for the same folder and direction starts a fresh file.
            _stTempFile = System.IO.Path.Combine(stFileStorageFolder, bInstall ? "CurrentInstall.log" : "CurrentUninstall.log");
            string[] users = Common.EnumerateUsers();
            _sbTemp.Length = 0;
            _sbTemp.AppendLine("Users on this machine:");
            foreach (string user in users)
            {
                _sbTemp.AppendLine("   " + user);
            }
            _sbTemp.AppendLine();
            File.WriteAllText(_stTempFile, _sbTemp.ToString());
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Removing newly created delegates works because delegates compare equal by target
            // object and method.
            _context.LogItem -= new EventHandler<LogItemEventArgs>(OnLogItem);
            _context.LogItemInfo -= new EventHandler<LogItemInfoEventArgs>(OnLogItemInfo);
            _context.LogItemException -= new EventHandler<LogItemExceptionEventArgs>(OnLogItemException);
            try
            {
                // A failure to delete the file is ignored, so this step does not throw.
                File.Delete(_stTempFile);
            }
            catch
            {
                // ignore
            }
        }

        #endregion

        #region Others
        /// <summary>
        /// Returns the whole file, header included; it throws once Dispose has deleted the file.
        /// </summary>
        internal string GetLogInformation()
        {
            return File.ReadAllText(_stTempFile);
        }

        private void OnLogItem(object sender, LogItemEventArgs e)
        {
            // The shared builder is cleared for each entry, so the handlers must not run at the
            // same time.
            _sbTemp.Length = 0;
            _sbTemp.AppendLine("================================================================================");
            _sbTemp.AppendLine(string.Format("Kind:            {0}", e.Item.GetKindText()));
            _sbTemp.AppendLine(string.Format("Data:            {0}", e.Item.GetDataText()));
            _sbTemp.AppendLine(string.Format("Data ID:         {0}", e.Item.GetDataId(_context)));
            _sbTemp.AppendLine(string.Format("Current profile: {0}", e.CurrentTargetProfile));
            _sbTemp.AppendLine("================================================================================");
            _sbTemp.AppendLine();
            File.AppendAllText(_stTempFile, _sbTemp.ToString());
        }

        private void OnLogItemInfo(object sender, LogItemInfoEventArgs e)
        {
            _sbTemp.Length = 0;
            // Pattern goes through string.Format with Args, so braces meant literally must be
            // doubled.
            _sbTemp.AppendLine(string.Format(e.Pattern, e.Args));
            _sbTemp.AppendLine();
            File.AppendAllText(_stTempFile, _sbTemp.ToString());
        }

        private void OnLogItemException(object sender, LogItemExceptionEventArgs e)
        {
            _sbTemp.Length = 0;
            _sbTemp.AppendLine(e.Exception.Message);
            _sbTemp.AppendLine("Stack trace follows:");
            _sbTemp.AppendLine(e.Exception.StackTrace);
            _sbTemp.AppendLine();
            File.AppendAllText(_stTempFile, _sbTemp.ToString());
        }
        #endregion
        #region Data
        private IPackageInstallationContext _context;
        private StringBuilder _sbTemp = new StringBuilder();
        private string _stTempFile;
        #endregion
    }
}
