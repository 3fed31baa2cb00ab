/*
 * Holds one open project in memory. It keeps a meta-object per GUID, a table mapping each parent
 * GUID to its ordered child GUIDs, a working folder of per-object files, and the zip archive the
 * project was read from. Loading reads a zip stream, optionally decrypted with a password or
 * dongle secret, or a project source tree. It creates meta-objects first and fills in their
 * objects later, either on the application's idle event or all at once in FinishLoad. Edits go
 * through clones from GetObjectToModify, which SetObject serializes to temporary files and copies
 * over the working files; during undo, redo or compound actions the writes are queued instead and
 * flushed by the undo-manager handlers. Saving builds a new zip from the working files, falls back
 * to the loaded archive, and copies unrecognised entries through unchanged.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Compression.Zip;

namespace PELTELOR.ElreVia.ObjectManager
{
    internal class Project
    {
        #region Properties

        internal TransactionContext TransactionContext { get; set; }

        #endregion

        #region Construction / Destruction

        /// <summary>
        /// Takes the profile name and profile that are active in the component manager when the
        /// project is created, and leaves all argument checks to the four-argument constructor.
        /// </summary>
        public Project(int nProjectHandle, string stWorkingFolder, bool bNewProject)
            : this(nProjectHandle, stWorkingFolder, bNewProject, new ProfileInformation(ComponentManager.Singleton.ActiveProfileName, ComponentManager.Singleton.ActiveProfile))
        {
        }

        #endregion

        #region Non-public methods

        /// <summary>
        /// Builds meta-objects from _projectSource instead of a zip, so it needs the constructor
        /// that takes an IProjectSource. Nodes are walked breadth first. With the LazyLoad flag
        /// each object is queued for OnIdle or FinishLoad; without it nothing is queued here and
        /// objects are read on demand through LoadObject. The relationship table and orphan removal
        /// then run exactly as in LoadWithoutEncryption.
        /// </summary>
        internal void LoadFromProjectSource()
        {
            Debug.Assert(_projectSource != null);
            var callback = SystemInstances.Engine.StartLengthyOperation();
            // Reset so that IsLoadFinished only counts the objects queued by this load.
            _objectsToBeLoaded = 0;
            try
            {
                NotifyNextTask(callback, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LoadingObjects"),
                                    _knownEntries.Count, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "UnitObjects"));
                //Load all meta-objects
                var toDo = new LQueue<Tuple<IProjectSourceNode, Guid>>();
                foreach (IProjectSourceNode pn in _projectSource.RootObjects)
                {
                    Guid svGuid = ProjectStructure.GetSVGuidForRootObject(pn.ObjectType);
                    toDo.Enqueue(Tuple.Create(pn, svGuid));
                }
                while (toDo.Count > 0)
                {
                    Tuple<IProjectSourceNode, Guid> tuple = toDo.Dequeue();
                    IProjectSourceNode psNode = tuple.Item1;
                    Guid svGuid = tuple.Item2;

                    var mo = new MetaObject(_nProjectHandle, psNode, svGuid);
                    // The indexer overwrites instead of throwing, so a second node with the same
                    // GUID replaces the first meta-object.
                    _metaObjects[mo.ObjectGuid] = mo;

                    // Only lazy sources add to _objectsToBeLoaded. For other sources the counter
                    // stays 0, and IsLoadFinished reports done at once.
                    if (_projectSource.Flags.HasFlag(ProjectSourceFlags.LazyLoad))
                    {
                        ++_objectsToBeLoaded;
                        _lazyLoadingObjects.Add(mo.ObjectGuid);
                    }
                    foreach (IProjectSourceNode child in psNode.ChildNodes)
                        toDo.Enqueue(Tuple.Create(child, svGuid));

                    NotifyTaskProgress(callback, mo.Name);
                    // Any change to _metaObjects must clear this cache, or GetAllObjects keeps
                    // returning the old GUID array.
                    _allObjectsCache = null;
                }

                NotifyNextTask(callback, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "BuildingRelationshipTable"),
                                    _metaObjects.Count, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "UnitObjects"));
                // Root objects have Guid.Empty as parent, so their GUIDs are collected in the list
                // stored under the Guid.Empty key. GetSubObjectGuids(Guid.Empty) therefore returns
                // the roots.
                foreach (MetaObject mo in _metaObjects.Values)
                {
                    LList<Guid> list;
                    _relationships.TryGetValue(mo.ParentObjectGuid, out list);
                    if (list == null)
                    {
                        list = new LList<Guid>();
                        _relationships[mo.ParentObjectGuid] = list;
                    }
                    list.Add(mo.ObjectGuid);
                }

                // Orphans are gathered first and removed afterwards, because RemoveObject changes
                // _metaObjects and cannot run while that dictionary is being enumerated.
                LList<Guid> toRemove = new LList<Guid>();
                foreach (MetaObject mo in _metaObjects.Values)
                {
                    if (mo.ParentObjectGuid != Guid.Empty && !_metaObjects.ContainsKey(mo.ParentObjectGuid))
                        toRemove.Add(mo.ObjectGuid);
                }
                foreach (Guid guid in toRemove)
                {
                    // Called with no relationship check and no simulation. The object is disposed,
                    // dropped from the tables and marked with a .deleted file in the working
                    // folder. Its source node is then marked as taken.
                    RemoveObject(guid, false, false);
                    _projectSource[guid].MarkAsTaken();
                }
            }
            finally
            {
                // StartLengthyOperation may hand back null. Every progress helper in this class
                // accepts a null callback.
                if (callback != null)
                    callback.Finish();
            }
        }

        /// <summary>
        /// Handler for the source's ObjectTakeOverRequired event. It acts only when the meta-object
        /// has no object yet. It pulls the object from the node and attaches it, persists it when
        /// the source is writeable, records the GUID as loaded and marks the node as taken.
        /// GetByGuid throws InvalidObjectGuidException if the node's GUID is not in the project.
        /// </summary>
        private void ProjectSourceObjectTakeOverRequired(object sender, ObjectTakeOverRequiredEventArgs e)
        {
            IProjectSourceNode node = e.Node;
            MetaObject mo = GetByGuid(node.ObjectGuid);
            if (mo.CurrentObjectReference == null)
            {
                IObject obj = node.GetObject();
                mo.SetObject(obj, false, -1L);
                if (_projectSource != null && _projectSource.Flags.HasFlag(ProjectSourceFlags.Writeable))
                {
                    bool dummy;
                    // The meta-object's own TimeStamp is passed on. SaveMetaObject replaces only
                    // -1 with the current time, so the stored timestamp is kept.
                    SaveMetaObject(mo, true, mo.TimeStamp, out dummy);
                }

                _loadedObjectGuids.Add(mo.ObjectGuid);
                node.MarkAsTaken();
            }
        }

        #endregion

        #region Construction / Destruction

        /// <summary>
        /// Sets up the state that every project shares. It creates the undo manager and hooks the
        /// application's idle event, which Close unhooks again. A new project gets a fresh shared
        /// data storage at once. A loaded project gets it from its zip in LoadWithoutEncryption, or
        /// on the first new-format save in SaveToStream.
        /// </summary>
        public Project(int nProjectHandle, string stWorkingFolder, bool bNewProject, ProfileInformation profileInformation)
		{
			if (stWorkingFolder == null)
				throw new ArgumentNullException("stWorkingFolder");

			if (profileInformation == null)
				throw new ArgumentNullException("profileInformation");

            _nProjectHandle = nProjectHandle;
			_stWorkingFolder = stWorkingFolder;
			_undoMgr = new UndoManager(this);
            // The static Application.Idle event keeps a reference to this project until Close
            // removes the handler.
            Application.Idle += OnIdle;
            _profileInformation = profileInformation;
            if (bNewProject)
                _sharedDataStorage = Common.CreateSharedDataStorage();
		}

        /// <summary>
        /// Builds a project that takes its objects from a project source. A source flagged both
        /// Temporary and Writeable is refused. The take-over handler is attached here so the source
        /// can push objects into this project.
        /// </summary>
        public Project(int nProjectHandle, string stWorkingFolder, bool bNewProject, ProfileInformation profileInformation,
                        IProjectSource projectSource)
			: this(nProjectHandle, stWorkingFolder, bNewProject, profileInformation)
        {
            if (projectSource == null)
                throw new ArgumentNullException("projectSource");
            if (projectSource.Flags.HasFlag(ProjectSourceFlags.Temporary) && projectSource.Flags.HasFlag(ProjectSourceFlags.Writeable))
                throw new ArgumentException("Cannot combine ProjectSourceFlags Temporary and Persistent", "projectSource");

            _projectSource = projectSource;
            projectSource.ObjectTakeOverRequired += new EventHandler<ObjectTakeOverRequiredEventArgs>(ProjectSourceObjectTakeOverRequired);
        }

		#endregion

		#region IProject Members

		public int Handle { get { return _nProjectHandle; } }

		public string WorkingFolder { get { return _stWorkingFolder; } }

		public IUndoManager UndoManager { get { return _undoMgr; } }

		/// <summary>
		/// _lastChange is updated by SaveMetaObject on every commit and by RemoveObject.
		/// </summary>
		public DateTime GetLastChange()
		{
			return _lastChange.Time;
		}

        /// <summary>
        /// Counter kept by _lastChange next to its time. It moves on the same commits and removals.
        /// </summary>
        internal int GetModCount()
        {
            return _lastChange.ModCount;
        }

        public int ObjectCount
        {
            get { return _metaObjects.Count; }
        }

        /// <summary>
        /// Reads the first 16 bytes to choose a format, then rewinds, so the stream must support
        /// seeking. Each of the three paths ends in LoadWithoutEncryption, which fills
        /// _auxiliaryFiles. Only after that can the profile entries be looked up. "PROFILE7" is
        /// preferred and replaces _profileInformation. The older "PROFILE" entry is read into the
        /// existing instance instead.
        /// </summary>
        public void Load(Stream stream, string stStreamName)
		{
            long pos = stream.Position;

            const int MAGIC_SIZE = 16;
            byte[] buffer = new byte[MAGIC_SIZE];
            // A single Read may return fewer bytes. On a stream shorter than 16 bytes the rest of
            // the buffer stays zero, neither marker matches, and the data is read as an
            // unencrypted zip.
            stream.Read(buffer, 0, buffer.Length);

            //reset stream
            stream.Position = pos;

            if (ArrayHelper.Equals(buffer, ENCRYPTION_MAGIC))
            {
                LoadWithPasswordEncryption(stream, stStreamName);
            }
            else if (ArrayHelper.Equals(buffer, DONGLE_MAGIC))
            {
                LoadWithDongleEncryption(stream, stStreamName);
            }
            else
            {
                LoadWithoutEncryption(stream, stStreamName);
            }

           if (ExistsAuxiliaryFileEntry("PROFILE7"))
			{
                using (var stMem = new ChunkedMemoryStream())
				{
                    GetAuxiliaryFileEntry("PROFILE7", stMem);
                    stMem.Position = 0L;

                    IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(Common.GUID_BINARYARCHIVEREADER);
                    Debug.Assert(reader != null);
                    reader.Initialize(stMem);
                    // The 'as' cast gives null when the archive holds some other type, which
                    // leaves the project without profile information.
                    _profileInformation = reader.Load() as ProfileInformation;
				}
			}
			else if (ExistsAuxiliaryFileEntry("PROFILE"))
			{
                using (var stMem = new ChunkedMemoryStream())
				{
                    GetAuxiliaryFileEntry("PROFILE", stMem);
                    stMem.Position = 0L;

                    IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(Common.GUID_BINARYARCHIVEREADER);
                    Debug.Assert(reader != null);
                    reader.Initialize(stMem);
                    // Fill writes into the object already held in _profileInformation, the one set
                    // by the constructor, instead of creating a new one.
                    reader.Fill(_profileInformation);
				}
			}
		}

        /// <summary>
        /// File layout: plain 16-byte marker, 16-byte IV, 16-byte salt, then the ciphertext. The
        /// ciphertext starts with the same marker, followed by the zip. A null password from the
        /// prompt means the user cancelled. The whole plaintext is buffered in memory before the
        /// zip is parsed.
        /// </summary>
        private void LoadWithPasswordEncryption(Stream stream, string stStreamName)
        {
            _stEncryptionPassword = s_objectMgr.RaisePromptEncryptionPassword(stream, stStreamName, WorkingFolder);
            if (_stEncryptionPassword == null)
                throw new CancelledByUserException();

            // Reads past the outer marker. Load has already compared it.
            byte[] buffer = new byte[ENCRYPTION_MAGIC.Length];
            stream.Read(buffer, 0, buffer.Length);
            byte[] iv = new byte[16];
            byte[] salt = new byte[16];
            stream.Read(iv, 0, iv.Length);
            stream.Read(salt, 0, salt.Length);

            // The key comes from the password and the stored salt. The IV is taken as stored, so
            // the file decrypts only with the same password.
            SymmetricAlgorithm rijndael = CreateRijndael(_stEncryptionPassword, salt);
            rijndael.IV = iv;

            using (ChunkedMemoryStream memStream = new ChunkedMemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(stream, rijndael.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    cryptoStream.Read(buffer, 0, buffer.Length);
                    // The marker repeated inside the ciphertext is how a wrong password is
                    // detected, before any zip parsing starts.
                    if (!ArrayHelper.Equals(buffer, ENCRYPTION_MAGIC))
                        throw new WrongEncryptionPasswordException(stStreamName);

                    int nBytesRead;
                    // s_buffer is static and is reused by every copy loop in the class, including
                    // CopyStream.
                    while ((nBytesRead = cryptoStream.Read(s_buffer, 0, s_buffer.Length)) != 0)
                        memStream.Write(s_buffer, 0, nBytesRead);

                    memStream.Position = 0L;
                    LoadWithoutEncryption(memStream, stStreamName);
                }
            }
        }

        /// <summary>
        /// Same layout as the password format, but a dongle block sits between the salt and the
        /// ciphertext, and the key comes from DongleEncryption.SecretData. A missing secret, or a
        /// wrong inner marker after decryption, both raise DongleRequiredException carrying the
        /// dongle data read from the file.
        /// </summary>
        private void LoadWithDongleEncryption(Stream stream, string stStreamName)
        {
            _dongleEncryption = new DongleEncryption();
            byte[] buffer = new byte[DONGLE_MAGIC.Length];
            stream.Read(buffer, 0, buffer.Length);
            byte[] iv = new byte[16];
            byte[] salt = new byte[16];
            stream.Read(iv, 0, iv.Length);
            stream.Read(salt, 0, salt.Length);
            // This must run after the salt is read and before decryption, because the dongle block
            // sits exactly there in the stream.
            _dongleEncryption.Read(stream);
            if (_dongleEncryption.SecretData == null)
                throw new DongleRequiredException(stStreamName, _dongleEncryption);

            SymmetricAlgorithm rijndael = CreateRijndael(_dongleEncryption.SecretData, salt);
            rijndael.IV = iv;

            using (ChunkedMemoryStream memStream = new ChunkedMemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(stream, rijndael.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    cryptoStream.Read(buffer, 0, buffer.Length);
                    if (!ArrayHelper.Equals(buffer, DONGLE_MAGIC))
                        throw new DongleRequiredException(stStreamName, _dongleEncryption);

                    int nBytesRead;
                    while ((nBytesRead = cryptoStream.Read(s_buffer, 0, s_buffer.Length)) != 0)
                        memStream.Write(s_buffer, 0, nBytesRead);

                    memStream.Position = 0L;
                    LoadWithoutEncryption(memStream, stStreamName);
                }
            }
        }

        /// <summary>
        /// Parses the zip in four steps: copy it into memory, sort its entries, create meta-objects
        /// from the .meta entries, then build the relationship table. It may run only once per
        /// project; a second call throws InvalidOperationException. Objects are not read here. Each
        /// one is queued in _lazyLoadingObjects.
        /// </summary>
        private void LoadWithoutEncryption(Stream stream, string stStreamName)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            else if (stStreamName == null)
            {
                throw new ArgumentNullException("stStreamName");
            }

            var callback = SystemInstances.Engine.StartLengthyOperation();
            _objectsToBeLoaded = 0;
            try
            {
                // Step 1: Copy stream
                NotifyNextTask(callback, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"CopyingProjectFile"), -1, null);
                // The in-memory copy stays alive through _zipFile. Lazy loading,
                // CreateEntryInputStream and the copying of unknown entries during Save read from
                // it long after the caller's stream is gone.
                var stMem = new ChunkedMemoryStream();
                CopyStream(stream, stMem);
                stMem.Position = 0L;

                // Step 2: Read zip file
                NotifyNextTask(callback, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"ReadingProjectFileContents"), -1, null);
                if (_zipFile != null)
                    throw new InvalidOperationException("This project has already been loaded.");

                _zipFile = new ZipFile(stMem);
                foreach (ZipEntry entry in _zipFile)
                {
                    string stExtension = Path.GetExtension(entry.Name);
                    // Path.GetExtension returns an empty string, not null, for a name without an
                    // extension. Such entries end up in the else branch and are stored as unknown.
                    if (stExtension == null)
                    {
                        _unknownEntries[entry.Name] = entry;
                    }
                    else
                    {
                        if (stExtension.StartsWith("."))
                            stExtension = stExtension.Substring(1);

                        // Matching ignores case, and keys are lower-cased to match the lookup in
                        // CreateEntryInputStream. For example an entry "Abc.Meta" is stored under
                        // "abc.meta". Any other extension is kept to be copied back unchanged on
                        // Save.
                        if (String.Compare(stExtension, EXT_OBJECT, StringComparison.OrdinalIgnoreCase) == 0 ||
                            String.Compare(stExtension, EXT_META, StringComparison.OrdinalIgnoreCase) == 0 ||
                            String.Compare(stExtension, EXT_AUXILIARY, StringComparison.OrdinalIgnoreCase) == 0)
                            _knownEntries[entry.Name.ToLowerInvariant()] = entry;
                        else
                            _unknownEntries[entry.Name.ToLowerInvariant()] = entry;
                    }
                }
                // The schema table must come with its string table. Both are copied to memory and
                // loaded into a new shared data storage. This happens before any .meta entry is
                // read, because those readers need the storage.
                if (_knownEntries.ContainsKey(SHARED_DATA_STORAGE_SCHEMA_TABLE + "." + EXT_AUXILIARY))
                {
                    if (!_knownEntries.ContainsKey(SHARED_DATA_STORAGE_STRING_TABLE + "." + EXT_AUXILIARY))
                        throw new ProjectLoadException("Incomplete Shared Data Stroage");

                    using (Stream stringTable = _zipFile.GetInputStream(
                        _knownEntries[SHARED_DATA_STORAGE_STRING_TABLE + "." + EXT_AUXILIARY]))
                    using (ChunkedMemoryStream stringMem = new ChunkedMemoryStream())
                    using (Stream schemaTable = _zipFile.GetInputStream(
                        _knownEntries[SHARED_DATA_STORAGE_SCHEMA_TABLE + "." + EXT_AUXILIARY]))
                    using (ChunkedMemoryStream schemaMem = new ChunkedMemoryStream())
                    {
                        CopyStream(stringTable, stringMem);
                        stringMem.Position = 0L;
                        CopyStream(schemaTable, schemaMem);
                        schemaMem.Position = 0L;

                        _sharedDataStorage =  Common.CreateSharedDataStorage();
                        _sharedDataStorage.Load(stringMem, schemaMem);
                    }
                }
                NotifyNextTask(callback, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"LoadingObjects"), _knownEntries.Count, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"UnitObjects"));

                // Step 3: Enumerate meta-object files and create MetaObject objects.
                foreach (ZipEntry entry in _knownEntries.Values)
                {
                    string stExtension = Path.GetExtension(entry.Name);
                    string stProgressText = Path.GetFileNameWithoutExtension(entry.Name);
                    if (stExtension != null && stExtension.StartsWith("."))
                        stExtension = stExtension.Substring(1);

                    if (stExtension != null)
                    {
                        if (String.Compare(stExtension, EXT_META, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Meta-Object files
                            string stEntry = Path.ChangeExtension(entry.Name, "." + EXT_OBJECT);
                            if (_knownEntries.ContainsKey(stEntry))
                            {
                                Stream objectStream = _zipFile.GetInputStream(entry);
                                try
                                {
                                    Debug.Assert(objectStream != null);

                                    IArchiveReader reader = Common.CreateArchiveReader(objectStream,
                                                                _sharedDataStorage != null, false);
                                    Debug.Assert(reader != null);

                                    var mo = new MetaObject(_nProjectHandle);
                                    // Readers that support IArchiveReader2 resolve shared-table
                                    // references through _sharedDataStorage. Other readers fill
                                    // the meta-object without it.
                                    if (_sharedDataStorage != null && reader is IArchiveReader2)
                                        ((IArchiveReader2)reader).Fill(mo, _sharedDataStorage);
                                    else
                                        reader.Fill(mo);

                                    _metaObjects[mo.ObjectGuid] = mo;
                                    _allObjectsCache = null;
                                    // Queued for lazy loading. The object data is read later by
                                    // LoadObject, from the working file or from this zip entry.
                                    _lazyLoadingObjects.Add(mo.ObjectGuid);
                                    ++_objectsToBeLoaded;
                                    stProgressText = mo.Name;
                                }
                                finally
                                {
                                    if (objectStream != null)
                                        objectStream.Dispose();
                                }
                            }
                            else
                            {
                                // .meta files without corresponding .object files will be discarded.
                                continue;
                            }
                        }
                        else if (String.Compare(stExtension, EXT_AUXILIARY, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            string stAuxName = Path.GetFileNameWithoutExtension(entry.Name);
                            // _auxiliaryFiles is a StringDictionary used as a set. It stores keys
                            // in lower case, so the names returned by GetAuxiliaryFileEntries are
                            // lower case too. The content stays in the zip until it is read.
                            _auxiliaryFiles[stAuxName] = String.Empty;
                        }
                    }

                    // The progress tick uses the object's name when a meta-object was created, and
                    // the file name otherwise. Orphan .meta entries skip it through the continue
                    // above.
                    NotifyTaskProgress(callback, stProgressText);
                }

                // Step 4: Build a relationsship list.
                NotifyNextTask(callback, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"BuildingRelationshipTable"), _metaObjects.Count, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"UnitObjects"));
                foreach (MetaObject mo in _metaObjects.Values)
                {
                    LList<Guid> list;
                    _relationships.TryGetValue(mo.ParentObjectGuid, out list);
                    if (list == null)
                    {
                        list = new LList<Guid>();
                        _relationships[mo.ParentObjectGuid] = list;
                    }
                    list.Add(mo.ObjectGuid);
                }

                // Removes objects whose parent GUID is not in the project, in a single pass. The
                // list is filled first, because RemoveObject changes _metaObjects.
                LList<Guid> guidsRemove = new LList<Guid>();
                foreach (MetaObject mo in _metaObjects.Values)
                {
                    if (mo.ParentObjectGuid != Guid.Empty)
                    {
                        if (!_metaObjects.ContainsKey(mo.ParentObjectGuid))
                        {
                            //remove children which have a parent that is not there, avoid crash
                            guidsRemove.Add(mo.ObjectGuid);
                        }
                    }
                }
                foreach (Guid guidRemove in guidsRemove)
                {
                    RemoveObject(guidRemove, false, false);
                }
            }
            finally
            {
                if (callback != null)
                    callback.Finish();
            }
        }

        /// <summary>
        /// Hands the whole import to the converter for this project's handle. Any exception from
        /// the converter is wrapped in ProjectConversionFailedException. A result other than
        /// Succeeded is wrapped as well, with the flag true only for Canceled: for example Failed
        /// gives ProjectConversionFailedException(false).
        /// </summary>
        public void Import(IProjectConverter converter, Stream stream, string stStreamName)
        {
            if (converter == null)
                throw new ArgumentNullException("converter");
            if (stream == null)
                throw new ArgumentNullException("stream");
            if (stStreamName == null)
                throw new ArgumentNullException("stStreamName");

            ProjectConversionResult result = ProjectConversionResult.Failed;
            try
            {
                result = converter.Import(Handle, stream, stStreamName);
            }
            catch (Exception e)
            {
                throw new ProjectConversionFailedException(e);
            }

            if (result != ProjectConversionResult.Succeeded)
                throw new ProjectConversionFailedException(result == ProjectConversionResult.Canceled);
        }

        /// <summary>
        /// Loads every queued object synchronously, behind a progress bar that cannot be aborted.
        /// Each LazyLoadNextObject call takes the head of the queue. The call that empties the
        /// queue raises ProjectLoadFinished. Save calls this before rewriting files in a different
        /// format.
        /// </summary>
        public void FinishLoad()
        {
            if (_lazyLoadingObjects.Count > 0)
            {
                var callback = SystemInstances.Engine.StartLengthyOperation();
                callback.Abortable = false;
                try
                {
                    NotifyNextTask(callback, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"FinishLoadingObjects"), _lazyLoadingObjects.Count, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"UnitObjects"));
                    while (_lazyLoadingObjects.Count > 0)
                    {
                        string stName = LazyLoadNextObject();
                        NotifyTaskProgress(callback, stName);
                    }
                }
                finally
                {
                    if (callback != null)
                        callback.Finish();
                }
            }
        }

        /// <summary>
        /// Subtracts the number of loaded GUIDs from the count queued at load time and clamps the
        /// result at 0. Example: 10 queued and 4 loaded gives 6 and false. The clamp matters
        /// because objects taken over from a source are also recorded as loaded.
        /// </summary>
        public bool IsLoadFinished(out int nObjectsRemaining)
        {
            nObjectsRemaining = Math.Max(0, _objectsToBeLoaded - _loadedObjectGuids.Count);
            return nObjectsRemaining == 0;
        }

        public bool IsObjectLoaded(Guid objectGuid)
        {
            // Uses the dictionary indexer directly rather than GetByGuid, so an unknown GUID does
            // not raise InvalidObjectGuidException here.
            return _metaObjects[objectGuid].IsObjectLoaded;
        }

        /// <summary>
        /// The encryption mode follows whichever of the password or the dongle is set.
        /// EnableEncryption and EnableDongleEncryption each clear the other, so at most one of them
        /// applies.
        /// </summary>
        public void Save(Stream stream, string stStreamName)
        {
            if (_stEncryptionPassword != null)
                SaveWithPasswordEncryption(stream, stStreamName, null, null, null);
            else if (_dongleEncryption != null)
                SaveWithDongleEncryption(stream, stStreamName, null, null, null);
            else
                SaveWithoutEncryption(stream, stStreamName, null, null, null);
        }

        /// <summary>
        /// Passing a profile makes the save convert every object to that profile, and warnings go
        /// to the reporter.
        /// </summary>
        public void Save(Stream stream, string stStreamName, Profile profile, string stProfileName, SaveArchiveReporter reporter)
        {
            if (_stEncryptionPassword != null)
                SaveWithPasswordEncryption(stream, stStreamName, profile, stProfileName, reporter);
            else if (_dongleEncryption != null)
                SaveWithDongleEncryption(stream, stStreamName, profile, stProfileName, reporter);
            else
                SaveWithoutEncryption(stream, stStreamName, profile, stProfileName, reporter);
        }

        /// <summary>
        /// First writes the plain zip to memory. Then it writes the marker, IV and salt in clear,
        /// followed by the encrypted marker and zip, the exact reverse of
        /// LoadWithPasswordEncryption. The IV and salt are fresh random bytes on each save, so
        /// saving the same project twice gives different bytes.
        /// </summary>
        private void SaveWithPasswordEncryption(Stream stream, string stStreamName, Profile profile, string stProfileName, SaveArchiveReporter reporter)
        {
            using (ChunkedMemoryStream memStream = new ChunkedMemoryStream())
            {
                SaveWithoutEncryption(memStream, stStreamName, profile, stProfileName, reporter);
                memStream.Position = 0L;

                byte[] iv = GenerateRandomBytes(16);
                byte[] salt = GenerateRandomBytes(16);
                SymmetricAlgorithm rijndael = CreateRijndael(_stEncryptionPassword, salt);
                rijndael.IV = iv;
                stream.Write(ENCRYPTION_MAGIC, 0, ENCRYPTION_MAGIC.Length);
                stream.Write(iv, 0, iv.Length);
                stream.Write(salt, 0, salt.Length);
                using (CryptoStream cryptoStream = new CryptoStream(stream, rijndael.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cryptoStream.Write(ENCRYPTION_MAGIC, 0, ENCRYPTION_MAGIC.Length);
                    int nBytesRead;
                    while ((nBytesRead = memStream.Read(s_buffer, 0, s_buffer.Length)) != 0)
                        cryptoStream.Write(s_buffer, 0, nBytesRead);
                    // Disposing the CryptoStream at the end of the using block writes the final
                    // PKCS7-padded block.
                    cryptoStream.Flush();
                }
            }
        }

        /// <summary>
        /// Same format as the password variant, but it writes the dongle block after the salt and
        /// derives the key from the dongle's secret data. The order must match
        /// LoadWithDongleEncryption.
        /// </summary>
        private void SaveWithDongleEncryption(Stream stream, string stStreamName, Profile profile, string stProfileName, SaveArchiveReporter reporter)
        {
            using (ChunkedMemoryStream memStream = new ChunkedMemoryStream())
            {
                SaveWithoutEncryption(memStream, stStreamName, profile, stProfileName, reporter);
                memStream.Position = 0L;

                byte[] iv = GenerateRandomBytes(16);
                byte[] salt = GenerateRandomBytes(16);
                SymmetricAlgorithm rijndael = CreateRijndael(_dongleEncryption.SecretData, salt);
                rijndael.IV = iv;
                stream.Write(DONGLE_MAGIC, 0, DONGLE_MAGIC.Length);
                stream.Write(iv, 0, iv.Length);
                stream.Write(salt, 0, salt.Length);
                _dongleEncryption.Write(stream);
                using (CryptoStream cryptoStream = new CryptoStream(stream, rijndael.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cryptoStream.Write(DONGLE_MAGIC, 0, DONGLE_MAGIC.Length);
                    int nBytesRead;
                    while ((nBytesRead = memStream.Read(s_buffer, 0, s_buffer.Length)) != 0)
                        cryptoStream.Write(s_buffer, 0, nBytesRead);
                    cryptoStream.Flush();
                }
            }
        }

        /// <summary>
        /// Draws bytes from the static cryptographic random generator, for the IV and salt of each
        /// encrypted save.
        /// </summary>
        private static byte[] GenerateRandomBytes(int nCount)
        {
            byte[] baRandomBytes = new byte[nCount];
            RNG.GetBytes(baRandomBytes);
            return baRandomBytes;
        }

        /// <summary>
        /// Derives a 32-byte (256-bit) key with PasswordDeriveBytes using SHA256, 1000 iterations
        /// and the given salt, and uses PKCS7 padding. Rijndael.Create uses a 128-bit block size,
        /// which matches the 16-byte IVs stored in the file. Both overloads must derive keys the
        /// same way, or saved files will not open again.
        /// </summary>
        private static SymmetricAlgorithm CreateRijndael(string stPassword, byte[] salt)
        {
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(stPassword, salt, "SHA256", 1000);

            SymmetricAlgorithm rijndael = Rijndael.Create();
            rijndael.KeySize = 256;
            rijndael.Key = pdb.GetBytes(32);
            rijndael.Padding = PaddingMode.PKCS7;

            return rijndael;
        }

        /// <summary>
        /// Byte-array variant used for the dongle secret. The derivation settings are identical to
        /// the password variant.
        /// </summary>
        private static SymmetricAlgorithm CreateRijndael(byte[] secretData, byte[] salt)
        {
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(secretData, salt, "SHA256", 1000);

            SymmetricAlgorithm rijndael = Rijndael.Create();
            rijndael.KeySize = 256;
            rijndael.Key = pdb.GetBytes(32);
            rijndael.Padding = PaddingMode.PKCS7;

            return rijndael;
        }

        /// <summary>
        /// Writes the project as a zip. It drops objects that have .deleted markers and, when a
        /// target profile is given or no shared data storage exists yet, trial-saves every object
        /// so it can skip those that fail. It then copies each object's .meta and .object data,
        /// writes the shared tables and PROFILE7 as auxiliary files, copies the auxiliary entries
        /// and finally the unknown entries. Working files come before zip entries.
        /// </summary>
        private void SaveWithoutEncryption(Stream stream, string stStreamName, Profile profile, string stProfileName, SaveArchiveReporter reporter)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            if (stStreamName == null)
                throw new ArgumentNullException("stStreamName");

            // Simulate deleted objects as spaces in shared data storage
            ISharedDataStorage2 sds2 = _sharedDataStorage as ISharedDataStorage2;
            // Only prints storage statistics to the debug output. It has no effect on what is
            // saved.
            if (sds2 != null)
            {
                int nTotalStringTableEntries;
                int nTotalStringTableCharacters;
                int nUnusedStringTableEntries;
                int nUnusedStringTableCharacters;
                int nTotalSchemaTableEntries;
                int nUnusedSchemaTableEntries;
                bool bCompacted;
                sds2.GetStatistics(out nTotalStringTableEntries, out nTotalStringTableCharacters,
                   out nUnusedStringTableEntries, out nUnusedStringTableCharacters,
                   out nTotalSchemaTableEntries, out nUnusedSchemaTableEntries, out bCompacted);
                System.Diagnostics.Debug.WriteLine("SHARED DATA STORAGE STATISTICS:");
                System.Diagnostics.Debug.WriteLine("Total string table entries:     {0}", nTotalStringTableEntries);
                System.Diagnostics.Debug.WriteLine("Total string table characters:  {0}", nTotalStringTableCharacters);
                System.Diagnostics.Debug.WriteLine("Unused string table entries:    {0}", nUnusedStringTableEntries);
                System.Diagnostics.Debug.WriteLine("Unused string table characters: {0}", nUnusedStringTableCharacters);
                System.Diagnostics.Debug.WriteLine("Total schema table entries:     {0}", nTotalSchemaTableEntries);
                System.Diagnostics.Debug.WriteLine("Unused schema table entries:    {0}", nUnusedSchemaTableEntries);
                System.Diagnostics.Debug.WriteLine("Compacted:                      {0}", bCompacted);
            }

            ZipOutputStream zos = null;
            var callback = SystemInstances.Engine.StartLengthyOperation();
            try
            {
                // Compression level
                zos = new ZipOutputStream(stream);
                // Maps the compression setting to zip levels: Fast is 5, Maximum is 9, and None or
                // any other value is 0 (stored without compression).
                switch (_compressionLevel)
                {
                    case ProjectCompressionLevel.Fast:
                        zos.SetLevel(5);
                        break;
                    case ProjectCompressionLevel.Maximum:
                        zos.SetLevel(9);
                        break;
                    case ProjectCompressionLevel.None:
                    default:
                        zos.SetLevel(0);
                        break;
                }
                zos.SetComment("Automatically generated by ElreVia.");

                // Each .deleted file name is an object GUID. Guid's constructor throws
                // FormatException for a file name that is not one.
                if (Directory.Exists(_stWorkingFolder))
                {
                    // Get deleted files.
                    string[] astDeletedWorkingFiles = Directory.GetFiles(_stWorkingFolder, "*." + EXT_DELETED);
                    Debug.Assert(astDeletedWorkingFiles != null);

                    NotifyNextTask(callback, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"RemovingDeletedObjects"), astDeletedWorkingFiles.Length, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"UnitObjects"));
                    foreach (string stDeletedWorkingFile in astDeletedWorkingFiles)
                    {
                        string stDeletedObjectGuid = Path.GetFileNameWithoutExtension(stDeletedWorkingFile);

                        // Remove all deleted objects from the list of meta-objects.
                        Guid objectGuid = new Guid(stDeletedObjectGuid);
                        MetaObject mo;
                        _metaObjects.TryGetValue(objectGuid, out mo);
                        if (mo != null)
                        {
                            _metaObjects.Remove(objectGuid);
                            _allObjectsCache = null;
                            NotifyTaskProgress(callback, mo.Name);
                        }
                        else
                        {
                            NotifyTaskProgress(callback, String.Empty);
                        }
                    }
                }

                // bNewBinary is true when the project has no shared data storage yet. The first
                // SaveToStream call below creates one, so a project without one is converted to
                // the new format on save.
                bool bNewBinary = _sharedDataStorage == null;
                if (bNewBinary)
                {
                    // Before a first new-format save, the profile information is reset to the
                    // profile that is active now.
                    _profileInformation = new ProfileInformation(ComponentManager.Singleton.ActiveProfileName,
                                              ComponentManager.Singleton.ActiveProfile);
                }

                // The trial pass writes each non-transient object to Stream.Null. An object that
                // is not IArchivable2, or that throws, is reported and added to
                // _objectsToSkipDuringSave together with its whole subtree. The main loop then
                // leaves all of these out of the zip.
                if (profile != null || bNewBinary)
                {
                    _objectsToSkipDuringSave.Clear();
                    foreach (MetaObject mo in _metaObjects.Values)
                    {
                        if (!IsTransient(mo))
                        {
                            try
                            {
                                Debug.Assert(mo != null);
                                var archivable = mo.Object as IArchivable2;
                                if (archivable == null)
                                {
                                    if (reporter != null)
                                    {
                                        reporter.SetCurrentObject(_nProjectHandle, mo.ObjectGuid);
                                        reporter.Warn(String.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ObjectCannotBeSavedInDifferentProfile"), mo.Name, stProfileName));
                                    }
                                    SkipObjectAndChildren(mo, _objectsToSkipDuringSave);
                                    continue;
                                }

                                SaveToStream(Stream.Null, archivable, mo.ObjectGuid, true, profile, reporter, false);
                            }
                            catch
                            {
                                if (reporter != null)
                                {
                                    reporter.SetCurrentObject(_nProjectHandle, mo.ObjectGuid);
                                    reporter.Warn(String.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ObjectCannotBeSavedInDifferentProfile"), mo.Name, stProfileName));
                                }
                                SkipObjectAndChildren(mo, _objectsToSkipDuringSave);
                            }
                        }
                    }
                }

                NotifyNextTask(callback, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"SavingObjects"), _metaObjects.Count, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"UnitObjects"));
                // The main loop. A cancellation on the reporter ends it early, but the auxiliary
                // and unknown entries are still written and the zip is still finished.
                foreach (MetaObject mo in _metaObjects.Values)
                {
                    if (reporter != null)
                    {
                        reporter.SetCurrentObject(mo.ProjectHandle, mo.ObjectGuid);
                        if (reporter.CancellationRequested)
                            break;
                    }

                    if (IsTransient(mo))
                    {
                        // Don't save objects marked as transient.
                        NotifyTaskProgress(callback, mo.Name);
                        continue;
                    }

                    if (_objectsToSkipDuringSave.ContainsKey(mo.ObjectGuid))
                    {
                        NotifyTaskProgress(callback, mo.Name);
                        continue;
                    }

                    // When converting, every object is loaded first. Its working .meta and .object
                    // files are then rewritten in the target format, so the copy below picks up
                    // the converted data and the working folder keeps it too.
                    if (profile != null || bNewBinary)
                    {
                        // Save to temporary files first to detect any format issues, but do not compress them in the zip file.
                        FinishLoad();

                        string workingFileMetaObject = GetWorkingFilePath(mo.ObjectGuid.ToString(), EXT_META);
                        string workingFileObject = GetWorkingFilePath(mo.ObjectGuid.ToString(), EXT_OBJECT);

                        using (Stream fileMetaObject = File.Create(workingFileMetaObject))
                        using (Stream fileObject = File.Create(workingFileObject))
                        {
                            SaveToStream(fileMetaObject, mo, mo.ObjectGuid, true, profile, reporter, false);
                            SaveToStream(fileObject, mo.Object, mo.ObjectGuid, true, profile, reporter, false);
                        }
                    }

                    // CreateEntryInputStream prefers the working file and falls back to the loaded
                    // zip's entry, so objects that were never edited are copied unchanged.
                    using (Stream inputMetaObject = CreateEntryInputStream(mo.ObjectGuid.ToString(), EXT_META))
                    {
                        Debug.Assert(inputMetaObject != null);

                        string stZipEntryPath = GetZipEntryPath(mo.ObjectGuid.ToString(), EXT_META);
                        ZipEntry zipEntry = new ZipEntry(stZipEntryPath);
                        zos.PutNextEntry(zipEntry);

                        CopyStream(inputMetaObject, zos);
                    }
                    
                    using (Stream inputObject = CreateEntryInputStream(mo.ObjectGuid.ToString(), EXT_OBJECT))
                    {
                        Debug.Assert(inputObject != null);

                        string stZipEntryPath = GetZipEntryPath(mo.ObjectGuid.ToString(), EXT_OBJECT);
                        ZipEntry zipEntry = new ZipEntry(stZipEntryPath);
                        zos.PutNextEntry(zipEntry);

                        CopyStream(inputObject, zos);
                    }

                    NotifyTaskProgress(callback, mo.Name);
                }

                // Write shared data storage
                if (_sharedDataStorage != null)
                {
                    string stSchemaTableFile = GetWorkingFilePath(SHARED_DATA_STORAGE_SCHEMA_TABLE, EXT_AUXILIARY);
                    string stStringTableFile = GetWorkingFilePath(SHARED_DATA_STORAGE_STRING_TABLE, EXT_AUXILIARY);
                    using (Stream stringStream = File.Create(stStringTableFile))
                    using (Stream schemaStream = File.Create(stSchemaTableFile))
                        _sharedDataStorage.Save(stringStream, schemaStream);
                    _auxiliaryFiles[SHARED_DATA_STORAGE_STRING_TABLE] = String.Empty;
                    _auxiliaryFiles[SHARED_DATA_STORAGE_SCHEMA_TABLE] = String.Empty;
                }

                // A profile given for this save becomes the project's profile. PROFILE7 is
                // rewritten on every save, whatever the profile.
                if (profile != null)
                    _profileInformation = new ProfileInformation(stProfileName, profile);
                string workingFile = GetWorkingFilePath("PROFILE7", EXT_AUXILIARY);
                using (Stream file = File.Create(workingFile))
                {
                    IArchiveWriter writer = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(Common.GUID_BINARYARCHIVEWRITER);
                    Debug.Assert(writer != null);
                    writer.Initialize(file, Encoding.Unicode);
                    writer.Save(_profileInformation);

                    _auxiliaryFiles["PROFILE7"] = String.Empty;
                }

                // Write auxiliary file entries.
                string[] aAuxFileEntries = GetAuxiliaryFileEntries();
                Debug.Assert(aAuxFileEntries != null);

                NotifyNextTask(callback, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SavingAuxiliaryFiles"), aAuxFileEntries.Length, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "UnitObjects"));
                foreach (String stAuxFileEntry in aAuxFileEntries)
                {
                    using (Stream inputAux = CreateEntryInputStream(stAuxFileEntry, EXT_AUXILIARY))
                    {
                        // An auxiliary name with neither a working file nor a zip entry is skipped
                        // without error.
                        if (inputAux != null)
                        {
                            string stZipEntryPath = GetZipEntryPath(stAuxFileEntry, EXT_AUXILIARY);
                            ZipEntry zipEntry = new ZipEntry(stZipEntryPath);
                            zos.PutNextEntry(zipEntry);

                            CopyStream(inputAux, zos);
                        }
                    }

                    NotifyTaskProgress(callback, stAuxFileEntry);
                }

                // Write unknown entries.
                foreach (ZipEntry unknownEntry in _unknownEntries.Values)
                {
                    using (Stream readStream = _zipFile.GetInputStream(unknownEntry))
                    {
                        Debug.Assert(readStream != null);

                        // The copy constructor keeps the original entry's name and metadata, so
                        // unknown entries keep their original names and metadata.
                        ZipEntry entry = new ZipEntry(unknownEntry);
                        zos.PutNextEntry(entry);

                        CopyStream(readStream, zos);
                    }
                }
          }
            finally
            {
                // Finish writes the zip's central directory. Without it the output is not a
                // readable archive.
                if (zos != null)
                {
                    // Finish compression operation.
                    zos.Finish();

                    // Flush output stream so compression level gets effect.
                    zos.Flush();

                    // Don't close zos or it disposes the stream passed to the ctor,
                    // and we can't access it anymore!
                }

                if (callback != null)
                    callback.Finish();
            }
        }

        /// <summary>
        /// Adds the object and, through recursion over SubObjectGuids, all of its descendants to
        /// the skip set. A value already present is simply overwritten. GetByGuid throws for a
        /// child GUID that is not in the project.
        /// </summary>
        private void SkipObjectAndChildren(MetaObject metaObject, LDictionary<Guid, object> objectsToSkip)
        {
            if (metaObject == null)
                return;

            objectsToSkip[metaObject.ObjectGuid] = null;
            foreach (Guid subGuid in metaObject.SubObjectGuids)
                SkipObjectAndChildren(GetByGuid(subGuid), objectsToSkip);
        }

        /// <summary>
        /// Disposes every meta-object and ignores their errors; it works on a copied list rather
        /// than the dictionary itself. It then closes the archive, drops the views, unhooks the
        /// idle handler and empties the lazy queue, so no more objects are loaded. It clears the
        /// undo history and deletes the whole working folder, so any change not yet saved is lost.
        /// </summary>
        public void Close()
        {
            LList<MetaObject> toClose = new LList<MetaObject>(_metaObjects.Values);
            foreach (MetaObject mo in toClose)
            {
                try { mo.Dispose(); } catch { }
            }

            if (_zipFile != null)
                 _zipFile.Close();

            _structuredViews.Clear();
            Application.Idle -= OnIdle;
            _lazyLoadingObjects.Clear();
            _undoMgr.Clear();

            DeleteWorkingFolder();

            if (_projectSource != null)
                _projectSource.Dispose();
        }

        /// <summary>
        /// Returns the same cached array until a change to _metaObjects sets _allObjectsCache to
        /// null. Index-based lookups such as GetObjectToRead(int) use this order.
        /// </summary>
        public Guid[] GetAllObjects()
        {
            if (_allObjectsCache == null)
                _allObjectsCache = new LList<Guid>(_metaObjects.Keys).ToArray();

            return _allObjectsCache;
        }

        /// <summary>
        /// Matches the name at any depth, ignoring case. Returns an empty array when nothing
        /// matches.
        /// </summary>
        public Guid[] GetAllObjects(string stName)
        {
            if (stName == null)
                throw new ArgumentNullException("stName");

            LList<Guid> result = new LList<Guid>();

            foreach (MetaObject mo in _metaObjects.Values)
            {
                if (string.Compare(mo.Name, stName, StringComparison.OrdinalIgnoreCase) == 0)
                    result.Add(mo.ObjectGuid);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Matches objects whose full path from a root equals namePath, ignoring case. The last
        /// element names the object itself and the first must be a root. Example: ["A","B","C"]
        /// matches C only if its parent is B, B's parent is A, and A has no parent. An empty path
        /// returns every object.
        /// </summary>
        public Guid[] GetAllObjects(string[] namePath)
        {
            if (namePath == null)
                throw new ArgumentNullException("namePath");

            if (namePath.Length > 0)
            {
                LList<Guid> result = new LList<Guid>();

                foreach (MetaObject mo in _metaObjects.Values)
                {
                    MetaObject pathObject = mo;

                    bool bNamePathMatches = true;
                    // Walks from the last name towards the first, moving pathObject up one parent
                    // for each element except the first.
                    for (int i = namePath.Length - 1; i >= 0; i--)
                    {
                        // Is current name identical to expected name?
                        if (string.Compare(pathObject.Name, namePath[i], StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            bNamePathMatches = false;
                            break;
                        }

                        // Get parent object and don't throw an exception if it is not present in our table.
                        if (i > 0)
                        {
                            // Parent object present?
                            if (pathObject.ParentObjectGuid == Guid.Empty)
                            {
                                bNamePathMatches = false;
                                break;
                            }

                            MetaObject parent;
                            _metaObjects.TryGetValue(pathObject.ParentObjectGuid, out parent);
                            if (parent == null)
                            {
                                bNamePathMatches = false;
                                break;
                            }
                            pathObject = parent;
                        }
                    }

                    // This check keeps paths that are too short from matching. ["B","C"] does not
                    // match C under A/B, because after the walk pathObject is B, which still has
                    // parent A.
                    bool bIsRootNode = pathObject.ParentObjectGuid == Guid.Empty;
                    if (bNamePathMatches && bIsRootNode)
                        result.Add(mo.ObjectGuid);
                }

                return result.ToArray();
            }
            else
            {
                return GetAllObjects();
            }
        }

        /// <summary>
        /// Climbs from the object to its root, collecting names, then reverses them. For C under
        /// A/B the result is ["A","B","C"], which GetAllObjects(string[]) maps back to C. A missing
        /// object or ancestor throws InvalidObjectGuidException.
        /// </summary>
        public string[] GetObjectNamePath(Guid objectGuid)
        {
            MetaObject mo = GetByGuid(objectGuid);
            Debug.Assert(mo != null);

            LList<string> result = new LList<string>();
            result.Add(mo.Name);

            while (mo.ParentObjectGuid != Guid.Empty)
            {
                mo = GetByGuid(mo.ParentObjectGuid);
                Debug.Assert(mo != null);
                result.Add(mo.Name);
            }

            result.Reverse();
            return result.ToArray();
        }

        public bool ExistsObject(Guid objectGuid)
        {
            return _metaObjects.ContainsKey(objectGuid);
        }

        /// <summary>
        /// Returns the stored meta-object itself. GetObjectToModify is the variant that hands out a
        /// clone for editing.
        /// </summary>
        public IMetaObject GetObjectToRead(Guid objectGuid)
        {
            return GetByGuid(objectGuid);
        }

        public IMetaObject GetObjectToRead(int nIndex)
        {
            // The index refers to the order of the cached GetAllObjects array. An index outside it
            // throws IndexOutOfRangeException.
            Guid objectGuid = GetAllObjects()[nIndex];
            return GetObjectToRead(objectGuid);
        }

        /// <summary>
        /// Only one editable clone per GUID may exist at a time. A second request throws
        /// ObjectAlreadyInUseException until PrepareSetObject or SetObject releases the first. The
        /// object is loaded before cloning so the clone carries its data.
        /// </summary>
        public IMetaObject GetObjectToModify(Guid objectGuid)
        {
            if (_modifiableMetaObjects.ContainsKey(objectGuid))
                throw new ObjectAlreadyInUseException(Handle, objectGuid);

            MetaObject mo = GetByGuid(objectGuid);
            Debug.Assert(mo != null);

            mo.EnsureObjectLoaded();

            MetaObject cloned = (MetaObject) mo.Clone();
            Debug.Assert(cloned != null);

            _modifiableMetaObjects[objectGuid] = cloned;
            return cloned;
        }

        /// <summary>
        /// A meta-object that is already the registered clone comes back unchanged. Otherwise a new
        /// clone is requested by GUID, which throws if another clone is outstanding.
        /// </summary>
        public IMetaObject GetObjectToModify(IMetaObject metaObject)
        {
            if (metaObject == null)
                throw new ArgumentNullException("metaObject");
            else if (metaObject.ProjectHandle != Handle)
                throw new ArgumentException("The specified meta-object does not belong to this project.");
            else if (IsObjectToModify(metaObject))
                return metaObject;
            else
                return GetObjectToModify(metaObject.ObjectGuid);
        }

        public bool IsObjectToModify(IMetaObject metaObject)
        {
            if (metaObject == null)
                throw new ArgumentNullException("metaObject");

            MetaObject mo;
            _modifiableMetaObjects.TryGetValue(metaObject.ObjectGuid, out mo);
            // Compares references: a read-only instance with the same GUID gives false, and so
            // does a GUID with no clone registered.
            return object.ReferenceEquals(mo, metaObject);
        }

        public IMetaObjectStub GetMetaObjectStub(Guid objectGuid)
        {
            MetaObject mo = GetByGuid(objectGuid);
            Debug.Assert(mo != null);
            return mo;
        }

        public IMetaObjectStub GetMetaObjectStub(int nIndex)
        {
            Guid objectGuid = GetAllObjects()[nIndex];
            return GetMetaObjectStub(objectGuid);
        }

        /// <summary>
        /// Releases the clone's registration without saving it. Only the registered clone can do
        /// this; any other instance throws ObjectReadOnlyException.
        /// </summary>
        public void PrepareSetObject(IMetaObject metaObject)
        {
            if (metaObject == null)
            {
                throw new ArgumentNullException("metaObject");
            }

            MetaObject mo;
            _modifiableMetaObjects.TryGetValue(metaObject.ObjectGuid, out mo);
            if (object.ReferenceEquals(metaObject, mo))
            {
                // Remove meta-object from list of modifiable meta-objects.
                _modifiableMetaObjects.Remove(metaObject.ObjectGuid);
                return;
            }

            throw new ObjectReadOnlyException(Handle, metaObject.ObjectGuid);
        }

        /// <summary>
        /// Only the registered clone may be committed. SaveMetaObject releases the registration
        /// once it is done.
        /// </summary>
        public void SetObject(IMetaObject metaObject, bool bCommit, long nNewTimestamp, out bool bUndone)
        {
            if (metaObject == null)
                throw new ArgumentNullException("metaObject");

            MetaObject mo;
            _modifiableMetaObjects.TryGetValue(metaObject.ObjectGuid, out mo);
            if (object.ReferenceEquals(metaObject, mo))
                SaveMetaObject(metaObject, bCommit, nNewTimestamp, out bUndone);
            else
                throw new ObjectReadOnlyException(Handle, metaObject.ObjectGuid);
        }

        /// <summary>
        /// With an empty namespace the base name is returned as it is, with no checks at all.
        /// Otherwise the checkers may first rewrite the base name. The name is then tested against
        /// siblings under the same parent in the same namespace, ignoring case, and against the
        /// checkers. Suffixes are tried until both accept: if "Foo" and "Foo_1" are taken, the
        /// result is "Foo_2".
        /// </summary>
        public string GetUniqueName(Guid parentObjectGuid, Guid namespaceGuid, string stBaseName, out Guid conflictingObjectGuid)
        {
            if (stBaseName == null)
                throw new ArgumentNullException("stBaseName");

            conflictingObjectGuid = Guid.Empty;
            if (namespaceGuid == Guid.Empty)
                return stBaseName;

            ChangeBaseNameUsingCheckers(parentObjectGuid, namespaceGuid, ref stBaseName);

            var table = new LDictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
            foreach (MetaObject mo in _metaObjects.Values)
            {
                if (mo.ParentObjectGuid == parentObjectGuid && mo.Namespace == namespaceGuid)
                    table[mo.Name] = mo.ObjectGuid;
            }

            string dummy;
            // TryGetValue sets conflictingObjectGuid to the sibling that holds the base name, or
            // to Guid.Empty when only a checker refused it.
            if (!table.TryGetValue(stBaseName, out conflictingObjectGuid) &&
                CheckNameConflictUsingCheckers(parentObjectGuid, namespaceGuid, null, stBaseName, out dummy))
            {
                return stBaseName;
            }

            int suffix = 1;
            // The loop has no upper bound. It ends at the first suffix that is free in the table
            // and accepted by every checker.
            for (; ; )
            {
                string stProposedName = String.Format("{0}_{1}", stBaseName, suffix);
                if (!table.ContainsKey(stProposedName) &&
                    CheckNameConflictUsingCheckers(parentObjectGuid, namespaceGuid, null, stProposedName, out dummy))
                    return stProposedName;
                suffix++;
            }
        }

        /// <summary>The descendants of a moved object go with it: a name that a checker refuses where they go (a device's
        /// name taken in the new PLC) refuses the move.</summary>
        private void CheckDescendantNames(Guid newParentObjectGuid, Guid objectGuid)
        {
            string errorMessage;
            // Each descendant at every depth is checked against the new top-level parent GUID, not
            // its own parent. A descendant with an empty namespace is not checked, but its
            // children still are.
            foreach (Guid childGuid in GetByGuid(objectGuid).SubObjectGuids)
            {
                MetaObject child = GetByGuid(childGuid);
                if (child.Namespace != Guid.Empty && !CheckNameConflictUsingCheckers(newParentObjectGuid, child.Namespace, child.Object, child.Name, out errorMessage))
                    throw new ObjectNameInvalidException(Handle, childGuid, child.Name, errorMessage);
                CheckDescendantNames(newParentObjectGuid, childGuid);
            }
        }

        /// <summary>
        /// The first checker that refuses ends the check, and its message is returned. Messages set
        /// by checkers that accept are cleared before true is returned. With no checkers installed
        /// every name is accepted.
        /// </summary>
        private bool CheckNameConflictUsingCheckers(Guid parentObjectGuid, Guid namespaceGuid, IObject obj, string name, out string errorMessage)
        {
            errorMessage = null;
            foreach (IObjectNameConflictChecker checker in s_objectNameConflictCheckers)
            {
                if (!checker.CheckNameConflict(Handle, parentObjectGuid, namespaceGuid, obj, name, ref errorMessage))
                    return false;
            }
            errorMessage = null;
            return true;
        }

        private void ChangeBaseNameUsingCheckers(Guid parentObjectGuid, Guid namespaceGuid, ref string baseName)
        {
            // Each checker sees the base name as changed by the checkers before it, in the order
            // the static constructor loaded them.
            foreach (IObjectNameConflictChecker checker in s_objectNameConflictCheckers)
                checker.ChangeBaseName(parentObjectGuid, namespaceGuid, ref baseName);
        }

        /// <summary>
        /// Writes the meta-object and the object to separate streams, using one writer type and
        /// UTF-8 for both. An IUnknownObject is not written, so objectStream stays empty for
        /// objects whose data could not be read.
        /// </summary>
        public void ExportObject(Guid objectGuid, Stream metaObjectStream, Stream objectStream, Guid archiveWriterGuid)
        {
            MetaObject metaObject = GetByGuid(objectGuid);
            IArchiveWriter metaArchiveWriter = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(archiveWriterGuid);
            IArchiveWriter objectArchiveWriter = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(archiveWriterGuid);
            Debug.Assert(metaArchiveWriter != null && objectArchiveWriter != null);
            metaArchiveWriter.Initialize(metaObjectStream, Encoding.UTF8);
            objectArchiveWriter.Initialize(objectStream, Encoding.UTF8);
            
            metaArchiveWriter.Save(metaObject);
            if (!(metaObject.Object is IUnknownObject))
                objectArchiveWriter.Save(metaObject.Object);
        }

        /// <summary>
        /// Writes a single versioned record that combines the meta-object with the given profile
        /// information. Only writers implementing IArchiveWriter2 receive the profile and reporter.
        /// </summary>
        internal void ExportObject(Guid objectGuid, Stream stream, Guid archiveWriterGuid, Profile profile, string stProfileName, IArchiveReporter reporter)
        {
            MetaObject metaObject = GetByGuid(objectGuid);
            IArchiveWriter archiveWriter = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(archiveWriterGuid);
            Debug.Assert(archiveWriter != null);
            archiveWriter.Initialize(stream, Encoding.UTF8);

            VersionedExportObject obj = new VersionedExportObject(metaObject, new ProfileInformation(stProfileName, profile));
            if (archiveWriter is IArchiveWriter2)
                ((IArchiveWriter2)archiveWriter).Save(obj, profile, reporter);
            else
                archiveWriter.Save(obj);
        }

        /// <summary>
        /// In-memory variant using the binary archive writer. It returns the two byte arrays.
        /// </summary>
        public void ExportObject(Guid objectGuid, out byte[] metaObjectData, out byte[] objectData)
        {
            using (ChunkedMemoryStream memMetaObject = new ChunkedMemoryStream())
            using (ChunkedMemoryStream memObject = new ChunkedMemoryStream())
            {
                ExportObject(objectGuid, memMetaObject, memObject, Common.GUID_BINARYARCHIVEWRITER);

                metaObjectData = memMetaObject.ToArray();
                objectData = memObject.ToArray();
            }
        }

        /// <summary>
        /// Adds a clone of obj, so later changes to the caller's instance do not reach the project.
        /// Unless bNoChecks is set, names are checked first. A GUID that already exists throws
        /// ObjectNameNotUniqueException. MoveObject then attaches the object; if it merges into an
        /// existing object instead, the new meta-object is dropped and the merge target's GUID is
        /// returned.
        /// </summary>
        public Guid AddObject(Guid parentObjectGuid, Guid newObjectGuid, IObject obj, string stName, int nIndex,
            bool bNoChecks, IObjectProperty[] properties,
            out Guid mergeTarget, out IObject mergeTargetOriginal)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            if (parentObjectGuid != Guid.Empty)
            {
                IMetaObjectStub parentMo = this.GetMetaObjectStub(parentObjectGuid);
                Debug.Assert(parentMo != null);
                // An index of -1 means append. Parents whose type is not IOrderedSubObjects accept
                // only -1.
                if (nIndex != -1 && !typeof(IOrderedSubObjects).IsAssignableFrom(parentMo.ObjectType))
                    throw new ArgumentException("If you add an object which does not implement IOrderedSubObjects, nIndex must be -1");
            }

            MetaObject mo = new MetaObject(_nProjectHandle, newObjectGuid, (IObject)obj.Clone(), stName);
            if (!bNoChecks)
            {
                Exception ex = CheckNameConflict(parentObjectGuid, newObjectGuid, obj.Namespace, mo.Object, stName);
                if (ex != null)
                    throw ex;
            }

            if (_metaObjects.ContainsKey(newObjectGuid))
                throw new ObjectNameNotUniqueException(Handle, newObjectGuid, stName);

            if (properties != null)
            {
                foreach (IObjectProperty prop in properties)
                    mo.AddProperty(prop, false);
            }

            try
            {
                // MoveObject already writes the working files and puts the GUID into the
                // relationship table before the meta-object is placed in _metaObjects. Its commit
                // therefore skips the copy into an existing entry.
                this.MoveObject(mo, parentObjectGuid, nIndex, bNoChecks, true, out mergeTarget, out mergeTargetOriginal);
                if (mergeTarget != Guid.Empty)
                    return mergeTarget;

                _metaObjects[mo.ObjectGuid] = mo;
                _allObjectsCache = null;

                return mo.ObjectGuid;
            }
            catch (MoveObjectConstraintException)
            {
                // Relationship refusals are reported as an add failure that names the object and
                // the intended parent.
                throw new AddObjectConstraintException(_nProjectHandle, stName, parentObjectGuid);
            }
        }

        /// <summary>
        /// Checks run only when the parent changes or an object is being added. Reordering under
        /// the same parent passes without checks. In order it checks names, then descendant names,
        /// then cycles, then whether the new parent and the child accept each other and whether the
        /// old parent stays valid without the child. If any relationship fails, it looks for an
        /// object to merge into before throwing.
        /// </summary>
        public void CheckMoveObject(IObject obj, string stName, Guid objectGuid, Guid oldParentObjectGuid,
            Guid newParentObjectGuid, int nNewIndex, bool bNoChecks, bool bAddingObject,
            out IObjectMerger merger, out Guid mergeTarget)
        {
            bool bMovingObject = oldParentObjectGuid != newParentObjectGuid || bAddingObject;
            if (bMovingObject)
            {
                if (!bNoChecks)
                {
                    Exception ex = CheckNameConflict(newParentObjectGuid, objectGuid, obj.Namespace, obj, stName);
                    if (ex != null)
                        throw ex;
                    if (!bAddingObject)
                        CheckDescendantNames(newParentObjectGuid, objectGuid);
                }

                // Ensure that the object to move is not the ancestor of the new parent object.
                if (newParentObjectGuid != Guid.Empty)
                {
                    MetaObject ancestor = GetByGuid(newParentObjectGuid);
                    Debug.Assert(ancestor != null);
                    while (ancestor.ParentObjectGuid != Guid.Empty)
                    {
                        if (ancestor.ParentObjectGuid == objectGuid && !bNoChecks)
                            throw new ChildObjectIsAncestorException(Handle, objectGuid);

                        ancestor = GetByGuid(ancestor.ParentObjectGuid);
                        Debug.Assert(ancestor != null);
                    }
                }

                // Ensure that the new relationships are valid.
                bool bValidRelationships = true;
                if (newParentObjectGuid != Guid.Empty)
                {
                    MetaObject parentMo = GetByGuid(newParentObjectGuid);
                    Debug.Assert(parentMo != null);

                    Type objType = obj.GetType();
                    Type[] eoTypes = null;
                    if (obj.EmbeddedObjects != null)
                        eoTypes = Array.ConvertAll(obj.EmbeddedObjects, delegate(IEmbeddedObject eo) { return eo.GetType(); });
                    // Parents with ordered sub-objects are asked with the target index as well, so
                    // acceptance may depend on the position.
                    if (parentMo.OrderedSubObjects)
                    {
                        if (!s_objectMgr.ObjectRelationshipChecker.AcceptsChildObject(
                                _nProjectHandle, (IOrderedSubObjects)parentMo.Object, objType, eoTypes, nNewIndex))
                            bValidRelationships = false;
                    }
                    else
                    {
                        if (!s_objectMgr.ObjectRelationshipChecker.AcceptsChildObject(
                                _nProjectHandle, parentMo.Object, objType, eoTypes))
                            bValidRelationships = false;
                    }

                    // Ensure that the child object accepts the new parent object.
                    if (!s_objectMgr.ObjectRelationshipChecker.AcceptsParentObject(_nProjectHandle, obj, parentMo.Object))
                        bValidRelationships = false;
                }
                else
                {
                    // Ensure that the child object accepts that its parent is removed.
                    if (!s_objectMgr.ObjectRelationshipChecker.AcceptsParentObject(_nProjectHandle, obj, null))
                        bValidRelationships = false;
                }

                // Ensure that the old relationships remain valid.
                if (oldParentObjectGuid != Guid.Empty)
                {
                    MetaObject parentMo = GetByGuid(oldParentObjectGuid);
                    Debug.Assert(parentMo != null);

                    Guid[] aChildrenGuids = parentMo.SubObjectGuids;
                    // Builds the list of the old parent's remaining children, one shorter than its
                    // current list, to ask whether the parent stays valid once the object leaves.
                    IObject[] aChildren = new IObject[aChildrenGuids.Length - 1];
                    int n = 0;
                    foreach (Guid childGuid in aChildrenGuids)
                    {
                        if (childGuid != objectGuid)
                            aChildren[n++] = GetByGuid(childGuid).Object;
                    }

                    IObject parentParentObject = null;
                    if (parentMo.ParentObjectGuid != Guid.Empty)
                        parentParentObject = GetByGuid(parentMo.ParentObjectGuid).Object;
                    if (s_objectMgr.ObjectRelationshipChecker.CheckRelationships(parentMo.Object, parentParentObject, aChildren) != RelationshipVerificationResult.Valid)
                        bValidRelationships = false;
                }

                if (!bValidRelationships)
                {
                    // If we cannot drag&drop, maybe we can drop onto another object.
                    LList<Guid> guids;
                    // Merge candidates are the other roots when the target is the top level, and
                    // otherwise the new parent's other children.
                    if (newParentObjectGuid == Guid.Empty)
                    {
                        guids = new LList<Guid>();
                        Guid[] allChildren = GetAllObjects();
                        Debug.Assert(allChildren != null);
                        foreach (Guid guid in allChildren)
                        {
                            if (guid == objectGuid)
                                continue;

                            IMetaObjectStub tmpMo = GetMetaObjectStub(guid);
                            Debug.Assert(tmpMo != null);
                            if (tmpMo.ParentObjectGuid == Guid.Empty)
                                guids.Add(guid);
                        }
                    }
                    else
                    {
                        IMetaObjectStub parentMo = GetMetaObjectStub(newParentObjectGuid);
                        Debug.Assert(parentMo != null);

                        guids = new LList<Guid>();
                        guids.AddRange(parentMo.SubObjectGuids);
                        guids.Remove(objectGuid);
                    }

                    foreach (Guid guid in guids)
                    {
                        IMetaObjectStub mo = GetMetaObjectStub(guid);
                        Debug.Assert(mo != null);
                        // The first candidate whose type is IMergeableObject and whose
                        // CreateMerger does not return null becomes the merge target.
                        if (typeof(IMergeableObject).IsAssignableFrom(mo.ObjectType))
                        {
                            IMetaObject current = GetObjectToRead(guid);
                            Debug.Assert(current != null);
                            merger = ((IMergeableObject)current.Object).CreateMerger(obj);
                            if (merger != null)
                            {
                                mergeTarget = current.ObjectGuid;
                                return;
                            }
                        }
                    }

                    // With bNoChecks, relationships that are not valid are accepted and the move
                    // goes ahead.
                    if (!bNoChecks)
                        throw new MoveObjectConstraintException(_nProjectHandle, objectGuid, oldParentObjectGuid, newParentObjectGuid);
                }
            }

            mergeTarget = Guid.Empty;
            merger = null;
        }

        public void MoveObject(Guid objectGuid, Guid newParentObjectGuid, int nNewIndex, 
            bool bNoChecks, bool bAddingObject, out Guid mergeTarget, out IObject mergeTargetOriginal)
        {
            MetaObject metaObject = GetByGuid(objectGuid);
            Debug.Assert(metaObject != null);
            this.MoveObject(metaObject, newParentObjectGuid, nNewIndex, bNoChecks, bAddingObject, 
                out mergeTarget, out mergeTargetOriginal);
        }

        /// <summary>
        /// If CheckMoveObject found a merger, the target's current object is cloned into
        /// mergeTargetOriginal and the data is merged into it; the moved object stays where it is.
        /// Otherwise the GUID leaves its old parent's list and is inserted in the new list at
        /// nNewIndex when that is in range, else appended. Example: [a,b,c] at index 1 gives
        /// [a,x,b,c], at index 5 gives [a,b,c,x]. The parent GUID is then set and committed with
        /// the current time.
        /// </summary>
        public void MoveObject(MetaObject metaObject, Guid newParentObjectGuid, int nNewIndex, 
            bool bNoChecks, bool bAddingObject, out Guid mergeTarget, out IObject mergeTargetOriginal)
        {
            Debug.Assert(metaObject != null);

            IObjectMerger merger;
            this.CheckMoveObject(metaObject.Object, metaObject.Name, metaObject.ObjectGuid, metaObject.ParentObjectGuid, 
                newParentObjectGuid, nNewIndex, bNoChecks, bAddingObject, out merger, out mergeTarget);

            if (merger != null)
            {
                // Merge changes into the specified object.
                IMetaObject current = GetByGuid(mergeTarget);
                Debug.Assert(current != null);
                mergeTargetOriginal = (IObject)current.Object.Clone();
                merger.Merge(metaObject.Object, _nProjectHandle, mergeTarget);
                return;
            }

            mergeTargetOriginal = null;
            // Remove the moved object from its old parent's list of child objects.
            LList<Guid> oldList;
            // Only the first occurrence of the GUID is removed from the old list.
            _relationships.TryGetValue(metaObject.ParentObjectGuid, out oldList);
            if (oldList != null)
            {
                int nOldIndex = oldList.IndexOf(metaObject.ObjectGuid);
                if (nOldIndex >= 0)
                {
                    oldList.RemoveAt(nOldIndex);
                }
            }

            // Add the moved object to its new parent's list of child objects.
            LList<Guid> newList;
            _relationships.TryGetValue(newParentObjectGuid, out newList);
            if (newList == null)
            {
                newList = new LList<Guid>();
                _relationships[newParentObjectGuid] = newList;
            }

            // The Contains check keeps the GUID from being listed twice, for example when an
            // object is moved to the parent it already has.
            if (!newList.Contains(metaObject.ObjectGuid))
            {
                if (nNewIndex >= 0 && nNewIndex < newList.Count)
                    newList.Insert(nNewIndex, metaObject.ObjectGuid);
                else
                    newList.Add(metaObject.ObjectGuid);
            }

            metaObject.ParentObjectGuid = newParentObjectGuid;
            bool bUndone;
            SaveMetaObject(metaObject, true, -1L, out bUndone);
            mergeTarget = Guid.Empty;
        }

        /// <summary>
        /// Comparing with the current name is case-sensitive, so a change of case alone still goes
        /// through the checks. The object's own CheckName runs first, then the sibling and checker
        /// conflict checks, which leave the object itself out. The rename is committed with the
        /// current time.
        /// </summary>
        public void RenameObject(Guid objectGuid, string stNewName)
        {
            MetaObject mo = GetByGuid(objectGuid);
            Debug.Assert(mo != null);

            if (stNewName == null)
                throw new ArgumentNullException("stNewName");

            if (stNewName == mo.Name)
                return;

            if (!mo.Object.CheckName(stNewName))
                throw new ObjectNameInvalidException(Handle, objectGuid, stNewName);
            Exception ex = CheckNameConflict(mo.ParentObjectGuid, objectGuid, mo.Namespace, mo.Object, stNewName);
            if (ex != null)
                throw ex;

            mo.Name = stNewName;
            // The object follows its new name (e.g. a POU's declaration header) and is saved with it.
            mo.Object.HandleRenamed();
            bool bUndone;
            SaveMetaObject(mo, true, -1L, out bUndone);
        }

        /// <summary>
        /// With bCheckRelationships, the parent must stay valid without this child, or
        /// DeleteObjectConstraintException is thrown. bSimulate runs only that check. A real
        /// removal takes the GUID out of the parent's list, disposes the meta-object, removes it
        /// from every table and the lazy queue, and replaces its working files with an empty
        /// .deleted marker. Sub-objects are left untouched here.
        /// </summary>
        public void RemoveObject(Guid objectGuid, bool bCheckRelationships, bool bSimulate)
        {
            MetaObject mo = GetByGuid(objectGuid);
            Debug.Assert(mo != null);

            // Ensure that the parent object is still valid.
            if (bCheckRelationships && mo.ParentObjectGuid != Guid.Empty)
            {
                MetaObject parentMo = GetByGuid(mo.ParentObjectGuid);
                Debug.Assert(parentMo != null);

                Guid[] aChildrenGuids = parentMo.SubObjectGuids;
                IObject[] aChildren = new IObject[aChildrenGuids.Length - 1];
                int n = 0;
                foreach (Guid childGuid in aChildrenGuids)
                {
                    if (childGuid != objectGuid)
                        aChildren[n++] = GetByGuid(childGuid).Object;
                }

                IObject parentParentObject = null;
                if (parentMo.ParentObjectGuid != Guid.Empty)
                    parentParentObject = GetByGuid(parentMo.ParentObjectGuid).Object;
                if (s_objectMgr.ObjectRelationshipChecker.CheckRelationships(parentMo.Object, parentParentObject, aChildren) != RelationshipVerificationResult.Valid)
                    throw new DeleteObjectConstraintException(_nProjectHandle, objectGuid);
            }

            if (!bSimulate)
            {
                // Remove the removed object from its parent's list of child objects.
                LList<Guid> list;
                _relationships.TryGetValue(mo.ParentObjectGuid, out list);
                if (list != null)
                {
                    list.Remove(mo.ObjectGuid);
                }

                mo.Dispose();
                _metaObjects.Remove(mo.ObjectGuid);
                _allObjectsCache = null;

                // Mark the object as deleted on disk.
                string stFilePathOldMO = GetWorkingFilePath(mo.ObjectGuid.ToString(), EXT_DELETED);
                // SaveWithoutEncryption reads these markers. SaveMetaObject deletes the marker
                // again if the same GUID is committed later.
                Stream oldStream = File.Create(stFilePathOldMO);
                oldStream.Close();

                DeleteWorkingFile(mo.ObjectGuid.ToString(), EXT_META);
                DeleteWorkingFile(mo.ObjectGuid.ToString(), EXT_OBJECT);

                _lazyLoadingObjects.Remove(mo.ObjectGuid);

                _lastChange.Update();
            }
        }

        /// <summary>
        /// Keys come back lower case, because StringDictionary stores them that way.
        /// </summary>
        public string[] GetAuxiliaryFileEntries()
        {
            string[] result = new string[_auxiliaryFiles.Count];
            int nIndex = 0;
            foreach (DictionaryEntry entry in _auxiliaryFiles)
                result[nIndex++] = (string)entry.Key;
            return result;
        }

        /// <summary>
        /// Matching ignores case, because StringDictionary lower-cases keys.
        /// </summary>
        public bool ExistsAuxiliaryFileEntry(string stName)
        {
            if (stName == null)
                throw new ArgumentNullException("stName");

            return _auxiliaryFiles.ContainsKey(stName);
        }

        /// <summary>
        /// Copies the entry from its working file, or else from the loaded zip. A name that is not
        /// registered throws AuxiliaryFileException without an inner exception; read failures are
        /// wrapped in the same exception type.
        /// </summary>
        public void GetAuxiliaryFileEntry(string stName, Stream writableStream)
        {
            if (stName == null)
                throw new ArgumentNullException("stName");
            if (writableStream == null)
                throw new ArgumentNullException("writableStream");
            if (!_auxiliaryFiles.ContainsKey(stName))
                throw new AuxiliaryFileException();

            try
            {
                using (Stream readableStream = CreateEntryInputStream(stName, EXT_AUXILIARY))
                {
                    Debug.Assert(readableStream != null);
                    CopyStream(readableStream, writableStream);
                }
            }
            catch (Exception e)
            {
                throw new AuxiliaryFileException(e);
            }
        }

        /// <summary>
        /// A non-null stream writes the working file and registers the name. A null stream deletes
        /// the working file and unregisters the name; any zip entry with that name is not copied on
        /// the next save, because Save only writes registered names.
        /// </summary>
        public void PutAuxiliaryFileEntry(string stName, Stream readableStream)
        {
            if (stName == null)
                throw new ArgumentNullException("stName");

            if (readableStream != null)
            {
                try
                {
                    string stWorkingFilePath = GetWorkingFilePath(stName, EXT_AUXILIARY);
                    using (Stream writableStream = File.Create(stWorkingFilePath))
                    {
                        CopyStream(readableStream, writableStream);
                        _auxiliaryFiles[stName] = String.Empty;
                    }
                }
                catch (Exception e)
                {
                    throw new AuxiliaryFileException(e);
                }
            }
            else
            {
                try
                {
                    DeleteWorkingFile(stName, EXT_AUXILIARY);
                    _auxiliaryFiles.Remove(stName);
                }
                catch (Exception e)
                {
                    throw new AuxiliaryFileException(e);
                }
            }
        }

        /// <summary>
        /// A snapshot of the views created so far by GetStructuredView. A view that has not been
        /// requested yet is not listed.
        /// </summary>
        public Guid[] StructuredViews
        {
            get
            {
                Guid[] result = new Guid[_structuredViews.Count];
                _structuredViews.Keys.CopyTo(result, 0);
                return result;
            }
        }

        /// <summary>
        /// Creates and rebuilds a view on its first request and caches it until Close.
        /// </summary>
        public IStructuredView GetStructuredView(Guid structuredViewGuid)
        {
            StructuredView view;
            _structuredViews.TryGetValue(structuredViewGuid, out view);
            if (view == null)
            {
                view = new StructuredView(s_objectMgr, structuredViewGuid, _nProjectHandle);
                view.Rebuild();
                _structuredViews[structuredViewGuid] = view;
            }
            return view;
        }

        /// <summary>
        /// The change applies from the next Save. Dongle encryption is dropped, because the two
        /// modes exclude each other.
        /// </summary>
        public void EnableEncryption(string stPassword)
        {
            if (stPassword == null)
                throw new ArgumentNullException("stPassword");

            _stEncryptionPassword = stPassword;
            _dongleEncryption = null;
        }

        /// <summary>
        /// The next Save writes a plain zip.
        /// </summary>
        public void DisableEncryption()
        {
            _stEncryptionPassword = null;
            _dongleEncryption = null;
        }

        public string GetEncryptionPassword()
        {
            return _stEncryptionPassword;
        }

        #endregion

        #region Events

        /// <summary>
        /// Forwarded only for objects in this project. The exception returned by the object manager
        /// lets handlers veto the change; null means none of them did.
        /// </summary>
        internal Exception RaiseObjectPropertyModifying(int nProjectHandle, Guid objectGuid, IObjectProperty oldProperty, IObjectProperty newProperty)
        {
            if (ExistsObject(objectGuid))
                return s_objectMgr.RaiseObjectPropertyModifying(nProjectHandle, objectGuid, oldProperty, newProperty);
            return null;
        }

        internal void RaiseObjectPropertyModified(int nProjectHandle, Guid objectGuid, IObjectProperty oldProperty, IObjectProperty newProperty)
        {
            if (ExistsObject(objectGuid))
                s_objectMgr.RaiseObjectPropertyModified(nProjectHandle, objectGuid, oldProperty, newProperty);
        }

        /// <summary>
        /// After notifying clients, the shared tables are compacted only if every meta-object holds
        /// an object of a known type. A single object that is not loaded, or is an IUnknownObject,
        /// leaves the tables as they are.
        /// </summary>
        internal void RaiseProjectLoadFinished(int nProjectHandle)
        {
            s_objectMgr.RaiseProjectLoadFinished(nProjectHandle);

            // Let's compact type and string table in shared data storage
            ISharedDataStorage2 sds2 = _sharedDataStorage as ISharedDataStorage2;
            if (sds2 != null)
            {
                bool allNewTypes = false;
                foreach (MetaObject metaObject in _metaObjects.Values)
                {
                    if (metaObject.CurrentObjectReference == null ||
                            metaObject.CurrentObjectReference is IUnknownObject)
                    {
                        allNewTypes = true;
                        break;
                    }
                }

                if (!allNewTypes)
                    sds2.CompactTables();
            }
        }

        internal void RaiseLossOfDataWarning(LossOfDataWarningEventArgs e)
        {
            s_objectMgr.RaiseLossOfDataWarning(e);
        }

        internal void RaiseUnserializableDataError(UnserializableDataErrorEventArgs e)
        {
            s_objectMgr.RaiseUnserializableDataError(e);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// The lookup most methods use. An unknown GUID throws InvalidObjectGuidException.
        /// </summary>
        private MetaObject GetByGuid(Guid objectGuid)
        {
            MetaObject mo;
            _metaObjects.TryGetValue(objectGuid, out mo);
            if (mo == null)
                throw new InvalidObjectGuidException(Handle, objectGuid);
            return mo;
        }

        /// <summary>
        /// An object is transient if its type implements ITransientObject or any of its ancestors
        /// is transient, checked recursively up the parent chain. Any exception, such as a missing
        /// parent, counts as not transient.
        /// </summary>
        private bool IsTransient(MetaObject metaObject)
        {
            Debug.Assert(metaObject != null);
            try
            {
                // Type is marked as transient.
                if (typeof(ITransientObject).IsAssignableFrom(metaObject.ObjectType))
                    return true;

                // Otherwise the parent decides.
                if (metaObject.ParentObjectGuid != Guid.Empty)
                {
                    MetaObject parent = GetByGuid(metaObject.ParentObjectGuid);
                    return IsTransient(parent);
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        private enum SaveToStreamResult { SavedSuccessfully, RetryWithUpgradedStorageProfile, UndoOperation };
        /// <summary>
        /// The writer is chosen by bNewBinary. On the first new-format save the shared data storage
        /// is created, after all objects are loaded by FinishLoad. When bHandleStorageFormatIssues
        /// is set and no profile is passed, the project's stored profile is used with a reporter. A
        /// profile other than the active one triggers converting writes, whose problems are turned
        /// into events. The caller learns from the result whether to retry with an upgraded profile
        /// or undo.
        /// </summary>
        private SaveToStreamResult SaveToStream(Stream stream, IArchivable obj, Guid objectGuid, bool bNewBinary,
                                        Profile profile, SaveArchiveReporter reporter, bool bHandleStorageFormatIssues)
        {
            IArchiveWriter2 archiveWriter = (IArchiveWriter2)ComponentManager.Singleton.CreateInstance(
                                                bNewBinary ? Common.GUID_NEWBINARYARCHIVEWRITER : Common.GUID_BINARYARCHIVEWRITER);
            Debug.Assert(archiveWriter != null);

            if (bNewBinary && _sharedDataStorage == null)
            {
                FinishLoad();
                _sharedDataStorage = Common.CreateSharedDataStorage();
            }

            archiveWriter.Initialize(stream, Encoding.UTF8);

            // default reporter
            bool bReporterCreated = false;
            // Only this path sets bReporterCreated. Calls with an explicit profile, as from
            // SaveWithoutEncryption, return their problems through the caller's reporter instead
            // of through events.
            if (profile == null && _profileInformation != null)
            {
                if (bHandleStorageFormatIssues)
                {
                    profile = _profileInformation.Profile;
                    bReporterCreated = true;
                    if (reporter == null)
                    {
                        // Every reporter created here shares the project's
                        // _lossOfDataAlreadyReported dictionary.
                        reporter = new SaveArchiveReporter(_lossOfDataAlreadyReported);
                        reporter.SetCurrentObject(_nProjectHandle, objectGuid);
                    }
                }
            }

            try
            {
                // With the active profile, or with no profile, the object is written without
                // conversion below.
                if (profile != null && !profile.Equals(ComponentManager.Singleton.ActiveProfile))
                {
                    if (bNewBinary)
                        archiveWriter.Save((IArchivable2)obj, _sharedDataStorage, profile, reporter);
                    else
                        archiveWriter.Save((IArchivable2)obj, profile, reporter);

                    if (bReporterCreated)
                    {
                        // A cancellation on the reporter raises the unserializable-data event. The
                        // handler chooses upgrade (retry) or undo. Choosing both throws
                        // InvalidOperationException, and choosing neither throws
                        // ObjectSaveException.
                        if (reporter.CancellationRequested)
                        {
                            // upgrade the profile, retry or cancel or undo
                            UnserializableDataErrorEventArgs2 e = new UnserializableDataErrorEventArgs2(_nProjectHandle, objectGuid, obj.GetType());
                            RaiseUnserializableDataError(e);

                            if (e.UpgradeProfile && e.UndoOperation)
                                throw new InvalidOperationException("Cannot both upgrade profile and undo operation at the same time.");
                            else if (e.UpgradeProfile)
                            {
                                reporter.ResetCancellationRequested();
                                return SaveToStreamResult.RetryWithUpgradedStorageProfile;
                            }
                            else if (e.UndoOperation)
                            {
                                reporter.ResetCancellationRequested();
                                return SaveToStreamResult.UndoOperation;
                            }
                            else
                                throw new ObjectSaveException(_nProjectHandle, objectGuid, String.Empty);
                        }
                        else if (reporter.Warning)
                        {
                            // upgrade the profile, retry or continue or undo
                            LossOfDataWarningEventArgs2 e = new LossOfDataWarningEventArgs2(_nProjectHandle, objectGuid, obj.GetType());
                            RaiseLossOfDataWarning(e);

                            if (e.UpgradeProfile && e.UndoOperation)
                                throw new InvalidOperationException("Cannot both upgrade profile and undo operation at the same time.");
                            else if (e.UpgradeProfile)
                            {
                                reporter.ResetWarning(true);
                                return SaveToStreamResult.RetryWithUpgradedStorageProfile;
                            }
                            else if (e.UndoOperation)
                            {
                                reporter.ResetWarning(true);
                                return SaveToStreamResult.UndoOperation;
                            }

                            reporter.ResetWarning(false);
                        }
                    }

                    return SaveToStreamResult.SavedSuccessfully;
                }
                if (bNewBinary)
                    archiveWriter.Save(obj, _sharedDataStorage);
                else
                    archiveWriter.Save(obj);

                return SaveToStreamResult.SavedSuccessfully;
            }
            catch
            {
                // We don't have complete profile, but we try to upgrade the profile
                if (bReporterCreated)
                {
                    // upgrade the profile, retry or cancel or undo
                    UnserializableDataErrorEventArgs2 e = new UnserializableDataErrorEventArgs2(_nProjectHandle, objectGuid, obj.GetType());
                    RaiseUnserializableDataError(e);

                    if (e.UpgradeProfile && e.UndoOperation)
                        throw new InvalidOperationException("Cannot both upgrade profile and undo operation at the same time.");
                    else if (e.UpgradeProfile)
                    {
                        reporter.ResetCancellationRequested();
                        return SaveToStreamResult.RetryWithUpgradedStorageProfile;
                    }
                    else if (e.UndoOperation)
                    {
                        reporter.ResetCancellationRequested();
                        return SaveToStreamResult.UndoOperation;
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Lower-cases the entry name and adds the dot if missing. ("ABC", "meta") gives
        /// "&lt;working folder&gt;/abc.meta".
        /// </summary>
        internal string GetWorkingFilePath(string stEntry, string stExtension)
        {
            Debug.Assert(stEntry != null);
            Debug.Assert(stExtension != null);

            if (!stExtension.StartsWith("."))
                stExtension = "." + stExtension;

            return Path.Combine(_stWorkingFolder, stEntry.ToLowerInvariant() + stExtension);
        }

        /// <summary>
        /// Keeps the entry name's case. ("ABC", "meta") gives "ABC.meta".
        /// </summary>
        private string GetZipEntryPath(string stEntry, string stExtension)
        {
            Debug.Assert(stEntry != null);
            Debug.Assert(stExtension != null);

            if (!stExtension.StartsWith("."))
                stExtension = "." + stExtension;

            return stEntry + stExtension;
        }

        /// <summary>
        /// The working file wins over the zip entry, so edits made since loading hide the original
        /// contents. The result is null when neither exists, and the caller disposes the stream.
        /// </summary>
        private Stream CreateEntryInputStream(string stEntry, string stExtension)
        {
            string stWorkingFile = GetWorkingFilePath(stEntry, stExtension);
            if (File.Exists(stWorkingFile))
                return File.OpenRead(stWorkingFile);

            string stZipEntry = GetZipEntryPath(stEntry, stExtension);
            ZipEntry entry;
            _knownEntries.TryGetValue(stZipEntry.ToLowerInvariant(), out entry);
            if (entry != null && _zipFile != null)
                return _zipFile.GetInputStream(entry);

            return null;
        }

        /// <summary>
        /// With bCommit it updates the change time, timestamp and modification counter, then writes
        /// the object's files: queued while undo, redo or a compound action is running, otherwise
        /// written to temporary files and copied over the real ones. It then copies the new state
        /// into the stored meta-object, or reloads the last committed state when an event handler
        /// asked to undo. The clone's registration is released at the end.
        /// </summary>
        private void SaveMetaObject(IMetaObject metaObject, bool bCommit, long nNewTimestamp, out bool bUndone)
        {
            Debug.Assert(metaObject != null);
            bUndone = false;

            try
            {
                if (bCommit)
                {
                    // An IUnknownObject returns at once, which also skips the release of the
                    // registration at the end of the try block.
                    if (metaObject.Object is IUnknownObject) // unknown type yet
                        return;

                    _lastChange.Update();

                    if (metaObject is MetaObject)
                    {
                        // -1 means now: the timestamp becomes DateTime.Now.Ticks, in
                        // 100-nanosecond units.
                        if (nNewTimestamp == -1L)
                            nNewTimestamp = DateTime.Now.Ticks;
                        ((MetaObject)metaObject).TimeStamp = nNewTimestamp;
                    }

                    // Update modification counters (used by StructuredView)
                    int existingModCount;
                    // The first commit sets the counter to 1. GetModificationCounter reports 0 for
                    // an object that was never committed.
                    if (_modificationCounters.TryGetValue(metaObject.ObjectGuid, out existingModCount))
                        _modificationCounters[metaObject.ObjectGuid] = existingModCount + 1;
                    else
                        _modificationCounters[metaObject.ObjectGuid] = 1;

                    // Transient objects are not saved; all others are saved to temporary files first.
                    if (!(metaObject.Object is ITransientObject))
                    {
                        // While the object may not be transient, we don't want the object to be saved if changes cannot be undone.
                        if (_undoMgr != null && (_undoMgr.InCompoundAction || _undoMgr.InUndo || _undoMgr.InRedo))
                        {
                            if (_pendingObjectsToSave == null)
                                _pendingObjectsToSave = new LDictionary<Guid, object>();

                            // The GUID is queued and nothing is written.
                            // ProcessPendingObjectsToSave writes it when the undo or compound
                            // action ends.
                            _pendingObjectsToSave[metaObject.ObjectGuid] = null;
                        }
                        else
                        {
                            // Save into temporary files
                            string workingFileMetaObject = GetWorkingFilePath(metaObject.ObjectGuid.ToString(), EXT_TEMPMETA);
                            string workingFileObject = GetWorkingFilePath(metaObject.ObjectGuid.ToString(), EXT_TEMPOBJECT);

                            bool bUndoOperation;
                            SaveToStream_MaybeUpgradeStorageProfile(workingFileMetaObject, workingFileObject,
                                                    metaObject, true, out bUndoOperation);
                            if (bUndoOperation)
                            {
                                bCommit = false;
                                bUndone = true;
                            }
                            else
                            {
                                // Commit change on disk by copying the temporary files into the target files.
                                string workingFile = GetWorkingFilePath(metaObject.ObjectGuid.ToString(), EXT_META);
                                string workingObject = GetWorkingFilePath(metaObject.ObjectGuid.ToString(), EXT_OBJECT);
                                // The real files are replaced only after both temporary files are
                                // fully written, so a failed serialization leaves the last
                                // committed files in place.
                                File.Copy(workingFileMetaObject, workingFile, true);
                                File.Copy(workingFileObject, workingObject, true);
                            }
                        }
                    }

                    // Committing a GUID cancels an earlier removal marker, so an object that is
                    // added back is not dropped on the next save.
                    DeleteWorkingFile(metaObject.ObjectGuid.ToString(), EXT_DELETED);

                    if (bCommit && ExistsObject(metaObject.ObjectGuid))
                    {
                        // Commit the change on the object to the list of meta-objects.
                        MetaObject mo = GetByGuid(metaObject.ObjectGuid);
                        Debug.Assert(mo != null);
                        // When a clone is committed, its object and properties are copied into the
                        // stored instance. The stored instance itself needs no copy.
                        if (!object.ReferenceEquals(mo, metaObject))
                        {
                            mo.SetObject(metaObject.Object, true, nNewTimestamp);
                            mo.CopyPropertiesFrom(metaObject);
                        }
                    }
                    else if (bUndone && ExistsObject(metaObject.ObjectGuid))
                    {
                        // Undo: the meta-object and its object are read back from the last
                        // committed files, or from the zip, which throws away the edit held in
                        // memory.
                        using (Stream metaObjectFile = CreateEntryInputStream(metaObject.ObjectGuid.ToString(), EXT_META))
                        using (Stream objectFile = CreateEntryInputStream(metaObject.ObjectGuid.ToString(), EXT_OBJECT))
                        {
                            IArchiveReader metaObjectReader = Common.CreateArchiveReader(metaObjectFile, 
                                                    _sharedDataStorage != null, true);
                            IArchiveReader objectReader = Common.CreateArchiveReader(objectFile, 
                                                    _sharedDataStorage != null, true);
                            MetaObject metaObj = GetByGuid(metaObject.ObjectGuid);
                            var newMetaObject = new MetaObject(_nProjectHandle);
                            if (_sharedDataStorage != null && metaObjectReader is IArchiveReader2)
                                ((IArchiveReader2)metaObjectReader).Fill(newMetaObject, _sharedDataStorage);
                            else
                                metaObjectReader.Fill(newMetaObject);
                            metaObj.CopyPropertiesFrom(newMetaObject);
                            IObject obj;
                            if (_sharedDataStorage != null && objectReader is IArchiveReader2)
                                obj = (IObject)((IArchiveReader2)objectReader).Load(_sharedDataStorage);
                            else
                                obj = (IObject)objectReader.Load();
                            metaObj.SetObject(obj, true, -1L);
                        }
                    }
                }

                // Releases the clone's registration, so GetObjectToModify may hand out a new
                // clone.
                _modifiableMetaObjects.Remove(metaObject.ObjectGuid);
            }
            catch (Exception e)
            {
                // Any failure surfaces as ObjectSaveException carrying only the inner message.
                throw new ObjectSaveException(Handle, metaObject.ObjectGuid, e.Message);
            }
        }

        /// <summary>
        /// Makes at most two passes. Pass 0 saves with the current profile. If either save asks for
        /// a retry, pass 1 first sets the profile to the active one and clears the skip set, then
        /// rewrites both files. An undo request ends at once with bUndoOperation true. A second
        /// retry request ends the loop with bUndoOperation false.
        /// </summary>
        private void SaveToStream_MaybeUpgradeStorageProfile(string stMetaPath, string stObjectPath,
                                    IMetaObject metaObject, bool bHandleStorageFormatIssues, out bool bUndoOperation)
        {
            bUndoOperation = false;
            for (int i = 0; i < 2; i++)
            {
                //i == 0 try save both, i == 1 upgrade profile
                if (i == 1)
                {
                    _profileInformation = new ProfileInformation(ComponentManager.Singleton.ActiveProfileName, ComponentManager.Singleton.ActiveProfile);
                    _objectsToSkipDuringSave.Clear();
                }

                // File.Create truncates, so each pass starts the temporary files from scratch.
                using (Stream fileMetaObject = File.Create(stMetaPath))
                using (Stream fileObject = File.Create(stObjectPath))
                {
                    SaveToStreamResult resultMetaObject = SaveToStream(fileMetaObject, metaObject, metaObject.ObjectGuid,
                            !(_sharedDataStorage == null), null, null, bHandleStorageFormatIssues);
                    switch (resultMetaObject)
                    {
                        case SaveToStreamResult.RetryWithUpgradedStorageProfile:
                            continue;
                        case SaveToStreamResult.UndoOperation:
                            bUndoOperation = true;
                            return;
                        default:
                            SaveToStreamResult resultObject = SaveToStream(fileObject, metaObject.Object, metaObject.ObjectGuid,
                                                !(_sharedDataStorage == null), null, null, bHandleStorageFormatIssues);
                            switch (resultObject)
                            {
                                case SaveToStreamResult.SavedSuccessfully:
                                    bUndoOperation = false;
                                    return;
                                case SaveToStreamResult.RetryWithUpgradedStorageProfile:
                                    continue;
                                case SaveToStreamResult.UndoOperation:
                                    bUndoOperation = true;
                                    return;
                            }
                            break;
                    }
                }
            }
        }

        private void DeleteWorkingFile(string stEntry, string stExtension)
        {
            string stWorkingFile = GetWorkingFilePath(stEntry, stExtension);
            if (File.Exists(stWorkingFile))
                File.Delete(stWorkingFile);
        }

        private void DeleteWorkingFolder()
        {
            if (Directory.Exists(_stWorkingFolder))
                Directory.Delete(_stWorkingFolder, true);
        }

        /// <summary>
        /// Copies until Read returns 0, through the shared static buffer.
        /// </summary>
        private static void CopyStream(Stream sourceStream, Stream destStream)
        {
            Debug.Assert(sourceStream != null);
            Debug.Assert(destStream != null);

            int nBytesRead;
            while ((nBytesRead = sourceStream.Read(s_buffer, 0, s_buffer.Length)) > 0)
                destStream.Write(s_buffer, 0, nBytesRead);
        }

        /// <summary>
        /// Returns a copy of the child list, so callers cannot change the table. An unknown GUID
        /// gives an empty array, and Guid.Empty gives the roots.
        /// </summary>
        internal Guid[] GetSubObjectGuids(Guid objectGuid)
        {
            LList<Guid> list;
            _relationships.TryGetValue(objectGuid, out list);
            if (list != null)
                return list.ToArray();
            return new Guid[0];
        }

        /// <summary>
        /// Returns -1 for a root, for a parent that is missing or not ordered, or for a parent
        /// object that is not IOrderedSubObjects. Otherwise the parent object reports the position.
        /// </summary>
        internal int GetIndex(Guid objectGuid)
        {
            // Return the index within the parent if the parent has ordered sub-objects.
            IMetaObjectStub mo = this.GetMetaObjectStub(objectGuid);
            Debug.Assert(mo != null);
            Guid parentObjectGuid = mo.ParentObjectGuid;

            if (parentObjectGuid == Guid.Empty)
                return -1;

            if (!this.ExistsObject(parentObjectGuid))
                return -1;

            if (!this.GetOrderedSubObjects(parentObjectGuid))
                return -1;

            MetaObject parentMetaObject = GetByGuid(parentObjectGuid);
            Debug.Assert(parentMetaObject != null);
            IOrderedSubObjects orderedSubObjects = parentMetaObject.Object as IOrderedSubObjects;
            if (orderedSubObjects == null)
                return -1;

            return orderedSubObjects.GetChildIndex(objectGuid);
        }

        /// <summary>
        /// Decides from the stub's ObjectType, without going through the object itself.
        /// </summary>
        internal bool GetOrderedSubObjects(Guid objectGuid)
        {
            IMetaObjectStub mo = this.GetMetaObjectStub(objectGuid);
            Debug.Assert(mo != null);
            return typeof(IOrderedSubObjects).IsAssignableFrom(mo.ObjectType);
        }

        /// <summary>
        /// Loads only when metaObject is the stored instance and has no object yet. A clone just
        /// receives the stored instance's object. Data comes from the working file or zip entry,
        /// or, when neither exists, from the project source node. Any read failure becomes an
        /// UnknownObject carrying the exception. bRemember is false only for objects from a
        /// Temporary source.
        /// </summary>
        internal void LoadObject(MetaObject metaObject, out bool bRemember)
        {
            if (metaObject == null)
                throw new ArgumentNullException("metaObject");
            bRemember = true;

            bool bNotifyObjectLoaded = true;
            bool bChanged = false;
            if (!s_objectMgr.ExistsProject(metaObject.ProjectHandle))
                return;

            // Idle processing is switched off while loading and the previous value is restored in
            // finally, so nested loads restore it correctly.
            bool bSuppressIdle = _bSuppressIdle;
            _bSuppressIdle = true;
            try
            {
                MetaObject current = GetByGuid(metaObject.ObjectGuid);
                Debug.Assert(current != null);

                // If the provided meta-object instance is the current instance, replace the object and raise events.
                if (object.ReferenceEquals(current, metaObject) && current.CurrentObjectReference == null)
                {
                    LoadArchiveReporter reporter = new LoadArchiveReporter();
                    IObject obj;
                    bool bIsUnknownDueToError;
                    try
                    {
                        using (Stream objectStream = CreateEntryInputStream(metaObject.ObjectGuid.ToString(), EXT_OBJECT))
                        {
                            if (objectStream != null)
                            {
                                Debug.Assert(objectStream != null);

                                IArchiveReader reader = Common.CreateArchiveReader(objectStream, _sharedDataStorage != null, true);
                                Debug.Assert(reader != null);
                                // With shared storage, a reader that lacks both IArchiveReader3
                                // and IArchiveReader2 yields an UnknownObject and does not read
                                // the data.
                                if (_sharedDataStorage != null)
                                {
                                    if (reader is IArchiveReader3)
                                        obj = (IObject)((IArchiveReader3)reader).Load(_sharedDataStorage, reporter);
                                    else if (reader is IArchiveReader2)
                                        obj = (IObject)((IArchiveReader2)reader).Load(_sharedDataStorage);
                                    else
                                        obj = new UnknownObject();
                                }
                                else
                                {
                                    if (reader is IArchiveReader3)
                                        obj = (IObject)((IArchiveReader3)reader).Load(reporter);
                                    else
                                        obj = (IObject)reader.Load();
                                }
                            }
                            else
                            {
                                Debug.Assert(_projectSource != null, "projectsource null on LoadObject");
                                IProjectSourceNode node = _projectSource[metaObject.ObjectGuid];
                                // ObjectLoaded is not raised for a node that was already accessed,
                                // or when the source does not load lazily.
                                if (node.Accessed || !_projectSource.Flags.HasFlag(ProjectSourceFlags.LazyLoad))
                                    bNotifyObjectLoaded = false;
                                obj = node.GetObject();
                                if (_projectSource.Flags.HasFlag(ProjectSourceFlags.Temporary))
                                    bRemember = false;
                                else
                                {
                                    node.MarkAsTaken();
                                    // A writeable, non-temporary source has its objects committed
                                    // into working files, through the SaveMetaObject call below.
                                    if (_projectSource.Flags.HasFlag(ProjectSourceFlags.Writeable))
                                        bChanged = true;
                                }
                            }

                            bIsUnknownDueToError = false;
                        }
                    }
                    catch (Exception e)
                    {
                        obj = new UnknownObject(e);
                        bIsUnknownDueToError = true;
                    }

                    if ((reporter != null && reporter.ReportUnknownDataWarning)
                        || obj is UnknownObject)
                    {
                        // Only one GUID is kept. A later object with unknown data replaces an
                        // earlier one before OnIdle raises the warning.
                        _raiseUnknownDataWarningForObjectGuid = metaObject.ObjectGuid;
                    }

                    current.SetObject(obj, bIsUnknownDueToError, -1L);
                }

                if (!object.ReferenceEquals(metaObject, current))
                    metaObject.SetObject(current.Object, false, -1L);

                if (bChanged)
                {
                    bool dummy;
                    SaveMetaObject(metaObject, true, metaObject.TimeStamp, out dummy);
                }

                // Recorded even when nothing was read, for example for a clone, so IsLoadFinished
                // counts each GUID once.
                _loadedObjectGuids.Add(metaObject.ObjectGuid);

                if (bNotifyObjectLoaded)
                    s_objectMgr.RaiseObjectLoaded(metaObject.ProjectHandle, metaObject.ObjectGuid);
            }
            finally
            {
                _bSuppressIdle = bSuppressIdle;
            }
        }

        /// <summary>
        /// Does nothing while idle processing is suppressed or a modal form is open. It raises the
        /// deferred unknown-data warning, stopping if a handler closed the project. It then
        /// lazy-loads until the queue is empty or about 0.1 s has passed. Within the same budget a
        /// writeable source pushes more objects, and a source with none left is disposed and
        /// dropped. Last comes one memory-optimization step of the undo manager.
        /// </summary>
        private void OnIdle(object sender, EventArgs e)
        {
            if (_bSuppressIdle)
                return;

            try
            {
                // Nothing is done while a modal form is shown (under Mono the active form is not
                // the modal one where no window manager focuses it). Errors from reading the forms
                // are ignored.
                foreach (Form form in Application.OpenForms)
                    if (form.Modal)
                        return;
            }
            catch
            {
            }

            if (_raiseUnknownDataWarningForObjectGuid != Guid.Empty)
            {
                UnknownDataWarningEventArgs e2 = new UnknownDataWarningEventArgs(_nProjectHandle, _raiseUnknownDataWarningForObjectGuid);
                _raiseUnknownDataWarningForObjectGuid = Guid.Empty;
                s_objectMgr.RaiseUnknownDataWarning(e2);

                if (!s_objectMgr.ExistsProject(_nProjectHandle))
                    return; // Project has been closed by the warning handler
            }

            // Despite its name, this holds the start time of the pass in ticks. 1,000,000 ticks is
            // 0.1 s.
            long maxProcessingTime = DateTime.Now.Ticks;
            for (; ; )
            {
                if (LazyLoadNextObject() == null)
                    break;
                if (DateTime.Now.Ticks - maxProcessingTime > 1000000L)  // Give user 0.1s to do anything (redraw etc.), then continue with lazy loading
                    break;
            }

            if (_projectSource != null)
            {
                bool bSourceHasMoreObjects = _projectSource.HasUntakenObjects;
                if (_projectSource.Flags.HasFlag(ProjectSourceFlags.Writeable))
                {
                    // Each PushOneUntakenObject call reports whether the source still has untaken
                    // objects.
                    while (bSourceHasMoreObjects && DateTime.Now.Ticks - maxProcessingTime <= 1000000L)
                        bSourceHasMoreObjects = _projectSource.PushOneUntakenObject();
                }

                if (!bSourceHasMoreObjects)
                {
                    if (_projectSource != null)
                        _projectSource.Dispose();
                    _projectSource = null;
                }
            }

            if (_undoMgr != null)
                _undoMgr.OptimizeMemoryOneStep();
        }

        /// <summary>
        /// Writes every queued object to temporary files. If any save asks for undo, the last undo
        /// step is reverted, every queued object is reloaded from its committed files, and the undo
        /// history and all editors are reset. Otherwise each temporary file is copied over its real
        /// file. The queue is emptied afterwards in both cases.
        /// </summary>
        private void ProcessPendingObjectsToSave(bool bHandleStorageFormatIssues)
        {
            if (_pendingObjectsToSave == null)
                return;

            IProgressCallback progress = null;
            long milliSecFirstLoop = DateTime.Now.Ticks;
            try
            {
                var fileNameDictionary = new LDictionary<Guid, string[]>();
                bool bUndo = false;

                foreach (Guid objectGuid in _pendingObjectsToSave.Keys)
                {
                    if (progress == null)
                    {
                        // Enable progress bar after 0.5 seconds
                        long currentTicks = DateTime.Now.Ticks;
                        // 5,000,000 ticks is 0.5 s, so short flushes never show a progress bar.
                        if (currentTicks - milliSecFirstLoop > 5000000L)
                        {
                            progress = SystemInstances.Engine.StartLengthyOperation();
                            if (progress != null)
                            {
                                string taskName = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CommittingObjects");
                                string itemUnit = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "UnitObjects");
                                progress.NextTask(taskName, _pendingObjectsToSave.Count, itemUnit);
                            }
                        }
                    }

                    // Objects removed since they were queued are skipped.
                    if (!ExistsObject(objectGuid))
                    {
                        if (progress != null)
                            progress.TaskProgress(String.Empty);
                        continue;
                    }

                    MetaObject metaObject = GetByGuid(objectGuid);
                    Debug.Assert(metaObject != null);
                    if (progress != null)
                        progress.TaskProgress(metaObject.Name);

                    try
                    {
                        string workingFileMetaObject = GetWorkingFilePath(objectGuid.ToString(), EXT_TEMPMETA);
                        string workingFileObject = GetWorkingFilePath(objectGuid.ToString(), EXT_TEMPOBJECT);
                        string fileMetaObject = GetWorkingFilePath(metaObject.ObjectGuid.ToString(), EXT_META);
                        string fileObject = GetWorkingFilePath(metaObject.ObjectGuid.ToString(), EXT_OBJECT);
                        fileNameDictionary[objectGuid] = new string[] { workingFileMetaObject, fileMetaObject, workingFileObject, fileObject };

                        bool bUndoOperation;
                        SaveToStream_MaybeUpgradeStorageProfile(workingFileMetaObject, workingFileObject,
                                                    metaObject, bHandleStorageFormatIssues, out bUndoOperation);

                        // A single undo request is enough to take the undo branch for all queued
                        // objects.
                        bUndo = bUndo || bUndoOperation;
                    }
                    catch (Exception e)
                    {
                        throw new ObjectSaveException(Handle, objectGuid, e.Message);
                    }
                }

                if (bUndo) // if one or more object need the "undo" operation
                {
                    // undo all pending objects and delete temporary files
                    LDictionary<Guid, object> savedPendingObjects = _pendingObjectsToSave;
                    try
                    {
                        // Prevent clients from receiving events for (pending) changes
                        // that should not be recorded in the first place.
                        _pendingObjectsToSave = null;
                        // Errors from the undo are ignored. The queue saved above is restored in
                        // finally for the reload step below.
                        _undoMgr.Undo();
                    }
                    catch { }
                    finally
                    {
                        _pendingObjectsToSave = savedPendingObjects;
                    }

                    foreach (KeyValuePair<Guid, string[]> entry in fileNameDictionary)
                    {
                        Guid objectGuid = entry.Key;
                        if (ExistsObject(objectGuid))
                        {
                            using (Stream metaObjectFile = CreateEntryInputStream(objectGuid.ToString(), EXT_META))
                            using (Stream objectFile = CreateEntryInputStream(objectGuid.ToString(), EXT_OBJECT))
                            {
                                IArchiveReader metaObjectReader = Common.CreateArchiveReader(metaObjectFile, 
                                                        _sharedDataStorage != null, true);
                                IArchiveReader objectReader = Common.CreateArchiveReader(objectFile, 
                                                        _sharedDataStorage != null, true);
                                MetaObject metaObj = GetByGuid(objectGuid);
                                var newMetaObject = new MetaObject(_nProjectHandle);
                                if (_sharedDataStorage != null && metaObjectReader is IArchiveReader2)
                                    ((IArchiveReader2)metaObjectReader).Fill(newMetaObject, _sharedDataStorage);
                                else
                                    metaObjectReader.Fill(newMetaObject);
                                metaObj.CopyPropertiesFrom(newMetaObject);
                                IObject obj;
                                if (_sharedDataStorage != null && objectReader is IArchiveReader2)
                                    obj = (IObject)((IArchiveReader2)objectReader).Load(_sharedDataStorage);
                                else
                                    obj = (IObject)objectReader.Load();
                                metaObj.SetObject(obj, true, -1L);
                            }
                        }
                    }

                    // The history is cleared because the objects were reset from disk outside the
                    // undo manager, and every editor reloads to show that state.
                    _undoMgr.Clear();

                    foreach (IEditor editor in SystemInstances.Engine.EditorManager.GetEditors())
                        editor.Reload();
                }
                else
                {
                    // move temporary files to normal files
                    foreach (KeyValuePair<Guid, string[]> entry in fileNameDictionary)
                    {
                        // Each array holds { temp meta, meta, temp object, object }, so entries
                        // 0→1 and 2→3 commit the two files.
                        File.Copy(entry.Value[0], entry.Value[1], true);
                        File.Copy(entry.Value[2], entry.Value[3], true); 
                    }
                }

                _pendingObjectsToSave = null;
            }
            finally
            {
                if (progress != null)
                    progress.Finish();
            }
        }

        /// <summary>
        /// Raises ProjectDirtyChanged only when the undo manager's dirty flag differs from the last
        /// value seen.
        /// </summary>
        private void TrackDirtyFlag()
        {
            if (_undoMgr.Dirty != _bOldDirty)
            {
                _bOldDirty = _undoMgr.Dirty;
                s_objectMgr.RaiseProjectDirtyChanged(_nProjectHandle);
            }
        }

        /// <summary>
        /// Takes the head of the queue, loads it if needed and returns its name. It returns null
        /// when the queue is empty, when the head GUID is not in the project, or when loading
        /// throws, since the error is swallowed. OnIdle stops its pass on null.
        /// </summary>
        private string LazyLoadNextObject()
        {
            if (_lazyLoadingObjects.Count > 0)
            {
                Guid nextObjectGuid = _lazyLoadingObjects[0];
                MetaObject mo;
                _metaObjects.TryGetValue(nextObjectGuid, out mo);
                if (mo != null)
                {
                    try
                    {
                        if (!mo.IsObjectLoaded)
                        {
                            bool bDummy;
                            LoadObject(mo, out bDummy);
                        }
                        return mo.Name;
                    }
                    catch { }
                    finally
                    {
                        // Load handlers may close the project. The head is removed only if the
                        // project still exists, and the call that empties the queue raises
                        // ProjectLoadFinished.
                        if (s_objectMgr.ExistsProject(_nProjectHandle))
                        {
                            _lazyLoadingObjects.RemoveAt(0);
                            if (_lazyLoadingObjects.Count == 0)
                                RaiseProjectLoadFinished(_nProjectHandle);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Advances to a new task. If the callback is abortable and the user is aborting, it throws
        /// CancelledByUserException, which unwinds the whole load or save.
        /// </summary>
        private void NotifyNextTask(IProgressCallback callback, string stTask, int nItemsTotal, string stItemsUnit)
        {
            if (callback != null)
            {
                callback.NextTask(stTask, nItemsTotal, stItemsUnit);
                if (callback.Abortable && callback.Aborting)
                    throw new CancelledByUserException();
            }
        }

        /// <summary>
        /// Reports one item and applies the same abort check as NotifyNextTask.
        /// </summary>
        private void NotifyTaskProgress(IProgressCallback callback, string stItem)
        {
            if (callback != null)
            {
                callback.TaskProgress(stItem);
                if (callback.Abortable && callback.Aborting)
                    throw new CancelledByUserException();
            }
        }

        /// <summary>
        /// Returns the exception instead of throwing, so callers decide. An empty namespace is
        /// never checked. A sibling under the same parent in the same namespace with the same name,
        /// ignoring case and leaving out objectGuid itself, gives ObjectNameNotUniqueException:
        /// "FOO" clashes with "Foo" in the same namespace but not in another. Then the checkers are
        /// asked.
        /// </summary>
        private Exception CheckNameConflict(Guid parentObjectGuid, Guid objectGuid, Guid namespaceGuid, IObject obj, string stName)
        {
            if (namespaceGuid != Guid.Empty)
            {
                LList<Guid> list;
                _relationships.TryGetValue(parentObjectGuid, out list);
                if (list != null)
                {
                    foreach (Guid guid in list)
                    {
                        MetaObject mo = GetByGuid(guid);
                        Debug.Assert(mo != null);
                        if (mo.Namespace == namespaceGuid && string.Compare(mo.Name, stName, StringComparison.OrdinalIgnoreCase) == 0 &&
                                                            guid != objectGuid)
                            return new ObjectNameNotUniqueException(Handle, objectGuid, stName);
                    }
                }
                string errorMessage;
                if (!CheckNameConflictUsingCheckers(parentObjectGuid, namespaceGuid, obj, stName, out errorMessage))
                {
                    if (errorMessage != null)
                        return new ObjectNameInvalidException(Handle, objectGuid, stName, errorMessage);
                    else
                        return new ObjectNameInvalidException(Handle, objectGuid, stName);
                }
            }

            return null;
        }

        /// <summary>
        /// This method and the others below it pass one event to every structured view created so
        /// far.
        /// </summary>
        internal void ForeachStructuredViewRaiseObjectAdded(ObjectEventArgs e)
        {
            foreach (StructuredView view in _structuredViews.Values)
                view.HandleObjectAdded(e);
        }

        internal void ForeachStructuredViewRaiseObjectLoaded(ObjectEventArgs e)
        {
            foreach (StructuredView view in _structuredViews.Values)
                view.HandleObjectLoaded(e);
        }

        internal void ForeachStructuredViewRaiseObjectModified(ObjectModifiedEventArgs e)
        {
            foreach (StructuredView view in _structuredViews.Values)
                view.HandleObjectModified(e);
        }

        internal void ForeachStructuredViewRaiseObjectMoved(ObjectMovedEventArgs e)
        {
            foreach (StructuredView view in _structuredViews.Values)
                view.HandleObjectMoved(e);
        }

        internal void ForeachStructuredViewRaiseObjectPropertyModified(ObjectPropertyEventArgs e)
        {
            foreach (StructuredView view in _structuredViews.Values)
                view.HandleObjectPropertyModified(e);
        }

        internal void ForeachStructuredViewRaiseObjectRemoved(ObjectRemovedEventArgs e)
        {
            foreach (StructuredView view in _structuredViews.Values)
                view.HandleObjectRemoved(e);
        }

        internal void ForeachStructuredViewRaiseObjectRenamed(ObjectRenamedEventArgs e)
        {
            foreach (StructuredView view in _structuredViews.Values)
                view.HandleObjectRenamed(e);
        }

        internal void ForeachStructuredViewRaiseObjectAdding(ObjectAddingEventArgs e, ParentInfo parentInfo)
        {
            foreach (StructuredView view in _structuredViews.Values)
                view.HandleObjectAdding(e, parentInfo);
        }

        internal bool ObjectModificationRecording { get { return _bObjectModificationRecording; } }

        internal UndoSetObjectNotificationHandler UndoSetObjectNotificationHandler { get { return _undoSetObjectNotificationHandler; } }

        /// <summary>
        /// The recording flag and the notification handler are always set together.
        /// </summary>
        internal void SetObjectModificationRecording(bool bRecording, UndoSetObjectNotificationHandler undoNotificationHandler)
        {
            _bObjectModificationRecording = bRecording;
            _undoSetObjectNotificationHandler = undoNotificationHandler;
        }

        internal ProjectCompressionLevel CompressionLevel
        {
            get { return _compressionLevel; }
            set { _compressionLevel = value; }
        }

        internal ISharedDataStorage SharedDataStorage
        { 
            get { return _sharedDataStorage; } 
        }

        /// <summary>
        /// Returns false, with both outputs null, when the project has no profile information.
        /// </summary>
        internal bool GetProfile(out Profile profile, out string stProfileName)
        {
            if (_profileInformation != null)
            {
                profile = _profileInformation.Profile;
                stProfileName = _profileInformation.Name;
                return true;
            }

            profile = null;
            stProfileName = null;
            return false;
        }

        internal ProjectStructure ProjectStructure
        {
            get
            {
                // Created on first use. The undo handlers below reach it through this property.
                if (_projectStructure == null)
                    _projectStructure = new ProjectStructure(this);
                return _projectStructure;
            }
        }

        internal int GetModificationCounter(Guid objectGuid)
        {
            int existingModCount;
            if (_modificationCounters.TryGetValue(objectGuid, out existingModCount))
                return existingModCount;
            return 0;
        }

        /// <summary>
        /// Accepts only the concrete DongleEncryption type, which carries the secret data used for
        /// the key. Password encryption is dropped.
        /// </summary>
        internal void EnableDongleEncryption(IDongleEncryption dongleEncryption)
        {
            if (dongleEncryption == null)
                throw new ArgumentNullException("dongleEncryption");
            if (!(dongleEncryption is DongleEncryption))
                throw new ArgumentException("You must use CreateDongleEncryption() or GetDongleEncryption() to create an instance of dongleEncryption");

            _dongleEncryption = (DongleEncryption)dongleEncryption;
            _stEncryptionPassword = null;
        }

        internal IDongleEncryption GetDongleEncryption()
        {
            if (_dongleEncryption == null)
                return null;
            // Returns a Clone, not the stored instance.
            return (IDongleEncryption)_dongleEncryption.Clone();
        }

        internal void HandleUndoMgrActionPerformed(UndoEventArgs e)
        {
            TrackDirtyFlag();
        }

        /// <summary>
        /// After an undo, queued writes are flushed without storage-format handling, so no
        /// profile-upgrade events are raised.
        /// </summary>
        internal void HandleUndoMgrActionUndone(UndoEventArgs e)
        {
            TrackDirtyFlag();
            ProcessPendingObjectsToSave(false);
            this.ProjectStructure.HandleUndoMgrActionUndone(e);
        }

        /// <summary>
        /// Same flush as after an undo, also without storage-format handling.
        /// </summary>
        internal void HandleUndoMgrActionRedone(UndoEventArgs e)
        {
            TrackDirtyFlag();
            ProcessPendingObjectsToSave(false);
            this.ProjectStructure.HandleUndoMgrActionRedone(e);
        }

        internal void HandleUndoMgrBeforeActionUndo(UndoEventArgs e)
        {
        }

        internal void HandleUndoMgrBeforeActionRedo(UndoEventArgs e)
        {
        }

        internal void HandleUndoMgrBeforeBeginCompoundAction(EventArgs e)
        {
        }

        internal void HandleUndoMgrAfterEndCompoundAction(EventArgs e)
        {
            this.ProjectStructure.HandleUndoMgrAfterEndCompoundAction(e);
        }

        /// <summary>
        /// At the end of a compound action the queued writes are flushed with format handling on.
        /// This is the one flush that may raise the upgrade or undo events.
        /// </summary>
        internal void HandleUndoMgrAfterEndCompoundAction2(EventArgs e)
        {
            ProcessPendingObjectsToSave(true);
            this.ProjectStructure.HandleUndoMgrAfterEndCompoundAction2(e);
        }

        internal ITransactionObjectData CreateTransactionObjectData()
        {
            return new TransitionObjectData(this);
        }

        internal void ForceUpgradeStorageProfile()
        {
            // Later saves in SaveToStream then see the active profile and write without
            // conversion.
            _profileInformation = new ProfileInformation(ComponentManager.Singleton.ActiveProfileName, ComponentManager.Singleton.ActiveProfile);
        }

        /// <summary>
        /// Records the object's parent GUID and, for each structured view where the object sits in
        /// a folder, that folder's GUID.
        /// </summary>
        internal ParentInfo CreateParentInfo(Guid objectGuid)
        {
            IMetaObjectStub node = GetMetaObjectStub(objectGuid);
            Debug.Assert(node != null);
            ParentInfo p = new ParentInfo(node.ParentObjectGuid);
            foreach (Guid structuredViewGuid in this.StructuredViews)
            {
                IStructuredView structuredView = this.GetStructuredView(structuredViewGuid);
                Debug.Assert(structuredView != null);
                ISVNode svNode = structuredView.GetNode(objectGuid);
                if (svNode != null && svNode.Parent != null && svNode.Parent.IsFolder)
                {
                    p.SetFolderObjectGuid(structuredViewGuid, svNode.Parent.ObjectGuid);
                }
            }
            return p;
        }

        #endregion

        #region Fields/Memers

        /// <summary>
        /// Keeps copies of an object's committed .meta and .object data in temporary files during a
        /// transaction. RestoreAll loads them back into the meta-objects and raises set and
        /// modified events. CommitAll only discards the copies. Both end by deleting the temporary
        /// files and emptying the lists.
        /// </summary>
        private class TransitionObjectData : ITransactionObjectData
        {
            private Project _project;
            private LDictionary<Guid, string> _metaDataFiles = new LDictionary<Guid, string>();
            private LDictionary<Guid, string> _objectDataFiles = new LDictionary<Guid, string>();

            private static readonly byte[] BUFFER = new byte[1024768];

            internal TransitionObjectData(Project project)
            {
                if (project == null)
                    throw new ArgumentNullException("project");

                _project = project;
            }

            #region ITransactionObjectData Members

            public void Store(Guid objectGuid)
            {
                // Only the first Store per GUID is kept, so the snapshot reflects the state before
                // the transaction's first change.
                if (_metaDataFiles.ContainsKey(objectGuid))
                    return;

                Stream stream = _project.CreateEntryInputStream(objectGuid.ToString(), Project.EXT_META);
                // An object with no .meta data, either as a working file or in the zip, is not
                // stored, and RestoreAll leaves it alone.
                if (stream == null)
                    return;

                // save meta object
                string metaObjectFileName = Path.GetTempFileName();
                try
                {
                    using (Stream metaObjectFile = File.Create(metaObjectFileName))
                    {
                        int nBytesRead;
                        while ((nBytesRead = stream.Read(TransitionObjectData.BUFFER, 0, TransitionObjectData.BUFFER.Length)) > 0)
                            metaObjectFile.Write(TransitionObjectData.BUFFER, 0, nBytesRead);
                    }
                }
                finally
                {
                    stream.Close();
                }

                // save object
                string objectFileName = Path.GetTempFileName();
                using (Stream objectStream = _project.CreateEntryInputStream(objectGuid.ToString(), Project.EXT_OBJECT))
                using (Stream objectFile = File.Create(objectFileName))
                {
                    int nBytesRead;
                    while ((nBytesRead = objectStream.Read(TransitionObjectData.BUFFER, 0, TransitionObjectData.BUFFER.Length)) > 0)
                        objectFile.Write(TransitionObjectData.BUFFER, 0, nBytesRead);
                }

                _metaDataFiles[objectGuid] = metaObjectFileName;
                _objectDataFiles[objectGuid] = objectFileName;
            }

            /// <summary>
            /// Objects removed during the transaction are skipped. The others are read back with
            /// the same reader choice as in SaveMetaObject and set on the stored meta-object, and
            /// clients are notified with this instance as the source.
            /// </summary>
            public void RestoreAll()
            {
                foreach (Guid objectGuid in _metaDataFiles.Keys)
                {
                    if (!_project.ExistsObject(objectGuid))
                        continue;

                    string fileNameMetaObject = _metaDataFiles[objectGuid];
                    string fileNameObject = _objectDataFiles[objectGuid];

                    // restore meta object
                    using (Stream metaObjectFile = File.OpenRead(fileNameMetaObject))
                    using (Stream objectFile = File.OpenRead(fileNameObject))
                    {
                        // load meta object
                        IArchiveReader metaObjectReader = Common.CreateArchiveReader(metaObjectFile, 
                                                _project._sharedDataStorage != null, true);
                        IArchiveReader objectReader = Common.CreateArchiveReader(objectFile, 
                                                _project._sharedDataStorage != null, true);
                        MetaObject metaObj = _project.GetByGuid(objectGuid);
                        var newMetaObject = new MetaObject(_project.Handle);
                        if (_project._sharedDataStorage != null && metaObjectReader is IArchiveReader2)
                            ((IArchiveReader2)metaObjectReader).Fill(newMetaObject, _project._sharedDataStorage);
                        else
                            metaObjectReader.Fill(newMetaObject);
                        metaObj.CopyPropertiesFrom(newMetaObject);
                        IObject obj;
                        if (_project._sharedDataStorage != null && objectReader is IArchiveReader2)
                            obj = (IObject)((IArchiveReader2)objectReader).Load(_project._sharedDataStorage);
                        else
                            obj = (IObject)objectReader.Load();
                        metaObj.SetObject(obj, true, -1L);
                        s_objectMgr.RaiseObjectSet(new ObjectSetEventArgs(metaObj, true, metaObj.TimeStamp, true, this));
                        s_objectMgr.RaiseObjectModified(new ObjectModifiedEventArgs(metaObj.ProjectHandle, metaObj.ObjectGuid, this));
                    }
                }

                DeleteTempFiles();
            }

            public void CommitAll()
            {
                DeleteTempFiles();
            }

            #endregion

            #region Helper methods

            /// <summary>
            /// Delete errors are ignored. The lists are emptied anyway, so a later Store records
            /// new copies.
            /// </summary>
            private void DeleteTempFiles()
            {
                // clean up cache
                foreach (string stMetaObjectFile in _metaDataFiles.Values)
                {
                    try
                    {
                        File.Delete(stMetaObjectFile);
                    }
                    catch
                    {
                    }
                }
                foreach (string stObjectFile in _objectDataFiles.Values)
                {
                    try
                    {
                        File.Delete(stObjectFile);
                    }
                    catch
                    {
                    }
                }

                // make sure cache is really clean
                _metaDataFiles.Clear();
                _objectDataFiles.Clear();
            }

            #endregion
        }

        #endregion

        private int _nProjectHandle;
        private string _stWorkingFolder;
        private string _stEncryptionPassword;
        private DongleEncryption _dongleEncryption;
        /// <summary>
        /// Zip entries named *.object, *.meta or *.auxiliary, keyed by lower-case name.
        /// </summary>
        private LDictionary<string, ZipEntry> _knownEntries = new LDictionary<string, ZipEntry>();
        /// <summary>
        /// Entries with any other extension, copied to the zip unchanged on each Save.
        /// </summary>
        private LDictionary<string, ZipEntry> _unknownEntries = new LDictionary<string, ZipEntry>();
        /// <summary>
        /// The project's objects by GUID. Every object lookup and count goes through this
        /// dictionary.
        /// </summary>
        private LDictionary<Guid, MetaObject> _metaObjects = new LDictionary<Guid, MetaObject>();
        /// <summary>
        /// The clone handed out for editing per GUID, at most one each.
        /// </summary>
        private LDictionary<Guid, MetaObject> _modifiableMetaObjects = new LDictionary<Guid, MetaObject>();
        /// <summary>
        /// Parent GUID to its ordered child GUIDs. Roots are stored under Guid.Empty.
        /// </summary>
        private LDictionary<Guid, LList<Guid>> _relationships = new LDictionary<Guid, LList<Guid>>();
        /// <summary>
        /// The loaded archive, still read for objects and auxiliary entries that have no working
        /// file.
        /// </summary>
        private ZipFile _zipFile;
        /// <summary>
        /// Names of auxiliary entries, used as a set. Values are always empty strings.
        /// </summary>
        private StringDictionary _auxiliaryFiles = new StringDictionary();
        /// <summary>
        /// GUIDs still to be loaded, taken from the front by LazyLoadNextObject.
        /// </summary>
        private LList<Guid> _lazyLoadingObjects = new LList<Guid>();
        private UndoManager _undoMgr;
        private LDictionary<Guid, StructuredView> _structuredViews = new LDictionary<Guid, StructuredView>();
        private LastChange _lastChange = new LastChange();
        private bool _bOldDirty;
        /// <summary>
        /// Shared by every reporter that SaveToStream creates.
        /// </summary>
        private LDictionary<Guid, object> _lossOfDataAlreadyReported = new LDictionary<Guid, object>();
        private LDictionary<Guid, int> _modificationCounters = new LDictionary<Guid, int>();
        /// <summary>
        /// Set while LoadObject runs, so OnIdle returns at once.
        /// </summary>
        private bool _bSuppressIdle;
        /// <summary>
        /// Guid.Empty means no warning is waiting for OnIdle.
        /// </summary>
        private Guid _raiseUnknownDataWarningForObjectGuid = Guid.Empty;
        private bool _bObjectModificationRecording;
        private UndoSetObjectNotificationHandler _undoSetObjectNotificationHandler;
        private ProjectCompressionLevel _compressionLevel;
        private ISharedDataStorage _sharedDataStorage;
        /// <summary>
        /// Null whenever _metaObjects has changed since GetAllObjects last built the array.
        /// </summary>
        private Guid[] _allObjectsCache;
        /// <summary>
        /// Filled by SaveWithoutEncryption's trial pass and cleared when the profile is upgraded.
        /// </summary>
        private LDictionary<Guid, object> _objectsToSkipDuringSave = new LDictionary<Guid, object>();
        /// <summary>
        /// Compared with _objectsToBeLoaded in IsLoadFinished.
        /// </summary>
        private LHashSet<Guid> _loadedObjectGuids = new LHashSet<Guid>();
        /// <summary>
        /// Null when nothing is queued.
        /// </summary>
        private LDictionary<Guid, object> _pendingObjectsToSave; // listing of modified objects during undo operations that need to be stored
        private ProfileInformation _profileInformation;
        private ProjectStructure _projectStructure;
        private int _objectsToBeLoaded;
        /// <summary>
        /// Set to null by OnIdle once the source has no untaken objects left.
        /// </summary>
        private IProjectSource _projectSource;

        /// <summary>
        /// Extensions are stored without the dot. GetWorkingFilePath and GetZipEntryPath add it.
        /// </summary>
        private static readonly string EXT_OBJECT = "object";
        private static readonly string EXT_META = "meta";
        private static readonly string EXT_AUXILIARY = "auxiliary";
        private static readonly string EXT_DELETED = "deleted";
        private static readonly string EXT_TEMPOBJECT = "tempobject";
        private static readonly string EXT_TEMPMETA = "tempmeta";
        /// <summary>
        /// The shared tables are stored under these auxiliary entry names.
        /// </summary>
        private static readonly string SHARED_DATA_STORAGE_STRING_TABLE = "__shared_data_storage_string_table__";
        private static readonly string SHARED_DATA_STORAGE_SCHEMA_TABLE = "__shared_data_storage_schema_table__";

        private static readonly ObjectManager s_objectMgr = (ObjectManager)SystemInstances.ObjectMgr;
        /// <summary>
        /// Filled once by the static constructor and shared by every project.
        /// </summary>
        private static LList<IObjectNameConflictChecker> s_objectNameConflictCheckers = new LList<IObjectNameConflictChecker>();

        /// <summary>
        /// Guid.ToByteArray gives 16 bytes, which matches MAGIC_SIZE in Load.
        /// </summary>
        private static readonly byte[] ENCRYPTION_MAGIC = new Guid("{00A80513-758B-4e0b-9EDE-5AA029530F3A}").ToByteArray();
        /// <summary>
        /// Reused by every copy loop in this class, across all projects.
        /// </summary>
        private static readonly byte[] s_buffer = new byte[1048576]; // 1 MB
        private static readonly byte[] DONGLE_MAGIC = new Guid("{A18D0139-2E39-4019-9AF6-5202425B6D87}").ToByteArray();
        private static readonly System.Security.Cryptography.RandomNumberGenerator RNG = new System.Security.Cryptography.RNGCryptoServiceProvider();

        private static readonly  LDictionary<string, Guid> s_tempStrDict2 = new LDictionary<string, Guid>();

        /// <summary>
        /// Creates one instance of each registered name-conflict checker. A checker that fails to
        /// instantiate is left out.
        /// </summary>
        static Project()
        {
            // Initialize object name conflict checkers.
            foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IObjectNameConflictChecker).FullName, null))
            {
                try
                {
                    IObjectNameConflictChecker checker = ComponentManager.Singleton.CreateInstance(guid) as IObjectNameConflictChecker;
                    Debug.Assert(checker != null);
                    s_objectNameConflictCheckers.Add(checker);
                }
                catch
                {
                    // Ignore exception if object name conflict checker cannot be instantiated.
                }
            }
        }
    }
}
