using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.External;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using PELTELOR.ElreVia.CodeMeter;

namespace PELTELOR.ElreVia.LibManObject
{
    #region LibraryLoader
    /// <summary>
    /// Represents the library loader (system instance supplying ILibraryLoader).
    /// </summary>
    [TypeGuid("{8A5A3F3D-73BE-4abe-9BD2-A75AD0CB8C53}")]
    [SystemInterface("PELTELOR.ElreVia.LibManObject.ILibraryLoader")]
    public partial class LibraryLoader : ILibraryLoader12
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of <see cref="LibraryLoader"/>.
        /// </summary>
        public LibraryLoader()
        {
            // Each manager may not exist yet when the loader is created. Attachment to the missing
            // ones completes in OnSystemInstanceCreated, which unsubscribes itself once all four
            // are attached.
            if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName))
                AttachToEngine();
            if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName))
                AttachToObjectMgr();
            if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ILanguageModelManager).FullName))
                AttachToLanguageModelMgr();
            if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ICompilerVersionManager).FullName))
                AttachToCompilerVersionMgr();
            if (!_bAttachedToEngine || !_bAttachedToObjectMgr || !_bAttachedToLangugeModelMgr || !_bAttachedToCompilerVersionMgr)
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += OnSystemInstanceCreated;
            // Library-set events and background-loaded language models are processed on idle.
            Application.Idle += OnApplicationIdle;
        }

        #endregion

        #region ILibraryLoader Members

        /// <summary>
        /// Gets the file reference of the specified path, if a library is already loaded at that path.
        /// </summary>
        /// <param name="stPath">Path to library.</param>
        /// <returns>The file reference representing the specified library.</returns>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="stPath"/> is a null reference.</exception>
        public IFileReference GetFileReference(string stPath)
        {
            if (stPath == null)
                throw new ArgumentNullException("stPath");
            stPath = Common.CanonicalizePath(stPath);
            IFileReference value;
            _fileReferences.TryGetValue(stPath, out value);
            return value;
        }

        /// <summary>
        /// Gets the project handle corresponding to the specified path, if a library is already loaded at that path.
        /// </summary>
        /// <param name="stPath">Path to library.</param>
        /// <returns>
        /// Project handle of the project representing the library, or "-1" if no library is loaded at the specified path.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="stPath"/> is a null reference.</exception>
        public int GetProjectHandle(string stPath)
        {
            if (stPath == null)
                throw new ArgumentNullException("stPath");
            stPath = Common.CanonicalizePath(stPath);
            int value;
            // -1 is returned when no library is loaded at the canonicalized path.
            if (_projectHandles.TryGetValue(stPath, out value))
                return value;
            else
                return -1;
        }

		/// <summary>
		/// Gets all the required library dependencies of the specified library.
		/// The system variables _OEM_PROJECT_GUID and _OEM_OBJECT_GUID are used as root object reference.
		/// </summary>
		/// <param name="ctx">If not a null reference, used to retrieve placeholder libraries and managed libraries.
		/// Otherwise, the most recent resolutions will be retrieved from the library manager.</param>
		/// <param name="stPath">Path to library.</param>
		/// <param name="nRootLibManProjectHandle">The root project handle.</param>
		/// <param name="rootLibManObjectGuid">The GUID of the root LibMan object.</param>
		/// <returns>All resolved dependencies of the specified library, or an empty array if the library is not
		/// (yet) loaded or it does not have any dependencies.</returns>
		/// <exception cref="T:System.ArgumentNullException"><paramref name="stPath"/> is a null reference.</exception>
		public ILibManItem[] GetDependencies(ILibraryResolutionContext ctx, string stPath, int nRootLibManProjectHandle, Guid rootLibManObjectGuid)
        {
            if (stPath == null)
                throw new ArgumentNullException("stPath");
            stPath = Common.CanonicalizePath(stPath);
            ILibManItem[] items;
            // Dependencies are cached per canonical path and computed once. The cache entry is
            // dropped by UnloadLibrary and by a primary project switch.
            if (_dependencies.TryGetValue(stPath, out items))
            {
                Debug.Assert(items != null);
                return CloneAndAssignContainingLibManObject(ctx, items, nRootLibManProjectHandle, rootLibManObjectGuid);
            }
            int nProjectHandle;
            // A path that is not loaded yields an empty array and is not cached, so a later call
            // after loading computes the dependencies.
            if (!_projectHandles.TryGetValue(stPath, out nProjectHandle))
                return new ILibManItem[0];
            // Enumerate all types of library manager objects:
            LList<ILibManItem> dependenciesList = new LList<ILibManItem>();
            IList<Guid> libManObjects = GetAllLibManObjects(nProjectHandle);
            Debug.Assert(libManObjects != null);
            foreach (Guid lmoGuid in libManObjects)
            {
                // A failing library manager object contributes nothing, and the remaining ones are
                // still listed.
                try
                {
                    IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, lmoGuid);
                    Debug.Assert(metaObject != null);
                    ILibManObject lmo = metaObject.Object as ILibManObject;
                    Debug.Assert(lmo != null);
                    dependenciesList.AddRange(lmo.GetAllLibraries(false));
                }
                catch
                {
                }
            }
            items = dependenciesList.ToArray();
            _dependencies[stPath] = items;
            return CloneAndAssignContainingLibManObject(ctx, items, nRootLibManProjectHandle, rootLibManObjectGuid);
        }

        /// <summary>
        /// Returns copies so that callers cannot change the cached items. ILibManItem5 items are
        /// cloned with the resolution context. Any other item must implement ICloneable, or the
        /// cast throws. The root project and library manager object are assigned only to
        /// AbstractLibManItem copies.
        /// </summary>
        private static ILibManItem[] CloneAndAssignContainingLibManObject(ILibraryResolutionContext ctx, ILibManItem[] items, int nRootLibManProjectHandle, Guid rootLibManObjectGuid)
        {
            Debug.Assert(items != null);
            // Returns a deep copy to avoid that an accidental change of an item will invalidate the cache.
            ILibManItem[] result = new ILibManItem[items.Length];
            for (int i = 0; i < result.Length; i++)
            {
                if (items[i] is ILibManItem5)
                    result[i] = (ILibManItem)((ILibManItem5) items[i]).Clone(ctx);
                else
                    result[i] = (ILibManItem) ((ICloneable) items[i]).Clone();
                if (result[i] is AbstractLibManItem)
                {
                    ((AbstractLibManItem)result[i]).RootLibManProjectHandle = nRootLibManProjectHandle;
                    ((AbstractLibManItem)result[i]).RootLibManObjectGuid = rootLibManObjectGuid;
                }
            }
            return result;
        }

        private class ManagedLibraryDependency
        {
            public readonly IManagedLibrary ManagedLibrary;
            public readonly int RootLibManProjectHandle;
            public readonly Guid RootLibManObjectGuid;
            
            public ManagedLibraryDependency(IManagedLibrary managedLibrary, int nRootLibManProjectHandle, Guid rootLibManObjectGuid)
            {
                ManagedLibrary = managedLibrary;
                RootLibManProjectHandle = nRootLibManProjectHandle;
                RootLibManObjectGuid = rootLibManObjectGuid;
            }
        }

        /// <summary>
        /// Loads the specified library (if not already loaded) and throws the exception on failure.
        /// </summary>
        /// <param name="library">The library to be loaded.</param>
        /// <param name="stPath">Path to library.</param>
        /// <param name="stProjectId">An ID which uniquely identifies the library in the same way as the project name
        /// identifies a project in the file open dialog (if not null, overriding the default ID specified by the
        /// library).</param>
        /// <param name="loadLMImmediately">True, if the language model of the library shall be loaded and made
        /// available for compiling immediately; false, if it may be loaded eventually in the background.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// <paramref name="library"/> is a null reference.-or-
        /// <paramref name="stPath"/> is a null reference.</exception>
        /// <exception cref="T:ElreVia.LibManObject.ManagedLibraryNotLicensedException">
        /// The specified library is CodeMeter-protected, but the required licence is not available.
        /// </exception>
        public void LoadLibrary(IManagedLibrary library, string stPath, string stProjectId, bool loadLMImmediately)
        {
            Exception ex = TryLoadLibrary(library, stPath, stProjectId, loadLMImmediately);
            if (ex != null)
                throw ex;
        }

        /// <summary>
        /// Returns a stream positioned for reading, which the caller must close. Unprotected
        /// libraries return the raw "__languagemodel" entry. Protected ones return a decrypted
        /// copy, and the raw copy is closed here.
        /// </summary>
        private static Stream GetLmmStream(int projectHandle, string displayName)
        {
            byte[] password, encryptedPassword;
            int firmCode, productCode;
            GetDongleLicensingInfo(projectHandle, displayName, out password, out encryptedPassword, out firmCode, out productCode);
            if (password == null)
            {
                ChunkedMemoryStream compiledLibraryStream = new ChunkedMemoryStream();
                SystemInstances.ObjectMgr.GetAuxiliaryFileEntry(projectHandle, "__languagemodel", compiledLibraryStream);
                compiledLibraryStream.Seek(0, SeekOrigin.Begin);
                return compiledLibraryStream;
            }
            else
            {
                ChunkedMemoryStream rawLanguageModelStream = new ChunkedMemoryStream();
                SystemInstances.ObjectMgr.GetAuxiliaryFileEntry(projectHandle, "__languagemodel", rawLanguageModelStream);
                rawLanguageModelStream.Seek(0, SeekOrigin.Begin);
                ChunkedMemoryStream decryptedLanguageModelStream = new ChunkedMemoryStream();
                EncryptionUtil.DecryptStream(rawLanguageModelStream, decryptedLanguageModelStream, password);
                rawLanguageModelStream.Close();
                return decryptedLanguageModelStream;
            }
        }

        /// <summary>
        /// notLicensedException is set on every path. It is null when the stream could be read, and
        /// it holds the exception when the licence is missing, in which case nothing is provided.
        /// </summary>
        private void ProvideLanguageModelForCompiledLibrary(IProject project, string displayName, bool loadLMImmediately, out ManagedLibraryNotLicensedException notLicensedException)
        {
            Debug.Assert(project != null);
            Stream languageModelStream = null;
            try
            {
                try
                {
                    languageModelStream = GetLmmStream(project.Handle, displayName);
                    notLicensedException = null;
                }
                catch (ManagedLibraryNotLicensedException notLicensedException_)
                {
                    notLicensedException = notLicensedException_;
                    return;
                }

                // If we aren't in BeginLoadInternal.
                if (!_bInProvideLanguageModelForCompiledLibrary)
                {
                    _bInProvideLanguageModelForCompiledLibrary = true;
                    try
                    {
                        ISharedDataStorage sharedDataStorage = SystemInstances.ObjectMgr is IObjectManager6 ? ((IObjectManager6)SystemInstances.ObjectMgr).GetSharedDataStorage(project.Handle) : null;
                        // The background path is taken only when all three conditions hold: the
                        // manager implements ILanguageModelManager9, background loading is
                        // enabled, and the caller did not ask for immediate loading. In every
                        // other case the archive is read on this thread and the providers are fed
                        // at once.
                        if (SystemInstances.LanguageModelMgr is ILanguageModelManager9 && LoadAndSaveOptionsHelper.EnableBackgroundLoading && !loadLMImmediately)
                        {
                            // The reader class depends only on whether the object manager supplies
                            // a shared data storage. The synchronous branch below makes the same
                            // choice, so both paths read a given library with the same archive
                            // format.
                            Guid preCompileContextClassId = sharedDataStorage == null ? GUID_ENCRYPTEDBINARYARCHIVEREADER : GUID_NEWENCRYPTEDBINARYARCHIVEREADER;

                            SetLibraryPreCompileContextCompletionData completionData = new SetLibraryPreCompileContextCompletionData(project);

                            ((ILanguageModelManager9)SystemInstances.LanguageModelMgr).EnqueueSetLibraryPreCompileContextFromArchive(languageModelStream, preCompileContextClassId, project.Id, sharedDataStorage, OnSetLibraryPreCompileContextCompletion, completionData);

                            // Cleared after enqueuing so that OnApplicationIdle calls
                            // ProcessQueuedLibraryPreCompileContexts again once the primary
                            // project has finished loading. OnApplicationIdle sets the flag back
                            // to true before processing, so each enqueue triggers at most one
                            // extra processing pass.
                            _bLibrariesLoaded = false; // set after calling the EnqueueSetLibraryPreCompileContextFromArchive to avoid some problems depending on the implementation of ILanguageModelManager9
                        }
                        else
                        {
                            IArchiveReader archiveReader = (IArchiveReader) ComponentManager.Singleton.CreateInstance(sharedDataStorage == null ? GUID_ENCRYPTEDBINARYARCHIVEREADER : GUID_NEWENCRYPTEDBINARYARCHIVEREADER);
                            archiveReader.Initialize(languageModelStream);
                            // With a shared data storage, the reader must also be an
                            // IArchiveReader2 and the manager must implement
                            // ILanguageModelManager8. Without one, ILanguageModelManager5 is
                            // enough. If the required manager interface is missing, an
                            // InvalidOperationException is thrown, and the finally blocks still
                            // close the stream and drain the pending stack.
                            if (sharedDataStorage != null)
                            {
                                Debug.Assert(archiveReader is IArchiveReader2);
                                if (SystemInstances.LanguageModelMgr is ILanguageModelManager8)
                                    ((ILanguageModelManager8)SystemInstances.LanguageModelMgr).SetLibraryPreCompileContextFromArchive((IArchiveReader2)archiveReader, project.Id, sharedDataStorage);
                                else
                                    throw new InvalidOperationException("This operation requires at least ILanguageModelManager8");
                            }
                            else
                            {
                                if (SystemInstances.LanguageModelMgr is ILanguageModelManager5)
                                    ((ILanguageModelManager5)SystemInstances.LanguageModelMgr).SetLibraryPreCompileContextFromArchive(archiveReader, project.Id);
                                else
                                    throw new InvalidOperationException("This operation requires at least ILanguageModelManager5");
                            }
                            // Only the synchronous path feeds the project's language model
                            // providers here. On the background path this happens later, in
                            // OnSetLibraryPreCompileContextCompletion or its post-process handler.
                            ProvideLanguageModelForLanguageModelProviders(project);
                        }
                    }
                    finally
                    {
                        _bInProvideLanguageModelForCompiledLibrary = false;
                        // The pending calls are drained only after the flag is cleared, so each
                        // one takes the non-nested path. Because the container is a stack, they
                        // run in reverse order of arrival. They reuse the outer call's
                        // loadLMImmediately value rather than their own, and their not-licensed
                        // results are dropped.
                        while (_pendingProvideLanguageModelForCompiledLibrary.Count > 0)
                        {
                            Tuple<IProject, string> pendingLibraryParams = _pendingProvideLanguageModelForCompiledLibrary.Pop();
                            ManagedLibraryNotLicensedException notLicensedException_;
                            ProvideLanguageModelForCompiledLibrary(pendingLibraryParams.Item1, pendingLibraryParams.Item2, loadLMImmediately, out notLicensedException_);
                        }
                    }
                }
                else
                {
                    // This call returns without providing anything. The stream fetched above is
                    // closed by the outer finally, and the queued call fetches a fresh stream from
                    // GetLmmStream when the outer call drains the stack. Any licence failure of
                    // the queued call is discarded there.
                    _pendingProvideLanguageModelForCompiledLibrary.Push(new Tuple<IProject, string>(project, displayName));
                    return;
                }

            }
            finally
            {
                if (languageModelStream != null)
                    languageModelStream.Close();
            }
        }

        /// <summary>
        /// The outputs stay null or zero when the project has no "__dongle_licensing__" entry, and
        /// a null password is how GetLmmStream recognises an unprotected library. Errors while
        /// reading or parsing the XML are not wrapped, because they occur outside the try block
        /// below.
        /// </summary>
        private static void GetDongleLicensingInfo(int projectHandle, string displayName, out byte[] password, out byte[] encryptedPassword
            , out int firmCode, out int productCode)
        {
            password = null;
            encryptedPassword = null;
            firmCode = 0;
            productCode = 0;
            if (SystemInstances.ObjectMgr.ExistsAuxiliaryFileEntry(projectHandle, "__dongle_licensing__"))
            {
                using (ChunkedMemoryStream dongleLicensingInfoStream = new ChunkedMemoryStream())
                {
                    SystemInstances.ObjectMgr.GetAuxiliaryFileEntry(projectHandle, "__dongle_licensing__", dongleLicensingInfoStream);
                    dongleLicensingInfoStream.Position = 0;
                    XmlDocument document = new XmlDocument();
                    // With no resolver, Load does not fetch external DTDs or entities referenced
                    // by the licensing XML.
                    document.XmlResolver = null;
                    document.Load(dongleLicensingInfoStream);
                    firmCode = int.Parse(document.DocumentElement["FirmCode"].InnerText);
                    productCode = int.Parse(document.DocumentElement["ProductCode"].InnerText);
                    encryptedPassword = Convert.FromBase64String(document.DocumentElement["EncryptedPassword"].InnerText);
                }
                // Any failure to find the dongle or decrypt the password is reported as
                // ManagedLibraryNotLicensedException carrying the firm and product codes. This is
                // the exception that ProvideLanguageModelForCompiledLibrary and LoadLibrary pass
                // on to their callers.
                try
                {
                    // The codes were parsed as signed ints and are reinterpreted as uint here. A
                    // negative value in the XML therefore becomes a large unsigned code.
                    using (CodeMeterDongle dongle = CodeMeterDongle.FindByProductCode((uint)firmCode, (uint)productCode, false))
                    {
                        password = dongle.Decrypt(encryptedPassword);
                    }
                }
                catch (Exception e)
                {
                    throw new ManagedLibraryNotLicensedException(displayName, firmCode, productCode, e);
                }
            }
        }

        private void OnSetLibraryPreCompileContextCompletion(object sender, SetLibraryPreCompileContextCompletionEventArgs args)
        {
            if (args == null)
                return;
            SetLibraryPreCompileContextCompletionData completionData = args.CallerData as SetLibraryPreCompileContextCompletionData;
            // A negative handle is taken to mean the project is gone by the time the queued work
            // completes, so nothing is done for it.
            if (completionData == null || completionData.Project == null || completionData.Project.Handle < 0)
                return;
            // With ILanguageModelManager11, this handler only records which objects provide
            // language models. The actual PutLanguageModel calls happen in
            // OnSetLibraryPreCompileContextCompletionPostProcess, which AttachToLanguageModelMgr
            // subscribes only for that interface version.
            if (SystemInstances.LanguageModelMgr is ILanguageModelManager11)
            {
                LList<Guid> pendingObjectGuids = new LList<Guid>();
                foreach (Guid objectGuid in SystemInstances.ObjectMgr.GetAllObjects(completionData.Project.Handle))
                {
                    IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(completionData.Project.Handle, objectGuid);
                    Debug.Assert(metaObjectStub != null);
                    if (typeof(ILanguageModelProvider).IsAssignableFrom(metaObjectStub.ObjectType))
                        pendingObjectGuids.Add(metaObjectStub.ObjectGuid);
                }
                completionData.SetPendingObjectGuids(pendingObjectGuids);
            }
            else
            {
                // Older managers get the providers fed synchronously in the completion callback.
                // The update of all library managers waits for the completion flagged as Last.
                ProvideLanguageModelForLanguageModelProviders(completionData.Project); // The project may be a compiled library
                if (args.Last)
                    UpdateLanguageModelOfAllLibraryManagers();
            }
        }

        private static long s_nMaxBlockTime = 0;
        private void OnSetLibraryPreCompileContextCompletionPostProcess(object sender, SetLibraryPreCompileContextCompletionPostProcessEventArgs args)
        {
            if (args == null)
                return;
            try
            {
                if (args.ExitImmediately())
                    return;

                SetLibraryPreCompileContextCompletionData completionData = args.CallerData as SetLibraryPreCompileContextCompletionData;
                if (completionData == null || completionData.Project == null || completionData.Project.Handle < 0)
                {
                    args.PostProcessDone();
                    return;
                }

                // Limit the CPU-time spent in one idle-callback to 100 ms, so it'll not stall the user interface.
                long nStart = DateTime.UtcNow.Ticks;
                // A DateTime tick is 100 ns, so 1,000,000 ticks is 100 ms.
                const long nMaxBlockTime = 1000000; // 100 ms = 1,000,000 ticks of 100 ns
                long nNow;
                do
                {
                    nNow = DateTime.UtcNow.Ticks;
                    if (nNow - nStart > nMaxBlockTime)
                    {
                        // Records the largest slice actually spent, for example 1,000,500 ticks
                        // when the check runs 50 µs past the limit. It is only written here.
                        s_nMaxBlockTime = Math.Max(s_nMaxBlockTime, nNow - nStart);
                        return;
                    }

                    Guid objectGuid;
                    bool bLast;
                    if (completionData.HasNextPendingObjectGuid)
                    {
                        objectGuid = completionData.GetNextPendingObjectGuid();
                        // bLast is true for the GUID that empties the pending list. It is computed
                        // before the existence check, so if that last object no longer exists, no
                        // PutLanguageModel call receives true.
                        bLast = !completionData.HasNextPendingObjectGuid;
                        if (SystemInstances.ObjectMgr.ExistsObject(completionData.Project.Handle, objectGuid))
                        {
                            // Failures for a single provider are swallowed so that the remaining
                            // providers of the library still get their language models.
                            try
                            {
                                IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(completionData.Project.Handle, objectGuid);
                                Debug.Assert(metaObject != null);
                                if (metaObject.Object is ILanguageModelProvider)
                                {
                                    ILanguageModelProvider languageModelProvider = (ILanguageModelProvider) metaObject.Object;
                                    Debug.Assert(languageModelProvider != null);
                                    SystemInstances.LanguageModelMgr.PutLanguageModel(languageModelProvider, bLast);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    // The full library-manager update runs once, after the last completion event's
                    // final GUID has been handled. It does not run for intermediate completions or
                    // intermediate slices.
                    if (args.Last && !completionData.HasNextPendingObjectGuid)
                        UpdateLanguageModelOfAllLibraryManagers();
                }
                while (completionData.HasNextPendingObjectGuid);
                args.PostProcessDone();
            }
            finally
            {
                args.Handled();
            }
        }

        private void ProvideLanguageModelForLanguageModelProviders(IProject project)
        {
            Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(project.Handle);
            Debug.Assert(objectGuids != null);
            for (int i = 0; i < objectGuids.Length; ++i)
            {
                Guid objectGuid = objectGuids[i];
                // The last-element comparison is evaluated only inside the loop, so an empty
                // object list never indexes the array. bLast is true for the entry equal to the
                // final GUID in the list.
                bool bLast = (objectGuid == objectGuids[objectGuids.Length - 1]);
                IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, objectGuid);
                Debug.Assert(metaObjectStub != null);
                if (typeof(ILanguageModelProvider).IsAssignableFrom(metaObjectStub.ObjectType))
                {
                    IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, objectGuid);
                    Debug.Assert(metaObject != null);
                    if (metaObject.Object is ILanguageModelProvider)
                    {
                        ILanguageModelProvider languageModelProvider = metaObject.Object as ILanguageModelProvider;
                        Debug.Assert(languageModelProvider != null);
                        SystemInstances.LanguageModelMgr.PutLanguageModel(languageModelProvider, bLast);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the specified library (if not already loaded).
        /// </summary>
        /// <param name="stPath">Path to library.</param>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="stPath"/> is a null reference.</exception>
        public void LoadLibrary(string stPath)
        {
            Exception ex = TryLoadLibrary(stPath);
            if (ex != null)
                throw ex;
        }

        /// <summary>
        /// Raised before libraries are loaded.
        /// </summary>
        public event LoadLibrariesEventHandler BeforeLoadingAllLibraries
        {
            add { _ehBeforeLoadingAllLibraries = WeakMulticastDelegate.CombineUnique(_ehBeforeLoadingAllLibraries, value); }
            remove { _ehBeforeLoadingAllLibraries = WeakMulticastDelegate.Remove(_ehBeforeLoadingAllLibraries, value); }
        }

        /// <summary>
        /// Raised after libraries were loaded.
        /// </summary>
        public event LoadLibrariesEventHandler AfterLoadingAllLibraries
        {
            add { _ehAfterLoadingAllLibraries = WeakMulticastDelegate.CombineUnique(_ehAfterLoadingAllLibraries, value); }
            remove { _ehAfterLoadingAllLibraries = WeakMulticastDelegate.Remove(_ehAfterLoadingAllLibraries, value); }
        }

        private void RaiseBeforeLoadingAllLibraries(int nProjectHandle)
        {
            if (_ehBeforeLoadingAllLibraries != null)
                _ehBeforeLoadingAllLibraries.Invoke(new object[] { this, new LoadLibrariesEventArgs(nProjectHandle) });
        }

        private void RaiseAfterLoadingAllLibraries(int nProjectHandle)
        {
            if (_ehAfterLoadingAllLibraries != null)
                _ehAfterLoadingAllLibraries.Invoke(new object[] { this, new LoadLibrariesEventArgs(nProjectHandle) });
        }

        static private bool IsCompiledLibrary(string stPath)
        {
            // Case-insensitive check for either compiled-library extension.
            return string.Equals(Path.GetExtension(stPath), ".compiled-library", StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.GetExtension(stPath), ".compiled-library-ge33", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Loads the specified library (if not already loaded).
        /// </summary>
        /// <param name="stPath">Path to library.</param>
        /// <param name="converterFactoryGuid">Converter factory GUID.</param>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="stPath"/> is a null reference.</exception>
        public void LoadLibrary(string stPath, System.Guid converterFactoryGuid)
        {
            Exception ex = TryLoadLibrary(stPath, converterFactoryGuid);
            if (ex != null)
                throw ex;
        }

        /// <summary>
        /// Connects to the "BeforePrimaryProjectSwitched" event of the engine.
        /// </summary>
        private void AttachToEngine()
        {
            if (!_bAttachedToEngine)
            {
                SystemInstances.Engine.Projects.BeforePrimaryProjectSwitched += OnPrimaryProjectSwitched;
                _bAttachedToEngine = true;
            }
        }

        /// <summary>
        /// Connects to the "ObjectModified" and "ObjectRemoved" events of the object manager.
        /// </summary>
        private void AttachToObjectMgr()
        {
            if (!_bAttachedToObjectMgr)
            {
                // Object managers implementing IObjectManager8 report library manager changes
                // through the project structure, subscribed in OnPrimaryProjectSwitched, instead
                // of these events.
                bool bObjectMgrBasedOnIObjectManager8 = SystemInstances.ObjectMgr is IObjectManager8;
                if (!bObjectMgrBasedOnIObjectManager8)
                {
                    SystemInstances.ObjectMgr.ObjectModified += OnObjectModified;
                    SystemInstances.ObjectMgr.ObjectRemoved += OnObjectRemoved;
                }
                _bAttachedToObjectMgr = true;
            }
        }

        private void AttachToLanguageModelMgr()
        {
            if (!_bAttachedToLangugeModelMgr)
            {
                if (SystemInstances.LanguageModelMgr is ILanguageModelManager5)
                {
                    ((ILanguageModelManager5)SystemInstances.LanguageModelMgr).AfterClearAll += OnAfterClearAll;
                }
                if (SystemInstances.LanguageModelMgr is ILanguageModelManager11)
                {
                    ((ILanguageModelManager11)SystemInstances.LanguageModelMgr).SetLibraryPreCompileContextCompletionPostProcess += OnSetLibraryPreCompileContextCompletionPostProcess;
                }
                _bAttachedToLangugeModelMgr = true;
            }
        }

        private void AttachToCompilerVersionMgr()
        {
            if (!_bAttachedToCompilerVersionMgr)
            {
                ICompilerVersionManager2 compilerVersionMgr = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager2;
                if (compilerVersionMgr != null)
                    compilerVersionMgr.CompilerVersionChanged += OnCompilerVersionChanged;
                // Marked attached even when the manager lacks ICompilerVersionManager2, so
                // OnSystemInstanceCreated does not retry and can unsubscribe.
                _bAttachedToCompilerVersionMgr = true;
            }
        }

        /// <summary>
        /// Loads all libraries referenced by the library manager objects of the specified project, including the
        /// transitive dependencies of the referenced libraries and the referenced libraries.
        /// </summary>
        /// <param name="ctx">If not a null reference, used to retrieve placeholder libraries and managed libraries.
        /// Otherwise, the most recent resolutions will be retrieved from the library manager.</param>
        /// <param name="nProjectHandle">Handle of project.</param>
        /// <param name="bShowProgress">Whether to record progress information.</param>
        /// <returns>unavailable libraries</returns>
        private IList<UnavailableLibrary> LoadAllLibraries(ILibraryResolutionContext ctx, int nProjectHandle, bool bShowProgress)
        {
            // The value stored in the dictionary is unused; only the keys act as a visited set.
            IDictionary<int, int> processedProjectHandles = new LDictionary<int, int>();
            IList<UnavailableLibrary> unavailableLibraries = new LList<UnavailableLibrary>();
            IProgressCallback profressCallback = null;
            try
            {
                // Groups the object changes made while loading into one compound undo action. The
                // finally block always ends it, even if loading throws.
                SystemInstances.ObjectMgr.GetUndoManager(nProjectHandle).BeginCompoundAction("");
                if (bShowProgress)
                {
                    profressCallback = SystemInstances.Engine.StartLengthyOperation();
                    Debug.Assert(profressCallback != null);
                    profressCallback.Abortable = false;
                    // The dependency search runs only to get a total for the progress bar; a total
                    // of -1 shows an indeterminate task. Without progress this extra pass is
                    // skipped.
                    profressCallback.NextTask(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SearchingDependencies"), -1, string.Empty);
                    string[] dependencies = GetCachedDependencies(ctx, nProjectHandle);
                    Debug.Assert(dependencies != null);
                    profressCallback.NextTask(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LoadingLibraries"), dependencies.Length, string.Empty);
                    LoadAllLibraries(ctx, nProjectHandle, processedProjectHandles, unavailableLibraries, -1, Guid.Empty, profressCallback);
                }
                else
                {
                    LoadAllLibraries(ctx, nProjectHandle, processedProjectHandles, unavailableLibraries, -1, Guid.Empty, null);
                }
            }
            finally
            {
                SystemInstances.ObjectMgr.GetUndoManager(nProjectHandle).EndCompoundAction();
                if (profressCallback != null)
                    profressCallback.Finish();
            }
            return unavailableLibraries;
        }

        /// <summary>
        /// Gets a (cached) list of dependencies (including the those of the dependencies).
        /// </summary>
        /// <param name="ctx">If not a null reference, used to retrieve placeholder libraries and managed libraries.
        /// Otherwise, the most recent resolutions will be retrieved from the library manager.</param>
        private static string[] GetCachedDependencies(ILibraryResolutionContext ctx, int nProjectHandle)
        {
            // Keys are lower-cased so that names or paths differing only in case count once. The
            // dictionary mixes managed item names and resolved placeholder paths as keys. The
            // result's length is used only as the progress total in LoadAllLibraries.
            Dictionary<string, IManagedLibrary> dependencies = new LDictionary<string, IManagedLibrary>();
            Stack<ManagedLibraryDependency> managedLibraryStack = new LStack<ManagedLibraryDependency>();
            // find all placeholders and managed libraries
            IList<Guid> libManObjects = GetAllLibManObjects(nProjectHandle);
            Debug.Assert(libManObjects != null);
            foreach (Guid lmoGuid in libManObjects)
            {
                IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, lmoGuid);
                Debug.Assert(metaObject != null);
                ILibManObject lmo = metaObject.Object as ILibManObject;
                Debug.Assert(lmo != null);
                ILibManItem[] items = lmo.GetAllLibraries(false);
                Debug.Assert(items != null);
                foreach (ILibManItem item in items)
                {
                    string stPath;
                    // resolve managed library item
                    if (item is IManagedLibManItem)
                    {
                        // In this mode a managed item is resolved through the mapping resolver
                        // like a placeholder, using its name as both the placeholder name and the
                        // default. An empty or null resolution skips the item.
                        if (Common.TreatManagedLibManItemsAsPlaceholders)
                        {
                            bool bRedirected;
                            string resolutionInfo;
                            stPath = Common.ResolvePlaceholderLibrary(ctx, nProjectHandle, lmoGuid, item.Name, item.Name, false, MappingResolution.TypeGuid, out resolutionInfo, out bRedirected);
                            if (!string.IsNullOrEmpty(stPath))
                            {
                                IManagedLibraryRepository repo;
                                IManagedLibrary managedLibrary = ManagedLibraryManager.Singleton.FindLibrary(ctx, stPath, out repo);
                                if (!dependencies.ContainsKey(stPath.ToLowerInvariant()) && managedLibrary != null)
                                {
                                    dependencies[stPath.ToLowerInvariant()] = managedLibrary;
                                    // Each direct dependency is pushed together with the project
                                    // and library manager object it came from. Transitive
                                    // dependencies found below then resolve their placeholders
                                    // against that same root.
                                    managedLibraryStack.Push(new ManagedLibraryDependency(managedLibrary, nProjectHandle, lmoGuid));
                                }
                            }
                        }
                        else if (!dependencies.ContainsKey(item.Name.ToLowerInvariant()))
                        {
                            IManagedLibrary managedLibrary;
                            if (item is IManagedLibManItem2)
                                managedLibrary = ((IManagedLibManItem2)item).GetManagedLibrary(ctx);
                            else
                                managedLibrary = ((IManagedLibManItem)item).ManagedLibrary;
                            if (managedLibrary != null)
                            {
                                dependencies[item.Name.ToLowerInvariant()] = managedLibrary;
                                managedLibraryStack.Push(new ManagedLibraryDependency(managedLibrary, nProjectHandle, lmoGuid));
                            }
                        }
                    }
                    else if (item is IPlaceholderLibManItem)
                    {
                        IPlaceholderLibManItem placeholderLibManItem = (IPlaceholderLibManItem)item;
                        // resolve placeholder item
                        Guid stResolverGUID = (item is IPlaceholderLibManItem2) ? ((IPlaceholderLibManItem2)item).ResolverGuid : PlaceholderResolution.TypeGuid;
                        bool bRedirected;
                        string resolutionInfo;
                        // The leading character of the placeholder item's name is stripped before
                        // resolving, matching the "#name" form handled for transitive dependencies
                        // below.
                        stPath = Common.ResolvePlaceholderLibrary(ctx, nProjectHandle, lmoGuid, placeholderLibManItem.Name.Substring(1), placeholderLibManItem.DefaultResolution, true, stResolverGUID, out resolutionInfo, out bRedirected);
                        if (!string.IsNullOrEmpty(stPath))
                        {
                            IManagedLibraryRepository repo;
                            IManagedLibrary managedLibrary = ManagedLibraryManager.Singleton.FindLibrary(ctx, stPath, out repo);
                            if (!dependencies.ContainsKey(stPath.ToLowerInvariant()) && managedLibrary != null)
                            {
                                dependencies[stPath.ToLowerInvariant()] = managedLibrary;
                                managedLibraryStack.Push(new ManagedLibraryDependency(managedLibrary, nProjectHandle, lmoGuid));
                            }
                        }
                    }
                }

            }
            // also consider transitive dependencies of managed libraries
            while (managedLibraryStack.Count > 0)
            {
                try
                {
                    ManagedLibraryDependency managedLibraryDependency = managedLibraryStack.Pop();
                    Debug.Assert(managedLibraryDependency != null);
                    Debug.Assert(managedLibraryDependency.ManagedLibrary != null);
                    string[] dependencies4Library = managedLibraryDependency.ManagedLibrary.Dependencies;
                    Debug.Assert(dependencies4Library != null);
                    foreach (string itemString in dependencies4Library)
                    {
                        string resolvedPath = itemString;
                        // Dependencies starting with "#" are placeholders. An optional resolver
                        // GUID may follow a second "#", as in "#name#{guid}". idx > 0 means such a
                        // second "#" exists. Without one, the default placeholder resolver is
                        // used.
                        if (resolvedPath.StartsWith("#"))
                        {
                            Guid resolveGuid = PlaceholderResolution.TypeGuid;
                            // Trailing resolver GUID.
                            // This is what local overriden resolution will look like. "#lib_name#{70344A47-2828-4153-8175-69707185D81D}".
                            int idx = resolvedPath.LastIndexOf('#');
                            if (idx > 0)
                            {
                                string resolverGUID = resolvedPath.Substring(idx + 1);
                                resolvedPath = resolvedPath.Substring(0, idx);
                                try
                                {
                                    resolveGuid = new Guid(resolverGUID);
                                }
                                catch
                                {
                                    // A text after the second "#" that does not parse as a GUID
                                    // skips only this dependency, not the whole library.
                                    continue;
                                }
                            }
                            bool bRedirected;
                            string resolutionInfo;
                            // The leading "#" is removed, and redirection is considered for
                            // transitive placeholders.
                            resolvedPath = Common.ResolvePlaceholderLibrary(ctx, managedLibraryDependency.RootLibManProjectHandle, managedLibraryDependency.RootLibManObjectGuid, resolvedPath.Substring(1), null, true, resolveGuid, out resolutionInfo, out bRedirected);
                        }
                        if (!string.IsNullOrEmpty(resolvedPath) && !dependencies.ContainsKey(resolvedPath.ToLowerInvariant()))
                        {
                            IManagedLibraryRepository repo;
                            IManagedLibrary managedLibrary = ManagedLibraryManager.Singleton.FindLibrary(ctx, resolvedPath, out repo);
                            if (managedLibrary != null)
                            {
                                dependencies[resolvedPath.ToLowerInvariant()] = managedLibrary;
                                managedLibraryStack.Push(new ManagedLibraryDependency(managedLibrary, managedLibraryDependency.RootLibManProjectHandle, managedLibraryDependency.RootLibManObjectGuid));
                            }
                        }
                    }
                }
                catch(Exception)
                {
                }
            }
            string[] libs = new string[dependencies.Count];
            dependencies.Keys.CopyTo(libs, 0);
            return libs;
        }

        /// <summary>
        /// Gets a list of dependencies (without considering those of the dependencies themselves).
        /// </summary>
        private static string[] GetDependencies(ILibraryResolutionContext ctx, int nProjectHandle)
        {
            Dictionary<string, string> dependencies = new LDictionary<string, string>();
            IList<Guid> libManObjects = GetAllLibManObjects(nProjectHandle);
            Debug.Assert(libManObjects != null);
            foreach (Guid lmoGuid in libManObjects)
            {
                IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, lmoGuid);
                Debug.Assert(metaObject != null);
                ILibManObject lmo = metaObject.Object as ILibManObject;
                Debug.Assert(lmo != null);
                ILibManItem[] items = lmo.GetAllLibraries(true);
                Debug.Assert(items != null);
                foreach (ILibManItem item in items)
                {
                    try
                    {
                        if (item is ILibManItem4)
                        {
                            if (((ILibManItem4) item).TryLoad(ctx) != null)
                                continue;
                        }
                        else
                        {
                            if (item is ILibManItem2)
                            {
                                if (((ILibManItem2)item).TryLoad() != null)
                                    continue;
                            }
                            else
                                item.Load();
                        }
                        if (item.FileReference != null)
                            dependencies[Common.CanonicalizePath(item.FileReference.GetAbsolutePath(false))] = null;
                    }
                    catch
                    {
                    }
                }
            }
            string[] libs = new string[dependencies.Count];
            dependencies.Keys.CopyTo(libs, 0);
            return libs;
        }

        /// <summary>
        /// In a library project only top-level library manager objects count, meaning those with no
        /// parent object. In other projects every library manager object counts, including those
        /// below applications.
        /// </summary>
        private static IList<Guid> GetAllLibManObjects(int nProjectHandle)
        {
            LList<Guid> libManObjects = new LList<Guid>();
            Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
            Debug.Assert(objectGuids != null);
            // Returns null for object managers without projects, in which case every library
            // manager object is returned.
            IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(nProjectHandle);    // null for object managers without projects
            bool isLibraryProject = project != null && project.HasAttribute(ProjectAttributes.Library);
            foreach (Guid objectGuid in objectGuids)
            {
                IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
                Debug.Assert(metaObjectStub != null);
                if (typeof(ILibManObject).IsAssignableFrom(metaObjectStub.ObjectType))
                {
                    if (!isLibraryProject || metaObjectStub.ParentObjectGuid == Guid.Empty)
                        libManObjects.Add(objectGuid);
                }
            }
            return libManObjects;
        }

        private void LoadAllLibraries(ILibraryResolutionContext ctx, int nProjectHandle, IDictionary<int, int> processedProjectHandles, IList<UnavailableLibrary> unavailableLibraries, int nRootLibManProjectHandle, Guid rootLibManObjectGuid, IProgressCallback progressCallback)
        {
            Debug.Assert(processedProjectHandles != null);
            // Each project is processed once per top-level load. This stops recursion on cyclic or
            // shared dependencies, and a library used by two branches is attributed to the first
            // root that reaches it.
            if (processedProjectHandles.ContainsKey(nProjectHandle))
                return;
            processedProjectHandles.Add(nProjectHandle, nProjectHandle);

            IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(nProjectHandle);
            Debug.Assert(project != null);
            if (progressCallback != null)
                progressCallback.TaskProgress(project.Id);
            IList<Guid> libManObjects = GetAllLibManObjects(nProjectHandle);
            Debug.Assert(libManObjects != null);
            foreach (Guid lmoGuid in libManObjects)
            {
                int nRootLibManProjectHandle2;
                Guid rootLibManObjectGuid2;
                // At the top level the caller passes -1 and Guid.Empty. Each library manager
                // object of that project then becomes the root for everything reached below it,
                // and nested calls pass that root on unchanged.
                if (nRootLibManProjectHandle < 0 || rootLibManObjectGuid == Guid.Empty)
                {
                    nRootLibManProjectHandle2 = nProjectHandle;
                    rootLibManObjectGuid2 = lmoGuid;
                }
                else
                {
                    nRootLibManProjectHandle2 = nRootLibManProjectHandle;
                    rootLibManObjectGuid2 = rootLibManObjectGuid;
                }
                IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, lmoGuid);
                Debug.Assert(metaObject != null);
                ILibManObject lmo = metaObject.Object as ILibManObject;
                Debug.Assert(lmo != null);
                ILibManItem[] items = lmo.GetAllLibraries(false);
                Debug.Assert(items != null);
                foreach (ILibManItem item in items)
                {
                    try
                    {
                        // The root must be assigned before TryLoad, because items resolve
                        // placeholders against the root project and library manager object.
                        if (item is AbstractLibManItem)
                        {
                            ((AbstractLibManItem)item).RootLibManProjectHandle = nRootLibManProjectHandle2;
                            ((AbstractLibManItem)item).RootLibManObjectGuid = rootLibManObjectGuid2;
                        }
                        if (item is ILibManItem4)
                        {
                            // A failed load is recorded as unavailable and its subtree is skipped.
                            // The item's other siblings are still processed.
                            Exception ex = ((ILibManItem4)item).TryLoad(ctx);
                            if (ex != null)
                            {
                                UnavailableLibrary unavailableLibrary = new UnavailableLibrary(item.Name, ex.Message,
                                    nProjectHandle, lmoGuid, item.Id);
                                unavailableLibraries.Add(unavailableLibrary);
                                continue;
                            }
                        }
                        else if (item is ILibManItem2)
                        {
                            Exception ex = ((ILibManItem2)item).TryLoad();
                            if (ex != null)
                            {
                                UnavailableLibrary unavailableLibrary = new UnavailableLibrary(item.Name, ex.Message,
                                    nProjectHandle, lmoGuid, item.Id);
                                unavailableLibraries.Add(unavailableLibrary);
                                continue;
                            }
                        }
                        else
                            item.Load();
                        string stChildPath = item.FileReference != null ? item.FileReference.GetAbsolutePath(false) : null;
                        stChildPath = Common.CanonicalizePath(stChildPath);
                        if (stChildPath == null)
                            continue;
                        // The child path must already be in _projectHandles after a successful
                        // load. If it is not, the indexer throws and the catch below records the
                        // item as unavailable.
                        int nChildHandle = _projectHandles[stChildPath];
                        LoadAllLibraries(ctx, nChildHandle, processedProjectHandles, unavailableLibraries, nRootLibManProjectHandle2, rootLibManObjectGuid2, progressCallback);

                    }
                    catch (Exception ex)
                    {
                        UnavailableLibrary unavailableLibrary = new UnavailableLibrary(item.Name, ex.Message,
                            nProjectHandle, lmoGuid,
                            item.Id);
                        unavailableLibraries.Add(unavailableLibrary);
                    }
                }
            }
        }

        private static void ReportUnavailableLibrary(UnavailableLibrary lib)
        {
            Debug.Assert(lib != null);
            // Complain about the reason for failure:
            CouldNotOpenLibraryMessage message = new CouldNotOpenLibraryMessage(lib.Library, lib.Reason, lib.ProjectHandle, lib.ObjectGuid, lib.ItemId);
            SystemInstances.MessageStorage.AddMessage(LibManObjectMessageCategory.Singleton, message);
        }

        /// <summary>
        /// Only the primary project triggers cleanup. Changes in library projects are ignored.
        /// </summary>
        private void CloseUnusedLibraryProjects(int nProjectHandle)
        {
            IProject project = SystemInstances.Engine.Projects.PrimaryProject;
            if (project == null || project.Handle != nProjectHandle)
                return;
            ILibraryResolutionContext ctx = CreateResolutionContext();
            // GetDependencies loads the required libraries, so this call can load libraries as
            // well as decide which ones to unload.
            string[] requiredLibraries = GetDependencies(ctx, nProjectHandle);
            Debug.Assert(requiredLibraries != null);
            // A separate dictionary is iterated because UnloadLibrary removes entries from
            // _projectHandles. Required paths that are not loaded are added here as used, and
            // UnloadLibrary would ignore them anyway.
            Dictionary<string, bool> loadedLibraries = new LDictionary<string, bool>();
            // Mark all as unused:
            foreach (string stPath in _projectHandles.Keys)
                loadedLibraries[stPath] = false;
            // Mark all that are actually used as used:
            foreach (string stPath in requiredLibraries)
                loadedLibraries[stPath] = true;
            // Close all libraries that are not used anymore:
            foreach (string stPath in loadedLibraries.Keys)
            {
                bool bUsed = loadedLibraries[stPath];
                if (!bUsed)
                    UnloadLibrary(stPath);
            }
        }

        /// <summary>
        /// Unloading needs entries in both maps, otherwise it does nothing. The language model is
        /// removed before the project is closed. The DataChanged handler is detached before the
        /// file reference is released, so a late change event does not start a reload.
        /// _autoUpdateTimestamps is kept so that a reload of the same file version is still
        /// recognised.
        /// </summary>
        private void UnloadLibrary(string stPath)
        {
            stPath = Common.CanonicalizePath(stPath);
            Debug.Assert(stPath != null);
            if (!_projectHandles.ContainsKey(stPath) || !_fileReferences.ContainsKey(stPath))
                return;
            int projectHandle = _projectHandles[stPath];
            IFileReference fr = _fileReferences[stPath];
            IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(projectHandle);
            if (project != null)
            {
                SystemInstances.LanguageModelMgr.RemoveLanguageModelOfProject(project.Id);
                project.Close();
            }
            if (fr != null)
            {
                fr.DataChanged -= OnFileReferenceDataChanged;
                fr.Release(Guid.Empty);
            }
            _projectHandles.Remove(stPath);
            _fileReferences.Remove(stPath);
            _currentlyLoading.Remove(stPath);
            _dependencies.Remove(stPath);
        }

        /// <summary>
        /// Completes the connection to the engine and object manager after the system instances have been
        /// created. Only used if <see cref="LibraryLoader"/> is instantiated before the object manager.
        /// </summary>
        private void OnSystemInstanceCreated(object sender, EventArgs e)
        {
            if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName))
                AttachToEngine();
            if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName))
                AttachToObjectMgr();
            if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ILanguageModelManager).FullName))
                AttachToLanguageModelMgr();
            if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ICompilerVersionManager).FullName))
                AttachToCompilerVersionMgr();
            if (_bAttachedToEngine && _bAttachedToObjectMgr && _bAttachedToLangugeModelMgr && _bAttachedToCompilerVersionMgr)
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= OnSystemInstanceCreated;
        }

        /// <summary>
        /// Called before the primary project is switched so all currently loaded libraries are unloaded.
        /// A message is sent if libraries of the newly loaded project don't exist.
        /// </summary>
        private void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
        {
            // Close old libraries:
            if (oldProject != null)
            {
                // The library projects opened for it close with it (left open, the next project took them with the old
                // handle in their library items: "This item already belongs to another library manager object").
                foreach (string stPath in new List<string>(_projectHandles.Keys))
                    UnloadLibrary(stPath);
                foreach (IFileReference fr in _fileReferences.Values)
                {
                    fr.DataChanged -= OnFileReferenceDataChanged;
                    fr.Release(Guid.Empty);
                }
                _projectHandles.Clear();
                _fileReferences.Clear();
                _autoUpdateTimestamps.Clear();
                _currentlyLoading.Clear();
                _dependencies.Clear();
                Common.DongleWatcher.StopWatchingAll();
            }
            // Reset even when there is no new project, so the idle handler will process queued
            // contexts again for the next primary project.
            _bLibrariesLoaded = false;
            // Load libraries of new project:
            if (newProject == null)
                return;
            RaiseBeforeLoadingAllLibraries(newProject.Handle);
            {
                IList<UnavailableLibrary> unavailableLibraries;
                {
                    ILibraryResolutionContext ctx = CreateResolutionContext();
                    {
                        unavailableLibraries = LoadAllLibraries(ctx, newProject.Handle, true);
                        // With background loading, the language models arrive through the
                        // completion callbacks instead, so the full update is skipped here.
                        if (!(SystemInstances.LanguageModelMgr is ILanguageModelManager9) || !LoadAndSaveOptionsHelper.EnableBackgroundLoading)
                            UpdateLanguageModelOfAllLibraryManagers();
                    
                        // Show problems:
                        if (unavailableLibraries != null && unavailableLibraries.Count > 0)
                        {
                            foreach (UnavailableLibrary lib in unavailableLibraries)
                                ReportUnavailableLibrary(lib);
                            string stMessage;
                            // A customized message takes precedence over the built-in text. An
                            // empty string from either source suppresses the warning, while the
                            // individual messages have already been added above.
                            if (SystemInstances.Engine is IEngine3 && ((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue("LibManObject", "OneOrMoreLibrariesFailedToLoadMessage"))
                            {
                                stMessage = ((IEngine3)SystemInstances.Engine).OEMCustomization.GetStringValue("LibManObject", "OneOrMoreLibrariesFailedToLoadMessage");
                            }
                            else
                            {
                                stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "OneOrMoreLibrariesFailedToLoad");
                            }
                            if (!string.IsNullOrEmpty(stMessage))
                            {
                                IMessageService3 messageService3 = SystemInstances.Engine.MessageService as IMessageService3;
                                if (messageService3 == null)
                                    SystemInstances.Engine.MessageService.Warning(stMessage);
                                else
                                    messageService3.Warning(stMessage, "OneOrMoreLibrariesFailedToLoad");
                            }
                        }
                        RaiseAfterLoadingAllLibraries(newProject.Handle);
                        // Connect to event to enable unloading of libraries when a library manager object is deleted:
                        IObjectManager8 objectMgr = SystemInstances.ObjectMgr as IObjectManager8;
                        if (objectMgr != null)
                        {
                            IProjectStructure projectStructure = objectMgr.GetProjectStructure(newProject.Handle);
                            projectStructure.Changed += OnProjectStructureChanged;
                        }
                    }
                }
            }
        }

        private void OnProjectStructureChanged(object sender, PSChangedEventArgs e)
        {
            foreach (IPSChange psChange in e.Changes)
            {
                if (psChange.AffectedNode != null && typeof(ILibManObject).IsAssignableFrom(psChange.AffectedNode.ObjectType))
                {
                    CloseUnusedLibraryProjects(psChange.AffectedNode.ProjectHandle);
                    // One cleanup already re-evaluates all libraries of the project, so further
                    // changes in the same batch are skipped.
                    break;
                }
            }
        }

        /// <summary>
        /// Called if a meta object is removed. If a library manager object was removed, we may need to unload
        /// some libraries now.
        /// </summary>
        private void OnObjectRemoved(object sender, ObjectRemovedEventArgs e)
        {
            if (e.MetaObject.Object is ILibManObject)
                CloseUnusedLibraryProjects(e.MetaObject.ProjectHandle);
        }

        /// <summary>
        /// Called if a meta object is modified. If a library manager object was modified, we may need to unload
        /// some libraries now.
        /// </summary>
        private void OnObjectModified(object sender, ObjectModifiedEventArgs e)
        {
            IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
            Debug.Assert(metaObjectStub != null);
            if (typeof(ILibManObject).IsAssignableFrom(metaObjectStub.ObjectType))
                CloseUnusedLibraryProjects(e.ProjectHandle);
        }

        /// <summary>
        /// Raises the pending library set change events and, once the primary project has finished loading,
        /// processes the queued library pre-compile contexts.
        /// </summary>
        private void OnApplicationIdle(object sender, EventArgs e)
        {
            // To avoid reentrancy problems, wait until queue is processed completely in this operation:
            if (_pendingLibrarySetChangeEvents.Count > 0)
            {
                // Queued events are merged per project and application before being raised. A
                // library that was added and then removed within one idle period produces no event
                // at all.
                LibSetChangeEventMerger merger = new LibSetChangeEventMerger();
                // Empty queue, add collecting changes to oneset
                while (_pendingLibrarySetChangeEvents.Count > 0)
                {
                    LibrarySetChangedEventArgs args = _pendingLibrarySetChangeEvents.Dequeue();
                    // Check project still exists
                    if (SystemInstances.Engine.Projects.GetProjectByHandle(args.ProjectHandle) != null)
                        merger.Add(args);
                }
                // Raise the merged events
                foreach (LibrarySetChangedEventArgs args in merger.GetMergedArgs())
                    OnLibrarySetChanged(args);
            }
            if (_bLibrariesLoaded)
                return;
            // The rest only applies to background loading. The latch means
            // ProcessQueuedLibraryPreCompileContexts runs once per reset of _bLibrariesLoaded, and
            // only after the object manager reports that the primary project has finished loading.
            if (!(SystemInstances.LanguageModelMgr is ILanguageModelManager9) || !LoadAndSaveOptionsHelper.EnableBackgroundLoading)
                return;
            IProject primaryProject = SystemInstances.Engine.Projects.PrimaryProject;
            if (primaryProject == null)
                return;
            int tasksInQueue;
            if (SystemInstances.ObjectMgr.IsLoadProjectFinished(primaryProject.Handle, out tasksInQueue))
            {
                _bLibrariesLoaded = true;

                // Process the pending language model contexts.
                ((ILanguageModelManager9)SystemInstances.LanguageModelMgr).ProcessQueuedLibraryPreCompileContexts(false);
            }
        }

        /// <summary>
        /// After the language model manager has been cleared, every compiled library must supply
        /// its model again. Licence failures are ignored here, and the progress total counts all
        /// projects, including those that are not compiled libraries.
        /// </summary>
        private void OnAfterClearAll(object sender, EventArgs e)
		{
            // We know that the set of libraries may have changed.
            IProgressCallback progressCallback = null;
            try
            {
                progressCallback = SystemInstances.Engine.StartLengthyOperation();
                progressCallback.Abortable = false;
                progressCallback.NextTask(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ProvidingLanguageModelForCompiledLibrariesTask"), SystemInstances.Engine.Projects.Projects.Length, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ProvidingLanguageModelForCompiledLibrariesUnit"));
                ManagedLibraryNotLicensedException notLicensedException;
                foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                {
                    progressCallback.TaskProgress(project.Id);
                    if (project.HasAttribute(ProjectAttributes.CompiledLibrary))
                    {
                        ProvideLanguageModelForCompiledLibrary(project, project.Id, false, out notLicensedException);
                    }
                }
            }
            finally
            {
                if (progressCallback != null)
					progressCallback.Finish();
			}
        }

        /// <summary>
        /// A compiler version change can change which libraries are required, so the unused ones
        /// are closed again.
        /// </summary>
        private void OnCompilerVersionChanged(object sender, CompilerVersionChangedEventArgs args)
        {
            IProject primaryProject = SystemInstances.Engine.Projects.PrimaryProject;
            if (primaryProject != null)
                CloseUnusedLibraryProjects(primaryProject.Handle);
        }

        #endregion

        #region ILibraryLoader2 Members

        /// <summary>
        /// Loads the specified system library and creates the library manager object in the specified project,
        /// if necessary. If a library with that display name already exists, its parameters are updated.
        /// </summary>
        /// <param name="stDisplayName">Display name (title, version and company) of library.</param>
        /// <param name="nProjectHandle">Project handle.</param>
        /// <param name="applicationObjectGuid">Application object GUID; may be "Guid.Empty" to load the library
        /// as a dependency in the library manager object of the project.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// <paramref name="stDisplayName"/> is a null reference.</exception>
        /// <exception cref="T:ElreVia.LibManObject.ManagedLibraryNotInstalledException">
        /// The specified library is not installed in any library repository.</exception>
        /// <exception cref="T:System.NotSupportedException">
        /// The library manager object at the specified location doesn't support the IAddLibManObject2 interface.
        /// </exception>
        public void LoadSystemLibrary(string stDisplayName, int nProjectHandle, Guid applicationObjectGuid)
        {
            LoadLibrary(stDisplayName, nProjectHandle, applicationObjectGuid, true);
        }

        #endregion

        #region ILibraryLoader3 Members

        /// <summary>
        /// Loads the specified system library and creates the library manager object in the specified project,
        /// if necessary. If a library with that display name already exists, its parameters are updated.
        /// </summary>
        /// <param name="stDisplayName">Display name (title, version and company) of library.</param>
        /// <param name="nProjectHandle">Project handle.</param>
        /// <param name="applicationObjectGuid">Application object GUID; may be "Guid.Empty" to load the library
        /// as a dependency in the library manager object of the project.</param>
        /// <param name="bLinkAll">Wether all contents of the library should be added to
        /// the XML database.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// <paramref name="stDisplayName"/> is a null reference.</exception>
        /// <exception cref="T:ElreVia.LibManObject.ManagedLibraryNotInstalledException">
        /// The specified library is not installed in any library repository.</exception>
        /// <exception cref="T:System.NotSupportedException">
        /// The library manager object at the specified location doesn't support the IAddLibManObject2 interface.
        /// </exception>
        public void LoadSystemLibrary(string stDisplayName, int nProjectHandle, Guid applicationObjectGuid, bool bLinkAll)
        {
            LoadLibrary(stDisplayName, nProjectHandle, applicationObjectGuid, true, bLinkAll);
        }

        #endregion

        #region ILibraryLoader4 Members

        /// <summary>
        /// Loads the specified library and creates the library manager object in the specified project,
        /// if necessary. If a library with that display name already exists, its parameters are updated.
        /// </summary>
        /// <param name="stDisplayName">Display name (title, version and company) of library.</param>
        /// <param name="nProjectHandle">Project handle.</param>
        /// <param name="applicationObjectGuid">Application object GUID; may be "Guid.Empty" to load the library
        /// as a dependency in the library manager object of the project.</param>
        /// <param name="bSystemLibrary">Whether to consider the library a "System library"; causes it to be
        /// removed from the symbol configuration database, and not to be displayed in the library manager.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// <paramref name="stDisplayName"/> is a null reference.</exception>
        /// <exception cref="T:ElreVia.LibManObject.ManagedLibraryNotInstalledException">
        /// The specified library is not installed in any library repository.</exception>
        /// <exception cref="T:System.NotSupportedException">
        /// The library manager object at the specified location doesn't support the IAddLibManObject2 interface with
        /// support for additional attributes (must implement at least IAddLibManObject3).
        /// </exception>
        /// <remarks>
        /// Usually, you shouldn't use this to load system libraries; use <see cref="LoadSystemLibrary"/> instead.
        /// Only if you need to allow the user to modify (i.e., unload or edit) the library, or see the library
        /// in the library manager, you need to use this method.
        /// </remarks>
        public void LoadLibrary(string stDisplayName, int nProjectHandle, Guid applicationObjectGuid, bool bSystemLibrary)
        {
            LoadLibrary(stDisplayName, nProjectHandle, applicationObjectGuid, bSystemLibrary, false);
        }

        #endregion

        #region ILibraryLoader5 Members

        /// <summary>
        /// Loads the specified library and creates the library manager object in the specified project,
        /// if necessary. If a library with that display name already exists, its parameters are updated.
        /// </summary>
        /// <param name="stDisplayName">Display name (title, version and company) of library.</param>
        /// <param name="nProjectHandle">Project handle.</param>
        /// <param name="applicationObjectGuid">Application object GUID; may be "Guid.Empty" to load the library
        /// as a dependency in the library manager object of the project.</param>
        /// <param name="bSystemLibrary">Whether to consider the library a "System library"; causes it to be
        /// removed from the symbol configuration database, and not to be displayed in the library manager.</param>
        /// <param name="bLinkAllContent">True to always add the content of the library to the XML database
        /// used by the visualization system; false otherwise.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// <paramref name="stDisplayName"/> is a null reference.</exception>
        /// <exception cref="T:ElreVia.LibManObject.ManagedLibraryNotInstalledException">
        /// The specified library is not installed in any library repository.</exception>
        /// <exception cref="T:System.NotSupportedException">
        /// The library manager object at the specified location doesn't support the IAddLibManObject2 interface with
        /// support for additional attributes (must implement at least IAddLibManObject3).
        /// </exception>
        /// <remarks>
        /// Usually, you shouldn't use this to load system libraries; use <see cref="LoadSystemLibrary"/> instead.
        /// Only if you need to allow the user to modify (i.e., unload or edit) the library, or see the library
        /// in the library manager, you need to use this method.
        /// </remarks>
        public void LoadLibrary(string stDisplayName, int nProjectHandle, Guid applicationObjectGuid, bool bSystemLibrary, bool bLinkAllContent)
        {
            // See if we need to create a library manager object:
            Guid libManObjectGuid = applicationObjectGuid == Guid.Empty ? GetTopLevelLibMan(nProjectHandle) : GetApplicationLibMan(nProjectHandle, applicationObjectGuid);
            // With no library manager object at the target location, one is created under the
            // application object, or at top level for Guid.Empty.
            if (libManObjectGuid == Guid.Empty)
            {
                ILibManObject lmo = new LibManObject();
                libManObjectGuid = SystemInstances.ObjectMgr.AddObject(nProjectHandle, applicationObjectGuid, Guid.NewGuid(), lmo, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LibManObjectName"), -1);
            }

            // The lookup is case-insensitive by display name. An existing item gets only its
            // LinkAllContent updated; bSystemLibrary is not applied to it.
            ILibManItem pLib = FindLibraryInLibMan(nProjectHandle, libManObjectGuid, stDisplayName);
            IMetaObject metaObject = null;
            if (pLib == null)
            {
                IManagedLibraryRepository repository;
                IManagedLibrary managedLibrary = ((IManagedLibraryManager)ManagedLibraryManager.Singleton).FindLibrary(stDisplayName, out repository);
                if (managedLibrary == null)
                    throw new ManagedLibraryNotInstalledException(stDisplayName);
                try
                {
                    metaObject = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, libManObjectGuid);
                    Debug.Assert(metaObject != null);
                    ILibManObject lmo = metaObject.Object as ILibManObject;
                    Debug.Assert(lmo != null);
                    // ILibManObject2 creates the item from the display name. Older versions need
                    // the resolved library.
                    if (lmo is ILibManObject2)
                        pLib = ((ILibManObject2)lmo).CreateManagedLibManItem(stDisplayName, -1);
                    else
                        pLib = lmo.CreateManagedLibManItem(managedLibrary);
                    if (pLib is AbstractLibManItem)
                    {
                        ((AbstractLibManItem)pLib).SystemLibrary = bSystemLibrary;
                        ((AbstractLibManItem)pLib).LinkAllContent = bLinkAllContent;
                    }
                    lmo.Add(pLib);
                }
                finally
                {
                    // Every GetObjectToModify is paired with SetObject in a finally block, so the
                    // object is written back even when creating or adding the item throws.
                    if (metaObject != null)
                        SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
                }
            }
            else if (pLib is AbstractLibManItem && bLinkAllContent != ((AbstractLibManItem)pLib).LinkAllContent)
            {
                try
                {
                    metaObject = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, libManObjectGuid);
                    Debug.Assert(metaObject != null);
                    ILibManObject lmo = metaObject.Object as ILibManObject;
                    Debug.Assert(lmo != null);
                    // pLib came from a read-only copy, so the item is looked up again in the
                    // modifiable object before it is changed.
                    ILibManItem item = lmo.Find(pLib.Id);
                    ((AbstractLibManItem)item).LinkAllContent = bLinkAllContent;
                }
                finally
                {
                    if (metaObject != null)
                        SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
                }
            }
        }

        /// <summary>
        /// Unloads the specified system library from the specified project.
        /// </summary>
        /// <param name="stDisplayName">Display name (title, version and company) of library.</param>
        /// <param name="nProjectHandle">Project handle.</param>
        /// <param name="applicationObjectGuid">Application object GUID; must be "Guid.Empty" if the library was
        /// loaded with a null application object in a call to <see cref="LoadSystemLibrary"/>.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// <paramref name="stDisplayName"/> is a null reference.</exception>
        /// <exception cref="T:System.NotSupportedException">
        /// The library manager object at the specified location doesn't support the IAddLibManObject2 interface.
        /// </exception>
        public void UnloadSystemLibrary(string stDisplayName, int nProjectHandle, Guid applicationObjectGuid)
        {
            Guid lmoGuid = applicationObjectGuid == Guid.Empty ? GetTopLevelLibMan(nProjectHandle) : GetApplicationLibMan(nProjectHandle, applicationObjectGuid);
            if (lmoGuid == Guid.Empty)
                return;
            ILibManItem pLib = FindLibraryInLibMan(nProjectHandle, lmoGuid, stDisplayName);
            if (pLib == null)
                return; // No such library
            IMetaObject metaObject = null;
            try
            {
                metaObject = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, lmoGuid);
                Debug.Assert(metaObject != null);
                ILibManObject lmo = metaObject.Object as ILibManObject;
                Debug.Assert(lmo != null);
                lmo.Remove(pLib);
            }
            finally
            {
                if (metaObject != null)
                    SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
            }
        }


        /// <summary>
        /// Gets the GUID of the first found library manager object within the specified application object.
        /// </summary>
        /// <param name="nProjectHandle">Project handle.</param>
        /// <param name="applicationObjectGuid">Application GUID.</param>
        /// <returns>GUID of first found library manager object within the specified application object, or
        /// "Guid.Empty" if none was found.</returns>
        private static Guid GetApplicationLibMan(int nProjectHandle, Guid applicationObjectGuid)
        {
            // Only the direct children of the application object are searched. The first library
            // manager object found wins.
            IMetaObjectStub appObj = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, applicationObjectGuid);
            Debug.Assert(appObj != null);
            Guid[] subObjects = appObj.SubObjectGuids;
            Debug.Assert(subObjects != null);
            foreach (Guid subObject in subObjects)
            {
                IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, subObject);
                Debug.Assert(stub != null);
                if (typeof (ILibManObject).IsAssignableFrom(stub.ObjectType))
                    return subObject;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Gets the GUID of the first found top-level library manager object within the specified project.
        /// </summary>
        /// <param name="nProjectHandle">Project handle.</param>
        /// <returns>GUID of first found library manager object within the specified project, or
        /// "Guid.Empty" if none was found.</returns>
        private static Guid GetTopLevelLibMan(int nProjectHandle)
        {
            Guid[] objects = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
            Debug.Assert(objects != null);
            foreach (Guid child in objects)
            {
                IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, child);
                Debug.Assert(stub != null);
                // The first library manager object that has no parent wins.
                if (stub.ParentObjectGuid == Guid.Empty && typeof(ILibManObject).IsAssignableFrom(stub.ObjectType))
                    return child;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Gets the library with the specified display name from the first found library manager object with the
        /// specified project and GUID.
        /// </summary>
        /// <param name="nProjectHandle">Project handle.</param>
        /// <param name="libManObjectGuid">GUID of library manager object.</param>
        /// <param name="stDisplayName">Display name of the library to find.</param>
        /// <returns>The requested library manager item, or null if not found.</returns>
        private static ILibManItem FindLibraryInLibMan(int nProjectHandle, Guid libManObjectGuid, string stDisplayName)
        {
            IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, libManObjectGuid);
            Debug.Assert(metaObject != null);
            ILibManObject lmo = metaObject.Object as ILibManObject;
            Debug.Assert(lmo != null);
            ILibManItem[] items = lmo.GetAllLibraries(false);
            Debug.Assert(items != null);
            foreach (ILibManItem item in items)
            {
                if (string.Compare(item.Name, stDisplayName, StringComparison.OrdinalIgnoreCase) == 0)
                    return item;
            }
            return null;
        }

        #endregion

        #region ILibraryLoader6 Members

        internal void HandleInstalled(ReliableRepositoryEventArgs e)
        {
            HandleRepositoryChange(e.Path, e.DisplayName);
        }

        internal void HandleUninstalled(ReliableRepositoryEventArgs e)
        {
            HandleRepositoryChange(e.Path, e.DisplayName);
        }

        internal void HandleDongleChanged(DongleWatcherEventArgs e)
        {
            IProgressCallback progressCallback = null;
            try
            {
                ILibraryResolutionContext ctx = CreateResolutionContext();
                ICollection<ILibManItem> librariesAffected;
                ICollection<IProject> projectsAffected;

                CollectLicensedLibraries(ctx, e.FirmCode, e.ProductCode, out librariesAffected, out projectsAffected);

                progressCallback = SystemInstances.Engine.StartLengthyOperation();
                progressCallback.Abortable = false;
                // The task total counts items plus projects, but only compiled-library projects
                // report progress, so the bar may not reach its end.
                progressCallback.NextTask(Strings.LoadingLibraries, librariesAffected.Count + projectsAffected.Count, "");
                foreach (ILibManItem item in librariesAffected)
                {
                    progressCallback.TaskProgress(item.ToString());
                    if (item is AbstractLibManItem)
                        ((AbstractLibManItem)item).RaiseContentChanged();
                }
                ManagedLibraryNotLicensedException notLicensedException;
                foreach (IProject project in projectsAffected)
                {
                    if (IsCompiledLibrary(project.Path))
                    {
                        progressCallback.TaskProgress(project.Id);
                        // The old model is removed before the compiled library is provided again
                        // with the new dongle state. A missing licence leaves the project without
                        // a language model.
                        SystemInstances.LanguageModelMgr.RemoveLanguageModelOfProject(project.Id);
                        ProvideLanguageModelForCompiledLibrary(project, project.Id, false, out notLicensedException);
                    }
                }
            }
            finally
            {
                if (progressCallback != null)
                    progressCallback.Finish();
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Called by <see cref="HandleInstalled"/>, <see cref="HandleUninstalled"/> and when a file reference changes.
        /// </summary>
        private void HandleRepositoryChange(string path, string displayName)
        {
            // The order matters: the language model is merged first, then libraries that are no
            // longer required are closed, then items referring to the path are told that their
            // content changed.
            if (ReloadLibraryIfNecessary(path, displayName))
            {
                // NOTICE: Must update language model immediately after reloading a library as it
                // will otherwise not be merged with the indexes of the newly loaded library!
                UpdateLanguageModelOfAllLibraryManagers(true);
                IProject project = SystemInstances.Engine.Projects.PrimaryProject;
                if (project != null)
                    CloseUnusedLibraryProjects(project.Handle);
                RaiseContentChangedEventsIfNecessary(path);
            }
        }

        /// <summary>
        /// If the specified project is loaded, tries to re-load it, and returns "true" on success;
        /// otherwise, returns "false".
        /// </summary>
        private bool ReloadLibraryIfNecessary(string path, string displayName)
        {
            // Returns false unless a loaded library has the same title and company as displayName;
            // the version is ignored. A display name that cannot be parsed also returns false.
            path = Common.CanonicalizePath(path);
            Debug.Assert(path != null);
            
            // Check if a library with the specified displayName is loaded already
            bool bHasLibrary = false;

            string title;
            AbstractVersion version;
            string company;
            if (!Common.ParseDisplayName(displayName, out title, out version, out company))
                return false;
            foreach (int handle in _projectHandles.Values)
            {
                IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(handle);
                string t;
                AbstractVersion v;
                string c;

                if (project != null && Common.ParseDisplayName(project.Id, out t, out v, out c))
                {
                    if (string.Equals(title, t, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(company, c, StringComparison.OrdinalIgnoreCase))
                        {
                            bHasLibrary = true;
                            break;
                        }
                }
            }
            if (!bHasLibrary)
                return false;

            // Check the last write time of the path - dont' reload if it hasn't changed
            DateTime lastWriteTime = File.GetLastWriteTime(path);
            DateTime processedTime;
            if (_autoUpdateTimestamps.TryGetValue(path, out processedTime) && processedTime==lastWriteTime)
                return false;
            _autoUpdateTimestamps[path] = lastWriteTime;

            // Unload the library and reload it if it still exists
            try
            {
                // The library is unloaded even if the file no longer exists. In that case nothing
                // is loaded and the method still returns true, so the caller goes on to close
                // unused libraries and raise content changes.
                UnloadLibrary(path);
                if (File.Exists(path))
                {
                    DateTime t0 = DateTime.UtcNow;
                    bool bRetry = true;
                    while (true)
                    {
                        DateTime t = DateTime.UtcNow;
                        // Retries for up to 50,000,000 ticks × 100 ns = 5 s. The first failure
                        // after that point is rethrown, shown as a warning, and makes the method
                        // return false.
                        if ((t.Ticks - t0.Ticks) >= 50000000L)
                            bRetry = false;

                        try
                        {
                            ManagedLibrary library = new ManagedLibrary(path);
                            LoadLibrary(library, path, null, false);
                            // The language model is merged right after each successful load; see
                            // the notice in HandleRepositoryChange.
                            UpdateLanguageModelOfAllLibraryManagers(true);
                            LibraryReloadedMessage message = new LibraryReloadedMessage(library.DisplayName);
                            SystemInstances.MessageStorage.AddMessage(LibManObjectMessageCategory.Singleton, message);
                            break;
                        }
                        catch
                        {
                            if (!bRetry)
                                throw;
                        }

                        // Between attempts, pending window messages are processed, so other
                        // handlers can run before the next retry.
                        Application.DoEvents();
                    }
                }
            }
            catch (Exception ex)
            {
                // Project could not be loaded; show the reason.
                SystemInstances.Engine.MessageService.Warning(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Re-creates the language models of all project handles based on ILanguageModelProvider.
        /// </summary>
        private void UpdateLanguageModelOfAllLibraryManagers()
        {
            UpdateLanguageModelOfAllLibraryManagers(false);
        }

        private void UpdateLanguageModelOfAllLibraryManagers(bool bIncludingCompiledLibries)
        {
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
            {
                // Without compiled libraries, only projects marked as providing a language model
                // are updated.
                if (project.HasAttribute(ProjectAttributes.ProvidesLanguageModel) || bIncludingCompiledLibries)
                    UpdateLanguageModelOfAllLibraryManagers(project.Handle, bIncludingCompiledLibries);
            }
        }

        private void UpdateLanguageModelOfAllLibraryManagers(int nProjectHandle, bool bIncludingCompiledLibries)
        {
            IList<Guid> lmoGuids = GetAllLibManObjects(nProjectHandle);
            Debug.Assert(lmoGuids != null);
            ICompilerVersionManager compilerVersionMgr = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
            Version v3_4_1 = new Version(3, 4, 1, 0);
            foreach (Guid lmoGuid in lmoGuids)
            {
                // The compiler version is only queried when compiled libraries are included. From
                // compiler 3.4.1 on, such a library manager object feeds its language model
                // directly as a last update. Otherwise the engine updates it, and only if the
                // engine implements IEngine2.
                if (bIncludingCompiledLibries && compilerVersionMgr.CompilerVersionToUse() >= v3_4_1)
                {
                    IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, lmoGuid);
                    Debug.Assert(metaObjectStub != null);
                    if (typeof(ILanguageModelProvider).IsAssignableFrom(metaObjectStub.ObjectType))
                    {
                        IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, lmoGuid);
                        Debug.Assert(metaObject != null);
                        if (metaObject.Object is ILanguageModelProvider)
                        {
                            ILanguageModelProvider languageModelProvider = metaObject.Object as ILanguageModelProvider;
                            Debug.Assert(languageModelProvider != null);
                            SystemInstances.LanguageModelMgr.PutLanguageModel(languageModelProvider, true);
                        }
                    }
                }
                else if (SystemInstances.Engine is IEngine2)
                    ((IEngine2)SystemInstances.Engine).UpdateLanguageModel(nProjectHandle, lmoGuid);
            }
        }

        /// <summary>
        /// Raises LibraryContentChanged in all library manager items referring to the given repository path.
        /// </summary>
        private void RaiseContentChangedEventsIfNecessary(string path)
        {
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
            {
                // Enumerate all types of library manager objects:
                IList<Guid> lmoGuids = GetAllLibManObjects(project.Handle);
                Debug.Assert(lmoGuids != null);
                foreach (Guid lmoGuid in lmoGuids)
                {
                    IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, lmoGuid);
                    Debug.Assert(metaObject != null);
                    ILibManObject lmo = metaObject.Object as ILibManObject;
                    if (lmo != null)
                    {
                        ILibManItem[] items = lmo.GetAllLibraries(true);
                        Debug.Assert(items != null);
                        foreach (ILibManItem item in items)
                        {
                            AbstractLibManItem libManItem = item as AbstractLibManItem;
                            // Exact, case-sensitive path comparison. The caller has already
                            // canonicalized the path before ReloadLibraryIfNecessary, but this
                            // value is the one passed in.
                            if (libManItem != null && libManItem.Path == path)
                                libManItem.RaiseContentChanged();
                        }
                    }
                }
            }
        }

        private void CollectLicensedLibraries(ILibraryResolutionContext ctx, uint firmCode, uint productCode, out ICollection<ILibManItem> libManItems
            , out ICollection<IProject> projects)
        {
            LList<ILibManItem> libManItemsList = new LList<ILibManItem>();
            Dictionary<int, IProject> projectsDict = new LDictionary<int, IProject>();
            // Projects are looked up by Id, case-insensitively, to find the loaded library project
            // whose Id equals the managed library's display name.
            Dictionary<string, IProject> projectsByID = new LDictionary<string, IProject>(StringComparer.InvariantCultureIgnoreCase);
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                projectsByID[project.Id] = project;
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
            {
                // Enumerate all types of library manager objects:
                IList<Guid> lmoGuids = GetAllLibManObjects(project.Handle);
                Debug.Assert(lmoGuids != null);
                foreach (Guid lmoGuid in lmoGuids)
                {
                    IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, lmoGuid);
                    Debug.Assert(metaObject != null);
                    ILibManObject lmo = metaObject.Object as ILibManObject;
                    if (lmo != null)
                    {
                        ILibManItem[] items = lmo.GetAllLibraries(true);
                        Debug.Assert(items != null);
                        foreach (ILibManItem item in items)
                        {
                            IManagedLibrary managedLibrary;

                            if (item is IManagedLibManItem2)
                                managedLibrary = ((IManagedLibManItem2)item).GetManagedLibrary(ctx);
                            else if (item is IManagedLibManItem)
                                managedLibrary = ((IManagedLibManItem)item).ManagedLibrary;
                            else if (item is IPlaceholderLibManItem)
                                managedLibrary = ((IPlaceholderLibManItem)item).EffectiveResolution;
                            else
                                managedLibrary = null;

                            uint firmCode_, productCode_;
                            if (managedLibrary is IManagedLibrary3 && ((IManagedLibrary3)managedLibrary).GetRequiredLicenseInfo(out firmCode_, out productCode_)
                                && firmCode == firmCode_ && productCode == productCode_)
                            {
                                libManItemsList.Add(item);

                                IProject subProject;
                                projectsByID.TryGetValue(managedLibrary.DisplayName, out subProject);

                                if (subProject != null)
                                    projectsDict[subProject.Handle] = subProject;
                            }
                        }
                    }
                }
            }
            libManItems = libManItemsList;
            projects = projectsDict.Values;
        }

        /// <summary>
        /// Splits a display name for an managed library into its components.
        /// </summary>
        /// <param name="stDisplayName">Display name of the library (title, version and company in one string).</param>
        /// <param name="stTitle">On return, title of library.</param>
        /// <param name="stVersion">On return, version of library.</param>
        /// <param name="stCompany">On return, company of library.</param>
        /// <returns>"true" on success, "false" on failure.</returns>
        public bool ParseDisplayName(string stDisplayName, out string stTitle, out string stVersion, out string stCompany)
        {
            stTitle = null;
            stVersion = null;
            stCompany = null;
            if (stDisplayName == null)
                return false;
            try
            {
                AbstractVersion version;
                // A display name that parses without a version makes the ToString call throw, and
                // the catch turns that into false.
                bool b = Common.ParseDisplayName(stDisplayName, out stTitle, out version, out stCompany);
                stVersion = version.ToString();
                return b;
            }
            catch
            {
                return false;
            }
        }

        public string[] GetReferencedLibraries(int nProjectHandle, Guid applicationObjectGuid, string stTitle, string stCompany)
        {
            return GetReferencedLibraries(nProjectHandle, applicationObjectGuid, stTitle, stCompany, false, false);
        }

        public string[] GetReferencedLibraries(int nProjectHandle, Guid applicationObjectGuid, string stTitle, string stCompany, bool bRecursive, bool bDoResolution)
        {
            LList<string> libraries = new LList<string>();
            ILibraryResolutionContext ctx = CreateResolutionContext();
            Guid guidLibManObject = applicationObjectGuid == Guid.Empty ? GetTopLevelLibMan(nProjectHandle) : GetApplicationLibMan(nProjectHandle, applicationObjectGuid);
            if (guidLibManObject != Guid.Empty)
            {
                ILibManObject lmo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidLibManObject).Object as ILibManObject;
                ILibManItem[] libManItems = lmo != null ? lmo.GetAllLibraries(bRecursive) : null;
                if (libManItems != null)
                {
                    foreach (ILibManItem item in libManItems)
                    {
                        string stDisplayName = null;
                        IManagedLibManItem managedItem = item as IManagedLibManItem;
                        if (managedItem != null)
                        {
                            // Gather information about item.
                            stDisplayName = managedItem.Name;
                            IManagedLibrary managedLibrary;

                            if (managedItem is IManagedLibManItem2)
                                managedLibrary = ((IManagedLibManItem2)managedItem).GetManagedLibrary(ctx);
                            else
                                managedLibrary = managedItem.ManagedLibrary;

                            if (bDoResolution && managedLibrary != null)
                                stDisplayName = managedLibrary.DisplayName;
                        }
                        else if (bDoResolution && item is IPlaceholderLibManItem)
                        {
                            IPlaceholderLibManItem placeholderItem = (IPlaceholderLibManItem)item;
                            IManagedLibrary effectiveResolution = placeholderItem.EffectiveResolution;
                            stDisplayName = effectiveResolution != null ? effectiveResolution.DisplayName : null;
                        }
                        if (stDisplayName != null)
                        {
                            string stT;
                            AbstractVersion version;
                            string stC;
                            Common.ParseDisplayName(stDisplayName, out stT, out version, out stC);
                            // Case-sensitive title and company filter; null accepts any value.
                            // Placeholder items are reported only with resolution, and managed
                            // items report their own name unless resolution is requested.
                            if ((stTitle == null || stT == stTitle) && (stCompany == null || stC == stCompany))
                                libraries.Add(stDisplayName);
                        }
                    }
                }
            }
            return libraries.ToArray();
        }

        public bool ReplaceLibrary(int nProjectHandle, Guid applicationObjectGuid, string stDisplayNameExisting, string stDisplayNameNew, bool bPromptUser)
        {
            // See if we need to create a library manager object:
            Guid libManObjectGuid = applicationObjectGuid == Guid.Empty ? GetTopLevelLibMan(nProjectHandle) : GetApplicationLibMan(nProjectHandle, applicationObjectGuid);
            if (libManObjectGuid == Guid.Empty)
            {
                ILibManObject lmo = new LibManObject();
                libManObjectGuid = SystemInstances.ObjectMgr.AddObject(nProjectHandle, applicationObjectGuid, Guid.NewGuid(), lmo, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LibManObjectName"), -1);
            }

            // Try to find the library:
            ILibManItem item = FindLibraryInLibMan(nProjectHandle, libManObjectGuid, stDisplayNameExisting);
            // Without an existing item, the replacement is added as a system library. Otherwise it
            // inherits the flag of the item it replaces.
            bool bSystemLibrary = true;
            if (item != null)
            {
                // Must ask?
                if (bPromptUser)
                {
                    string stText = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PromptReplaceLibrary");
                    // "n.a." stands in for the object path in the prompt when the top-level
                    // library manager is targeted.
                    string stObjectPath = applicationObjectGuid == Guid.Empty ? "n.a." : SystemInstances.ObjectMgr.GetFullName(nProjectHandle, applicationObjectGuid);
                    string stPrompt = string.Format(stText, stDisplayNameExisting, stDisplayNameNew, stObjectPath);
                    if (PromptResult.No == SystemInstances.Engine.MessageService.Prompt(stPrompt, PromptChoice.YesNo, PromptResult.Yes))
                        return false;
                }
                // Unload old library and load new library (unloading is done to trigger removal of unused libraries):
                bSystemLibrary = item.SystemLibrary;
                UnloadSystemLibrary(stDisplayNameExisting, nProjectHandle, applicationObjectGuid);
            }

            // Insert new library:
            LoadLibrary(stDisplayNameNew, nProjectHandle, applicationObjectGuid, bSystemLibrary);
            return true;
        }

        /// <summary>
        /// Like <see cref="ResolvePlaceholderLibrary"/> except that it looks up the resolution for the specifiedGUID and path explicitly.
        /// </summary>
        public string LoadPlaceholderLibrary(string stPlaceholderName, string stDefaultResolution, int nProjectHandle,
            Guid applicationObjectGuid, Guid resolverGuid, bool bSystemLibrary)
        {
            return LoadPlaceholderLibrary(stPlaceholderName, stDefaultResolution, nProjectHandle, applicationObjectGuid,
                resolverGuid, bSystemLibrary, false);
        }
        
        /// <summary>
        /// This version of the method allows to specify whether a placeholder is a system placeholder.
        /// </summary>
        public string LoadPlaceholderLibrary(string stPlaceholderName, string stDefaultResolution, int nProjectHandle,
            Guid applicationObjectGuid, Guid resolverGuid, bool bSystemLibrary, bool bLinkAll)
        {
            // See if we need to create a library manager object:
            Guid libManObjectGuid = applicationObjectGuid == Guid.Empty ? GetTopLevelLibMan(nProjectHandle) : GetApplicationLibMan(nProjectHandle, applicationObjectGuid);
            if (libManObjectGuid == Guid.Empty)
            {
                ILibManObject lmo = new LibManObject();
                libManObjectGuid = SystemInstances.ObjectMgr.AddObject(nProjectHandle, applicationObjectGuid, Guid.NewGuid(), lmo, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LibManObjectName"), -1);
            }

            // Get effective placeholder resolution:
            IPlaceholderLibManItem item = FindPlaceholderLibraryInLibMan(nProjectHandle, libManObjectGuid, stPlaceholderName, resolverGuid);

            // Resolve library if placeholders and let them store their effective resolution:
            if (item != null)
            {
                // Loading lets the placeholder store its effective resolution. Load failures are
                // ignored and simply leave EffectiveResolution null.
                if (item is AbstractLibManItem)
                    ((AbstractLibManItem)item).TryLoad();
                else
                {
                    try
                    {
                        item.Load();
                    }
                    catch
                    {
                    }
                }
            }

            if (item != null && item.EffectiveResolution != null)
                return item.EffectiveResolution.DisplayName; // already available

            // Create new library manager item:
            IMetaObject metaObject = null;
            // An existing item without a resolution is not replaced; the method returns null for
            // it.
            if (item == null)
            {
                try
                {
                    metaObject = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, libManObjectGuid);
                    Debug.Assert(metaObject != null);
                    ILibManObject3 lmo = metaObject.Object as ILibManObject3;
                    if (lmo == null)
                        throw new NotSupportedException("This method requires ILibManObject3.");
                    item = lmo.CreatePlaceholderLibManItem(stPlaceholderName, stDefaultResolution, -1) as IPlaceholderLibManItem;
                    if (item != null)
                    {
                        if (item is IPlaceholderLibManItem2)
                            ((IPlaceholderLibManItem2)item).ResolverGuid = resolverGuid;
                        else if (resolverGuid != Guid.Empty)
                            throw new NotSupportedException("Specifying a resolver GUID requires at least IPlaceholderLibManItem2.");
                        if (item is IExtendedLibManItemAttributes2)
                            ((IExtendedLibManItemAttributes2)item).SystemLibrary = bSystemLibrary;
                        else if (bSystemLibrary)
                            throw new NotSupportedException("Adding a placeholder as system library requires at least IPlaceholderLibManItem2.");
                        item.DefaultResolution = stDefaultResolution;
                        // The item is added before TryLoad so that it resolves inside its library
                        // manager object. bLinkAll is applied only to AbstractLibManItem.
                        lmo.Add(item);
                        if (item is AbstractLibManItem)
                        {
                            ((AbstractLibManItem)item).TryLoad();
                            ((AbstractLibManItem)item).LinkAllContent = bLinkAll;
                        }
                        else
                        {
                            try
                            {
                                item.Load();
                            }
                            catch
                            {
                            }
                        }
                        return item.EffectiveResolution != null ? item.EffectiveResolution.DisplayName
                            : null;
                    }
                }
                finally
                {
                    if (metaObject != null)
                        SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
                }
            }
            return null;
        }

        #endregion

        #region ILibraryLoader7 Members

        /// <summary>
        /// This method is equivalent to calling <see cref="LoadPlaceholderLibrary"/> with "true" for
        /// bSystemLibrary (the latter required the IPlaceholderLibManItem2 interface).
        /// </summary>
        public string LoadSystemPlaceholderLibrary(string stPlaceholderName, string stDefaultResolution, int nProjectHandle,
            Guid applicationObjectGuid, Guid resolverGuid)
        {
            return LoadPlaceholderLibrary(stPlaceholderName, stDefaultResolution, nProjectHandle, applicationObjectGuid,
                resolverGuid, true, false);
        }

        /// <summary>
        /// Unloads the specified named system placeholder library.
        /// </summary>
        /// <param name="stPlaceholderName">Placeholder name.</param>
        /// <param name="nProjectHandle">Project handle.</param>
        /// <param name="applicationObjectGuid">Application object GUID; must be "Guid.Empty" if the library was
        /// loaded with a null application object in a call to <see cref="LoadSystemLibrary"/>.</param>
        /// <param name="resolverGuid">GUID of a resolver type that implements <see cref="ILibraryPlaceholderResolutionEx"/>.</param>
        public void UnloadSystemPlaceholderLibrary(string stPlaceholderName, int nProjectHandle, Guid applicationObjectGuid, Guid resolverGuid)
        {
            Guid lmoGuid = applicationObjectGuid == Guid.Empty ? GetTopLevelLibMan(nProjectHandle) : GetApplicationLibMan(nProjectHandle, applicationObjectGuid);
            if (lmoGuid == Guid.Empty)
                return;
            ILibManItem item = FindPlaceholderLibraryInLibMan(nProjectHandle, lmoGuid, stPlaceholderName, resolverGuid);
            if (item == null)
                return; // No such library
            IMetaObject metaObject = null;
            try
            {
                metaObject = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, lmoGuid);
                Debug.Assert(metaObject != null);
                ILibManObject lmo = metaObject.Object as ILibManObject;
                Debug.Assert(lmo != null);
                lmo.Remove(item);
            }
            finally
            {
                if (metaObject != null)
                    SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
            }
        }

        /// <summary>
        /// Resolves all libraries of all library manager objects.
        /// </summary>
        /// <param name="nProjectHandle">Project handle.</param>
        /// <param name="applicationObjectGuid">Application object GUID; may be "Guid.Empty" to reference all
        /// library manager objects in the project.</param>
        public void ResolveAllLibraries(int nProjectHandle, Guid applicationObjectGuid)
        {
            // Resolve library manager:
            Guid lmoGuid = applicationObjectGuid == Guid.Empty ? GetTopLevelLibMan(nProjectHandle) : GetApplicationLibMan(nProjectHandle, applicationObjectGuid);
            if (lmoGuid != Guid.Empty)
            {
                ILibManObject lmo = (ILibManObject)SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, lmoGuid).Object;
                // The result is discarded; the recursive listing is called so that the items
                // resolve.
                lmo.GetAllLibraries(true);

                // Re-paint the library manager:
                if (SystemInstances.Engine.Frame != null)
                {
                    foreach (IEditorView editorView in SystemInstances.Engine.Frame.GetEditorViews(nProjectHandle, lmoGuid))
                        editorView.Editor.Reload();
                }
                CloseUnusedLibraryProjects(nProjectHandle);
            }
        }

        private IPlaceholderLibManItem FindPlaceholderLibraryInLibMan(int nProjectHandle, Guid lmoGuid, string stPlaceholderName, Guid resolverGuid)
        {
            IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, lmoGuid);
            Debug.Assert(metaObject != null);
            ILibManObject lmo = metaObject.Object as ILibManObject;
            Debug.Assert(lmo != null);
            ILibManItem[] items = lmo.GetAllLibraries(false);
            Debug.Assert(items != null);
            foreach (ILibManItem item in items)
            {
                if (item is IPlaceholderLibManItem)
                {
                    IPlaceholderLibManItem placeholder = (IPlaceholderLibManItem) item;
                    if (string.Compare(placeholder.PlaceholderName, stPlaceholderName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Placeholder items without IPlaceholderLibManItem2 match on name alone.
                        // Guid.Empty also matches items whose resolver is the default placeholder
                        // resolution GUID.
                        if (!(placeholder is IPlaceholderLibManItem2) || ((IPlaceholderLibManItem2)placeholder).ResolverGuid == resolverGuid
                            || (resolverGuid == Guid.Empty && ((IPlaceholderLibManItem2)placeholder).ResolverGuid == GUID_PLACEHOLDERRESOLUTION))
                        {
                            return placeholder;
                        }
                    }
                }
            }
            return null;
        }


        #endregion

        #region ILibraryLoader8 Members

        /// <summary>
        /// Loads the specified library into the specified project as a temporary library which is removed after it isn't used anymore.
        /// </summary>
        /// <param name="library">Managed library to load.</param>
        /// <param name="stPath">Path to library.</param>
        /// <param name="fr">Returns a file reference to the library.</param>
        /// <returns>Library ID which can be used to unload the temporary library.</returns>
        public string LoadTemporaryLibrary(IManagedLibrary library, string stPath, out IFileReference fr)
        {
            // With no primary project, a read-only primary project is created in a fresh temporary
            // directory. Temporary loads are counted only while that project is the primary one.
            if (SystemInstances.Engine.Projects.PrimaryProject == null)
            {
                _stTemporaryPrimaryProjectPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), Guid.NewGuid().ToString() + ".project");
                SystemInstances.Engine.Projects.CreateProject(Path.GetDirectoryName(_stTemporaryPrimaryProjectPath), Path.GetFileName(_stTemporaryPrimaryProjectPath),
                    new Guid[] { ProjectAttributes.Primary, ProjectAttributes.ProvidesLanguageModel, ProjectAttributes.ReadOnly });
            }

            Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null);
            if (SystemInstances.Engine.Projects.PrimaryProject.Path == _stTemporaryPrimaryProjectPath)
                _nTemporaryPrimaryProjectRefCount++;

            // Load library into primary project
            string stDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(stDirectory);
            stDirectory = Path.Combine(stDirectory, Path.GetFileName(stPath));
            File.Copy(stPath, stDirectory, true);
            // The ID is the prefix plus the path of the copy. UnloadTemporaryLibrary strips the
            // prefix to find the path again.
            string stLibraryId = TemporaryLibraryIdPrefix + stDirectory;
            LoadLibrary(library, stDirectory, stLibraryId, true);
            fr = GetFileReference(stDirectory);
            return stLibraryId;
        }

        /// <summary>
        /// Unloads the specified temporary library.
        /// </summary>
        /// <param name="stTemporaryLibraryId">Library ID of temporary library (as returned by <see cref="LoadTemporaryLibrary"/>.</param>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="stTemporaryLibraryId"/> is a null reference.</exception>
        /// <exception cref="T:System.ArgumentException"><paramref name="stTemporaryLibraryId"/> is not a library ID created by <see cref="LoadTemporaryLibrary"/>.</exception>
        public void UnloadTemporaryLibrary(string stTemporaryLibraryId)
        {
            if (stTemporaryLibraryId == null)
                throw new ArgumentNullException("stTemporaryLibraryId");
            if (!stTemporaryLibraryId.StartsWith(TemporaryLibraryIdPrefix))
                throw new ArgumentException("The specified library ID was not created by a call to LoadTemporaryLibrary().");
            string stPath = stTemporaryLibraryId.Substring(TemporaryLibraryIdPrefix.Length);
            UnloadLibrary(stPath);
            // Deletes only the per-load directory created in LoadTemporaryLibrary, which holds the
            // copied file.
            Directory.Delete(Path.GetDirectoryName(stPath), true); // Delete directory created to load library
            if (SystemInstances.Engine.Projects.PrimaryProject != null && SystemInstances.Engine.Projects.PrimaryProject.Path == _stTemporaryPrimaryProjectPath)
            {
                _nTemporaryPrimaryProjectRefCount--;
                // The temporary primary project is closed and deleted when the last temporary
                // library loaded into it is unloaded.
                if (_nTemporaryPrimaryProjectRefCount <= 0)
                {
                    SystemInstances.Engine.Projects.PrimaryProject.Close();
                    Directory.Delete(Path.GetDirectoryName(_stTemporaryPrimaryProjectPath), true); // Delete directory created to create temporary project
                    _stTemporaryPrimaryProjectPath = null;
                    _nTemporaryPrimaryProjectRefCount = 0;
                }
            }
        }

        #endregion

        #region ILibraryLoader9 Members

        /// <summary>
        /// The use this method is equivalent to calling <see cref="LoadPlaceholderLibrary"/> with "true" for bSystemLibrary and "bLinkAll".
        /// </summary>
        /// <param name="stPlaceholderName">Placeholder name.</param>
        /// <param name="stDefaultResolution">Default resolution.</param>
        /// <param name="nProjectHandle">Project handle.</param>
        /// <param name="applicationObjectGuid">Application GUID (the LMO within).</param>
        /// <param name="resolverGuid">GUID of a resolver type that implements <see cref="ILibraryPlaceholderResolutionEx"/>.</param>
        /// <param name="bLinkAll">Whether to link all</param>
        public string LoadSystemPlaceholderLibrary(string stPlaceholderName, string stDefaultResolution, int nProjectHandle,
            Guid applicationObjectGuid, Guid resolverGuid, bool bLinkAll)
        {
            return LoadPlaceholderLibrary(stPlaceholderName, stDefaultResolution, nProjectHandle, applicationObjectGuid,
                resolverGuid, true, bLinkAll);
        }

        #endregion

        #region ILibraryLoader10 Members

        /// <summary>
        /// For internal use only.
        /// </summary>
        internal void UpdateLibrariesPerApplication(ILibraryResolutionContext ctx, ILibManObject lmo)
        {
            // Only library manager objects in the primary project are tracked. The key is the
            // parent object GUID, which is Guid.Empty for a top-level library manager object.
            if (lmo == null)
                return;
            if (lmo.MetaObject == null)
                return;
            if (SystemInstances.Engine.Projects.PrimaryProject == null)
                return;
            if (lmo.MetaObject.ProjectHandle != SystemInstances.Engine.Projects.PrimaryProject.Handle)
                return;

            Guid appGuid = lmo.MetaObject.ParentObjectGuid;


            LHashSet<string> newLibrariesSet = new LHashSet<string>();

            foreach (ILibManItem item in lmo.GetAllLibraries(true))
            {
                string stLibName;
                if (item is IManagedLibManItem2 && ((IManagedLibManItem2)item).GetManagedLibrary(ctx) != null)
                {
                    stLibName = ((IManagedLibManItem2)item).GetManagedLibrary(ctx).DisplayName;
                }
                else if (item is IManagedLibManItem && ((IManagedLibManItem)item).ManagedLibrary != null)
                {
                    stLibName = ((IManagedLibManItem)item).ManagedLibrary.DisplayName;
                }

                else if (item is IPlaceholderLibManItem && ((IPlaceholderLibManItem)item).EffectiveResolution != null)
                {
                    stLibName = ((IPlaceholderLibManItem)item).EffectiveResolution.DisplayName;
                }
                else
                {
                    stLibName = null;
                }
                if (stLibName != null)
                {
                    newLibrariesSet.Add(stLibName);
                }
            }

            // Libraries are compared by display name. A library is reported as added or removed
            // only if it is missing from the other set.
            LHashSet<string> oldLibrariesSet = new LHashSet<string>();

            string[] previousLibraries;
            _librariesPerApplication.TryGetValue(appGuid, out previousLibraries);

            if (previousLibraries != null)
                foreach (string s in previousLibraries)
                    oldLibrariesSet.Add(s);

            LList<string> addedList = new LList<string>();
            LList<string> removedList = new LList<string>();

            foreach (string s in newLibrariesSet)
            {
                if (!oldLibrariesSet.Contains(s))
                {
                    addedList.Add(s);
                }
            }

            foreach (string s in oldLibrariesSet)
            {
                if (!newLibrariesSet.Contains(s))
                {
                    removedList.Add(s);
                }
            }

            string[] newLibraries = new string[newLibrariesSet.Count];
            newLibrariesSet.CopyTo(newLibraries);

            _librariesPerApplication[appGuid] = newLibraries;
            LibrarySetChangedEventArgs args = new LibrarySetChangedEventArgs(
                SystemInstances.Engine.Projects.PrimaryProject.Handle,
                appGuid,
                addedList.ToArray(),
                removedList.ToArray(),
                _librariesPerApplication[appGuid]);
            // The event is only queued. OnApplicationIdle merges queued events and raises them.
            _pendingLibrarySetChangeEvents.Enqueue(args);

            // Fire event from the application idle, when we are certain that the WinForms Invoke pattern
            // is not being used.
        }

        /// <summary>
        /// Collects queued LibrarySetChanged events per project handle and application object, so
        /// that at most one event is raised per pair.
        /// </summary>
        class LibSetChangeEventMerger
        {
            LDictionary<Tuple<int, Guid>, LibrarySetChangedEventArgs> m_dict;
            public LibSetChangeEventMerger()
            {
                m_dict = new LDictionary<Tuple<int, Guid>, LibrarySetChangedEventArgs>();
            }

            public void Add(LibrarySetChangedEventArgs evArgs)
            {
                Tuple<int, Guid> key = new Tuple<int,Guid>(evArgs.ProjectHandle, evArgs.AppObjectGuid);
                LibrarySetChangedEventArgs oldEvArgs;
                if (m_dict.TryGetValue(key, out oldEvArgs))
                {
                    m_dict[key] = Merge(oldEvArgs, evArgs);
                }
                else
                {
                    m_dict.Add(key, evArgs);
                }
            }

            public IEnumerable<LibrarySetChangedEventArgs> GetMergedArgs()
            {
                return m_dict.Values;
            }


            /// <summary>
            /// Net effect of two consecutive changes. An add cancels an earlier removal and a
            /// removal cancels an earlier add. Example: old added {A} and removed {B}, new added
            /// {B} and removed {A}, which gives added {} and removed {}. The current set is taken
            /// from the newer event.
            /// </summary>
            private static LibrarySetChangedEventArgs Merge(LibrarySetChangedEventArgs evArgsOld, LibrarySetChangedEventArgs evArgsNew)
            {
                Debug.Assert(evArgsOld.ProjectHandle == evArgsNew.ProjectHandle && evArgsOld.AppObjectGuid == evArgsNew.AppObjectGuid);
                // Create sets to easier handle the correct collection. We preserve the order of addition and then the removal.
                LHashSet<string> newSetAdded = new LHashSet<string>(evArgsOld.AddedLibraries);
                LHashSet<string> newSetRemoved = new LHashSet<string>(evArgsOld.RemovedLibraries);

                // Process the adding-events.
                foreach (string strAdded in evArgsNew.AddedLibraries)
                {
                    Debug.Assert(!newSetAdded.Contains(strAdded));

                    // If it has been removed, we just have to remove the removal-entry.
                    if (!newSetRemoved.Remove(strAdded))
                        newSetAdded.Add(strAdded); // Otherwise we add it.
                }
                // Process the the remove-events.
                foreach (string strRemoved in evArgsNew.RemovedLibraries)
                {
                    Debug.Assert(!newSetRemoved.Contains(strRemoved));

                    // If it has been added by the first event, we can remove this entry in the adding-set.
                    if (!newSetAdded.Remove(strRemoved))
                        newSetRemoved.Add(strRemoved); // Otherwise store the removal.
                }

                return new LibrarySetChangedEventArgs(evArgsOld.ProjectHandle,
                    evArgsOld.AppObjectGuid,
                    Fun.ToArr(newSetAdded),
                    Fun.ToArr(newSetRemoved),
                    evArgsNew.CurrentlyUsedLibraries);
            }
        }

        #region LibrarySetChanged-Event

        /// <summary>
        /// Called whenever the used library set changes, either because a library was loaded or because
        /// a placeholder library reference was updated using ILibraryLoader.
        /// </summary>
        public event EventHandler<LibrarySetChangedEventArgs> LibrarySetChanged;

        /// <summary>
        /// Called after LibrarySetChanged.
        /// </summary>
        protected virtual void OnLibrarySetChanged(LibrarySetChangedEventArgs e)
        {
            if (LibrarySetChanged != null)
                LibrarySetChanged(this, e);
        }
        #endregion // LibrarySetChanged-Event
        #endregion // ILibraryLoader10 Members
		
        /// <summary>
        /// Handled changes in repository for file (adding of a new, update of existing or deletion);
        /// causes the libraries to be re-loaded after it was unloaded.
        /// </summary>
        private void OnFileReferenceDataChanged(object sender, FileReferenceEventArgs e)
        {
            // Only reacts to libraries that are currently loaded. The project Id serves as the
            // display name for the reload check.
            string path = e.FileReference.GetAbsolutePath(false);
            int nProjectHandle = GetProjectHandle(path);
            IProject project = nProjectHandle != -1 ? SystemInstances.Engine.Projects.GetProjectByHandle(nProjectHandle) : null;
            if (project != null)
                HandleRepositoryChange(path, project.Id);
        }

        #region ILibraryLoader11 Members

        /// <summary>
        /// Returns null for an unknown project or on any failure, including a missing licence. The
        /// caller owns and closes the returned stream.
        /// </summary>
        public Stream GetLanguageModelStreamOfCompiledLibrary(int projectHandle)
        {
            IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(projectHandle);
            if (project == null)
                return null;

            try
            {
                return GetLmmStream(projectHandle, project.Id);
            }
            catch
            {
                return null;
            }
        }

        #endregion //ILibraryLoader11 Members

        #region ILibraryLoader12 Members

        public ILibraryResolutionContext CreateResolutionContext()
        {
            return new LibraryResolutionContext();
        }

        public string ResolvePlaceholderLibrary(int projectHandle, Guid appObjectGuid, string placeholderName, string defaultResolution, bool considerRedirection, Guid resolverGuid
            , out string resolutionInfo, out bool hasBeenRedirected)
        {
            resolutionInfo = Strings.ResolutionInfoUnknown;
            hasBeenRedirected = false;
            string redirectionTarget;
            try
            {
                // Placeholder resolvers receive target settings of the device above appObjectGuid,
                // or null when none is found. Ex resolvers receive only the application GUID. Any
                // other resolver type yields null.
                object resolver = Common.GetResolver(resolverGuid);

                string result;
                if (resolver is ILibraryPlaceholderResolution)
                {
                    IMetaObjectStub deviceObject = Common.GetParentDeviceObject(projectHandle, appObjectGuid);
                    IDeviceIdentification deviceIdentification = Common.GetDeviceIdentification(deviceObject);
                    ITargetSettings targetSettings = deviceIdentification != null ? SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceIdentification)
                        : null;
                    if (resolver is ILibraryPlaceholderResolution3)
                        result = ((ILibraryPlaceholderResolution3)resolver).ResolvePlaceholder(targetSettings, appObjectGuid, placeholderName, defaultResolution, considerRedirection
                            , out redirectionTarget, out resolutionInfo, out hasBeenRedirected);
                    else
                        result = ((ILibraryPlaceholderResolution)resolver).ResolvePlaceholder(targetSettings,  placeholderName, defaultResolution, out redirectionTarget);
                }
                else if (resolver is ILibraryPlaceholderResolutionEx)
                {
                    if (resolver is ILibraryPlaceholderResolutionEx2)
                        result = ((ILibraryPlaceholderResolutionEx2)resolver).ResolvePlaceholder(appObjectGuid, placeholderName, defaultResolution, out redirectionTarget,out resolutionInfo);
                    else
                        result = ((ILibraryPlaceholderResolutionEx)resolver).ResolvePlaceholder(appObjectGuid, placeholderName, defaultResolution, out redirectionTarget);
                }
                else
                    result = null;

                // A non-empty result from any resolver other than the mapping resolver is passed
                // through the mapping resolver, with the result as both the name and the default.
                // The mapping's resolution info replaces the earlier one only when it is not null.
                if (resolverGuid != MappingResolution.TypeGuid && !string.IsNullOrEmpty(result))
                {
                    ILibraryPlaceholderResolutionEx mappingResolution = Common.GetResolver(MappingResolution.TypeGuid) as ILibraryPlaceholderResolutionEx;
                    Debug.Assert(mappingResolution != null);
                    if (mappingResolution is ILibraryPlaceholderResolutionEx2)
                    {
                        string resolutionInfo2;
                        result = ((ILibraryPlaceholderResolutionEx2)mappingResolution).ResolvePlaceholder(appObjectGuid, result, result, out redirectionTarget, out resolutionInfo2);
                        if (resolutionInfo2 != null) resolutionInfo = resolutionInfo2;

                    }
                    else
                        result = mappingResolution.ResolvePlaceholder(appObjectGuid, result, result, out redirectionTarget);
                }
                return result;
            }
            catch
            {
                return null;
            }
        }

        public Guid DefaultPlaceholderResolverTypeGuid { get { return PlaceholderResolution.TypeGuid; } }

        #endregion

        #region Private Data

        private bool _bLibrariesLoaded = false;
        private bool _bAttachedToEngine;
        private bool _bAttachedToObjectMgr;
        private bool _bAttachedToLangugeModelMgr;
        private bool _bAttachedToCompilerVersionMgr;
        /// <summary>
        /// Keys of _projectHandles, _fileReferences, _currentlyLoading, _dependencies and
        /// _autoUpdateTimestamps are canonical paths. Lookups must canonicalize first.
        /// </summary>
        Dictionary<string, int> _projectHandles = new LDictionary<string, int>();	
        Dictionary<string, IFileReference> _fileReferences = new LDictionary<string, IFileReference>();
        /// <summary>
        /// Not cleared by UnloadLibrary, only on a primary project switch. It must survive the
        /// unload and reload that ReloadLibraryIfNecessary performs, or the timestamp check could
        /// not detect an unchanged file.
        /// </summary>
        Dictionary<string, DateTime> _autoUpdateTimestamps = new LDictionary<string, DateTime>();
        HashSet<string> _currentlyLoading = new LHashSet<string>();
        Dictionary<string, ILibManItem[]> _dependencies = new LDictionary<string, ILibManItem[]>();
        private int _nTemporaryPrimaryProjectRefCount = 0;
        private string _stTemporaryPrimaryProjectPath = null;
        /// <summary>
        /// Marks library IDs returned by LoadTemporaryLibrary; everything after it is the path of
        /// the temporary copy.
        /// </summary>
        const string TemporaryLibraryIdPrefix = "<TEMPORARY>:";
        private WeakMulticastDelegate _ehBeforeLoadingAllLibraries;
        private WeakMulticastDelegate _ehAfterLoadingAllLibraries;

        private static readonly Guid GUID_NEWENCRYPTEDBINARYARCHIVEREADER = new Guid("{970A32A2-504F-4ace-ADF0-9B92985B7CF7}");
        private static readonly Guid GUID_ENCRYPTEDBINARYARCHIVEREADER = new Guid("{2FF55CF0-B016-4686-BC31-3E2CF74CFE71}");
        private static readonly Guid GUID_PLACEHOLDERRESOLUTION = new Guid("{b303f5ce-75ff-4668-a777-7da8debb449c}");

        Dictionary<Guid, string[]> _librariesPerApplication = new LDictionary<Guid, string[]>();

        LQueue<LibrarySetChangedEventArgs> _pendingLibrarySetChangeEvents = new LQueue<LibrarySetChangedEventArgs>();

        /// <summary>
        /// Set only while a compiled library's language model is being provided. Nested calls are
        /// queued on the stack below.
        /// </summary>
        bool _bInProvideLanguageModelForCompiledLibrary = false;
        LStack<Tuple<IProject, string>> _pendingProvideLanguageModelForCompiledLibrary = new LStack<Tuple<IProject, string>>();
        #endregion
    }
    #endregion
}
