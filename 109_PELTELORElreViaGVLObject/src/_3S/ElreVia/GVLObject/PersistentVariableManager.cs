/*
 * Keeps, for each persistent variable list object, an ordered list of persistent variable records
 * keyed by the object's Guid, and stores the whole table in the primary project as the auxiliary
 * file entry "PersistentVarLists". A single instance, built by the static constructor, subscribes
 * to object manager, language model manager and engine events. On a primary project switch it
 * reloads the table, on save it writes it back, and on project structure changes it drops lists
 * whose object no longer exists. Before compile it reconciles the declared variables with the
 * stored list, may prompt the user, and passes the object to the language model. After location it
 * records compiled sizes and gaps on the object's own entries.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;//IArchiveReader, IArchiveWriter, IArchivable
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.GVLObject
{
    /// <summary>
    /// Verwaltung der Persistenten Variablen im Arbeitsspeicher
    /// </summary>
    public class PersistentVariableManager
    {
        /// <summary>
        /// The table is created before any attach call because AttachToEngine may at once replay
        /// OnPrimaryProjectSwitched, which reads PersistentVariables through _persvartable. Without
        /// it that call would fail inside its try block, and the Changed subscription and the
        /// initial load would silently not happen.
        /// </summary>
        internal PersistentVariableManager()
        {
            _persvartable = new PersistentVariableTable();

            AttachToObjectMgr();
            AttachToLMM();
            // Attaching to the engine comes last, since it can trigger a full load for a project
            // that is already open.
            AttachToEngine();
        }

        /// <summary>
        /// The only instance. It is created once by the static constructor, so every event handler
        /// is subscribed exactly once.
        /// </summary>
        private static PersistentVariableManager s_singleton;

        /// <summary>
        /// Component identifiers passed to ComponentManager.CreateInstance by CreateArchiveWriter
        /// and CreateArchiveReader.
        /// </summary>
        private static readonly Guid GUID_NEW_BINARYARCHIVEWRITER;
        private static readonly Guid GUID_NEW_BINARYARCHIVEREADER;

        /// <summary>
        /// Both Guids are assigned before the singleton is built. Building the instance can reach
        /// ReadAuxiliaryEntry and CreateArchiveReader through the replayed project switch, and with
        /// the fields still unassigned that would ask for Guid.Empty.
        /// </summary>
        static PersistentVariableManager()
        {
            GUID_NEW_BINARYARCHIVEWRITER = new Guid("{0AC4FA61-B0F0-45ad-AC61-149FAA314427}");
            GUID_NEW_BINARYARCHIVEREADER = new Guid("{786C81E3-E4AF-43b8-A8E3-C458229C1E85}");
            s_singleton = new PersistentVariableManager();
        }
        internal static PersistentVariableManager Singleton
        {
            get { return s_singleton; }
        }

        /// <summary>
        /// Handle of the project whose structure Changed event is currently subscribed. -1 means no
        /// subscription is held.
        /// </summary>
        private int _savedHandle = -1;

        /// <summary>
        /// Shared state of the manager. ReadAuxiliaryEntry replaces the whole object, so the
        /// PersistentVariables property must be read through it each time instead of being cached.
        /// </summary>
        private PersistentVariableTable _persvartable = null;
        /// <summary>
        /// Returns the live dictionary, not a copy, so callers that add, remove or clear entries
        /// change what is saved. It is null while no primary project is open.
        /// </summary>
        public LDictionary<Guid, LList<PersVariable>> PersistentVariables
        {
            get
            {
                return _persvartable.PersistentVariables;
            }
        }
        /// <summary>
        /// Returns the stored list object itself when the key exists, so changes to it change the
        /// table. Otherwise it returns a fresh empty list that is not added to the dictionary, and
        /// this also happens when the dictionary is null.
        /// </summary>
        internal LList<PersVariable> GetPersistentVariablesByGuid(Guid guid)
        {
            if (this.PersistentVariables == null)
                return new LList<PersVariable>();

            else if (this.PersistentVariables.ContainsKey(guid))
                return this.PersistentVariables[guid];

            else
                return new LList<PersVariable>();
        }

        #region attach

        /// <summary>
        /// These three object manager events drive the persistence of the table: modification,
        /// saving the project and closing it.
        /// </summary>
        private void AttachToObjectMgr()
        {
            SystemInstances.ObjectMgr.ObjectModified += new ObjectModifiedEventHandler(this.OnObjectModified);
            SystemInstances.ObjectMgr.ProjectSaving += new ProjectSavingEventHandler(this.OnProjectSaving);
            SystemInstances.ObjectMgr.ProjectClosing += new ProjectClosingEventHandler(this.OnProjectClosing);
        }
        private void AttachToLMM()
        {
            SystemInstances.LanguageModelMgr.BeforeCompile += new CompileEventHandler(this.OnBeforeCompile);
            // AfterLocation is only available through ILanguageModelManager3. With an older
            // manager OnAfterLocation never runs, and CompiledTypeSize and GapBefore are never
            // filled in.
            if (SystemInstances.LanguageModelMgr is ILanguageModelManager3)
                (SystemInstances.LanguageModelMgr as ILanguageModelManager3).AfterLocation += new CompileEventHandler(this.OnAfterLocation);
            SystemInstances.LanguageModelMgr.BeforeClearAll += new EventHandler(this.OnClearAll);
        }
        private void AttachToEngine()
        {
            // The handler is subscribed first and then called by hand for the current primary
            // project, so a project opened before this manager existed is loaded too. oldProject
            // is null in that call.
            SystemInstances.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
            if (SystemInstances.Engine.Projects.PrimaryProject != null)
                OnPrimaryProjectSwitched(null, SystemInstances.Engine.Projects.PrimaryProject);
        }

        #endregion

        #region event methods

        /// <summary>
        /// Switches the in-memory table to the new primary project. It empties the current
        /// dictionary, moves the structure Changed subscription to the new project, and reloads the
        /// stored entry. A null new project leaves the dictionary null. Without IObjectManager8
        /// nothing is loaded and the dictionary stays cleared. Any exception is caught and ignored.
        /// </summary>
        private void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
        {
            try
            {
                // The dictionary is cleared in place, so anyone holding a reference to it also
                // sees it empty.
                if (this.PersistentVariables != null)
                    this.PersistentVariables.Clear();

                if (newProject == null)
                    _persvartable.PersistentVariables = null;

                else if (SystemInstances.ObjectMgr is IObjectManager8)
                {
                    // The unsubscription uses the remembered handle rather than oldProject. This
                    // works even when oldProject is null, as in the call from AttachToEngine.
                    if (_savedHandle != -1)
                        (SystemInstances.ObjectMgr as IObjectManager8).GetProjectStructure(_savedHandle).Changed -= new EventHandler<PSChangedEventArgs>(this.ProjectStructure_Changed);
                    IProjectStructure ps = (SystemInstances.ObjectMgr as IObjectManager8).GetProjectStructure(newProject.Handle);
                    ps.Changed += new EventHandler<PSChangedEventArgs>(this.ProjectStructure_Changed);
                    _savedHandle = newProject.Handle;

                    // ReadAuxiliaryEntry may replace _persvartable with a deserialized table. If
                    // that table arrives with a null dictionary, the next step creates an empty
                    // one, so an open project always has a non-null dictionary.
                    this.ReadAuxiliaryEntry(newProject);

                    if (_persvartable.PersistentVariables == null)
                        _persvartable.PersistentVariables = new LDictionary<Guid, LList<PersVariable>>();
                }
            }
            catch { }
        }
        /// <summary>
        /// Removes the lists of objects that no longer exist in the primary project. The Guids are
        /// collected first and removed afterwards, because removing keys while enumerating Keys
        /// throws InvalidOperationException. The project checked is always the primary project,
        /// whatever sender is.
        /// </summary>
        private void ProjectStructure_Changed(object sender, PSChangedEventArgs e)
        {
            try
            {
                if (this.PersistentVariables != null)
                {
                    int hProj = SystemInstances.Engine.Projects.PrimaryProject.Handle;

                    List<Guid> toRemove = new List<Guid>();
                    foreach (Guid guid in this.PersistentVariables.Keys)
                    {
                        if (!SystemInstances.ObjectMgr.ExistsObject(hProj, guid))
                        {
                            toRemove.Add(guid);
                        }
                    }
                    foreach (Guid guid in toRemove)
                        PersistentVariables.Remove(guid);
                }
            }
            catch { }
        }
        /// <summary>
        /// Acts only for the project whose Changed event is subscribed. Resetting _savedHandle to
        /// -1 keeps the next project switch from trying to unsubscribe from a structure that
        /// belonged to the closed project.
        /// </summary>
        private void OnProjectClosing(object sender, ProjectClosingEventArgs e)
        {
            try
            {
                if (e.ProjectHandle == _savedHandle && SystemInstances.ObjectMgr is IObjectManager8)
                {
                    IProjectStructure ps = (SystemInstances.ObjectMgr as IObjectManager8).GetProjectStructure(e.ProjectHandle);
                    ps.Changed -= new EventHandler<PSChangedEventArgs>(this.ProjectStructure_Changed);
                    _savedHandle = -1;
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes the table only when a dictionary exists. Exceptions are caught and ignored, so a
        /// failed write does not stop the save event.
        /// </summary>
        private void OnProjectSaving(object sender, ProjectSavingEventArgs e)
        {
            try
            {
                if (this.PersistentVariables != null)
                    WriteAuxiliaryEntry();
            }
            catch { }
        }

        /// <summary>
        /// Creates the archive component by its Guid and binds it to the stream. The stream must
        /// already be positioned at the data to read.
        /// </summary>
        internal static IArchiveReader CreateArchiveReader(Stream stream)
        {
            IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(GUID_NEW_BINARYARCHIVEREADER);
            reader.Initialize(stream);
            return reader;
        }
        internal static IArchiveWriter CreateArchiveWriter(Stream stream)
        {
            IArchiveWriter archiveWriter = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(GUID_NEW_BINARYARCHIVEWRITER);
            // The writer is initialized with Encoding.Default, so serialized strings depend on
            // that encoding.
            archiveWriter.Initialize(stream, Encoding.Default);
            return archiveWriter;
        }
        /// <summary>
        /// Serializes the whole table into a memory stream and stores it under "PersistentVarLists"
        /// for the primary project. It has no null checks of its own; callers check that a
        /// dictionary exists first.
        /// </summary>
        internal void WriteAuxiliaryEntry()
        {
            ChunkedMemoryStream stream = new ChunkedMemoryStream();
            IArchiveWriter writer = CreateArchiveWriter(stream);
            writer.Save(_persvartable);

            stream.Flush();
            // After writing, the stream position is at its end. Rewinding to 0 lets the stored
            // entry be read from its start.
            stream.Position = 0;
            SystemInstances.ObjectMgr.PutAuxiliaryFileEntry(SystemInstances.Engine.Projects.PrimaryProject.Handle, "PersistentVarLists", stream);
        }

        /// <summary>
        /// Loads the table of the given project from its auxiliary entry and then puts the same
        /// bytes back under the same name. If the entry is missing or reading fails, the previous
        /// table object is kept. The guard checks the primary project for null, but the reads use
        /// project.Handle.
        /// </summary>
        internal void ReadAuxiliaryEntry(IProject project)
        {
            try
            {
                if (SystemInstances.Engine.Projects.PrimaryProject != null &&
                    SystemInstances.ObjectMgr.ExistsAuxiliaryFileEntry(project.Handle, "PersistentVarLists"))
                {
                    ChunkedMemoryStream stream = new ChunkedMemoryStream();
                    IArchiveReader reader = null;

                    SystemInstances.ObjectMgr.GetAuxiliaryFileEntry(project.Handle, "PersistentVarLists", stream);
                    // GetAuxiliaryFileEntry leaves the position after the copied bytes, so it is
                    // rewound before the reader starts.
                    stream.Position = 0;

                    reader = PersistentVariableManager.CreateArchiveReader(stream);
                    // If Load returns an object that is not a PersistentVariableTable, the as cast
                    // gives null, and the check after the try block replaces it with an empty
                    // table.
                    _persvartable = (reader.Load() as PersistentVariableTable);

                    // The reader moved the position, so the stream is rewound before its full
                    // contents are written back.
                    stream.Flush();
                    stream.Position = 0;
                    SystemInstances.ObjectMgr.PutAuxiliaryFileEntry(project.Handle, "PersistentVarLists", stream);
                }
            }
            catch (Exception)
            {
            }

            // This ensures _persvartable is never null after the call, including the case where
            // the assignment above produced null.
            if (_persvartable == null)
                _persvartable = new PersistentVariableTable();
        }

        /// <summary>
        /// Looks up the resource string named st. string.Format is only applied when arguments are
        /// given, so a text with braces and no arguments is returned unformatted rather than
        /// throwing FormatException.
        /// </summary>
        internal static string I18N(string st, params object[] args)
        {
            if (args == null || args.Length == 0)
                return SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.GVLObject.Strings), st);
            else
                return string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.GVLObject.Strings), st), args);
        }

        /// <summary>
        /// Verarbeitung von persistenten Variablen: GVL Objekte
        /// </summary>
        internal void UpdatePersistentVarlist(VarPersistentObject vpo, IMetaObject moPers, IPreCompileContext4 precom, out bool bListChanged, out bool bBreakCompile, bool bCheckTypeChanges, LList<PersistentVariableManager.MMessage> messages)
        {
            // Pairs each declared variable whose type changed with its error text. They are turned
            // into Information messages only if the user cancels the type-change prompt.
            LList<Tuple<IVariable, string>> header = new LList<Tuple<IVariable, string>>();

            bBreakCompile = false;                                                  // soll die Übersetzung abgebrochen werden
            bListChanged = false;                                                   // hat sich die persistente Variablenaufstellung verändert
            
            // If no compiler version manager is registered, varMgr is null and every version flag
            // below is false.
            var varMgr = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(PELTELOR.ElreVia.Core.LanguageModel.ICompilerVersionManager).FullName) as PELTELOR.ElreVia.Core.LanguageModel.ICompilerVersionManager;
            var use_3_5_0_CRC = varMgr != null && varMgr.CompilerVersionToUse() >= new System.Version(3, 5, 0, 0);
            var use_3_5_1_CRC = varMgr != null && varMgr.CompilerVersionToUse() >= new System.Version(3, 5, 1, 0);
            var compilerHasIec6113Pointers = varMgr != null && varMgr.CompilerVersionToUse() >= new System.Version(3, 4, 5, 20);
            bool compilerHasAdvancedPointers = varMgr != null && varMgr.CompilerVersionToUse() >= new System.Version(3, 4, 5, 70);
            var use_3_5_4_Ordering = varMgr != null && varMgr.CompilerVersionToUse() >= new System.Version(3, 5, 4, 0);

            bool use_Dummy_CRC = compilerHasIec6113Pointers && (use_3_5_0_CRC ? use_3_5_1_CRC : true);
            bool use_Ordering = compilerHasAdvancedPointers && (use_3_5_0_CRC ? use_3_5_4_Ordering : true);
                

            try
            {
                // A dictionary is created if none exists, so the final assignment into
                // PersistentVariables cannot fail on null.
                if (this.PersistentVariables == null)
                    _persvartable.PersistentVariables = new LDictionary<Guid, LList<PersVariable>>();

                // The declaration text of the object is parsed into a signature named after the
                // meta object. vo.All lists its variables in declaration order.
                string st = vpo.GetDeclarationSnippet();
                ISignature2 vo = VarPersistentObject.ParseSignature(moPers.Name, st);

                LList<PersVariable> _varsOrderInternallyTmp = new LList<PersVariable>();
                LList<PersVariable> _varsOrderInternallyToRemove = new LList<PersVariable>();
                // _varsOrderInternally is the stored list itself, or a detached empty list. All
                // work is done on the Tmp copy, so the stored list stays untouched for the
                // comparison at the end and is only replaced by the final assignment.
                LList<PersVariable> _varsOrderInternally = GetPersistentVariablesByGuid(moPers.ObjectGuid);
                _varsOrderInternallyTmp.Clear();
                _varsOrderInternallyTmp.AddRange(_varsOrderInternally.ToArray());

                // Three parallel lists share one index per declared variable. ovar holds the same
                // signature once per variable, and CalculateVariableSizes fills locations, whose
                // entries are stored as TypeSize.
                List<int> locations = new List<int>();
                var lvars = new List<IVariable>();
                var ovar = new List<ISignature>();

                for (int i = 0; i < vo.All.Length; ++i)
                {
                    // With use_Ordering, each IVariable2 gets its declaration index as the
                    // attribute order_in_persistent_editor; the third variable, for example, gets
                    // "2". This happens before the attributes are copied, so the value becomes
                    // part of the stored Attributes and AttributesValue and of the change
                    // comparison.
                    if (use_Ordering && vo.All[i] is IVariable2)
                    {
                        (vo.All[i] as IVariable2).AddAttribute("order_in_persistent_editor", i.ToString());
                    }
                    ovar.Add(vo);
                    lvars.Add(vo.All[i]);
                }
                precom.CalculateVariableSizes(ovar, lvars, ref locations);

                #region first time

                // This branch runs only when the stored list is empty and the declaration is not.
                // When both are empty, the else branch runs with empty loops, Tmp stays empty, the
                // counts 0 and 0 are compared, and no change is reported.
                if (_varsOrderInternallyTmp.Count == 0 && vo.All.Length != 0)                                  // wenn letzte PersistsList leer war
                {                                                                       // initial alle Variablen eintragen falls noch keine PV Variable vorhanden ist
                    _varsOrderInternallyTmp.Clear();
                    for (int i = 0; i < ovar.Count; ++i)
                    {
                        var sig = ovar[i];
                        var iv = lvars[i];
                        int size = locations[i];
                        uint crc = 0;
                        size = locations[i];

                        bool hasPointers = false;
                        // A failed CRC calculation stores 0. Pointer warnings are not issued on
                        // this first-time path.
                        if (!CRCCalculation.BuildCRC(iv.Type, precom, out crc, ref hasPointers))
                            crc = 0;
                        var pv = new PersVariable();
                        CopyVar(iv, out pv);
                        pv.TypeSize = size;
                        pv.TypeCRC = crc;
                        _varsOrderInternallyTmp.Add(pv);
                    }
                }
                #endregion
                else
                {
                    //Preserve old list, allows to restore IntVarSize/TypeCRC=-1
                    _varsOrderInternallyToRemove.Clear();
                    // The previous entries are moved to the ToRemove list and Tmp is rebuilt from
                    // scratch. Tmp first gets the kept entries and placeholders in old order, then
                    // the newly declared variables in declaration order.
                    _varsOrderInternallyToRemove.AddRange(_varsOrderInternallyTmp.ToArray());
                    _varsOrderInternallyTmp.Clear();
                    //add new all Variables
                    List<uint> lcrc = new List<uint>();
                    for (int i = 0; i < lvars.Count; ++i)
                    {
                        var lvar = lvars[i];
                        bool hasPointers = false;
                        uint crc = 0;
                        // The return value of BuildCRC is not checked here, so crc keeps whatever
                        // the call put out. Pointer warnings are only added when use_Ordering is
                        // set: one text for a variable that is itself a pointer, another for a
                        // type that contains pointers.
                        CRCCalculation.BuildCRC(lvar.Type, precom, out crc, ref hasPointers);
                        lcrc.Add(crc);
                        if (hasPointers)
                        {
                            if (use_Ordering)
                            {
                                if (lvar.Type.Class == TypeClass.Pointer)
                                {
                                    messages.Add(new MMessage(moPers, I18N("PointerInList"), lvar, Severity.Warning));
                                }
                                else
                                {
                                    messages.Add(new MMessage(moPers, string.Format(I18N("PointerInDataType"), lvar.Type.ToString()), lvar, Severity.Warning));
                                }
                            }
                        }
                    }
                    //check for variants in current variable list
                    List<int> locationsCopy = new List<int>();
                    List<IVariable> lvarsCopy = new List<IVariable>();
                    List<uint> lcrcCopy = new List<uint>();

                    // Copies are taken so that matched declarations can be removed as they are
                    // consumed. The same index j is removed from all three copies, which keeps
                    // them aligned.
                    locationsCopy.AddRange(locations);
                    lvarsCopy.AddRange(lvars);
                    lcrcCopy.AddRange(lcrc);
                    List<string> _errors = new List<string>();
                    List<string> _errorsFatal = new List<string>();

                    bool _match;
                    int j;
                    IVariable iv;
                    uint newCrc;
                    string _fatal;
                    string _error;
                    string _errorType;
                    // Each old entry is compared against the declared variables that are still
                    // unmatched. At most one declaration is consumed per old entry, because of the
                    // break after a match.
                    foreach (PersVariable pers in _varsOrderInternallyToRemove)
                    {
                        _match = false;
                        for (j = 0; j < lvarsCopy.Count; ++j)
                        {
                            iv = lvarsCopy[j];
                            newCrc = lcrcCopy[j];
                            // This restores a lost size. An old entry with TypeSize -1 takes the
                            // new size when its name and CRC match and the new size is not -1.
                            // That lets the exact-match test below succeed on the same j.
                            if (pers.Name == iv.OrgName && pers.TypeCRC == newCrc && pers.TypeSize == -1 /*unknown size*/
                                && locationsCopy[j] != -1 /*size could mismatch*/ )
                            {
                                //fix the "lost" size
                                pers.TypeSize = locationsCopy[j];
                            }
                            // This test does not look at iv. A Dummy__ entry with TypeSize -1 adds
                            // its type to the fatal list once for every remaining declaration
                            // scanned.
                            if (pers.TypeSize == -1)
                            {//forbidden change, any change
                                if (pers.Name.StartsWith("Dummy__")) //already written 
                                {
                                    _errorType = string.Format("{0}", pers.Type);
                                    _errorsFatal.Add(_errorType);
                                }
                            }
                            // Same name but a different size or CRC is a type change. It is fatal
                            // when the old size is unknown (-1). Otherwise it is a normal error;
                            // for example, an old size of 2 against a new size of 4 for the same
                            // name lands in _errors and header.
                            if (pers.Name == iv.OrgName)
                            {//check, if types changed
                                if (pers.TypeSize != locationsCopy[j] || pers.TypeCRC != newCrc)
                                {
                                    if (pers.TypeSize == -1)
                                    {//forbidden change, any change
                                        _errorType = string.Format("{0}", pers.Type);
                                        _errorsFatal.Add(_errorType);
                                    }
                                    else
                                    {
                                        //forbidden change, size and memlayout could change
                                        _error = string.Format(I18N("VarPersTypeChangedListTemplate",
                                               iv.OrgName, pers.Type, iv.Type));
                                        _errors.Add(_error);
                                        header.Add(new Tuple<IVariable, string>(iv, _error));
                                    }
                                }
                            }
                            // On an exact match the old record is kept, with its Type, Comment,
                            // SourcePosition, size and CRC. Its Initial, Attributes, attribute
                            // values and Address are refreshed from the declaration, and a null
                            // Initial or Address becomes an empty string.
                            if (pers.Name == iv.OrgName && pers.TypeSize == locationsCopy[j] && pers.TypeCRC == newCrc)
                            {
                                _match = true;
                                if (iv.Initial != null)
                                    pers.Initial = iv.Initial.ToString();
                                else
                                    pers.Initial = string.Empty;
                                pers.Attributes = iv.Attributes;
                                if (iv.Attributes.Length > 0)
                                {
                                    pers.AttributesValue.Clear();
                                    foreach (string st1 in iv.Attributes)
                                    {
                                        pers.AttributesValue.Add(iv.GetAttributeValue(st1));
                                    }
                                }
                                else
                                {
                                    pers.AttributesValue.Clear();
                                }
                                if (iv.Address != null)
                                    pers.Address = iv.Address.ToString();
                                else
                                    pers.Address = string.Empty;

                                // A matched Dummy__ entry is not added back to Tmp, so it
                                // disappears from the list.
                                if (!pers.Name.StartsWith("Dummy__"))
                                {
                                    _varsOrderInternallyTmp.Add(pers);
                                }
                                else
                                {
                                    //Old persvar remains dummy! Should not happen
                                    Debug.Assert(false);
                                }
                                lvarsCopy.RemoveAt(j);
                                locationsCopy.RemoveAt(j);
                                lcrcCopy.RemoveAt(j);
                                break;
                            }
                        }

                        // An old entry with no matching declaration is kept as a placeholder, so
                        // the slot stays in the list. A name that already starts with Dummy__ is
                        // reused unchanged. Otherwise the placeholder is named "Dummy__" plus the
                        // old name, made unique only among entries already in Tmp.
                        if (!_match)
                        {

                            //if not in Postlist create a Dummy
                            string newName = string.Empty;
                            PersVariable var = new PersVariable();
                            if (pers.Name.StartsWith("Dummy__"))
                            {
                                newName = pers.Name;
                            }
                            else
                            {
                                newName = "Dummy__" + pers.Name;
                                int counterLocal = 0;

                                // The whole of Tmp is rescanned after any rename. With
                                // use_Dummy_CRC, "x" becomes "Dummy__x", then "Dummy__x__0", then
                                // "Dummy__x__1". Without it, the collided name gets a suffix:
                                // "Dummy__x" becomes "Dummy__x_0", then "Dummy__x_0_1".
                                bool loop;
                                do
                                {
                                    loop = false;
                                    foreach (PersVariable pers2 in _varsOrderInternallyTmp)
                                    {
                                        if (pers2.Name == newName)
                                        {
                                            if (use_Dummy_CRC)
                                            {
                                                newName = "Dummy__" + pers.Name + "__" + counterLocal.ToString();
                                            }
                                            else
                                            {
                                                newName = pers2.Name + "_" + counterLocal.ToString();
                                            }
                                            counterLocal++;
                                            loop = true;
                                        }
                                    }
                                } while (loop);
                            }
                            // The placeholder copies every stored field of the old entry,
                            // including TypeSize, TypeCRC, CompiledTypeSize and GapBefore, under
                            // the new name.
                            CopyVar2(pers, newName, out var);
                            _varsOrderInternallyTmp.Add(var);  //Dummy and Order
                        }
                    }
                    //add the variables that are new in the declaration
                    for (int k = 0; k < lvarsCopy.Count; ++k)
                    {
                        PersVariable pvNew = new PersVariable();
                        CopyVar(lvarsCopy[k], out pvNew);
                        _varsOrderInternallyTmp.Add(pvNew);
                        pvNew.TypeSize = locationsCopy[k];
                        pvNew.TypeCRC = lcrcCopy[k];
                    }
                    // Entries flagged DummyVar are removed from the back, so removing one does not
                    // shift the indices still to be visited.
                    for (int k = _varsOrderInternallyTmp.Count - 1; k >= 0; --k)
                    {
                        if (_varsOrderInternallyTmp[k].DummyVar)
                            _varsOrderInternallyTmp.RemoveAt(k);
                    }
                    // Fatal changes are reported with an OK-only prompt. The object's stored list
                    // is then cleared through a writable copy and SetObject. The method returns
                    // with bBreakCompile false and bListChanged false, leaving the manager's table
                    // entry as it was.
                    if (_errorsFatal.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine(I18N("VarPersTypeChangedListHeaderFatal"));
                        foreach (string s in _errorsFatal)
                        {
                            sb.AppendLine(s);
                        }
                        IMessageService3 service3 = SystemInstances.Engine.MessageService as IMessageService3;
                        if (service3 != null)
                        {
                            service3.Prompt(sb.ToString(), PromptChoice.OKOnly, PromptResult.OK, "VarPersTypeChangedListHeaderFatal");
                        }
                        else
                        {
                            SystemInstances.Engine.MessageService.Prompt(sb.ToString(), PromptChoice.OKOnly, PromptResult.OK);
                        }
                        //remove complete persistent list
                        IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(moPers.ProjectHandle, moPers.ObjectGuid);
                        IPersistentGVLObject2 iPersGVLObj = mo.Object as IPersistentGVLObject2;
                        iPersGVLObj.CleanList();
                        if (iPersGVLObj is VarPersistentObject)
                            (iPersGVLObj as VarPersistentObject).MyPersistents.Clear();
                        SystemInstances.ObjectMgr.SetObject(mo, true, this);
                        bBreakCompile = false;
                        return;
                    }
                    // Type-change errors are only shown when bCheckTypeChanges is set. Otherwise
                    // they are dropped, and the new list is stored as if accepted.
                    if (_errors.Count > 0)
                    {
                        if (bCheckTypeChanges)
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.AppendLine(I18N("VarPersTypeChangedListHeader"));
                            int i = 0;
                            foreach (string s in _errors)
                            {
                                sb.AppendLine(s);
                                // The loop appends a line before it tests i, so at most 31 errors
                                // are listed. With 40 errors, 31 lines are shown and then "...".
                                if (i == 30)
                                    break;
                                i++;
                            }
                            if (_errors.Count > 31)
                                sb.AppendLine("...");
                            sb.AppendLine(I18N("VarPersTypeChangedListQuery"));

                            var service2 = SystemInstances.Engine.MessageService as IMessageService3;
                            var result = service2 != null ? service2.Prompt(sb.ToString(), PromptChoice.OKCancel, PromptResult.Cancel,
                                                "VarPersTypeChangedListHeader") :
                                                SystemInstances.Engine.MessageService.Prompt(sb.ToString(),
                                                PromptChoice.OKCancel, PromptResult.Cancel);
                            // On Cancel the compile is stopped with one Error message plus one
                            // Information message per changed variable, and the table is not
                            // updated. On OK the rebuilt list is kept.
                            if (result == PromptResult.Cancel)
                            {
                                messages.Add(new MMessage(moPers, I18N("VarPersTypeChangedListErrorMessage"), null, Severity.Error));
                                foreach (var t in header)
                                    messages.Add(new MMessage(moPers, t.Item2, t.Item1, Severity.Information));
                                bBreakCompile = true;
                                return;
                            }
                        }
                    }
                }

                //check, if order really changed
                if (_varsOrderInternallyTmp.Count == _varsOrderInternally.Count)        // ist bis zu diesem Zeitpunkt die Struktur gleich
                {
                    bListChanged = CompareIntVarLists(_varsOrderInternallyTmp, _varsOrderInternally);
                }
                else
                {
                    bListChanged = true;
                }

                // The rebuilt list replaces the stored one only when something changed. Otherwise
                // the old list object, with any fields refreshed above, remains. An exception
                // anywhere leaves both out values as set before the try, which is false.
                if (bListChanged)                                                       // wenn die Variablenstruktur geändert wurde
                    this.PersistentVariables[moPers.ObjectGuid] = _varsOrderInternallyTmp; // Variablenliste neu zuweisen
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Message produced by the reconciliation. It points into the persistent object's source at
        /// the given variable. With no variable, position, offset and length are all 0.
        /// </summary>
        internal class MMessage : PELTELOR.ElreVia.Core.Messages.IMessage
        {

            internal MMessage(PELTELOR.ElreVia.Core.Objects.IMetaObject mopers, string stMessage, IVariable @var, Severity sev)
            {
                this._mopers = mopers;
                this._stMessage = stMessage;
                this._var = var;
                this._severity = sev;
            }
            private PELTELOR.ElreVia.Core.Objects.IMetaObject _mopers = null;
            private IVariable _var = null;
            private string _stMessage = string.Empty;
            private Severity _severity = Severity.Information;

            #region IMessage Members


            public int ProjectHandle
            {
                get { return _mopers.ProjectHandle; }
            }

            public Guid ObjectGuid
            {
                get { return _mopers.ObjectGuid; }
            }

            public long Position
            {
                get { return _var == null ? 0 : _var.SourcePosition.Position; }
            }

            public short PositionOffset
            {
                get { return _var == null ? (short)0 : _var.SourcePosition.PositionOffset; }
            }

            public short Length
            {
                // The length is that of the variable's original name, so the highlight covers the
                // name only.
                get { return _var == null ? (short)0 : (short)_var.OrgName.Length; }
            }

            public string Text
            {
                get { return _stMessage; }
            }

            public Severity Severity
            {
                get { return _severity; }
            }

            #endregion
        }

        /// <summary>
        /// Before the language model is cleared, every object of the primary project whose type
        /// implements IPersistentGVLObject2 has its list emptied through a writable copy. Checking
        /// the stub type first avoids loading objects of other types. The manager's own table is
        /// not touched.
        /// </summary>
        private void OnClearAll(object sender, EventArgs e)
        {
            try
            {
                if (SystemInstances.Engine.Projects.PrimaryProject == null) return;
                int hProj = SystemInstances.Engine.Projects.PrimaryProject.Handle;

                foreach (Guid guid in SystemInstances.ObjectMgr.GetAllObjects(hProj))
                {
                    IMetaObjectStub moStub = SystemInstances.ObjectMgr.GetMetaObjectStub(hProj, guid);
                    if (typeof(IPersistentGVLObject2).IsAssignableFrom(moStub.ObjectType))
                    {
                        IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(hProj, guid);
                        IPersistentGVLObject2 pgvl = mo.Object as IPersistentGVLObject2;
                        pgvl.CleanList();
                        SystemInstances.ObjectMgr.SetObject(mo, true, this);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// After location, it takes the first sub-object of the application that implements
        /// IPersistentGVLObject. It continues only if that object is a VarPersistentObject with
        /// ExtendedPersistent. Later sub-objects are not looked at, and nothing is passed to
        /// SetObject here.
        /// </summary>
        private void OnAfterLocation(object sender, CompileEventArgs e)
        {
            try
            {
                if (SystemInstances.Engine.Projects.PrimaryProject == null)
                    return;
                int hProj = SystemInstances.Engine.Projects.PrimaryProject.Handle;

                IMetaObjectStub moStubApp = SystemInstances.ObjectMgr.GetMetaObjectStub(hProj, e.ApplicationGuid);
                if (!typeof(IApplicationObject).IsAssignableFrom(moStubApp.ObjectType))
                    return;

                VarPersistentObject vpo = null;               
                foreach (Guid guid in moStubApp.SubObjectGuids)
                {
                    IMetaObjectStub moStubPers = SystemInstances.ObjectMgr.GetMetaObjectStub(hProj, guid);
                    if (typeof(IPersistentGVLObject).IsAssignableFrom(moStubPers.ObjectType))
                    {
                        IMetaObject moPers = SystemInstances.ObjectMgr.GetObjectToRead(hProj, guid);
                        vpo = moPers.Object as VarPersistentObject;
                        break;
                    }
                }
                if (vpo == null || !vpo.ExtendedPersistent())
                    return;

                var cc = SystemInstances.LanguageModelMgr.GetCompileContext(moStubApp.ObjectGuid);
                if (cc == null)
                    return;
                var sig = cc.GetSignature(vpo.MetaObject.ObjectGuid);
                if (sig == null)
                    return;
                IVariable last = null;
                var globals = cc.CreateGlobalIScope();

                PersVariable pv;
                // The compiled signature is walked in memory order. Each variable is matched to a
                // record in MyPersistents by name, ignoring case, and the record gets its compiled
                // size.
                foreach (var v in sig.All)
                {
                    pv = null;

                    foreach (PersVariable pvs in vpo.MyPersistents)
                    {
                        if (String.Equals(pvs.Name, v.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            pv = pvs;
                            break;
                        }
                    }

                    int size = v.CompiledType.Size(globals);
                    if (pv != null)
                        pv.CompiledTypeSize = size;
                    // The gap is measured from the end of the directly preceding signature
                    // variable, matched or not. For example, a previous offset of 0 and size of 2
                    // against an offset of 4 gives GapBefore 2. Adjacent variables leave GapBefore
                    // unchanged rather than setting it to 0, and the first variable never gets
                    // one.
                    if (pv != null && last != null)
                    {
                        var last_size = last.CompiledType.Size(globals);
                        if (last.DataLocation.Offset + last_size != v.DataLocation.Offset)
                            pv.GapBefore = v.DataLocation.Offset - (last.DataLocation.Offset + last_size);
                    }

                    last = v;
                }
            }
            catch { }
        }
        /// <summary>
        /// Before compile, it finds the persistent object the same way as OnAfterLocation, then
        /// runs the reconciliation. Type-change prompting and message output happen only for
        /// BeforeCompileEventArgs.
        /// </summary>
        private void OnBeforeCompile(object sender, CompileEventArgs e)
        {
            try
            {
                if (SystemInstances.Engine.Projects.PrimaryProject == null)
                    return;
                int hProj = SystemInstances.Engine.Projects.PrimaryProject.Handle;

                IMetaObjectStub moStubApp = SystemInstances.ObjectMgr.GetMetaObjectStub(hProj, e.ApplicationGuid);
                if (!typeof(IApplicationObject).IsAssignableFrom(moStubApp.ObjectType))
                    return;

                VarPersistentObject vpo = null;
                IMetaObject moPersistentObject = null;
                foreach (Guid guid in moStubApp.SubObjectGuids)
                {
                    IMetaObjectStub moStubPers = SystemInstances.ObjectMgr.GetMetaObjectStub(hProj, guid);
                    if (typeof(IPersistentGVLObject).IsAssignableFrom(moStubPers.ObjectType))
                    {
                        IMetaObject moPers = SystemInstances.ObjectMgr.GetObjectToRead(hProj, guid);
                        vpo = moPers.Object as VarPersistentObject;
                        moPersistentObject = moPers;
                        break;
                    }
                }
                if (vpo == null || !vpo.ExtendedPersistent())
                    return;

                // Without an IPreCompileContext4 the sizes and CRCs cannot be calculated, so no
                // reconciliation takes place.
                var precom = SystemInstances.LanguageModelMgr.GetPrecompileContext(moStubApp.ObjectGuid) as IPreCompileContext4;  // Übergabe des IPreCompileContext, den aufrufenden Applikationsinfos ...
                if (precom == null)                                                                                                // wenn vorkompilierung fehlgeschlagen dann raus 
                    return;
                bool bListChanged = false;                                                                                         // hat sich die persistente Variablenaufstellung verändert
                bool bBreakCompile = false;                                                                                        // soll die Übersetzung abgebrochen werden

                bool bCheckTypeChanges = e is BeforeCompileEventArgs;

                var messages = new LList<MMessage>();
                UpdatePersistentVarlist(vpo, moPersistentObject, precom, out bListChanged, out bBreakCompile, bCheckTypeChanges, messages);
                // The object is read again because UpdatePersistentVarlist may have stored a
                // changed version through SetObject on the fatal path.
                var rmo = SystemInstances.ObjectMgr.GetObjectToRead(moPersistentObject.ProjectHandle, moPersistentObject.ObjectGuid);
                vpo = rmo.Object as VarPersistentObject;
                moPersistentObject = rmo;
                if (e is BeforeCompileEventArgs)
                {
                    foreach (var item in messages)
                        (e as BeforeCompileEventArgs).AddMessage(item);
                }
                // DoInternalList is set only around PutLanguageModel and reset right after it.
                vpo.DoInternalList = true;
                SystemInstances.LanguageModelMgr.PutLanguageModel(vpo, false);
                vpo.DoInternalList = false;
            }
            catch { }
        }



        private void OnObjectModified(object sender, ObjectModifiedEventArgs e)
        {
        }

        #endregion
        #region static Methods
        /// <summary>
        /// Builds a new record from a declared variable. SourcePosition becomes the position as a
        /// decimal string, and attribute values are added in attribute order. Name comes from
        /// OrgName, and TypeUserdef is the name of the type class. Convert.ToString turns a null
        /// Initial or Address into an empty string. TypeSize and TypeCRC are left for the caller to
        /// set.
        /// </summary>
        public static void CopyVar(IVariable persVarOld, out PersVariable persVarNew)
        {
            persVarNew = new PersVariable();

            persVarNew.SourcePosition = Convert.ToString(persVarOld.SourcePosition.Position);
            persVarNew.Attributes = persVarOld.Attributes;
            foreach (string st in persVarOld.Attributes)
            {
                persVarNew.AttributesValue.Add(persVarOld.GetAttributeValue(st));
            }
            persVarNew.Initial = Convert.ToString(persVarOld.Initial);
            persVarNew.Name = Convert.ToString(persVarOld.OrgName);
            persVarNew.Type = Convert.ToString(persVarOld.Type);
            persVarNew.Address = Convert.ToString(persVarOld.Address);
            persVarNew.Comment = persVarOld.Comment;
            persVarNew.TypeUserdef = Convert.ToString(persVarOld.Type.Class);
        }
        /// <summary>
        /// Copies a stored record field by field under a new name. The attribute values are copied
        /// one by one into the new record's own list. This is used to turn a vanished variable into
        /// a placeholder that keeps its size and CRC.
        /// </summary>
        public static void CopyVar2(PersVariable persVarOld, string stPersVarNewName, out PersVariable persVarNew)
        {
            persVarNew = new PersVariable();

            persVarNew.SourcePosition = persVarOld.SourcePosition;
            persVarNew.Attributes = persVarOld.Attributes;
            foreach (var st in persVarOld.AttributesValue)
            {
                persVarNew.AttributesValue.Add(st);
            }
            persVarNew.Initial = persVarOld.Initial;
            persVarNew.Name = stPersVarNewName;
            persVarNew.Type = persVarOld.Type;
            persVarNew.Address = persVarOld.Address;
            persVarNew.Comment = persVarOld.Comment;
            persVarNew.TypeUserdef = persVarOld.TypeUserdef;
            persVarNew.TypeSize = persVarOld.TypeSize;
            persVarNew.TypeCRC = persVarOld.TypeCRC;
            persVarNew.CompiledTypeSize = persVarOld.CompiledTypeSize;
            persVarNew.GapBefore = persVarOld.GapBefore;
        }
        #endregion

        /// <summary>
        /// Compare two lists of PersistentVariableObject
        /// </summary>
        private bool CompareIntVarLists(LList<PersVariable> varsOrderInternallyTmp, LList<PersVariable> _varsOrderInternally)
        {
            // Returns true at the first index where Name, Type, Initial, Address, SourcePosition,
            // Comment, attribute names or attribute values differ, using ordinal string equality.
            // The second list must have at least as many entries as the first, or indexing throws.
            bool bListChanged = false;
            for (int i = 0; i <= varsOrderInternallyTmp.Count - 1; i++)
            {
                if (varsOrderInternallyTmp[i].Name == _varsOrderInternally[i].Name &&           // wenn sich der Name gändert hat
                    varsOrderInternallyTmp[i].Type == _varsOrderInternally[i].Type &&           // wenn sich der Typ geändert hat
                    varsOrderInternallyTmp[i].Initial == _varsOrderInternally[i].Initial &&     // wenn sich die Initialisierung geändert hat
                    varsOrderInternallyTmp[i].Address == _varsOrderInternally[i].Address &&     // wenn sich die Adressangabe gändert hat
                    varsOrderInternallyTmp[i].SourcePosition == _varsOrderInternally[i].SourcePosition && // wenn sich der sortierungsindex geändert hat
                    varsOrderInternallyTmp[i].Comment == _varsOrderInternally[i].Comment            // wenn sich der Kommentar geändert hat
                    )
                {
                    // A differing attribute name breaks only the inner loop. The outer loop goes
                    // on, but the result stays true.
                    if (varsOrderInternallyTmp[i].Attributes.Length == _varsOrderInternally[i].Attributes.Length)
                    {
                        int j = 0;
                        while (j < varsOrderInternallyTmp[i].Attributes.Length)
                        {
                            if (varsOrderInternallyTmp[i].Attributes[j] != _varsOrderInternally[i].Attributes[j])  // wenn sich der Attribute gändert hat
                            {
                                bListChanged = true;
                                break;
                            }
                            j++;
                        }
                    }
                    else
                    {
                        bListChanged = true;
                        break;
                    }

                    if (varsOrderInternallyTmp[i].AttributesValue.Count == _varsOrderInternally[i].AttributesValue.Count)
                    {
                        int j = 0;
                        while (j < varsOrderInternallyTmp[i].AttributesValue.Count)
                        {
                            if (varsOrderInternallyTmp[i].AttributesValue[j] != _varsOrderInternally[i].AttributesValue[j])     // wenn sich der Attribute gändert hat
                            {
                                bListChanged = true;
                                break;
                            }
                            j++;
                        }
                    }
                    else
                    {
                        bListChanged = true;
                        break;
                    }
                }
                else
                {
                    bListChanged = true;
                    break;
                }
            }
            return bListChanged;
        }
    }
}
