/*
 * Attaches one shared instance to events from the online manager, language model manager, object
 * manager and device manager, and reacts to each by finding the symbol configuration object under
 * the affected application. Login and downloads push the configuration to the target when it is
 * built as a separate application. After a download in XML-only mode, a fresh XML file is written
 * and streamed to the connected device. Compile-time events insert the variable-access library and
 * register its library id, and removing a configuration unloads that library again. Create has to
 * run once before any handler fires, because the private constructor is the only place the
 * subscriptions are made.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Collections;

using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
    internal class SymbolConfigWatcher
    {
        /// <summary>
        /// Holds the one instance built by Create; a second instance would subscribe again and
        /// handle every event twice.
        /// </summary>
        private static SymbolConfigWatcher _singleton;
        /// <summary>
        /// Each optional online event is attached only when the online manager implements the
        /// matching interface (IOnlineManager2, 8 or 9), so missing interfaces silently drop those
        /// handlers; compile, object-removal and device-update events are attached without such
        /// checks.
        /// </summary>
        private SymbolConfigWatcher()
        {
            IOnlineManager2 online2 = SystemInstances.OnlineMgr as IOnlineManager2;
            if (online2 != null)
            {
                online2.AfterApplicationLogin += new AfterApplicationLoginEventHandler(OnAfterLogin);
                online2.DuringApplicationDownload += new DuringApplicationDownloadEventHandler(OnDuringDownload);
            }

            IOnlineManager8 online8 = SystemInstances.OnlineMgr as IOnlineManager8;
            if (online8 != null)
                online8.AfterApplicationDownload2 += new AfterApplicationDownload2EventHandler(OnAfterDownload2);

            IOnlineManager9 online9 = SystemInstances.OnlineMgr as IOnlineManager9;
            if(online9 != null)
            {
                online9.AfterOfflineBootApplication += new AfterOfflineBootApplicationEventHandler(OnAfterOfflineBootapplication);
            }

            SystemInstances.LanguageModelMgr.BeforeCompile += new CompileEventHandler(OnLanguageModelMgr_BeforeCompile);
            SystemInstances.LanguageModelMgr.AddLateLanguageModel += new AddLanguageModelEventHandler(OnLanguageModelMgr_AddLateLanguageModel);
            SystemInstances.ObjectMgr.ObjectRemoved += new ObjectRemovedEventHandler(OnObjectRemoved);

            IDeviceManager devMgr = (IDeviceManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName);
            if (devMgr != null)
            {
                devMgr.DeviceUpdated += new DeviceEventHandler(OnDeviceUpdated);
            }
        }

        /// <summary>
        /// This is an instance property, so it needs an existing instance; code without one gets
        /// the shared instance through the static Create.
        /// </summary>
        public SymbolConfigWatcher Singleton
        {
            get
            {
                return Create();
            }
        }

        /// <summary>
        /// Builds the instance on first call and returns the same one afterwards, so the event
        /// subscriptions happen exactly once.
        /// </summary>
        public static SymbolConfigWatcher Create()
        {
            if (_singleton == null)
            {
                _singleton = new SymbolConfigWatcher();
            }
            return _singleton;
        }

        /// <summary>
        /// Treats the event's GuidObject as an application guid and returns the read-only symbol
        /// configuration under it, or null when there is no such child, it cannot be read, or it is
        /// not a SymbolConfigObject.
        /// </summary>
        private SymbolConfigObject GetSymbolConfigObject(OnlineEventArgs e)
        {
            Guid gdAppl = e.GuidObject;
            IMetaObjectStub stubSymbolConfig = GetChildSymbolConfigIf(gdAppl);
            if(stubSymbolConfig != null)
            {

                IMetaObject metaObjSymbolConfig = SystemInstances.ObjectMgr.GetObjectToRead(stubSymbolConfig.ProjectHandle, stubSymbolConfig.ObjectGuid);
                if (metaObjSymbolConfig != null)
                {

                    SymbolConfigObject symConfigObj = metaObjSymbolConfig.Object as SymbolConfigObject;
                    if (symConfigObj != null)
                        return symConfigObj;
                }
            }
            return null;
        }

        /// <summary>
        /// Pushes the configuration after login only when it is generated as a separate
        /// application. When no online application is found the code and data id checks are skipped
        /// entirely and the update still runs.
        /// </summary>
        private void OnAfterLogin(object sender, OnlineEventArgs e)
        {
            Guid gdAppl = e.GuidObject;
            IMetaObjectStub stubSymbolConfig = GetChildSymbolConfigIf(gdAppl);
            if (stubSymbolConfig == null)
                return;

            IMetaObject metaObjSymbolConfig = SystemInstances.ObjectMgr.GetObjectToRead(stubSymbolConfig.ProjectHandle, stubSymbolConfig.ObjectGuid);
            if (metaObjSymbolConfig == null)
                return;

            IOnlineApplication onlAppl = SystemInstances.OnlineMgr.GetApplication(gdAppl);
            if (onlAppl != null)
            {
                ICompileContext context = (SystemInstances.LanguageModelMgr as ILanguageModelManager2).GetReferenceContextIfAvailable(gdAppl);
                if (context == null)
                {
                    return;
                }
                Guid gdCompiledCodeId = Guid.Empty;
                Guid gdCompiledDataId = Guid.Empty;
                SystemInstances.LanguageModelMgr.GetCompiledIds(gdAppl, ref gdCompiledCodeId, ref gdCompiledDataId);
                // An empty id on the target, or ids that differ from the compiled ones, ends the
                // handler, so the push only happens when the target runs the code and data of the
                // current compile.
                if (onlAppl.CodeId == Guid.Empty || onlAppl.DataId == Guid.Empty || onlAppl.CodeId != gdCompiledCodeId || onlAppl.DataId != gdCompiledDataId)
                {
                    return;
                }
                bool bUpToDate;
                // Returns when IsUpToDate itself reports false; the bUpToDate out value is not
                // looked at.
                if (!SystemInstances.LanguageModelMgr.IsUpToDate(gdAppl, out bUpToDate))
                {
                    return;
                } 
            }
               

            SymbolConfigObject symConfigObj = metaObjSymbolConfig.Object as SymbolConfigObject;
            // Login is never a boot-application download, so the boot flag is always false here.
            if (symConfigObj != null && symConfigObj.GenerateAsSeparateApplication)
                symConfigObj.UpdateOnTarget(false);
        }

        /// <summary>
        /// The boot flag is true only when the arguments are OnlineDownloadEventArgs of kind
        /// DOWNLOAD_BOOTAPP; any other arguments push with false.
        /// </summary>
        private void OnDuringDownload(object sender, OnlineEventArgs e)
        {
            SymbolConfigObject symConfigObj = GetSymbolConfigObject(e);
            if (symConfigObj == null)
                return;
            bool bBoot = false;
            if (e is OnlineDownloadEventArgs)
                bBoot = (KindOfDownloadCommand.DOWNLOAD_BOOTAPP == (e as OnlineDownloadEventArgs).KindOf);
            if (symConfigObj.GenerateAsSeparateApplication)
                symConfigObj.UpdateOnTarget(bBoot);

        }

        /// <summary>
        /// Resolves application guid to its owning device through the application's DeviceGuid,
        /// always reading the application from the primary project; any missing piece along the way
        /// yields null.
        /// </summary>
        private static IDeviceObject GetDevice(Guid guidAppl)
        {
            if (SystemInstances.ObjectMgr == null)
                return null;
            if (SystemInstances.Engine.Projects.PrimaryProject == null)
                return null;
            if (guidAppl == Guid.Empty)
                    return null;

            IMetaObject metaAppl = SystemInstances.ObjectMgr.GetObjectToRead(SystemInstances.Engine.Projects.PrimaryProject.Handle, guidAppl);
            if (metaAppl == null)
                return null;

            IApplicationObject applObj = metaAppl.Object as IApplicationObject;
            if (applObj == null || applObj.DeviceGuid == Guid.Empty)
                return null;

            IMetaObject metaDevice = SystemInstances.ObjectMgr.GetObjectToRead(metaAppl.ProjectHandle, applObj.DeviceGuid);
            if (metaDevice == null)
                return null;

            return metaDevice.Object as IDeviceObject;
        }
        /// <summary>
        /// In XML-only mode the XML is regenerated and then transferred, with the download kind
        /// choosing the target file name.
        /// </summary>
        private void OnAfterDownload2(object sender, OnlineEventArgs e)
        {
            SymbolConfigObject symConfigObj = GetSymbolConfigObject(e);
            if (symConfigObj == null)
                return;

            if (symConfigObj.TransferXMLOnly)
            {
                // Must run before TransferXMLFile, which opens the file named by GetXMLFilename
                // and sends its current contents.
                symConfigObj.GenerateXML2(null, true);
                TransferXMLFile(symConfigObj, e.GuidObject, (e as OnlineDownloadEventArgs).KindOf);
            }
        }

        /// <summary>
        /// For configurations built into the application, an offline boot-application build re-adds
        /// the language model; the out flag is discarded.
        /// </summary>
        private void OnAfterOfflineBootapplication(object sender, OnlineEventArgs e)
        {
            SymbolConfigObject symConfigObj = GetSymbolConfigObject(e);
            if(symConfigObj != null && !symConfigObj.GenerateAsSeparateApplication)
            {
                bool bNewSetInModifyMode;
                symConfigObj.AddLanguageModel(out bNewSetInModifyMode);
            }
        }
       
        /// <summary>
        /// Starts an asynchronous download and polls it every 100 ms until IsCompleted, turning the
        /// download state into progress reports. Any exception in the loop is written to debug
        /// output and replaced by a plain Exception, Finish always runs, and EndDownload is reached
        /// only when no exception was thrown.
        /// </summary>
        private void FileTransfer(IOnlineDevice2 online, FileStream file, string sTargetName)
        {
                IFileDownload2 downloadData = online.CreateFileDownload(file, sTargetName) as IFileDownload2;
                IAsyncResult iAsync = ((IFileDownload)downloadData).BeginDownload(true, null, null);
                DownloadProgress downProg = default(DownloadProgress);
                IProgressCallback progresscb = SystemInstances.Engine.StartLengthyOperation();
                progresscb.Abortable = true;
                try
                {
                    // value1_permille is progress in thousandths; lastPosition keeps the previous
                    // reading so each report is a delta.
                    long value1_permille = 0;
                    long value2_usec = -1;
                    long lastPosition = 0;
                    while (!iAsync.IsCompleted)
                    {
                        downloadData.GetProgress(iAsync, out downProg, out value1_permille, out value2_usec);

                        switch (downProg)
                        {
                            case DownloadProgress.INITIALIZE:
                                {
                                    progresscb.TaskProgress("Initialize", 0);
                                    break;
                                }
                            case DownloadProgress.RUNNING:
                                {
                                    // Reports the growth since the last poll: readings of 200 then
                                    // 350 report 200 and then 150, so the step sizes add up to the
                                    // total.
                                    progresscb.TaskProgress("Download",(int)(value1_permille - lastPosition));
                                    lastPosition = value1_permille;
                                    break;
                                }
                            case DownloadProgress.FINISH:
                                {
                                    progresscb.TaskProgress("Finish", 0);
                                    break;
                                }
                        }
                        // Cancellation is requested on each poll while aborting, but the loop
                        // still waits for the async operation to report completion.
                        if(progresscb.Aborting)
                        {
                            downloadData.CancelDownload(iAsync);
                        }
                        System.Threading.Thread.Sleep(100);
                    }

                }
                catch(Exception e1)
                {
                    Debug.WriteLine(e1);
                    throw new Exception("File transfer failed");
                }
                finally
                {
                    progresscb.Finish();
                }
                downloadData.EndDownload(iAsync);
            }

        
        /// <summary>
        /// Opens the XML file first, so a missing file throws before any device check. After that
        /// it returns silently when there is no device, no online device, or no connection. Exactly
        /// one target name is set: "&lt;AppName&gt;.boot.xml" for a boot-application download,
        /// otherwise "&lt;AppName&gt;.xml", so only one transfer happens per call.
        /// </summary>
        private void TransferXMLFile(SymbolConfigObject symbolconfig, Guid guidAppl, KindOfDownloadCommand kindOfCommand)
        {
            string sFilename = symbolconfig.GetXMLFilename();
            using (FileStream fileStream = File.Open(sFilename, FileMode.Open))
            {
                IDeviceObject device = GetDevice(guidAppl);
                if (device == null)
                    return;

                IOnlineDevice2 onlDevice = SystemInstances.OnlineMgr.GetOnlineDevice(device.MetaObject.ObjectGuid) as IOnlineDevice2;
                if (onlDevice == null)
                    return;

                if (!onlDevice.IsConnected)
                    return;
                
                string sXMLTargetTime = null;
                string sXMLTargetBootProjectdata = null;

                if (kindOfCommand == KindOfDownloadCommand.DOWNLOAD_BOOTAPP)
                    sXMLTargetBootProjectdata = symbolconfig.GetAppName() + ".boot.xml";
                else
                    sXMLTargetTime = symbolconfig.GetAppName() + ".xml";
                if (sXMLTargetTime != null)
                    FileTransfer(onlDevice, fileStream, sXMLTargetTime);

                if (sXMLTargetBootProjectdata != null)
                {
                    // Rewinds the stream so the file is sent from its first byte whatever was read
                    // from it before.
                    fileStream.Position = 0;
                    FileTransfer(onlDevice, fileStream, sXMLTargetBootProjectdata);
                }
            }
            
        }
        /// <summary>
        /// Before an application compiles, asks its symbol configuration to insert the
        /// variable-access library into the primary project; empty application guids are ignored.
        /// </summary>
        private void OnLanguageModelMgr_BeforeCompile(object sender, CompileEventArgs e)
        {
            if (e.ApplicationGuid != Guid.Empty)
            {
                Guid gdAppl = e.ApplicationGuid;
                IMetaObjectStub stubSymbolConfig = GetChildSymbolConfigIf(gdAppl);
                if (stubSymbolConfig != null)
                {
                    IMetaObject metaObjSysConfig = SystemInstances.ObjectMgr.GetObjectToRead(stubSymbolConfig.ProjectHandle, stubSymbolConfig.ObjectGuid);
                    if (metaObjSysConfig != null)
                    {
                        SymbolConfigObject symConfigObj = metaObjSysConfig.Object as SymbolConfigObject;
                        if (symConfigObj != null)
                            symConfigObj.TryToInsertIecVaraccessLibrary(SystemInstances.Engine.Projects.PrimaryProject.Handle, gdAppl);
                    }
                }
            }
        }
        /// <summary>
        /// Works in two phases. A read-only copy adds the configuration's library id to the
        /// compile's language model list and, if AddLanguageModel reports a new guid, clones the
        /// selected signatures. A modifiable copy then has those clones written back and is saved.
        /// The new-guid flag can only become true for configurations not generated as separate
        /// applications, because only then is AddLanguageModel called.
        /// </summary>
        private void OnLanguageModelMgr_AddLateLanguageModel(object sender, AddLanguageModelEventArgs e)
        {
            if (e.ApplicationGuid != Guid.Empty)
            {
                Guid gdAppl = e.ApplicationGuid;
                IMetaObjectStub stubSymbolConfig = GetChildSymbolConfigIf(gdAppl);
                if (stubSymbolConfig != null)
                {
                    bool bNewGuidIsSet = false;
                    IList<ISymbolConfigSignature> lstSigs = null;
                    IList<ISymbolConfigSignature> lstTypeSigs = null;

                    IMetaObject metaObjSymbolConfig = SystemInstances.ObjectMgr.GetObjectToRead(stubSymbolConfig.ProjectHandle, stubSymbolConfig.ObjectGuid);
                    if (metaObjSymbolConfig != null)
                    {

                        SymbolConfigObject symConfigObj = metaObjSymbolConfig.Object as SymbolConfigObject;
                        if (symConfigObj != null && !symConfigObj.GenerateAsSeparateApplication)
                        {
                            string stLibId = symConfigObj.AddLanguageModel(out bNewGuidIsSet);
                            if (stLibId != null)
                            {
                                e.LanguageModelList.AddLanguageModel(stLibId);
                            }
                        }
                        // The clones come from the read-only copy, because that copy is released
                        // before the modifiable one is fetched below.
                        if (bNewGuidIsSet)
                        {
                            symConfigObj.CloneSelectedSignatures(out lstSigs);
                            symConfigObj.CloneSelectedTypeSignatures(out lstTypeSigs);
                        }

                        metaObjSymbolConfig = null;
                    }
                    // write-access-refresh in since an older version the last selected signatures stored
                    // on the configuration as the project is compiled
                    if (bNewGuidIsSet)
                    {
                        try
                        {
                            // Any exception while fetching for modification or writing leads to a
                            // warning in the catch below instead of escaping the compile event.
                            metaObjSymbolConfig = SystemInstances.ObjectMgr.GetObjectToModify(stubSymbolConfig.ProjectHandle, stubSymbolConfig.ObjectGuid);
                            if (metaObjSymbolConfig != null)
                            {

                                SymbolConfigObject symConfigObj = metaObjSymbolConfig.Object as SymbolConfigObject;
                                if (symConfigObj != null)
                                {
                                    symConfigObj.WriteSelectedSignatures(lstSigs);
                                    symConfigObj.WriteSelectedTypeSignatures(lstTypeSigs);
                                    
                                }
                                SystemInstances.ObjectMgr.SetObject(metaObjSymbolConfig, true, null);
                                metaObjSymbolConfig = null;
                            }
                        }
                        catch
                        {
                            string stMsg = string.Format(Strings.GetString("SymbolConfig.Error.SymbolConfigWriteProtected"));
                            // Falls back to the general message category when no compiler category
                            // is available.
                            IMessageCategory compilerMessageCategory = SymbolConfigObject.CompilerMessageCategory;
                            if (compilerMessageCategory == null)
                                compilerMessageCategory = SymbolConfigObject.MessageCategory;

                            IMessage msg = new SymbolconfigurationMessage(stMsg, Guid.Empty, Severity.Warning);
                            SystemInstances.MessageStorage.AddMessage(compilerMessageCategory, msg);
                        }
                        finally
                        {
                            // Hands a fetched modifiable object back through SetObject even when
                            // writing the signatures threw; after a normal save the reference is
                            // already null, so it is not saved twice.
                            if (metaObjSymbolConfig != null)
                            {
                                SystemInstances.ObjectMgr.SetObject(metaObjSymbolConfig, true, null);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// When a symbol configuration is deleted, removes the variable-access library it brought
        /// into its parent application. This needs ILibraryLoader3, and the placeholder library is
        /// tried through ILibraryLoader6 only when no matching real library was found. Every
        /// exception is swallowed so the removal itself is never interrupted.
        /// </summary>
        private void OnObjectRemoved(object sender, ObjectRemovedEventArgs e)
        {
            if (e.MetaObject.Object is ISymbolConfigObject)
            { 
                // Library unload
                ILibraryLoader loader = (ILibraryLoader)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName);
                // Debug.Assert is active only in debug builds; in release a null loader simply
                // fails the interface checks below.
                Debug.Assert(loader != null);
                try
                {
                    if (loader is ILibraryLoader3)
                    {
                        bool bHasVersion;
                        ILibraryLoader3 loader3 = (ILibraryLoader3)loader;
                        string[] appLibraries = loader3.GetReferencedLibraries(e.MetaObject.ProjectHandle, e.MetaObject.ParentObjectGuid, null, null);
                        string stCorrelatingLibName = SymbolConfigObject.FindCorrelatingLibIf(loader3, SymbolConfigObject.IECVARACCES_DEFAULT_LIB_NAME, appLibraries, out bHasVersion);
                        if (stCorrelatingLibName != null)
                            loader.UnloadSystemLibrary(stCorrelatingLibName, e.MetaObject.ProjectHandle, e.MetaObject.ParentObjectGuid);

                        // also try to unload a previously inserted placeholder library
                        if (stCorrelatingLibName == null && loader is ILibraryLoader6)
                        {
                            ILibraryLoader6 loader6 = (ILibraryLoader6)loader;
                            loader6.UnloadSystemPlaceholderLibrary(SymbolConfigObject.IECVARACCES_PLACEHOLDER_LIB_NAME, e.MetaObject.ProjectHandle, e.MetaObject.ParentObjectGuid, Guid.Empty);
                        }
                    }
                }
                catch { }
            }
            return;
        }
        /// <summary>
        /// Runs only for device identification type 4096. It walks the device's children to the
        /// first PLC logic object and treats each child of that object as an application; every
        /// symbol configuration found gets LibraryUpdate and then the library insertion.
        /// </summary>
        private void OnDeviceUpdated(object sender, DeviceEventArgs e)
        {
            if (e.DeviceIdentification.Type == 4096)
            {

                IMetaObjectStub stubDevice = SystemInstances.ObjectMgr.GetMetaObjectStub(SystemInstances.Engine.Projects.PrimaryProject.Handle, e.ObjectGuid);

                foreach (Guid guidChild in stubDevice.SubObjectGuids)
                {
                    IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(SystemInstances.Engine.Projects.PrimaryProject.Handle, guidChild);
                    if (typeof(IPlcLogicObject).IsAssignableFrom(stub.ObjectType))
                    {
                        foreach (Guid gdSubObj in stub.SubObjectGuids)
                        {
                            IMetaObjectStub stub2 = GetChildSymbolConfigIf(gdSubObj);
                            if (stub2 != null)
                            {

                                IMetaObject metaObjSymbolConfig = SystemInstances.ObjectMgr.GetObjectToRead(stub2.ProjectHandle, stub2.ObjectGuid);
                                if (metaObjSymbolConfig != null)
                                {

                                    SymbolConfigObject symConfigObj = metaObjSymbolConfig.Object as SymbolConfigObject;
                                    symConfigObj.LibraryUpdate();
                                    symConfigObj.TryToInsertIecVaraccessLibrary(stub2.ProjectHandle, gdSubObj);
                                }
                            }
                        }
                        // Returns after the first PLC logic child, so further PLC logic objects
                        // under the same device are not visited.
                        return;
                    }
                }
            }
            return;
        }
        /// <summary>
        /// Looks the guid up in the primary project and, only if it is an application, returns the
        /// stub of its first child whose type is SymbolConfigObject or derived from it. Only the
        /// stub is returned and nothing is loaded; non-application guids, such as other PLC logic
        /// children, give null.
        /// </summary>
        private IMetaObjectStub GetChildSymbolConfigIf(Guid gdApplication)
        {
            IMetaObjectStub stubApplication = SystemInstances.ObjectMgr.GetMetaObjectStub(SystemInstances.Engine.Projects.PrimaryProject.Handle, gdApplication);
            if (typeof(IApplicationObject).IsAssignableFrom(stubApplication.ObjectType))
            {
                foreach (Guid guidChild in stubApplication.SubObjectGuids)
                {
                    IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(SystemInstances.Engine.Projects.PrimaryProject.Handle, guidChild);
                    if (typeof(SymbolConfigObject).IsAssignableFrom(stub.ObjectType))
                    {
                        return stub;
                    }
                }
            }
            return null;
        }
    }
}
