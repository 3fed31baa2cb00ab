/*
 * Gathers every file a visualization manager's clients need and either sends it to the
 * controller's "visu" directory or copies it into a local folder. The files are static web client
 * scripts and jars, generated HTML start pages and JSON config files, compressed and encrypted
 * visualization XML, image pool items, text lists and a user-management CSV. Download and
 * CreateVisualizationFiles both run the same three collectors, which fill two lists: on-disk paths
 * (optionally "local|target" pairs split by SplitFilePath) and in-memory files. All collecting
 * finishes before any transfer starts, and static jars are added before the client applet page
 * reads the jar list. The _onlineDevice field is shared between the existing-user-file check and
 * the transfer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.External;
using PELTELOR.ElreVia.Core.Online;
using System.Xml.Serialization;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using System.Diagnostics;
using System.Xml;
using System.Collections;
using System.Windows.Forms;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Threading;
using PELTELOR.ElreVia.VisualObject.WebVisualization;
using PELTELOR.ElreVia.VisualObject.WebVisualization.Alarms;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.TextList;
using PELTELOR.ElreVia.ImagePool;
using System.Drawing;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisualPaintCommands;
using System.Linq;

namespace PELTELOR.ElreVia.VisualObject
{
	/// <summary>
	/// Owns a ConvertedImagesCache, released by Dispose, and a lazily resolved online device. Each
	/// call to Download or CreateVisualizationFiles rebuilds the file lists from scratch.
	/// </summary>
	class VisuDownload : IDisposable
	{
        /// <summary>
        /// Component identifier passed to ComponentManager.CreateInstance to obtain the
        /// IVisualObjectSearchAlgorithms2 that resolves visualization paths when the XML file names
        /// are built.
        /// </summary>
        static readonly Guid VISUAL_OBJECT_SEACH_ALGORITHMS = new Guid("{E45135BE-7B83-4d53-99D7-9685403410C6}");
        /// <summary>
        /// Jar looked up in the component root's "Visu" folder and added whenever at least one
        /// client-type web visualization exists.
        /// </summary>
        public const string WEBVISUCLIENTJAR = "webvisuclient.jar";
        /// <summary>
        /// Added only when the active profile has a test-driver version constraint and the
        /// VISUAUTOTESTWEBSERVERPORT environment variable is non-empty.
        /// </summary>
        public const string WEBVISUAUTOTESTJAR = "autotestdrv.jar";
        public const string LicenseGVLName = "VisualLicenseGVL";
        public const string GlobalClientManagerGVLName = "VisualGlobalClientManagerGVLGenerated";

        private VisualManagerObject _vmo;
        /// <summary>
        /// Null until Download or CheckForExistingUserMgmtFile resolves it from DeviceGuid. Both
        /// assign it, so Download replaces the device set during user-file collection.
        /// </summary>
        private IOnlineDevice3 _onlineDevice = null;
        /// <summary>
        /// Rasterized SVG images keyed by the manager's project and parent object; created in the
        /// constructor and disposed with this instance.
        /// </summary>
        private ConvertedImagesCache _convertedImages;

        /// <summary>
        /// One jar as listed by the applet page: the local path supplies the cache version, and the
        /// lowercase target name is what goes into the archive parameter.
        /// </summary>
        class JarFile
        {
            string _stLocalPath;
            string _stTargetFileName;

            /// <summary>
            /// Keeps only entries whose local part ends in "jar" (case-insensitive), in input
            /// order. For example, "C:\x\ext.jar|MyExt.jar" yields local "C:\x\ext.jar" and target
            /// "myext.jar".
            /// </summary>
            public static JarFile[] ExtractJarFiles(IEnumerable<string> files)
            {
                Debug.Assert(files != null, "files != null");
                List<JarFile> jarFiles = new List<JarFile>();

                foreach(string file in files)
                {
                    string stLocal, stTarget;
                    SplitFilePath(file, out stLocal, out stTarget);
                    if (stLocal.EndsWith("jar", StringComparison.OrdinalIgnoreCase))
                    {
                        JarFile jarFile = new JarFile();
                        jarFile._stLocalPath = stLocal;
                        jarFile._stTargetFileName = Path.GetFileName(stTarget).ToLowerInvariant();
                        jarFiles.Add(jarFile);
                    }
                }

                return jarFiles.ToArray();
            }

            public string CacheVersion
            {
                get
                {
                    FileInfo fi = new FileInfo(_stLocalPath);
                    if (fi.Exists)
                    {
                        return string.Format("{0:X}.{1:X}.{2:X}.{3:X}",
                            fi.LastWriteTimeUtc.Year, fi.LastWriteTimeUtc.DayOfYear, fi.LastWriteTimeUtc.Hour, fi.LastWriteTimeUtc.Minute);
                    }
                    else
                    {
                        return "0.0.0.0";
                    }
                }
            }

            public string TargetFileName
            {
                get
                {
                    return _stTargetFileName;
                }
            }
        }

        /// <summary>
        /// Requires a manager with a meta object, because the image cache is keyed by its project
        /// handle and parent object.
        /// </summary>
        internal VisuDownload(VisualManagerObject vmo)
        {
            Debug.Assert(vmo != null, "vmo != null");
            Debug.Assert(vmo.MetaObject != null, "vmo.MetaObject != null");
            _vmo = vmo;
            _convertedImages = new ConvertedImagesCache(_vmo.MetaObject.ProjectHandle, _vmo.MetaObject.ParentObjectGuid);
        }

        public void Dispose()
        {
            _convertedImages.Dispose();
        }

        /// <summary>
        /// Sends everything to the controller and does nothing when no client needs files. The
        /// operation cannot be aborted while the lists are built and the directory is created; it
        /// becomes abortable only after the shared connection is open. The finally block
        /// disconnects this owner token and finishes the progress callback even if collecting
        /// throws.
        /// </summary>
        internal void Download()
        {
            ClientsCollection clientsCollection = new ClientsCollection(VisuMgrMetaObject.ProjectHandle, VisuMgrMetaObject.ObjectGuid);
            if (!clientsCollection.AnyRequiresFilesDownload)
            {
                return;
            }

            IProgressCallback callback = SystemInstances.Engine.StartLengthyOperation();
            // Unique token for this operation's shared connection, so SharedDisconnect releases
            // exactly the connection taken below.
            object owner = new object();
            try
            {
                callback.Abortable = false;
                List<MemoryDataFile> memFiles = new List<MemoryDataFile>();
                List<string> downloadFiles = new List<string>();
                // The collectors only fill downloadFiles and memFiles; nothing is transferred
                // until the device has been resolved below.
                CollectWebVisuOnlyFiles(downloadFiles, memFiles, clientsCollection, callback);
                CollectDownloadFilesForTargetAndWebVisu(downloadFiles, memFiles, clientsCollection.ContainsTargetvisu);
                CollectUserMgmtUserFile(memFiles, callback);
                string stRemotePath = "visu";

                // Resolved anew on each download from the device found by walking up from the
                // manager's parent object.
                _onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(DeviceGuid) as IOnlineDevice3;
                // Uses its own connect/disconnect pair with this instance as owner, separate from
                // the owner token used for the transfers.
                CreateVisuDirectory();

                _onlineDevice.SharedConnect(owner);
                callback.Abortable = true;

                // Download all the files
                foreach (string stPath in downloadFiles)
                {
                    bool wasReadOnly = false;
                    bool bAborted = false;
                    string localPath, targetPath;

                    // An entry may be "local|target": the local part is read from disk, and only
                    // the target's file name is used on the device.
                    SplitFilePath(stPath, out localPath, out targetPath);

                    try
                    {
                        // DownloadFile returns false only when the local file is missing, and then
                        // the loop moves on. Otherwise a lost connection or a user abort stops all
                        // remaining transfers.
                        if (DownloadFile(callback, localPath, stRemotePath, targetPath, ref wasReadOnly, out bAborted))
                        {
                            if (!_onlineDevice.IsConnected || bAborted)
                            {
                                break;
                            }
                        }
                    }
                    catch (Exception excp)
                    {
                        // An exception for one file is reported, and the loop continues with the
                        // next file.
                        SystemInstances.Engine.MessageService.Error(excp.Message);
                    }
                    finally
                    {
                        if (wasReadOnly)
                        {
                            FileInfo fileInfo = new FileInfo(localPath);
                            fileInfo.IsReadOnly = false;
                        }
                    }
                }

                // Memory files are sent after the disk files; an entry whose Stream is null is
                // skipped.
                foreach (MemoryDataFile file in memFiles)
                {
                    if (file.Stream != null)
                    {
                        Stream download = file.Stream;
                        bool bAbort = false;
                        string fileName = file.FileName;
                        // Only the file name survives, lowercased under "visu" with forward
                        // slashes; "C:\tmp\App.Errors.txt" becomes "visu/app.errors.txt".
                        string targetFile = Path.Combine(stRemotePath, Path.GetFileName(fileName)).Replace('\\', '/').ToLowerInvariant();
                        // Collectors leave their streams positioned at the end, so each is rewound
                        // first. DownloadStream closes the stream afterwards, so the collected
                        // memory files cannot be sent a second time.
                        download.Position = 0;
                        DownloadStream(callback, download, fileName, targetFile, out bAbort);

                        // A dropped connection or an abort also ends this loop; the remaining
                        // memory files are not sent.
                        if (!_onlineDevice.IsConnected || bAbort)
                        {
                            break;
                        }
                    }
                }
            }
            finally
            {
                if (_onlineDevice != null)
                {
                    _onlineDevice.SharedDisconnect(owner);
                }
                callback.Finish();
            }
        }

        /// <summary>
        /// Writes the same file set into a local folder instead of the device. Returns false
        /// without touching disk when no client needs files, and true after all copies. The
        /// trailing backslash makes Path.GetDirectoryName return the folder itself: "C:\out"
        /// becomes "C:\out\", and with bWithSubDirectory the target becomes "C:\out\visu\".
        /// </summary>
        internal bool CreateVisualizationFiles(string stPath, bool bWithSubDirectory)
        {
            if (!stPath.EndsWith("\\"))
            {
                stPath += "\\";
            }

            ClientsCollection clientsCollection = new ClientsCollection(VisuMgrMetaObject.ProjectHandle, VisuMgrMetaObject.ObjectGuid);
            if (!clientsCollection.AnyRequiresFilesDownload)
            {
                return false;
            }

            IProgressCallback callback = SystemInstances.Engine.StartLengthyOperation();
            // Reported as a single task; the collectors below then push their own NextTask steps.
            callback.NextTask(Strings.CreatingAllVisualizationFiles, 1, "");
            try
            {
                List<MemoryDataFile> memFiles = new List<MemoryDataFile>();
                List<string> downloadFiles = new List<string>();
                CollectWebVisuOnlyFiles(downloadFiles, memFiles, clientsCollection, callback);
                CollectDownloadFilesForTargetAndWebVisu(downloadFiles, memFiles, clientsCollection.ContainsTargetvisu);
                CollectUserMgmtUserFile(memFiles, callback);

                if (bWithSubDirectory)
                {
                    stPath = Path.Combine(Path.GetDirectoryName(stPath), "visu");
                    stPath += "\\";
                    Directory.CreateDirectory(stPath);
                }

                // Download all the files
                foreach (string file in downloadFiles)
                {
                    string localPath, targetPath;
                    SplitFilePath(file, out localPath, out targetPath);
                    // Source and destination paths are both lowercased, only the target's file
                    // name is kept, and existing files are overwritten.
                    File.Copy(localPath.ToLowerInvariant(), Path.Combine(stPath, Path.GetFileName(targetPath)).ToLowerInvariant(), true);
                }

                foreach (MemoryDataFile file in memFiles)
                {
                    Stream memStream = file.Stream;
                    string targetFile = Path.Combine(stPath, Path.GetFileName(file.FileName)).ToLowerInvariant();
                    // Rewinds each memory stream, because the collectors leave it at its end.
                    // FileMode.Create replaces an existing file of the same name.
                    memStream.Position = 0;

                    using (FileStream fileStream = new FileStream(targetFile, FileMode.Create, FileAccess.Write))
                    {
                        Utilities.CopyStream(memStream, fileStream);
                    }
                }
            }
            finally
            {
                callback.Finish();
            }

            return true;
        }

		private IMetaObject VisuMgrMetaObject
		{
			get { return _vmo.MetaObject; }
		}

        /// <summary>
        /// Creates the remote "visu" directory under a shared connection owned by this instance.
        /// Any exception from connecting or from creating the directory is swallowed, so the
        /// transfer in Download proceeds either way.
        /// </summary>
        private void CreateVisuDirectory()
        {
            IDirectoryFunctionService dirFunctionService = _onlineDevice.CreateDirFunctionService();
            try
            {
                //connect to device
                _onlineDevice.SharedConnect(this);

                string stRemotePath = "visu";
                //this is needed for CE where "\" are interpreted as part of the path name
                stRemotePath = stRemotePath.Replace('\\', '/');
                dirFunctionService.CreateDirectory(stRemotePath);
            }
            catch (Exception)
            {
            }
            finally
            {
                _onlineDevice.SharedDisconnect(this);
            }
        }

		/// <summary>
		/// Adds web visualization files only when the manager transfers files to the controller;
		/// otherwise this part of the download stays empty. Static files are collected before the
		/// per-client pages because CollectWebvisuClientHtmFile builds its applet jar list from
		/// what is already in files.
		/// </summary>
		private void CollectWebVisuOnlyFiles(List<string> files, List<MemoryDataFile> memoryDataFiles, ClientsCollection clients, IProgressCallback callback)
		{
			Debug.Assert(clients != null, "clients != null");
			if (_vmo.TransferFilesToPlc)
			{
				ICollection<WebVisuClientInfo> webVisus = clients.GetWebVisus();

				CollectStaticWebVisuFiles(webVisus, files, memoryDataFiles, clients.ContainsTargetvisu);
				CollectWebVisuFiles(webVisus, files, memoryDataFiles, callback);
			}
		}

		/// <summary>
		/// Sets three flags from the client list: any web visu at all, any with ClientWebVisu
		/// false, and any with ClientWebVisu true. The image pool CSV needs any web visu,
		/// webvisu.js needs a non-client one, and the jars need a client one.
		/// </summary>
		private void CollectStaticWebVisuFiles(ICollection<WebVisuClientInfo> lstWebVisus, List<string> files, List<MemoryDataFile> memoryDataFiles, bool containsTargetvisu)
		{
			Debug.Assert(lstWebVisus != null);
			Debug.Assert(files != null);
			Debug.Assert(memoryDataFiles != null);

			bool bHasWebVisu = false;
			bool bHasOnlyWebVisuServer = false;
			bool hasClientWebVisus = false;

			foreach (WebVisuClientInfo webVisu in lstWebVisus)
			{
				bHasWebVisu = true;
				if (!webVisu.ClientWebVisu)
				{
					bHasOnlyWebVisuServer = true;
				}
				else
				{
					hasClientWebVisus = true;
				}
			}

			if (bHasWebVisu)
			{
                // Exactly one image-pool index file is added, however many web visus exist.
                memoryDataFiles.Add(CreateImagePoolCollection(containsTargetvisu));
			}

			//WebVisu on target
			string comp_path = Path.Combine(ComponentManager.Singleton.RootFolder, "Visu");

			// only download when there are actual webvisu clients
			if (bHasOnlyWebVisuServer)
			{
				//webvisu.js in memory data files
				using (Stream jsResourceStream = System.Reflection.Assembly.GetCallingAssembly().GetManifestResourceStream(
                    "PELTELOR.ElreVia.VisualObject.Resources.webvisu.js"))
				{
					using (BinaryReader reader = new BinaryReader(jsResourceStream))
					{
						// Reads the whole embedded script in one call, using the resource stream's
						// length as the byte count.
						memoryDataFiles.Add(new MemoryDataFile("webvisu.js", reader.ReadBytes((int)jsResourceStream.Length)));
					}
				}
			}
			// only download when there are actual webvisu clients
            if (hasClientWebVisus)
            {
                // A plain path without "|", so the local file and the target share the same file
                // name.
                files.Add(Path.Combine(comp_path, WEBVISUCLIENTJAR));
                // visuelems.jar
                var profileManager = (IVisualizationProfileManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IVisualizationProfileManager).FullName);
                // A profile without IVisualizationProfile2 cannot supply a content jar. An error
                // message is stored, and both the profile jar and the extension jars are skipped.
                var profile = profileManager.ActiveProfile as IVisualizationProfile2;
                if (profile == null)
                {
                    var msg = new WebVisuMessage("Implementation of IVisualizationProfile2 required for WebVisu (Client)", Core.Messages.Severity.Error, Guid.Empty, 0, 0);
                    SystemInstances.MessageStorage.AddMessage(XmlGenerator.MessageCategory, msg);
                }
                else
                {
                    if (File.Exists(profile.RepositoryProfile.Content.ContentJarFile))
                        files.Add(profile.RepositoryProfile.Content.ContentJarFile);
                    else
                    {
                        if (profile.RepositoryProfile.Profile.Libraries != null)
                        {
                            bool found = false;
                            int i = 0;
                            Version v = new Version(3, 5, 2, 0);
                            // Linear search that stops at the first matching library; i advances
                            // only on a miss.
                            while (i < profile.RepositoryProfile.Profile.Libraries.Length && !found)
                            {
                                found = "VisuElems".Equals(profile.RepositoryProfile.Profile.Libraries[i].Title) && (Version)profile.RepositoryProfile.Profile.Libraries[i].Version >= v;
                                if (!found)
                                {
                                    i++;
                                }
                            }

                            if (found)
                            {
                                SystemInstances.Engine.MessageService.Information(Strings.WebVisu_ClientNoLongerSupported);
                            }
                        }
                    }
                    //extension
                    var profileManager5 = Common.VisualProfileManager as IVisualizationProfileManager5;
                    if (profileManager5 != null && profileManager5.ActiveExtensions != null)
                    {
                        foreach (IVisualizationProfile item in profileManager5.ActiveExtensions)
                        {
                            var extension = (IVisualizationExtension)item;
                            // Entry in "local|target" form: the extension's content jar on disk is
                            // sent under "<FileName>.jar". For example,
                            // "C:\x\content.jar|MyExt.jar" has the target "MyExt.jar".
                            files.Add(((IVisualizationProfile2)extension).RepositoryProfile.Content.ContentJarFile
                                + "|" + extension.FileName + ".jar");
                        }
                    }
                }
            }
			//AutoTestDrv.jar
            VersionConstraint visuversion = ComponentManager.Singleton.ActiveProfile.GetVersionConstraint(Guids.TestDrvVisualization);
            // The variable only gates inclusion here; its value becomes the AUTOTESTWEBSERVERPORT
            // parameter in the client page.
            string rawSocketCredentials = Environment.GetEnvironmentVariable("VISUAUTOTESTWEBSERVERPORT");
            if (visuversion != null && !string.IsNullOrEmpty(rawSocketCredentials))
			{
                files.Add(Path.Combine(comp_path, WEBVISUAUTOTESTJAR));
			}
		}

        /// <summary>
        /// Opens a progress task with one step per client and produces each client's HTML files.
        /// Visualization XML is built once, for the first client-type web visu in enumeration
        /// order; with none, no XML files are collected.
        /// </summary>
        private void CollectWebVisuFiles(ICollection<WebVisuClientInfo> lstWebVisus, List<string> files, List<MemoryDataFile> memoryDataFiles, IProgressCallback callback)
        {
            Debug.Assert(lstWebVisus != null);
            Debug.Assert(files != null);
            Debug.Assert(memoryDataFiles != null);
            Debug.Assert(callback != null);

            callback.NextTask(Strings.Webvisu_CreatingHtmlFiles, lstWebVisus.Count, string.Empty);

            WebVisuClientInfo firstClientWebvisu = null;
            foreach (WebVisuClientInfo webvisuClient in lstWebVisus)
            {
                callback.TaskProgress(webvisuClient.ClientName);
                if (webvisuClient.ClientWebVisu && firstClientWebvisu == null)
                {
                    firstClientWebvisu = webvisuClient;
                }

                CollectWebvisuHtmFilesForClient(webvisuClient, files, memoryDataFiles);
            }

            if (firstClientWebvisu != null)
            {
                CollectWebVisuClientXmlFiles(firstClientWebvisu, files, memoryDataFiles, callback);
            }
        }

        /// <summary>
        /// Builds the encrypted XML files for every visualization the given client can show.
        /// Registrations are gathered first: active visualizations plus their referenced frame
        /// visualizations. Each is then served from WebVisuXmlCache or regenerated, and a
        /// manager-level file summarizes them all. The cache is disposed in the finally block even
        /// when generation throws.
        /// </summary>
        private void CollectWebVisuClientXmlFiles(WebVisuClientInfo firstClientWebvisu, List<string> files, List<MemoryDataFile> memoryDataFiles, IProgressCallback callback)
        {
            Debug.Assert(firstClientWebvisu != null);
            Debug.Assert(files != null);
            Debug.Assert(memoryDataFiles != null);

            callback.NextTask(Strings.CollectingVisualizations, -1, string.Empty);

            VisualizationInstantiation visuInst = new VisualizationInstantiation(
                VisuMgrMetaObject.ProjectHandle, VisuMgrMetaObject.ObjectGuid);
            IVisualizationClientInstantiationInformation instInfo = visuInst.GetInstantiationInformation(_vmo.VisualizationInstantiationStorage);
            ICollection<IVisualObjectId> visuIds = instInfo.GetActiveVisualizationsForClient(
                firstClientWebvisu.ClientObjectProjectHandle, firstClientWebvisu.ClientObjectGuid);

            // Keyed by project handle and object, so a visualization reached both directly and as
            // a frame appears only once.
            Dictionary<ProjectObjectKey, VisuRegistrationObject> visuRegs = new Dictionary<ProjectObjectKey, VisuRegistrationObject>();

            Guid appGuid = VisuMgrMetaObject.ParentObjectGuid;
            IMetaObjectStub mosApp = SystemInstances.ObjectMgr.GetMetaObjectStub(VisuMgrMetaObject.ProjectHandle, appGuid);
            // Name of the manager's parent object; it prefixes every generated .cwv file name.
            string stVisuMgrName = mosApp.Name;
            var visuSearchAlgorithms = (IVisualObjectSearchAlgorithms2)ComponentManager.Singleton.CreateInstance(VISUAL_OBJECT_SEACH_ALGORITHMS);

            VisualizationCollector visuColl = new VisualizationCollector(VisuMgrMetaObject.ProjectHandle, appGuid, true);

            foreach (IVisualObjectId visuId in visuIds)
            {
                ProjectObjectKey prjKey = new ProjectObjectKey(visuId.ProjectHandle, visuId.VisualObject);
                if (!visuRegs.ContainsKey(prjKey))
                {
                    // For active visualizations the first registration wins; duplicate ids are
                    // ignored.
                    visuRegs.Add(prjKey, new VisuRegistrationObject(visuId, appGuid));
                }

                VisualizationReference[] refFrameVisus = visuColl.GetReferencedFrameVisualizations(visuId, VisuMgrMetaObject.ProjectHandle, _vmo.ApplicationGuid);
                Debug.Assert(refFrameVisus != null);
                foreach (var refFrameVisu in refFrameVisus)
                {
                    prjKey = new ProjectObjectKey(refFrameVisu.ProjectHandle, refFrameVisu.VisualObject);
                    VisuRegistrationObject visuReg = new VisuRegistrationObject(refFrameVisu, appGuid);
                    // Frame visualizations are stored through the indexer, so they replace any
                    // earlier entry with the same key, including an active one.
                    visuRegs[prjKey] = visuReg;
                }
            }

            WebVisuXmlCache xmlCache = new WebVisuXmlCache();
            XmlGenerator xmlGetter = new XmlGenerator();

            //upload alarm configuration
            try
            {
                // A cache in an outdated format is cleared entirely. A changed visualization style
                // clears only this manager's entries, and the current style is then recorded for
                // the next run.
                var upToDate = xmlCache.CheckVersion();
                if (UpToDateResult.UpdateRequired == upToDate)
                {
                    xmlCache.InvalidateAll();
                }

                if (UpToDateResult.UpToDate != xmlCache.CheckStyle(VisuMgrMetaObject.ObjectGuid, _vmo._ViewSettings.VisualizationStyle))
                {
                    xmlCache.InvalidateVisuMgr(VisuMgrMetaObject.ObjectGuid);
                }
                xmlCache.WriteOrUpdateUsedStyle(VisuMgrMetaObject.ObjectGuid, _vmo._ViewSettings.VisualizationStyle);
                callback.NextTask(Strings.Webvisu_CreatingXmlFiles, visuRegs.Count, Strings.Visualizations);
                string stUsedVarsXml = null;
                Dictionary<string, string> libNamespaceMapping = new Dictionary<string, string>();

                var alarmConfigurationExporter = new AlarmConfigurationExporter(_vmo.ApplicationGuid, VisuMgrMetaObject.ProjectHandle, xmlGetter);
                // The alarm configuration is exported only if one exists and its XML is non-empty.
                // It is added as "<name>.AlarmConfiguration.cwv", e.g.
                // "App.AlarmConfiguration.cwv".
                if (alarmConfigurationExporter.ExistsConfiguration)
                {
                    StringWriter writer = new StringWriter();
                    XmlTextWriter xmlWriter = new XmlTextWriter(writer);
                    alarmConfigurationExporter.Export(xmlWriter);
                    // Closing the XML writer flushes it, so writer.ToString holds the complete
                    // document.
                    xmlWriter.Close();
                    string xml = writer.ToString();
                    if (!string.IsNullOrEmpty(xml))
                    {
                        byte[] encryptedBytes = CompressAndEncrypt(xml);
                        if (encryptedBytes != null)
                        {
                            string alarmTargetFile = string.Format("{0}.{1}.cwv", stVisuMgrName, "AlarmConfiguration");
                            memoryDataFiles.Add(new MemoryDataFile(alarmTargetFile, encryptedBytes));
                        }
                    }
                }

                foreach (VisuRegistrationObject regObj in visuRegs.Values)
                {
                    //
                    // Prepare all needed information
                    //
                    callback.TaskProgress(regObj.VisualizationName);
                    Guid guidImgParent = Guid.Empty;
                    Guid guidTextParent = Guid.Empty;
                    string stUsedStrIds, stTextListPath, stTextListCollection, stVisXml;
                    // Supplies the application's text and image parent ids; the image parent is
                    // part of the variable-list cache key.
                    SystemInstances.LanguageModelMgr.GetDownloadIds(_vmo.ApplicationGuid, ref guidTextParent, ref guidImgParent);
                    stUsedStrIds = stTextListPath = stTextListCollection = stVisXml = null;
                    long dateVis = 0;
                    byte[] encryptedVisXmlBytes = null;
                    byte[] encryptedVarsXmlBytes = null;
                    // First lookup covers the visualization XML: it returns the cached encrypted
                    // bytes and their date when present.
                    UpToDateResult upToDateResult = xmlCache.IsUpToDate(regObj, VisuMgrMetaObject.ObjectGuid, out encryptedVisXmlBytes, out dateVis);

                    string stVisualizationPath = visuSearchAlgorithms.GetVisualizationPathWithContext(regObj.ProjectHandle, regObj.ObjectGuid, VisuMgrMetaObject.ProjectHandle, appGuid);
                    // Files are named "<name>.<visualization path>.cwv" and
                    // "<name>.<path>.vars.cwv"; parent "App" and path "Main" give "App.Main.cwv"
                    // and "App.Main.vars.cwv". The XML name is also stored on the registration for
                    // the manager file.
                    string stVisuXmlFileName = string.Format("{0}.{1}.cwv", stVisuMgrName, stVisualizationPath);
                    regObj.XmlFileName = stVisuXmlFileName;
                    string stVarsXmlFileName = string.Format("{0}.{1}.vars.cwv", stVisuMgrName, stVisualizationPath);

                    //check for old match records in ptk database
                    if (upToDateResult == UpToDateResult.UpToDate)
                    {
                        // When the visualization XML is current, only the variable list is
                        // checked. If that list needs an update, it is regenerated from the cached
                        // text list collection and path and written back, while the cached
                        // visualization bytes are reused.
                        upToDateResult = xmlCache.IsUpToDate(regObj, guidImgParent, out encryptedVarsXmlBytes, out stTextListCollection, out stTextListPath);
                        if (upToDateResult == UpToDateResult.UpdateRequired)
                        {
                            stUsedVarsXml = xmlGetter.GetXmlDump(regObj.ProjectHandle, regObj.ObjectGuid, _vmo.ApplicationGuid, stTextListCollection, stTextListPath);
                            encryptedVarsXmlBytes = CompressAndEncrypt(stUsedVarsXml);
                            xmlCache.UpdateVarList(regObj, encryptedVarsXmlBytes, guidImgParent, stTextListCollection, stTextListPath);
                        }
                    }
                    else
                    {
                        // Otherwise both documents are regenerated in one call and encrypted. The
                        // cache entries are then inserted when none existed, or updated when they
                        // were stale.
                        xmlGetter.GetXmlDump(regObj.ProjectHandle, regObj.ObjectGuid, _vmo.ApplicationGuid, stVarsXmlFileName, out stVisXml, out stUsedVarsXml, out stTextListCollection, out stTextListPath);
                        encryptedVisXmlBytes = CompressAndEncrypt(stVisXml);
                        encryptedVarsXmlBytes = CompressAndEncrypt(stUsedVarsXml);

                        if (UpToDateResult.NotFound == upToDateResult)
                        {
                            xmlCache.InsertVisualization(regObj, VisuMgrMetaObject.ObjectGuid, encryptedVisXmlBytes, dateVis);
                            xmlCache.InsertVarList(regObj, encryptedVarsXmlBytes, guidImgParent, stTextListCollection, stTextListPath);
                        }
                        else
                        {
                            xmlCache.UpdateVisualization(regObj, VisuMgrMetaObject.ObjectGuid, encryptedVisXmlBytes, dateVis);
                            xmlCache.UpdateVarList(regObj, encryptedVarsXmlBytes, guidImgParent, stTextListCollection, stTextListPath);
                        }
                    }

                    IProject proj = SystemInstances.Engine.Projects.GetProjectByHandle(regObj.ProjectHandle);
                    // For library projects, the namespace is looked up once per project id and
                    // later passed to the manager XML.
                    if (proj.Library)
                    {
                        string stProj = proj.Id;
                        if (!libNamespaceMapping.ContainsKey(stProj))
                        {
                            string stNamespace = ProjectHandleToNamespaceMapping.Singleton.GetProjectNamespace(regObj.ProjectHandle, _vmo.ApplicationGuid);
                            libNamespaceMapping.Add(stProj, stNamespace);
                        }
                    }

                    // Both files are added for every registration, whether they came from the
                    // cache or were freshly generated.
                    memoryDataFiles.Add(new MemoryDataFile(stVisuXmlFileName, encryptedVisXmlBytes));
                    memoryDataFiles.Add(new MemoryDataFile(stVarsXmlFileName, encryptedVarsXmlBytes));
                }
                //
                // Prepare VisuMgr XML-File
                //
                string stVisuMgrXmlFileName = stVisuMgrName + ".webvisu.cwv";
                // The text lists used by the alarm configuration are passed so the manager XML can
                // refer to them.
                ICollection<ITextListObject> colTextListObjects = alarmConfigurationExporter.GetTextLists();
                // The manager-level file "<name>.webvisu.cwv" is built from all registrations,
                // including the XmlFileName set on each above.
                stUsedVarsXml = xmlGetter.GetXmlDump(visuRegs.Values, _vmo.ViewSettings, VisuMgrMetaObject.ProjectHandle, _vmo.ApplicationGuid, libNamespaceMapping, colTextListObjects, _vmo._ViewSettings.VisualizationStyle);
                byte[] encryptedVisuMgrXmlBytes = CompressAndEncrypt(stUsedVarsXml);
                memoryDataFiles.Add(new MemoryDataFile(stVisuMgrXmlFileName, encryptedVisuMgrXmlBytes));
            }
            finally
            {
                xmlCache.Dispose();
            }
		}

		private byte[] CompressAndEncrypt(string stConfiguration)
		{
			//build unparsable string
            char[] allChars = stConfiguration.ToCharArray();
            char[] unicodeStr = null;
            int iStringCount = 2;
            bool bFind = true;
            int count = 0;

            while (bFind)
            {
                bFind = false;
                count = 0;
                // Capacity is the input length times iStringCount. An escape needs six characters;
                // when one would overflow, the multiplier grows by one and the conversion restarts
                // from the beginning. For "aé", capacity 4 fails (1+6>4), 6 fails (7>6), and 8
                // fits with count 7.
                unicodeStr = new char[allChars.Length* iStringCount];//Enough allocate memory

                for (int i = 0; i < allChars.Length; i++)
                {
                    if (allChars[i] <= 127)
                    {
                        unicodeStr[count] = allChars[i];
                        count++;
                    }
                    else
                    {
                        char[] uniCodeChars = string.Format("\\u{0:x4}", (int)allChars[i]).ToCharArray();

                        bFind = count + uniCodeChars.Length > unicodeStr.Length;
                        if (bFind)
                        {
                            iStringCount++;
                            break;//Restart String Trans
                        }

                        for (int j = 0; j < uniCodeChars.Length; j++)
                        {
                            unicodeStr[count] = uniCodeChars[j];
                            count++;
                        }
                    }
                }
            }//while

            // Only the first count characters are encoded; the rest of the buffer is unused slack.
            byte[] buffer = Encoding.UTF8.GetBytes(unicodeStr, 0, count);
			
			//compress
			ChunkedMemoryStream writeMem = new ChunkedMemoryStream();
            // leaveOpen is true so writeMem stays readable after the gzip stream closes. Close
            // must come before ToArray so the final block and trailer are written.
            GZipStream gzFile = new GZipStream(writeMem, CompressionMode.Compress, true);
            gzFile.Write(buffer, 0, buffer.Length);
            gzFile.Close();
            buffer = writeMem.ToArray();

            //encrypt            
            byte[] rgbKey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] rgbIV =  new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            
			// A 128-bit block in CFB mode with 8-bit feedback processes one byte at a time. No
			// padding is needed, and the ciphertext is as long as the compressed data.
			Rijndael rij = Rijndael.Create();
			rij.FeedbackSize = 8;
			rij.BlockSize = 128;
			rij.Padding = PaddingMode.None;
			rij.Mode = CipherMode.CFB;
			rij.Key = rgbKey;
			rij.IV = rgbIV;
            writeMem = new ChunkedMemoryStream();
            CryptoStream encStream = new CryptoStream(
					              		  writeMem,
					              		  rij.CreateEncryptor(rgbKey, rgbIV),
					               		  CryptoStreamMode.Write);
            encStream.Write(buffer, 0, buffer.Length);
            // Closing the CryptoStream flushes its last bytes into writeMem before the array is
            // taken.
            encStream.Close();

			return writeMem.ToArray();
		}

        /// <summary>
        /// Returns the text list's object path without its last segment, so "Lib.Sub.Errors" gives
        /// "Lib.Sub". The result is empty when the algorithm lacks IVisualObjectSearchAlgorithms3,
        /// when the path has no dot, or when its first dot is at index 0.
        /// </summary>
        private string GetNameSpace(ITextListObject textListObject)
        {
            IVisualObjectSearchAlgorithms visuSearchAlgorithms = VisualizationAlgorithmFactory.CreateAlgorithm();
            IVisualObjectSearchAlgorithms3 visuSearchAlgorithms3 = visuSearchAlgorithms as IVisualObjectSearchAlgorithms3;
            if (visuSearchAlgorithms3 != null)
            {
                Guid appGuid = VisuMgrMetaObject.ParentObjectGuid;
                string path = visuSearchAlgorithms3.GetObjectPathWithContext(textListObject.MetaObject.ProjectHandle, textListObject.MetaObject.ObjectGuid, VisuMgrMetaObject.ProjectHandle, appGuid);
                int index = path.IndexOf('.');
                if (index > 0)
                {
                    return path.Substring(0, path.LastIndexOf('.'));
                }
            }
            return string.Empty;
        }

		/// <summary>
		/// Visits every image pool and text list the manager reports and dispatches on the object's
		/// type; anything else is ignored. The target's image format capabilities are computed once
		/// and shared by all pools.
		/// </summary>
		private void CollectDownloadFilesForTargetAndWebVisu(List<string> files, List<MemoryDataFile> memoryDataFiles, bool containsTargetvisu)
		{
            TargetVisualizationImageFormats targetVisuImageFormats = new TargetVisualizationImageFormats(VisuMgrMetaObject);

            foreach (var stub in _vmo.GetAllImagePoolsAndTextLists())
            {
                var target = SystemInstances.ObjectMgr.GetObjectToRead(stub.ProjectHandle, stub.ObjectGuid);
                IImagePoolObject imagePool = target.Object as IImagePoolObject;
                ITextListObject textList = target.Object as ITextListObject;
                if (imagePool != null)
                {
                    CollectFilesFromImagepool(files, memoryDataFiles, imagePool, targetVisuImageFormats, containsTargetvisu);
                }
                else if (textList != null)
                {
                    CollectFilesFromTextlist(memoryDataFiles, textList);
                }
            }
		}

        /// <summary>
        /// Adds one item per image with a non-empty ID. When the pool downloads only used images,
        /// items with a zero reference count in the constraint cache are skipped. An SVG that must
        /// be rasterized becomes an in-memory raster file whatever TransferFilesToPlc says. Other
        /// images are added only when files go to the controller: embedded ones as data, linked
        /// ones as absolute paths.
        /// </summary>
        private void CollectFilesFromImagepool(List<string> files, List<MemoryDataFile> memoryDataFiles, IImagePoolObject imagePool, TargetVisualizationImageFormats targetVisuImageFormats, bool containsTargetvisu)
		{
            Debug.Assert(files != null, "files != null");
            Debug.Assert(memoryDataFiles != null, "memoryDataFiles != null");
            Debug.Assert(imagePool != null, "imagePool != null");
            Debug.Assert(targetVisuImageFormats != null, "targetVisuImageFormats != null");
			for (int i = 0; i < imagePool.Count; i++)
			{
				IImagePoolItem imgPoolItem = imagePool[i];
				if (!string.IsNullOrEmpty(imgPoolItem.ID))
				{
                    VisualConstraintCheckerCache visualConstraintCheckerCache = VisualObjectEventWatcher.GetVisualConstraintCheckerCache(VisuMgrMetaObject.ObjectGuid);

                    IImagePoolObjectProperty ipOptions = imagePool.MetaObject.GetProperty(Guids.ImagePoolObjectProperty) as IImagePoolObjectProperty;
                    bool bAddAllItemsExceptAllocated = true;
                    if (ipOptions != null && ipOptions.DownloadOnlyUsedImages)
                    {
                        bAddAllItemsExceptAllocated = false;
                    }

                    if (bAddAllItemsExceptAllocated
                        || visualConstraintCheckerCache.GetRefCountFromImagePoolItem(imagePool.MetaObject, imgPoolItem.ID.ToLowerInvariant()) > 0)
                    {
                        IFileReference fileRef = Utilities.GetFileReferenceByItem(imgPoolItem, imagePool.MetaObject.ProjectHandle, imagePool.MetaObject.ObjectGuid);
                        if (fileRef != null)
                        {
                            Stream rasterImage = null;
                            string extractedFilePath = fileRef.RelativePath;
                            IImagePoolItem3 item3 = imgPoolItem as IImagePoolItem3;
                            if (item3 != null && HaveToRasterImage(targetVisuImageFormats, containsTargetvisu, fileRef, item3))
                            {
                                // Size hint for rasterizing; null when no sized reference exists
                                // or any reference scales anisotropically.
                                ImageSizeInfo? imageSizeInfo = DetermineBestVectorImageSize(visualConstraintCheckerCache, imagePool, imgPoolItem);

                                rasterImage = _convertedImages.GetRasterImage(fileRef, item3, imageSizeInfo, targetVisuImageFormats.SVGReplacementFormat);
                            }

                            if (rasterImage != null)
                            {
                                // There is a rasterized image to include in the download.
                                // So we must the path of the SVG file and exchange the extension.
                                memoryDataFiles.Add(new MemoryDataFile(Path.ChangeExtension(
                                    extractedFilePath, targetVisuImageFormats.SVGReplacementExtension), rasterImage));
                            }
                            else if (fileRef.Embedded && _vmo.TransferFilesToPlc)
                            {
                                memoryDataFiles.Add(new MemoryDataFile(extractedFilePath, fileRef.GetPhysicalData()));
                            }
                            else if (_vmo.TransferFilesToPlc)
                            {
                                string path = fileRef.GetAbsolutePath(true);
                                // An empty absolute path adds nothing for this item.
                                if (!string.IsNullOrEmpty(path))
                                {
                                    files.Add(path);
                                }
                            }
                        }
                    }
				}
			}
		}

        /// <summary>
        /// Consider an SVG on a target with native but not full SVG support: a Tiny-profile file
        /// stays vector, and any other profile is rasterized.
        /// </summary>
        static bool HaveToRasterImage(TargetVisualizationImageFormats targetVisuImageFormats, bool containsTargetvisu, IFileReference fr, IImagePoolItem3 item)
        {
            Debug.Assert(targetVisuImageFormats != null, "targetVisuImageFormats != null");
            Debug.Assert(fr != null, "fr != null");
            Debug.Assert(item != null, "item != null");

            if (!containsTargetvisu)
            {
                return false; // No target visualization is twisting the files in the generated code.
            }
            if (!CodeGeneration.CompilerVersions.GE_V35_3)
            {
                return false; // bug in 3.5.2.0 caused the target GMP to be without images if there are SVG files available
            }
            if (!fr.RelativePath.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
            {
                return false; // We are only interested in SVG files here.
            }
            if (!targetVisuImageFormats.NativeSVGSupport)
            {
                return true; // There is no native SVG support, thence we always need to rasterize.
            }
            if (!targetVisuImageFormats.FullSVGSupport
                && Common.SVGFileInfoCache.DeriveSVGProfileType(fr) != SVGProfileType.Tiny)
            {
                return true; // No native support for full SVG and anything but a tiny profile file.
            }

            return false;
        }

        /// <summary>
        /// Writes the text list through its Dump method and either keeps the result in memory for
        /// transfer or writes it to the global text list file path. For compiler versions from 3.4
        /// up to but not including 3.5, a global text list from another project is skipped
        /// entirely.
        /// </summary>
        private void CollectFilesFromTextlist(List<MemoryDataFile> memoryDataFiles, ITextListObject textList)
        {
            Debug.Assert(memoryDataFiles != null, "memoryDataFiles != null");
            Debug.Assert(textList != null, "textList != null");

            if (textList is IGlobalTextListObject && textList.MetaObject.ProjectHandle != VisuMgrMetaObject.ProjectHandle
                && CodeGeneration.CompilerVersions.GE_V34 && CodeGeneration.CompilerVersions.LT_V35)
            {
                return;
            }

            // From 3.5 on the name gets a prefix: namespace "Lib" gives "Lib.Errors.txt". Without
            // a namespace, in the primary project and with NoPoolObjects set, the owning
            // application's name is used instead, e.g. "App.Errors.txt".
            string textListName = textList.MetaObject.Name + ".txt";
            if (CodeGeneration.CompilerVersions.GE_V35)
            {
                string nameSpace = GetNameSpace(textList);
                if (!string.IsNullOrEmpty(nameSpace))
                {
                    textListName = string.Format("{0}.{1}", nameSpace, textListName);
                }
                else if (CodeGeneration.LanguageModelUtilities.NoPoolObjects
                    && textList.MetaObject.ProjectHandle == SystemInstances.Engine.Projects.PrimaryProject.Handle)
                {
                    Guid appGuid = Utilities.GetApplicationGuid(SystemInstances.ObjectMgr.GetMetaObjectStub(
                        textList.MetaObject.ProjectHandle, textList.MetaObject.ObjectGuid));
                    if (appGuid != Guid.Empty)
                    {
                        IMetaObjectStub appStub = SystemInstances.ObjectMgr.GetMetaObjectStub(textList.MetaObject.ProjectHandle, appGuid);
                        textListName = string.Format("{0}.{1}", appStub.Name, textListName);
                    }
                }
            }

            // Needed in both modes: it is the file written when not transferring, and it names the
            // memory file, of which only the file name reaches the device.
            string recentTextListPath = Utilities.GetGlobalTextListFilePath(textListName, true, false);

            Stream stream = null;
            try
            {
                if (_vmo.TransferFilesToPlc)
                {
                    stream = new ChunkedMemoryStream();
                }
                else
                {
                    stream = new FileStream(recentTextListPath, FileMode.Create);
                }

                StreamWriter writer = null;

                // Encoding follows the global option: UTF-16 when Unicode strings are on,
                // Encoding.Default otherwise.
                if (VisualOptionsWatcher.Singleton.UseUnicodeStrings)
                {
                    writer = new StreamWriter(stream, System.Text.Encoding.Unicode);
                }
                else
                {
                    writer = new StreamWriter(stream, System.Text.Encoding.Default);
                }

                textList.Dump(writer);

                writer.Flush();
                stream.Flush();
                // A memory stream is left open, because closing the writer would close the stream
                // before it can be sent; file streams are closed here.
                if (!(stream is ChunkedMemoryStream))
                {
                    writer.Close();
                    stream.Close();
                }
            }
            catch (Exception excp)
            {
                // Failures go only to debug output. A memory stream that was already created is
                // still added below, possibly with partial content.
                Debug.WriteLine(excp.ToString());
            }

            if (_vmo.TransferFilesToPlc && stream != null)
            {
                memoryDataFiles.Add(new MemoryDataFile(recentTextListPath, stream));
            }
        }

        /// <summary>
        /// Combines every sized reference to the image: the largest by area wins. The flag passed
        /// to ImageSizeInfo is true when any reference uses a scale type other than Isotropic.
        /// Returns null when no reference carries a size.
        /// </summary>
        private ImageSizeInfo? DetermineBestVectorImageSize(VisualConstraintCheckerCache constraintCheckerCache, IImagePoolObject imagePool, IImagePoolItem item)
        {
            Debug.Assert(constraintCheckerCache != null, "constraintCheckerCache != null");
            Debug.Assert(imagePool != null, "imagePool != null");
            Debug.Assert(item != null, "item != null");

            bool noVisualizationUsingThatImage = false;
            Size bestSize = new Size();
            bool allScalesRespectRatio = true;

            foreach (IObjectInfo info in constraintCheckerCache.GetReferencesFromImagePoolItem(imagePool.MetaObject, item.ID.ToLowerInvariant()))
            {
                IObjectInfoWithImageSize infoWithImageSize = info as IObjectInfoWithImageSize;
                if (infoWithImageSize != null)
                {
                    if (infoWithImageSize.ScaleType == ScaleType.Anisotropic)
                    {
                        return null; // One image element has anisotropic scaling. That means the logical aspect ratio is ignored. Don't resize in this case.
                    }
                    if (infoWithImageSize.ScaleType != ScaleType.Isotropic)
                    {
                        allScalesRespectRatio = false;
                    }

                    bestSize = MaxSize(bestSize, infoWithImageSize.Size);
                    noVisualizationUsingThatImage = true;
                }
            }

            if (!noVisualizationUsingThatImage)
            {
                return null;
            }

            return new ImageSizeInfo(bestSize, !allScalesRespectRatio);
        }

        /// <summary>
        /// Compares areas, and ties go to size2; 100×50 (5000) against 60×90 (5400) returns 60×90.
        /// </summary>
        static Size MaxSize(Size size1, Size size2)
        {
            if ((size1.Width * size1.Height) > (size2.Width * size2.Height))
            {
                return size1;
            }
            return size2;
        }

		/// <summary>
		/// Runs only for compiler 3.5.2 or later and when user management exists. The file is
		/// "&lt;application&gt;_VisuUserMgmtDB.csv", prefixed with "Sim.&lt;device&gt;." in
		/// simulation mode, e.g. "Sim.Dev.App_VisuUserMgmtDB.csv". Whether the users are added
		/// depends on the download option, and some options show a dialog during collection.
		/// </summary>
		private void CollectUserMgmtUserFile(List<MemoryDataFile> memoryDataFiles, IProgressCallback callback)
		{
			if (CodeGeneration.CompilerVersions.GE_V35_2)
			{
				IVisuUserManagement UserMgmt = _vmo.VisuUserMgmt;
				if (UserMgmt != null)
				{
					string stFile = "";
                    IMetaObject fo = SystemInstances.ObjectMgr.GetObjectToRead(VisuMgrMetaObject.ProjectHandle, DeviceGuid);
                    IDeviceObject DevObj = (IDeviceObject)fo.Object;
                    if (DevObj != null && DevObj is IDeviceObject4 && (DevObj as IDeviceObject4).SimulationMode)
					{
						stFile = "Sim." + DevObj.MetaObject.Name + ".";
					}
					
					stFile = stFile + _vmo.ApplicationName + "_VisuUserMgmtDB.csv";

					Stream dataStream = null;
					IVisuUserList UserList = UserMgmt.GetUser();
                    if (UserList != null)
                    {
                        // DownloadAlwaysWithoutAsk shows a yes/no warning and adds the data only
                        // on Yes. DownloadAlwaysWhenNotAlreadyExisting adds it without asking.
                        // DownloadWhenNotAlreadyExisting queries the device and asks only when
                        // CheckForExistingUserMgmtFile returns true. Any other value adds nothing.
                        switch (VisualOptionsWatcher.Singleton.UserDataDownload)
                        {
                            case VisuUserDataDownload.DownloadAlwaysWithoutAsk:
                                DialogResult result = MessageBox.Show(Strings.VisuUserMgmt_DownloadUser_Hint, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                                if (result == DialogResult.Yes)
                                {
                                    dataStream = GetUserMgmtUserStream(UserMgmt, UserList);
                                }
                                break;
                            case VisuUserDataDownload.DownloadAlwaysWhenNotAlreadyExisting:
                                dataStream = GetUserMgmtUserStream(UserMgmt, UserList);
                                break;
                            case VisuUserDataDownload.DownloadWhenNotAlreadyExisting:
                                bool ShouldWarn = CheckForExistingUserMgmtFile(stFile, callback);
                                if (ShouldWarn)
                                {
                                    DialogResult OverwriteResult = MessageBox.Show(Strings.VisuUserMgmt_DownloadUser_NotYet, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                                    if (OverwriteResult == DialogResult.Yes)
                                    {
                                        dataStream = GetUserMgmtUserStream(UserMgmt, UserList);
                                    }
                                }
                                break;
                        }
                    }

					if (dataStream != null)
					{
						memoryDataFiles.Add(new MemoryDataFile(stFile, dataStream));
					}
				}
			}
		}

		/// <summary>
		/// Lists the remote "visu" directory asynchronously and returns false only when an entry
		/// name equals the lowercase file name; a failed or cancelled listing leaves the result
		/// true. The wait loop pumps window messages and sleeps 100 ms between polls, cancelling
		/// the request when the user aborts.
		/// </summary>
		private bool CheckForExistingUserMgmtFile(string stFile, IProgressCallback callback)
		{
			//check for existing file
			bool shouldWarn = true;

			IProgressCallback pc = callback;
			string stRemotePath = "visu";
			string path = stFile;
			path = path.ToLowerInvariant();

			// Also assigns the shared field, so this device stays in use until Download resolves
			// it again.
			_onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(DeviceGuid) as IOnlineDevice3;

         IDirectoryFunctionService dirFunctionService = _onlineDevice.CreateDirFunctionService();
            pc.TaskProgress(Strings.ReadingFileInfo);
			IAsyncResult result = dirFunctionService.BeginGetDirectoryInfos(null, null, stRemotePath, true);

			IDirInfo[] dirInfos = null;
			try
			{
				while (!result.IsCompleted)
				{
					if (pc.Aborting)
					{
						dirFunctionService.CancelGetDirectoryInfo(result);
					}
					System.Windows.Forms.Application.DoEvents();
					Thread.Sleep(100);
				}

				dirInfos = dirFunctionService.EndGetDirectoryInfo(result);
			}
			catch (Exception)
			{
				dirInfos = null;
			}
			finally
			{
				if (dirInfos != null)
				{
					pc.NextTask(path, -1, string.Empty);
					foreach (IDirInfo info in dirInfos)
					{
						// Exact, case-sensitive comparison against the lowercased name.
						if (info.Name == Path.GetFileName(path).Replace('\\', '/'))
						{
							shouldWarn = false;
						}
					}
				}
			}
			return shouldWarn;
		}

		/// <summary>
		/// Dumps the users with their groups as UTF-16 text into a memory stream. The writer is
		/// flushed but not closed, so the stream stays open; it is returned at its end, and
		/// consumers rewind it.
		/// </summary>
		private Stream GetUserMgmtUserStream(IVisuUserManagement UserMgmt, IVisuUserList UserList)
		{
			Stream dataStream = new ChunkedMemoryStream();
			StreamWriter writer = null;

			writer = new StreamWriter(dataStream, System.Text.Encoding.Unicode);

			IVisuGroupList groupList = UserMgmt.GetGroups();
			UserList.Dump(writer, groupList, UserMgmt);

			writer.Flush();
			dataStream.Flush();
			return dataStream;
		}

        /// <summary>
        /// Starts an asynchronous transfer of the stream to the given device path and polls until
        /// it completes, turning progress into callback steps and pumping window messages. On user
        /// abort it cancels and sets bAborted; on an exception it reports an error and returns
        /// false. The stream is always closed before EndDownload is called.
        /// </summary>
        private bool DownloadStream(IProgressCallback cb, Stream downloadStream, string stLocalFileName, string stTargetFileName, out bool bAborted)
		{
            DownloadProgress downloadProgress = default(DownloadProgress);
			long currentWrite = 0, fileSize = -1, prevFrite = 0;
			bool bAbored = false, success = true;
            // The task total is the stream length in bytes, so downloadStream must support Length.
            cb.NextTask(stLocalFileName, (int)downloadStream.Length, " bytes");
            IFileDownload2 dl = _onlineDevice.CreateFileDownload(downloadStream, stTargetFileName) as IFileDownload2;

            IAsyncResult result = dl.BeginDownload(true, null, null);
			try
			{
                const int MAXIMUM_PROGRESSBAR_VALUE = 100;
                double prgResolution = 1;
                while (!result.IsCompleted)
				{
                    //download progress
                    dl.GetProgress(result, out downloadProgress, out currentWrite, out fileSize);
                    switch (downloadProgress)
                    {
                        case DownloadProgress.Initializing:
                            cb.TaskProgress("Initialize");
                            break;
                        case DownloadProgress.Downloading:
                            // Progress is reported in bytes at first. Once fileSize is known and
                            // at least 100, each tick stands for fileSize/100 bytes (integer
                            // division). For fileSize 1050 the resolution is 10: a delta of 95
                            // gives 9 ticks, and prevFrite advances by 90, carrying 5 bytes to the
                            // next poll.
                            int delta = (int)((currentWrite - prevFrite));
                            
                            if (prgResolution > 1)
                            {
                                delta = delta / (int)prgResolution;
                                prevFrite += (long)delta * (int)prgResolution;
                                while (delta > 0)
                                {
                                    cb.TaskProgress("Download", 1);
                                    delta--;
                                }
                            }
                            else
                            {
                                cb.TaskProgress("Download", delta);
                                prevFrite = currentWrite;
                            }
                            
                            if (fileSize >= MAXIMUM_PROGRESSBAR_VALUE)
                            {
                                prgResolution = fileSize / MAXIMUM_PROGRESSBAR_VALUE;
                            }
                            break;
                        case DownloadProgress.Finish:
                            cb.TaskProgress("Finish");
                            break;
                    }

					// Checked on every poll, so cancellation is requested again on each poll while
					// aborting, until the result completes.
					if (cb.Aborting)
					{
						dl.CancelDownload(result);
						bAbored = true;
						success = false;
					}

					System.Windows.Forms.Application.DoEvents();
				}
			}
			catch (Exception excp)
			{
                SystemInstances.Engine.MessageService.Error(excp.Message);
				success = false;
			}
			finally
			{
				downloadStream.Close();
			}

			bAborted = bAbored;
		    // Runs after the stream is closed and outside the try block, so exceptions from
		    // EndDownload reach the caller.
		    dl.EndDownload(result);
            return success;
		}

        /// <summary>
        /// Builds the device path "visu/&lt;lowercase file name&gt;", so "C:\Images\Logo.PNG"
        /// becomes "visu/logo.png". Returns false with bAborted false when the local file is
        /// missing, and true once a transfer was attempted, whatever its outcome. FileMode.Open
        /// without an access argument requests read/write access, so a read-only file has its flag
        /// cleared first, and bWasReadOnly tells the caller.
        /// </summary>
        private bool DownloadFile(IProgressCallback cb, string stLocalFileName, string stRuntimePath, string stFile, ref bool bWasReadOnly, out bool bAborted)
		{
			Stream downloadStream = null;
			string stTargetFile = null;
			stTargetFile = stTargetFile = Path.Combine(stRuntimePath, Path.GetFileName(stFile)).Replace('\\', '/').ToLowerInvariant();
			FileInfo fileInfo = new FileInfo(stLocalFileName);
            if (!fileInfo.Exists)
            {
                bAborted = false;
                return false;
            }

			bWasReadOnly = fileInfo.IsReadOnly;
			if (bWasReadOnly)
			{
				fileInfo.IsReadOnly = false;
			}
			downloadStream = new FileStream(stLocalFileName, FileMode.Open);
            DownloadStream(cb, downloadStream, stLocalFileName, stTargetFile, out bAborted);
			return true;
		}

		/// <summary>
		/// Splits "local|target" at the pipe. No pipe, or a pipe at index 0, leaves both outputs
		/// equal to the whole string; with several pipes only the first two segments are used.
		/// </summary>
		static private void SplitFilePath(string stPath, out string stLocalPath, out string stTargetPath)
		{
			Debug.Assert(stPath != null, "stPath != null");
			if (stPath.IndexOf('|') > 0)
			{
				string[] paths = stPath.Split('|');
				stLocalPath = paths[0];
				stTargetPath = paths[1];
			}
			else
			{
				stLocalPath = stTargetPath = stPath;
			}
		}

		/// <summary>
		/// Walks up from the manager's parent through parent objects until one whose type
		/// implements IDeviceObject, starting at the parent's parent. Returns Guid.Empty when the
		/// manager has no parent or the chain ends without a device.
		/// </summary>
		private Guid DeviceGuid
		{
			get
			{
				Guid DevGuid = Guid.Empty;
				if (VisuMgrMetaObject.ParentObjectGuid != Guid.Empty)
				{
					IMetaObjectStub mostubObj = SystemInstances.ObjectMgr.GetMetaObjectStub(VisuMgrMetaObject.ProjectHandle, VisuMgrMetaObject.ParentObjectGuid);
					if (typeof(IApplicationObject).IsAssignableFrom(mostubObj.ObjectType))
					{
						DevGuid = mostubObj.ObjectGuid;
					}
					mostubObj = SystemInstances.ObjectMgr.GetMetaObjectStub(mostubObj.ProjectHandle, mostubObj.ParentObjectGuid);
					while (!typeof(IDeviceObject).IsAssignableFrom(mostubObj.ObjectType))
					{
						if (mostubObj.ParentObjectGuid == Guid.Empty)
						{
							return Guid.Empty;
						}
						mostubObj = SystemInstances.ObjectMgr.GetMetaObjectStub(mostubObj.ProjectHandle, mostubObj.ParentObjectGuid);
					}
					DevGuid = mostubObj.ObjectGuid;
				}
				return DevGuid;
			}
		}

        /// <summary>
        /// Builds "&lt;application&gt;.ImagePoolCollection.csv" from the pools the searcher finds,
        /// including the global pool and libraries. It writes one "pool;namespace;id;file;" line
        /// per item with a non-empty ID and a FileID containing "|". A missing namespace becomes a
        /// single space, e.g. "Images; ;Logo;logo.png;". When nothing is listed, placeholder text
        /// keeps the file non-empty.
        /// </summary>
        private MemoryDataFile CreateImagePoolCollection(bool containsTargetvisu)
        {
            string filename = _vmo.ApplicationName + ".ImagePoolCollection.csv";
            IImagePoolSearcher2 searcher = (IImagePoolSearcher2)(ComponentManager.Singleton.CreateInstance(Guids.ImagePoolSearcher));
            searcher.Initialize(VisuMgrMetaObject.ProjectHandle, VisuMgrMetaObject.ObjectGuid, false);
            searcher.LookInGlobalImagePool = true;
            searcher.LookInLibraries = true;
            IMetaObjectStub[] imagePoolStubs = searcher.GetImagePoolStubsInSearchOrder();
            Guid curAppGuid = _vmo.ApplicationGuid;

            StringBuilder data = new StringBuilder();
            NamespacesSearcher namespaceSearcher = new NamespacesSearcher();
            string svgReplacementExtension = "svg";
            // SVG names get the replacement extension only for target visualizations without
            // native SVG support; otherwise "svg" is kept, which leaves ".svg" names unchanged.
            if (containsTargetvisu)
            {
                TargetVisualizationImageFormats targetVisuImgFormat = new TargetVisualizationImageFormats(VisuMgrMetaObject);
                if (!targetVisuImgFormat.NativeSVGSupport)
                {
                    svgReplacementExtension = targetVisuImgFormat.SVGReplacementExtension;
                }
            }

            foreach (var stub in imagePoolStubs)
            {
                if (typeof(IImagePoolObject).IsAssignableFrom(stub.ObjectType))
                {
                    IMetaObject imagePoolMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(
                        stub.ProjectHandle, stub.ObjectGuid);
                    IImagePoolObject imagePootObj = (IImagePoolObject)imagePoolMetaObject.Object;
                    string nameSpace = namespaceSearcher.GetNamespaceFromProject(VisuMgrMetaObject.ProjectHandle, curAppGuid, imagePoolMetaObject.ProjectHandle);
                    if (string.IsNullOrEmpty(nameSpace))
                    {
                        nameSpace = " ";
                    }
                    for (int i = 0; i < imagePootObj.Count; i++)
                    {
                        var imagePoolItem = imagePootObj.GetImagePoolItem(i);
                        if (!string.IsNullOrEmpty(imagePoolItem.ID))
                        {
                            // The part after the first pipe is the image's file path; only its
                            // lowercase file name is written.
                            string[] fieleID = imagePoolItem.FileID.Split('|');
                            //ImagePoolName;Namespace;ImageID;FileName
                            if (1 < fieleID.Length)
                            {
                                string fileName = Path.GetFileName(fieleID[1]).ToLowerInvariant();
                                if (fileName.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
                                {
                                    fileName = Path.ChangeExtension(fileName, svgReplacementExtension);
                                }
                                string seg = string.Format("{0};{1};{2};{3};\r\n", imagePoolMetaObject.Name, nameSpace, imagePoolItem.ID, fileName);
                                data.Append(seg);
                            }
                        }
                    }
                }
            }
            if (0 >= data.ToString().Length)
                data.Append("Empty imagepool collection...");

            return new MemoryDataFile(filename, Encoding.UTF8.GetBytes(data.ToString().ToCharArray()));
        }

        /// <summary>
        /// Throws ArgumentNullException for a null stub. Otherwise returns the device's
        /// communication address as text, or an empty string when none is set.
        /// </summary>
        private string GetDeviceCommAddress(IMetaObjectStub mosDev)
        {
            if (mosDev == null)
                throw new ArgumentNullException("mosDev");

            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mosDev.ProjectHandle, mosDev.ObjectGuid);
            IDeviceObject devObj = (IDeviceObject)mo.Object;

            if (devObj.CommunicationSettings.Address != null)
                return devObj.CommunicationSettings.Address.ToString();
            else
                return string.Empty;
        }

        /// <summary>
        /// Ensures the start page name ends in ".htm" or ".html": empty gives "webvisu.htm",
        /// "start" gives "start.htm", "start.txt" gives "start.txt.htm", and "start.html" is kept.
        /// The check is case-sensitive, so "Start.HTM" becomes "Start.HTM.htm".
        /// </summary>
        static string NormalizeWebvisuStartFile(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                filename = "webvisu.htm";
            if (filename.Contains(".") && !filename.EndsWith(".htm") && !filename.EndsWith(".html"))
                filename += ".htm";
            else if (!filename.Contains("."))
                filename += ".htm";

            return filename;
        }

        /// <summary>
        /// Client-type web visus get an applet page; all others get an HTML5 canvas page plus a
        /// JSON configuration file.
        /// </summary>
        void CollectWebvisuHtmFilesForClient(WebVisuClientInfo webvisuClient, List<string> lstFiles, List<MemoryDataFile> memoryDataFiles)
        {
            Debug.Assert(webvisuClient != null, "webvisuClient != null");
            Debug.Assert(lstFiles != null, "lstFiles != null");
            Debug.Assert(memoryDataFiles != null, "memoryDataFiles != null");

            if (webvisuClient.ClientWebVisu)
            {
                CollectWebvisuClientHtmFile(webvisuClient, lstFiles, memoryDataFiles);
            }
            else
            {
                CollectWebvisuTargetHtmFilesForClient(webvisuClient, memoryDataFiles);
            }
        }

        /// <summary>
        /// The page size defaults to 700×500 with adaptToParent true. A user-defined client size
        /// replaces both values and passes false to the Webvisu constructor. Both canvases share
        /// the size, and the page loads webvisu.js from its own folder.
        /// </summary>
        MemoryDataFile GenerateWebvisuTargetHtmFile(WebVisuClientInfo webvisuClient, string normalizedFilename)
        {
            Debug.Assert(webvisuClient != null, "webvisuClient != null");

            string javascriptFilename = "webvisu.js";
            int width = 700;
            int height = 500;

            string adaptToParent = "true";

            if (webvisuClient.ViewSettings.ClientSizeMode == VisualClientSizeMode.UserdefinedSize)
            {
                width = webvisuClient.ViewSettings.ClientSize.Width;
                height = webvisuClient.ViewSettings.ClientSize.Height;
                adaptToParent = "false";
            }

            string htmlString =
                $@"<!DOCTYPE html>
<html>
<head>
	<meta http-equiv=""content-type"" content=""text/html;charset=UTF-8"" />
	<script language=""javascript"" src=""{javascriptFilename}""></script>
</head>
<body onload=""new Webvisu('background', 'foreground', {adaptToParent})"">
	<div style=""position: absolute; left: 0px; top: 0px;"">
		<canvas id=""background"" width=""{width}"" height=""{height}"" style=""position: absolute; left: 0px; top: 0px; z-index: 100;"">Webvisu not supported due to missing browser feature HTML5-Canvas</canvas>
		<canvas id=""foreground"" width=""{width}"" height=""{height}"" style=""position: absolute; left: 0px; top: 0px; z-index: 200;"">Webvisu not supported due to missing browser feature HTML5-Canvas</canvas>
	</div>
</body>
</html>
";
            return new MemoryDataFile(normalizedFilename, Encoding.UTF8.GetBytes(htmlString.ToCharArray()));
        }

        /// <summary>
        /// Writes the start page and a sibling config file whose name swaps the extension, so
        /// "webvisu.htm" pairs with "webvisu.cfg.json". PlcAddress is empty when the manager has no
        /// owning device.
        /// </summary>
        void CollectWebvisuTargetHtmFilesForClient(WebVisuClientInfo webvisuClient, List<MemoryDataFile> memoryDataFiles)
        {
            Debug.Assert(webvisuClient != null, "webvisuClient != null");
            Debug.Assert(memoryDataFiles != null, "memoryDataFiles != null");

            string filename = NormalizeWebvisuStartFile(webvisuClient.ViewSettings.HtmFileName);
            memoryDataFiles.Add(GenerateWebvisuTargetHtmFile(webvisuClient, filename));

            string strUseOnline = string.Empty;
            IMetaObjectStub stubDevice = _vmo.GetOwningDevice();
            if (stubDevice != null)
            {
                strUseOnline = GetDeviceCommAddress(stubDevice);
            }

            // Direct cast: the client's view settings must implement
            // IWebVisualizationViewSettings3.
            IWebVisualizationViewSettings3 viewSettings3 = (IWebVisualizationViewSettings3)webvisuClient.ViewSettings;
            bool hasKeyboard = false;
            if (viewSettings3.ClientOperationType == eDefaultInputSetting.UseKeyboardInsteadMouse)
                hasKeyboard = true;

            // Doubled braces in the interpolated string produce the literal JSON braces, and
            // booleans are written as lowercase literals.
            string configContent = $@"
{{
	""UpdateRate"": {webvisuClient.ViewSettings.UpdateRate},
	""PlcAddress"": ""{strUseOnline}"",
	""UseLocalHost"": true,
	""Application"": ""{_vmo.ApplicationName}"",
	""StartVisu"": ""{webvisuClient.ViewSettings.StartVisu}"",
	""BestFit"": {(webvisuClient.ViewSettings.BestFit ? "true" : "false")},
	""LogLevel"": ""INFO"",
	""CommBufferSize"": {webvisuClient.ViewSettings.CommBufferSize},
    ""HasKeyboard"": {(hasKeyboard ? "true" : "false")}
}}";

            filename = Path.ChangeExtension(filename, "cfg.json");
            memoryDataFiles.Add(new MemoryDataFile(filename, Encoding.UTF8.GetBytes(configContent.ToCharArray())));
        }

        /// <summary>
        /// Builds the applet page for a client web visu. Its archive list and cache versions come
        /// from jar entries already in lstFiles, so the jars must be collected before this runs. A
        /// missing or unresolvable start visualization only produces a warning; the page is
        /// generated either way.
        /// </summary>
        void CollectWebvisuClientHtmFile(WebVisuClientInfo webvisuClient, List<string> lstFiles, List<MemoryDataFile> memoryDataFiles)
        {
            Debug.Assert(webvisuClient != null, "webvisuClient != null");
            Debug.Assert(lstFiles != null, "lstFiles != null");
            Debug.Assert(memoryDataFiles != null, "memoryDataFiles != null");

            IWebVisualizationViewSettings viewSettings = webvisuClient.ViewSettings;
            string stFileName = viewSettings.HtmFileName;
            string stUseOnline = string.Empty;
            string parameters = string.Empty;
            // The 99% default fills the browser window; a user-defined size gives, e.g.,
            // width="800" height="600".
            string stSize = string.Format("width=\"99%\" height=\"99%\"");

            if (viewSettings.ClientSizeMode == VisualClientSizeMode.UserdefinedSize)
            {
                stSize = string.Format("width=\"{0}\" height=\"{1}\"", viewSettings.ClientSize.Width, viewSettings.ClientSize.Height);
            }

            IMetaObjectStub mosDev = _vmo.GetOwningDevice();
            if (mosDev != null)
            {
                stUseOnline = GetDeviceCommAddress(mosDev);
            }

            stFileName = NormalizeWebvisuStartFile(stFileName);
            JarFile[] jarFiles = JarFile.ExtractJarFiles(lstFiles);

            var profileManager5 = Common.VisualProfileManager as IVisualizationProfileManager5;
            if (profileManager5 != null)
            {
                var actives = profileManager5.ActiveExtensions;
                if (actives != null)
                {
                    bool bFirst = true;
                    foreach (IVisualizationProfile item in actives)
                    {
                        var extension = (IVisualizationExtension)item;
                        // Extension names are joined with "|", e.g. "A|B", and wrapped in an
                        // EXTENSIONS parameter only when non-empty.
                        parameters += (bFirst ? "" : "|") + extension.Name;
                        bFirst = false;
                    }
                    if (!string.IsNullOrEmpty(parameters))
                    {
                        parameters = string.Format("<param name=\"EXTENSIONS\" value=\"{0}\">", parameters);
                    }
                }
            }

            if (string.IsNullOrEmpty(viewSettings.StartVisu))
            {
                WebVisuMessage msg = new WebVisuMessage(Utilities.NoStartVisuDisplayArbitrary, Core.Messages.Severity.Warning, webvisuClient.ClientObjectGuid, webvisuClient.ClientObjectProjectHandle, 1);
                SystemInstances.MessageStorage.AddMessage(XmlGenerator.MessageCategory, msg);
            }
            else
            {
                // Resolves the start visualization by name in this application's context, only to
                // decide whether to warn.
                CompatibilityCachingVisualizationAlgorithmHelper visuSearchAlgoWeb = new CompatibilityCachingVisualizationAlgorithmHelper();
                int visuProjectHandle;
                Guid visuGuid;
                if (!visuSearchAlgoWeb.FindVisualization(viewSettings.StartVisu, VisuMgrMetaObject.ProjectHandle,
                                                                 _vmo.ApplicationGuid, out visuProjectHandle, out visuGuid))
                {
                    WebVisuMessage msg = new WebVisuMessage(Utilities.InvalidStartVisuDisplayArbitrary(viewSettings.StartVisu),
                                                            Core.Messages.Severity.Warning, webvisuClient.ClientObjectGuid, webvisuClient.ClientObjectProjectHandle, 1);
                    SystemInstances.MessageStorage.AddMessage(XmlGenerator.MessageCategory, msg);
                }
            }

            // 2 when antialiasing is on in view settings that support it, otherwise 0.
            int nAntialiasing = 0;
            if (viewSettings is ICommonVisualizationClientViewSettings2 commonViewSettings && commonViewSettings.AntiAliasing)
            {
                nAntialiasing = 2;
            }

            string testFrameworkParams = string.Empty;
            string strAutoTestWebServerPort = Environment.GetEnvironmentVariable("VISUAUTOTESTWEBSERVERPORT");
            // Same gate as the autotest jar, so the parameter appears exactly when that jar is
            // part of the download.
            if (ComponentManager.Singleton.ActiveProfile.GetVersionConstraint(Guids.TestDrvVisualization) != null && !string.IsNullOrEmpty(strAutoTestWebServerPort))
            {                
                testFrameworkParams = string.Format("<param name=\"AUTOTESTWEBSERVERPORT\" value=\"{0}\">", strAutoTestWebServerPort);
            }

            // Both lists follow jarFiles order, so the n-th cache version belongs to the n-th
            // archive.
            string files = string.Join(",", Array.ConvertAll<JarFile, string>(jarFiles, delegate(JarFile jar) { return jar.TargetFileName; }));
            string cv = string.Join(",", Array.ConvertAll<JarFile, string>(jarFiles, delegate(JarFile jar) { return jar.CacheVersion; }));

            StringBuilder applet = new StringBuilder();
            // Placeholders map as follows: 0 start visu, 1 application, 2 controller address, 3
            // update rate, 4 buffer size, 5 best fit, 6 size attributes, 7 archives (used twice),
            // 8 the fixed type "Client", 9 antialiasing, 10 extension parameter, 11 test
            // parameter, 12 cache versions. Doubled braces in the style block are literal braces.
            applet.Append(string.Format(@"<HTML>
            <HEAD>
            <TITLE>ElreVia WebVisualization</TITLE>
	        <style type=""text/css"">
	        body
	        {{
  		        margin: 0;
  		        padding: 0;
	        }}
   	        </style>
            </HEAD>
            <BODY>
            <APPLET CODEBASE=. CODE=PELTELOR/ElreVia/WebVisu/WebVisu.class name=""WebVisu"" {6} id=""webvisuappletV3"">
            <param name=""archive"" value=""{7}"">
			<param name=""cache_archive"" VALUE=""{7}"">
			<param name=""cache_version"" VALUE=""{12}"">
            <param name=""STARTVISU"" value=""{0}"">
            <param name=""APPLICATION"" value=""{1}"">
            <param name=""PLCADDRESS"" value=""{2}"">
            <param name=""USELOCALHOST"" value=""TRUE""> 
            <param name=""UPDATERATE"" value=""{3}"">
            <param name=""COMMBUFFERSIZE"" value=""{4}"">
            <param name=""BESTFIT"" value=""{5}"">
            <param name=""WEBVISUTYPE"" value=""{8}"">
            <param name=""ANTIALIASING"" value=""{9}"">
            {10}
			{11}
            </APPLET> 
            </BODY>
</HTML>", viewSettings.StartVisu, _vmo.ApplicationName, stUseOnline, viewSettings.UpdateRate.ToString(),
                viewSettings.CommBufferSize, viewSettings.BestFit, stSize, files, "Client", nAntialiasing, parameters, testFrameworkParams, cv));

            // Saved under the normalized start file name, so it replaces any equally named page on
            // the target.
            memoryDataFiles.Add(new MemoryDataFile(stFileName, Encoding.UTF8.GetBytes(applet.ToString().ToCharArray())));
        }
    }
}
