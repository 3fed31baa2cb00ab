/*
 * Downloads a package file to a temporary path and starts its installation. A ProgressDialog shows
 * progress, and the user can cancel from it. One shared instance keeps the download state, which
 * the WebClient event handlers update and the polling loop in Download reads. When the download
 * finishes without error, InstallPackage loads the file and either reports that it is already
 * installed or opens the installation wizard. The temporary file is deleted after InstallPackage
 * returns.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PackageManagement;
using System;
using System.Net;
using System.Threading;

using System.IO;
using System.Security;
using PELTELOR.ElreVia.PackageManagementUI.Properties;

namespace PELTELOR.ElreVia.PackageManagementUI
{
    public class DownloadManager
    {
        /// <summary>
        /// Identifies the component that ComponentManager creates as the package UI service.
        /// </summary>
        private static readonly Guid GUID_PACKAGEUISERVICE = new Guid("{CCCE94F1-FD8D-433a-8BF5-1FD0EF68DDFD}");
        private static readonly Guid GUID_FRAME = new Guid("{F9E83065-701C-4cb4-90D4-DDC4C1FB8EB6}");

        private enum DownloadState
        {
            Idle,
            Downloading,
            Error
        }

        private static readonly string USER_AGENT_HEADER = "user-agent";
        /// <summary>
        /// Sent as the user-agent header of every download request.
        /// </summary>
        private static readonly string USER_AGENT_HEADER_IE6 = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)";

        private static readonly string PACKAGE_EXTENSION = ".package";

        /// <summary>
        /// Created on the first call to Instance and shared afterwards, so every caller sees the
        /// same download state.
        /// </summary>
        private static DownloadManager s_instance;
        private DownloadState _downloadstate;
        private int _downloadProgressPercentage;
        private string _lastErrorMessage = string.Empty;

        private DownloadManager()
        {

        }

        public static DownloadManager Instance()
        {
            if (s_instance == null)
                s_instance = new DownloadManager();
            return s_instance;
        }

     

        public void Download(Uri url, ProgressDialog pd)
        {
            // Allows only one download at a time through the shared instance.
            if (_downloadstate == DownloadState.Downloading)
            {
                SystemInstances.Engine.MessageService.Error(Resources.DownloadInProgress);
                return;
            }

            if (Common.NeedsToBeAdministratorAPriori() && !Common.IsAdministrator())
            {
                SystemInstances.Engine.MessageService.Error(Resources.AdministrativeRightsRequired);
                pd.Cancel();
                return;
            }

            string packagefilename = null;
            try
            {
                bool canceled = false;
                // GetTempFileName creates an empty file, which is deleted here so that only the
                // derived name is used. For example, "tmp1A.tmp" becomes "tmp1A.tmp.package".
                string tempfilename = Path.GetTempFileName();
                File.Delete(tempfilename);
                packagefilename = tempfilename + PACKAGE_EXTENSION;
                // The client is built with a 60000 ms request timeout.
                using (FTPWebclient wc = new FTPWebclient(60000))
                {
                    wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(WebClientDownloadProgressChanged);
                    wc.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(WebClientDownloadFileCompleted);

                    wc.Headers.Add(USER_AGENT_HEADER, USER_AGENT_HEADER_IE6);

                    //Reset the state before starting the download
                    _lastErrorMessage = string.Empty;
                    // State is reset before the asynchronous start, because the completion handler
                    // can change it at any moment afterwards.
                    _downloadProgressPercentage = 0;
                    _downloadstate = DownloadState.Downloading;
                    wc.DownloadFileAsync(url, packagefilename);

                    //Continue to modify the progress bar while we are downloading and there has
                    //been no cancel.
                    while (!canceled && _downloadstate == DownloadState.Downloading)
                    {
                        //Tell the progress bar the status of the percentage
                        pd.UpdateProgress(_downloadProgressPercentage, 100);

                        //Check if the user cancelled the process
                        if (pd.Canceled)
                        {
                            // Setting Idle makes the loop exit. The handlers are detached so that
                            // a completion raised by the cancel cannot set the Error state.
                            canceled = true;
                            wc.CancelAsync();
                            _downloadstate = DownloadState.Idle;

                            //Unhook events
                            wc.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(WebClientDownloadProgressChanged);
                            wc.DownloadFileCompleted -= new System.ComponentModel.AsyncCompletedEventHandler(WebClientDownloadFileCompleted);

                            //Cleanup
                            wc.Dispose();

                            //Reset the downloading message.
                            pd.UpdateProgress(0, 100);
                        }

                        //Sleep for a bit to allow
                        //the download thread some time
                        //to do its thing. 
                        Thread.Sleep(100);
                    }
                }

                //It got to the end of the downloads fairly nicely
                if (!canceled && _downloadstate != DownloadState.Error)
                {
                    // The progress dialog is closed before installation begins.
                    pd.Dispose();
                    pd = null;
                    InstallPackage(packagefilename);
                }
                else if (_downloadstate == DownloadState.Error)
                {
                    // A cancelled download shows no message.
                    SystemInstances.Engine.MessageService.Error(_lastErrorMessage);
                }
            }
            catch (Exception e)
            {
                SystemInstances.Engine.MessageService.Error(e.Message);
            }
            finally
            {
                if (packagefilename != null)
                {
                    // Runs on every path, including success, so InstallPackage must finish with
                    // the file before it returns.
                    File.Delete(packagefilename);
                }
                // Leaves the instance ready for the next Download call whatever the outcome.
                _downloadstate = DownloadState.Idle;
            }
        }


        private void InstallPackage(string packagefilename)
        {
            // Looks up the package engine and creates the UI service component from its GUID.
            IPackageEngine packageEngine = (IPackageEngine)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IPackageEngine).FullName);
            IPackageUIService packageUIService = (IPackageUIService)ComponentManager.Singleton.CreateInstance(GUID_PACKAGEUISERVICE);
            IPackage package = null;
            using (Stream stream = File.OpenRead(packagefilename))
            {
                package = packageEngine.LoadCompressedPackage(stream);
            }
            // Clears the cached license data once a package has been loaded.
            LicenseInfoCache.Instance().ResetCache();

            // A package counts as installed when the same Id and Version is already present. A
            // null package produces no message and no wizard.
            if (package != null && packageEngine.GetInstalledPackage(package.Id, package.Version) != null)
            {
                SystemInstances.Engine.MessageService.Information(Resources.PackageAlreadyInstalled);
            }
            else
            {
                if (package != null)
                {
                    IPackageInstallationContext context = packageEngine.CreateContext(package);

                    //It was a newer package that can do this method. Call the overrided method
                    if (packageUIService is IPackageUIService2)
                        ((IPackageUIService2)packageUIService).ShowInstallationWizard(SystemInstances.FrameForm, context, packagefilename);
                    //It was a older package, so let's call the original method.
                    else
                        packageUIService.ShowInstallationWizard(SystemInstances.FrameForm, context);
                }
            }

        }
        
        #region events
        /// <summary>
        /// Only stores the percentage; the Download loop forwards it to the progress dialog.
        /// </summary>
        public void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            _downloadProgressPercentage = e.ProgressPercentage;
        }
        
        /// <summary>
        /// A non-null Error ends the polling loop in the Error state, and Download then shows the
        /// message. Otherwise the state returns to Idle, which Download treats as success.
        /// </summary>
        public void WebClientDownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                _lastErrorMessage = e.Error.Message;
                _downloadstate = DownloadState.Error;
            }
            else
            {
                _lastErrorMessage = string.Empty;
                _downloadstate = DownloadState.Idle;
            }
        }
        #endregion events
    }

}
