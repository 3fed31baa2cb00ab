/*
 * Downloads a package from a URL into a temporary file, installs it through the package engine and
 * the package UI service, and reads a package.xml next to the URL to learn whether the package is
 * free and how it is licensed. Download drives the whole flow: it checks for a running download
 * and for rights, starts an asynchronous WebClient download, and then polls the fields that the
 * two event handlers write. The poll ends when the state leaves Downloading or the progress dialog
 * is canceled; then InstallPackage runs, which in turn calls ReadUpdateInfo and HasValidLicense.
 * One shared instance comes from Instance(), so _downloadstate is shared by every caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Threading;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PackageManagement;
using PELTELOR.ElreVia.CodeMeter;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.Store
{
    internal class DownloadManager
    {
        /// <summary>
        /// Idle before and after a download, Downloading while the asynchronous transfer runs, and
        /// Error once the completion handler has seen an exception; the polling loop in Download
        /// exits on any value other than Downloading.
        /// </summary>
        private enum DownloadState
        {
            Idle,
            Downloading,
            Error
        }

        /// <summary>
        /// Class ids passed to ComponentManager.Singleton.CreateInstance: the package UI service id
        /// is used by InstallPackage and ShowPackageManager, and the managed library manager id by
        /// HasValidLicense.
        /// </summary>
        private static readonly System.Guid GUID_PACKAGEUISERVICE = new System.Guid("{CCCE94F1-FD8D-433a-8BF5-1FD0EF68DDFD}");
        private static readonly System.Guid GUID_FRAME = new System.Guid("{F9E83065-701C-4cb4-90D4-DDC4C1FB8EB6}");
        private static readonly System.Guid GUID_MANAGEDLIBRARYMANAGER = new System.Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");

        /// <summary>
        /// Header name and value added to the web client's headers before every download.
        /// </summary>
        private static readonly string USER_AGENT_HEADER = "user-agent";
        private static readonly string USER_AGENT_HEADER_IE6 = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)";
        private static readonly string PACKAGE_EXTENSION = ".package";
        /// <summary>
        /// ReadUpdateInfo expects this file in the same folder as the downloaded package.
        /// </summary>
        private static readonly string PACKAGE_INFO_FILENAME = "package.xml";

        private static DownloadManager s_instance;
        /// <summary>
        /// Written by WebClientDownloadFileCompleted and shown by Download when the state ends as
        /// Error.
        /// </summary>
        private string _lastErrorMessage = string.Empty;
        private DownloadState _downloadstate;
        /// <summary>
        /// Written by WebClientDownloadProgressChanged and pushed to the progress dialog on each
        /// poll, as a value out of 100.
        /// </summary>
        private int _downloadProgressPercentage;

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static DownloadManager Instance()
        {
            if (s_instance == null)
            {
                s_instance = new DownloadManager();
            }
            return s_instance;
        }

        private DownloadManager() { }

        /// <summary>
        /// Returns the installation info of the downloaded package, or null when a download is
        /// already running, rights are missing, the user cancels, the transfer fails, or the
        /// installation is declined or yields nothing. Errors are shown through MessageService and
        /// not thrown. automaticInstaller is passed on to InstallPackage, where it suppresses the
        /// already-installed message and the license hint.
        /// </summary>
        public IPackageInstallationInfo Download(Uri url, Control parentControl, bool automaticInstaller)
        {
            // A second call while the shared instance is still downloading is rejected, so the
            // state fields are not reset under a running transfer.
            if (this._downloadstate == DownloadState.Downloading)
            {
                SystemInstances.Engine.MessageService.Error(Strings.DownloadIsRunning);
                return null;
            }

            // Rights are checked only when the engine cannot elevate by itself.
            if (Common.NeedsToBeAdministratorAPriori() && !Common.IsAdministrator())
            {
                SystemInstances.Engine.MessageService.Error(Strings.AdministrativeRightsRequired);
                return null;
            }

            IPackageInstallationInfo packageInstallationInfo = null;
            string packageFilename = null;
            ProgressDialog progressDialog = null;
            try
            {
                bool cancelDownload = false;
                // GetTempFileName creates an empty file. It is deleted, and its name with
                // ".package" appended becomes the download target, so a temp name "tmp1A.tmp"
                // gives "tmp1A.tmp.package".
                string tempFilename = Path.GetTempFileName();
                File.Delete(tempFilename);
                packageFilename = tempFilename + PACKAGE_EXTENSION;
                // The 60000 ms value becomes FTPWebclient.TimeOut, which that class applies only
                // to FTP requests, together with turning passive mode off.
                using (FTPWebclient webclient = new FTPWebclient(60000))
                {
                    webclient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(WebClientDownloadProgressChanged);
                    webclient.DownloadFileCompleted += new AsyncCompletedEventHandler(WebClientDownloadFileCompleted);
                    webclient.Headers.Add(USER_AGENT_HEADER, USER_AGENT_HEADER_IE6);

                    // show progress dialog
                    progressDialog = new ProgressDialog();
                    progressDialog.Show(parentControl);
                    
                    // download asynchron
                    _lastErrorMessage = string.Empty;
                    _downloadProgressPercentage = 0;
                    _downloadstate = DownloadState.Downloading;
                    webclient.DownloadFileAsync(url, packageFilename);
                    // Polls every 100 ms until the completion handler moves the state away from
                    // Downloading or the user cancels, copying the latest percentage into the
                    // dialog on each pass.
                    while (!cancelDownload && _downloadstate == DownloadState.Downloading)
                    {
                        progressDialog.UpdateProgress(_downloadProgressPercentage, 100);
                        // On cancel the state is set to Idle so the loop ends, and both handlers
                        // are detached. A completion event that arrives afterwards then cannot set
                        // Error or change the message.
                        if (progressDialog.Canceled)
                        {
                            cancelDownload = true;
                            webclient.CancelAsync();
                            _downloadstate = DownloadState.Idle;
                            webclient.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(WebClientDownloadProgressChanged);
                            webclient.DownloadFileCompleted -= new AsyncCompletedEventHandler(WebClientDownloadFileCompleted);
                            webclient.Dispose();
                        }
                        Thread.Sleep(100);
                    }
                    // Nulled after disposing so that the finally block does not dispose the dialog
                    // a second time.
                    progressDialog.Dispose();
                    progressDialog = null;
                }

                // Installs only after a transfer that finished without error. A canceled download
                // shows no message and returns null.
                if (!cancelDownload && _downloadstate != DownloadState.Error)
                {
                    // install downloaded package
                    packageInstallationInfo = InstallPackage(packageFilename, url, automaticInstaller);
                }
                else if (_downloadstate == DownloadState.Error)
                {
                    SystemInstances.Engine.MessageService.Error(_lastErrorMessage);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from InstallPackage, is reported as a message, and
                // Download then returns null.
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            finally
            {
                // Runs after installation has finished, because InstallPackage closes its stream
                // on the file before returning. The temporary package is removed and the state is
                // reset to Idle so that the next Download call is accepted.
                if (packageFilename != null)
                {
                    File.Delete(packageFilename);
                }
                if ((progressDialog != null) && (!progressDialog.IsDisposed))
                {
                    progressDialog.Dispose();
                }
                this._downloadstate = DownloadState.Idle;
            }

            return packageInstallationInfo;
        }

        /// <summary>
        /// Never returns null: every failure leaves a partly filled UpdateInfo. It builds the
        /// package.xml address by cutting the URL after its last slash, so ".../dir/pkg.package"
        /// becomes ".../dir/package.xml". A URL with no slash makes Substring(0, -1) throw, and the
        /// outer catch handles it.
        /// </summary>
        internal UpdateInfo ReadUpdateInfo(string originURL)
        {
            UpdateInfo updateInfo = new UpdateInfo();

            try
            {
                string packageInfoURL = originURL.Substring(0, originURL.LastIndexOf('/')) + "/" + PACKAGE_INFO_FILENAME;
                XDocument valuesDocument = XDocument.Load(packageInfoURL);

                try
                {
                    // Every branch below breaks, so only the first Package element is read.
                    var tmpUpdatesInfo = from upd in valuesDocument.Descendants("Package")
                                         select upd;

                    foreach (XElement updatedComponents in tmpUpdatesInfo)
                    {
                        // The comparison is exact and case-sensitive, so only "true" makes the
                        // package free. A missing free attribute throws, and the inner catch
                        // handles it.
                        updateInfo.IsFree = updatedComponents.Attribute("free").Value == "true";
                        XAttribute licenseAttribute = updatedComponents.Attribute("license");
                        if (licenseAttribute != null && !string.IsNullOrEmpty(licenseAttribute.Value))
                        {							
                            // "RL" selects RL. Any other value, including a missing or empty
                            // attribute, selects SL.
                            if (licenseAttribute.Value == "SL")
							{
                                updateInfo.License = UpdateInfo.LicenseType.SL;
                                break;
							}
							else if (licenseAttribute.Value == "RL")
							{
								updateInfo.License = UpdateInfo.LicenseType.RL;
								break;
							}
						    else
							{
                                updateInfo.License = UpdateInfo.LicenseType.SL;
                                break;
						    }
                        }
						else
						{
                            updateInfo.License = UpdateInfo.LicenseType.SL;
                            break;
						}
                    }
                }
                catch (Exception)
                {
                    // A malformed Package element makes the package count as free with SL
                    // licensing; the URL and Update parts below are still read.
                    updateInfo.IsFree = true;
                    updateInfo.License = UpdateInfo.LicenseType.SL;
                }

                // get update url
                var tmpUpdatesUrl = from upd in valuesDocument.Descendants("URL")
                                    select upd.Value;

                // Takes the first URL element, trimmed. With no URL element, UpdateUrl stays null.
                foreach (string updURl in tmpUpdatesUrl)
                {
                    updateInfo.UpdateUrl = updURl.Trim();
                    break;
                }

                // The query runs lazily inside the foreach. A first Update element without a free
                // attribute therefore throws there, and the outer catch leaves UpdateType as
                // NotExist.
                var tmpUpdatesType = from upd in valuesDocument.Descendants("Update")
                                     select upd.Attribute("free").Value;

                // NotExist stays in place when the document has no Update element.
                updateInfo.UpdateType = UpdateType.NotExist;
                foreach (string updType in tmpUpdatesType)
                {
                    // Trimmed and lower-cased, so " True " gives Free. Any other value of the
                    // first Update element gives OnRequest.
                    if (updType.Trim().ToLower() == "true")
                    {
                        updateInfo.UpdateType = UpdateType.Free;
                        break;
                    }
                    else
                    {
                        updateInfo.UpdateType = UpdateType.OnRequest;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // A load failure keeps whatever IsFree, License and UpdateUrl were already set,
                // and marks that no update exists.
                updateInfo.UpdateType = UpdateType.NotExist;
            }
            return updateInfo;
        }

        /// <summary>
        /// Loads the compressed package from the downloaded file. A package whose Id and Version
        /// are already installed returns its existing installation info without a wizard. Otherwise
        /// an installation context is created and the installation wizard is shown; anything but OK
        /// returns null. After a successful install the package.xml beside the URL decides whether
        /// a license hint is shown.
        /// </summary>
        private IPackageInstallationInfo InstallPackage(string packagefilename, Uri url, bool automaticInstaller)
        {
            IPackageEngine3 engine
                = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IPackageEngine).FullName)
                    as IPackageEngine3;

            IPackageUIService packageUIService = (IPackageUIService)ComponentManager.Singleton.CreateInstance(GUID_PACKAGEUISERVICE);
            
            IPackage package = null;
            // The stream is closed before returning so that Download's finally block can delete
            // the file.
            using(Stream input=File.OpenRead(packagefilename))
            {
                package = engine.LoadCompressedPackage(input);
            }

            IPackageInstallationContext context = package != null ? engine.GetInstalledPackage(package.Id, package.Version) : null;
            if (package != null && context != null)
            {
                if (!automaticInstaller)
                {
                    SystemInstances.Engine.MessageService.Information(Strings.PackageAlreadyInstalled);
                }
                // An already installed package still yields its info, so automatic callers can go
                // on to license it.
                return engine.GetPackageInstallationInfo(context.Package.Id, context.Package.Version);
            }

            if (package != null)
            {
                // Engines that implement IPackageEngine5 get a context in RequestDriverInfo mode;
                // older engines get the plain context.
                if(((IPackageEngine)engine) is IPackageEngine5)
                {
                    context = ((IPackageEngine5)engine).CreateContext(package, InstallationMode.RequestDriverInfo, false);
                }
                else
                {
                    context = ((IPackageEngine)engine).CreateContext(package);
                }
                DialogResult result;
                // The newer UI service also receives the package file path; the older one receives
                // only the context.
                if(packageUIService is IPackageUIService2)
                {
                    result = ((IPackageUIService2)packageUIService).ShowInstallationWizard(SystemInstances.FrameForm, context, packagefilename);
                }
                else
                {
                    result = packageUIService.ShowInstallationWizard(SystemInstances.FrameForm, context);
                }

                if(result != DialogResult.OK)
                {
                    return null;
                }

                UpdateInfo updateInfo = ReadUpdateInfo(url.AbsoluteUri);
                IPackageInstallationInfo packageInstallationInfo = engine.GetPackageInstallationInfo(context.Package.Id, context.Package.Version);
                // The hint appears only for a non-free package, installed interactively, when no
                // valid license was found for it.
                if(!updateInfo.IsFree && !automaticInstaller && !HasValidLicense(packageInstallationInfo as IPackageInstallationInfo2))
                {
                    SystemInstances.Engine.MessageService.Information(Strings.LicenseHint);
                }
                return packageInstallationInfo;
            }
            return null;
        }

        /// <summary>
        /// Looks for a license for the package's libraries first and then for its plugins. Each
        /// check writes the one result: a license found sets it true, an exception sets it false,
        /// and a check that finds nothing leaves it unchanged. The last check that writes the
        /// result therefore decides it.
        /// </summary>
        private bool HasValidLicense(IPackageInstallationInfo2 packageInstallationInfo)
        {
            bool result = false;

            if (packageInstallationInfo != null && packageInstallationInfo.LibraryInfos != null)
            {
                foreach (ILibraryInfo libraryInfo in packageInstallationInfo.LibraryInfos)
                {
                    IManagedLibraryManager manager = ComponentManager.Singleton.CreateInstance(GUID_MANAGEDLIBRARYMANAGER) as IManagedLibraryManager;
                    IManagedLibrary library = null;
                    try
                    {
                        // Lookup failures are swallowed; library then stays null.
                        library = manager.FindLibrary(libraryInfo.DisplayName, out var _);
                    }
                    catch (Exception)
                    {
                    }

                    // The first library that cannot be found ends the library loop; the plugin
                    // checks below still run.
                    if (library == null)
                    {
                        break;
                    }

                    if (library is IManagedLibrary3)
                    {
                        // Only the first two out values are used: the dongle is searched locally
                        // (network off), and true requires one of its licenses under firmCode to
                        // carry productCode.
                        if (((IManagedLibrary3)library).GetRequiredLicenseInfo(out var firmCode, out var productCode, out var _, out var _))
                        {
                            try
                            {
                                using (CodeMeterDongle backupDongle = CodeMeterDongle.FindByProductCode(firmCode, productCode, false))
                                {
                                    if (backupDongle != null)
                                    {
                                        CodeMeterLicenseInfo[] foundLicenses = backupDongle.GetLicenses(new uint[] { firmCode });
                                        foreach (CodeMeterLicenseInfo li in foundLicenses)
                                        {
                                            if (li.ProductCode == productCode)
                                            {
                                                result = true;
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                result = false;
                            }
                        }
                    }
                }
            }

            if (packageInstallationInfo != null && packageInstallationInfo.PluginInfos != null)
            {
                foreach (IPluginInfo pluginInfo in packageInstallationInfo.PluginInfos)
                {
                    PlugInName plugInName = new PlugInName(pluginInfo.PluginGuid, pluginInfo.PluginVersion);
                    PlugInInformation plugInInformation = null;
                    try
                    {
                        plugInInformation = ComponentManager.Singleton.PlugInCache.GetPlugInInformationFromCacheFile(plugInName);
                    }
                    catch (Exception)
                    {
                        result = false;
                    }

                    // Only plugins whose cached protection data starts with "CodeMeter" are
                    // checked. Entries 1 and 2 must parse as unsigned integers, and a short array
                    // or a bad number falls into the catch.
                    if (plugInInformation != null && plugInInformation.LicenseProtectionData != null
                        && plugInInformation.LicenseProtectionData.Length > 0 && plugInInformation.LicenseProtectionData[0] == "CodeMeter")
                    {
                        try
                        {
                            UInt32 productCode = UInt32.Parse(plugInInformation.LicenseProtectionData[1]);
                            UInt32 featureCode = UInt32.Parse(plugInInformation.LicenseProtectionData[2]);

                            bool allowNetwork = false;
                            // Entries from index 5 onward are scanned for the exact text
                            // "AllowNetwork", which lets the dongle search include the network.
                            for (int i = 5; i < plugInInformation.LicenseProtectionData.Length; i++)
                            {
                                if (plugInInformation.LicenseProtectionData[i].Equals("AllowNetwork") )
                                {
                                    allowNetwork = true;
                                }
                            }

                            using (CodeMeterDongle backupDongle = CodeMeterDongle.FindByProductCode(productCode, featureCode, allowNetwork))
                            {
                                // Finding a dongle is enough here; its licenses are not inspected.
                                if (backupDongle != null)
                                {
                                    result = true;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            result = false;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Opens the package manager over the application's main frame window.
        /// </summary>
        public void ShowPackageManager()
        {
            IPackageUIService packageUIService = (IPackageUIService)ComponentManager.Singleton.CreateInstance(GUID_PACKAGEUISERVICE);
            packageUIService.ShowPackageManager(SystemInstances.FrameForm);
        }

        #region EventHandler
        /// <summary>
        /// e.ProgressPercentage is stored for the polling loop in Download, which passes it to the
        /// dialog on its next 100 ms pass.
        /// </summary>
        public void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this._downloadProgressPercentage = e.ProgressPercentage;
        }

        /// <summary>
        /// Either branch ends the polling loop in Download. Error makes Download show the message
        /// and skip installation; Idle lets it install.
        /// </summary>
        public void WebClientDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                this._lastErrorMessage = e.Error.Message;
                this._downloadstate = DownloadState.Error;
            }
            else
            {
                this._lastErrorMessage = string.Empty;
                this._downloadstate = DownloadState.Idle;
            }
        }
        #endregion
    }
}
