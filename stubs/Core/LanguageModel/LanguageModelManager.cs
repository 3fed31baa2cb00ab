// Part of the stand-in for the platform: the language model manager, the system instance behind
// SystemInstances.LanguageModelMgr. Its scanner, parser and literal converters work on IEC text; its
// precompile contexts hold the signatures that the objects' declarations give; its code generation
// (LanguageModelManager.Online.cs) leaves a compile context per application.
using System;
using System.Linq;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    [SystemInterface("PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelManager")]
    [TypeGuid("{5C0B8E1A-3F47-4D2B-9A61-2E7C4D8B9F10}")]
    public partial class LanguageModelManager : ILanguageModelManager17
    {
        /// <summary>The signature in the precompile context of the object's application (of the objects outside
        /// any application where it is in none).</summary>
        public ISignature FindSignature(Guid objectGuid, out IPreCompileContext context)
        {
            context = null;
            IObjectManager objectManager = SystemInstances.ObjectMgr;
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
            {
                if (!objectManager.ExistsObject(project.Handle, objectGuid))
                    continue;
                context = PreCompileContext.Build(ApplicationOf(project.Handle, objectGuid));
                return ((PreCompileContext)context).GetSignature(objectGuid);
            }
            return null;
        }

        /// <summary>No variable, or one with the attribute 'hide', is hidden everywhere.</summary>
        public bool IsHiddenVariable(IVariable var, GUIHidingFlags flags)
        {
            return var == null || var.HasAttribute(CompileAttributes.ATTRIBUTE_HIDE);
        }

        public bool IsHiddenSignature(ISignature signature, GUIHidingFlags flags)
        {
            return signature == null || signature.HasAttribute(CompileAttributes.ATTRIBUTE_HIDE);
        }

        public IParser CreateParser(IScanner scanner)
        {
            return new IecParser(scanner);
        }

        public IExpressionTypifier CreateTypifier(Guid applicationGuid, int nSignatureId)
        {
            return new ExpressionTypifier();
        }

        public IExpressionTypifier CreateTypifier(Guid applicationGuid, int nSignatureId, bool bUseReferenceContext, bool bReportErrors)
        {
            return new ExpressionTypifier();
        }

        private SignatureChangedEventHandler _signatureInserted;

        /// <summary>No code is compiled here, so no compiled POU ever changes.</summary>
        public event CompiledPOUChangedEventHandler CompiledPOUChanged
        {
            add { }
            remove { }
        }

        private bool _bObjectEventsAttached;
        /// <summary>The signatures last read from each object, the old ones of SignatureInserted.</summary>
        private readonly System.Collections.Generic.Dictionary<Guid, ISignature> _lastSignatures = new System.Collections.Generic.Dictionary<Guid, ISignature>();

        /// <summary>The object manager's events are followed from the start (where there is an object manager
        /// already), as the platform's parser reads every object that is added.</summary>
        public LanguageModelManager()
        {
            AttachObjectEvents();
        }

        private void AttachObjectEvents()
        {
            if (!_bObjectEventsAttached && SystemInstances.ObjectMgr != null)
            {
                SystemInstances.ObjectMgr.ObjectAdded += (sender, e) => OnObjectAdded(e);
                SystemInstances.ObjectMgr.ObjectModified += (sender, e) => OnObjectChanged(e);
                // A removed object's provided models go with it: Undo brings the object back, not the models it put before.
                SystemInstances.ObjectMgr.ObjectRemoved += (sender, e) => DropProvidedModel(e.MetaObject.ObjectGuid);
                _bObjectEventsAttached = true;
            }
        }

        /// <summary>Raised when an object that gives a language model is added (through the frame's message loop)
        /// or modified, with each signature that its language model declares. The object manager's events are
        /// followed from the first handler on, where they weren't from the start.</summary>
        public event SignatureChangedEventHandler SignatureInserted
        {
            add
            {
                AttachObjectEvents();
                _signatureInserted += value;
            }
            remove
            {
                _signatureInserted -= value;
            }
        }

        /// <summary>The added objects not read yet.</summary>
        private readonly System.Collections.Generic.List<ObjectEventArgs> _addedObjects = new System.Collections.Generic.List<ObjectEventArgs>();

        /// <summary>An added object's signatures come through the frame's message loop, after whoever added it is
        /// done (the platform's parser reads it in the background): the POU factory, told of its new POU after the
        /// add, waits for that POU's signature (else it waits on into a later project with the same POU). It is read
        /// with no listener too, as the parser reads it: an application of a device added in the frame puts in its
        /// implicit libraries (its Library Administration) then, not at the first menu that asks for its context.
        /// Where the frame's thread is busy (a script) or there is no frame, ReadAddedObjects reads them when a
        /// command executed is done and before a project is saved.</summary>
        private void OnObjectAdded(ObjectEventArgs e)
        {
            lock (_addedObjects)
                _addedObjects.Add(e);
            if (SystemInstances.Engine.Frame != null)
                SystemInstances.Engine.InvokeInPrimaryThread(new Action(() => ReadAddedObject(e)), new object[0], true);
        }

        /// <summary>Reads the objects added and not read yet (and those added while they are read).</summary>
        internal void ReadAddedObjects()
        {
            while (_addedObjects.Count > 0)
                ReadAddedObject(_addedObjects[0]);
        }

        private void ReadAddedObject(ObjectEventArgs e)
        {
            lock (_addedObjects)
                if (!_addedObjects.Remove(e))
                    return;
            if (SystemInstances.ObjectMgr.ExistsProject(e.ProjectHandle) && SystemInstances.ObjectMgr.ExistsObject(e.ProjectHandle, e.ObjectGuid))
                OnObjectChanged(e, true);
        }

        private void OnObjectChanged(ObjectEventArgs e, bool bAdded = false)
        {
            if (_signatureInserted == null && !bAdded)
                return;
            foreach (DeclaredSignature signature in PreCompileContext.ReadLanguageModel(e.ProjectHandle, e.ObjectGuid, ApplicationOf(e.ProjectHandle, e.ObjectGuid)))
            {
                ISignature oldSignature;
                _lastSignatures.TryGetValue(signature.ObjectGuid, out oldSignature);
                _lastSignatures[signature.ObjectGuid] = signature;
                SignatureChangedEventHandler handler = _signatureInserted;
                if (handler != null)
                    handler(this, new SignatureChangedEventArgs(oldSignature, signature));
            }
        }

        /// <summary>The application above the object, Guid.Empty where it is in none.</summary>
        private static Guid ApplicationOf(int nProjectHandle, Guid objectGuid)
        {
            IObjectManager objectManager = SystemInstances.ObjectMgr;
            for (Guid guid = objectManager.GetMetaObjectStub(nProjectHandle, objectGuid).ParentObjectGuid; guid != Guid.Empty; )
            {
                IMetaObjectStub mos = objectManager.GetMetaObjectStub(nProjectHandle, guid);
                if (typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(mos.ObjectType))
                    return guid;
                guid = mos.ParentObjectGuid;
            }
            return Guid.Empty;
        }

        /// <summary>The parent object of the application in the open projects, where it is an application.</summary>
        public Guid GetParentApplicationGuid(Guid applicationGuid)
        {
            IObjectManager objectManager = SystemInstances.ObjectMgr;
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
            {
                if (!objectManager.ExistsObject(project.Handle, applicationGuid))
                    continue;
                Guid parent = objectManager.GetMetaObjectStub(project.Handle, applicationGuid).ParentObjectGuid;
                if (parent != Guid.Empty && typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(objectManager.GetMetaObjectStub(project.Handle, parent).ObjectType))
                    return parent;
            }
            return Guid.Empty;
        }

        /// <summary>A verbose scanner gives the line breaks as NewLine tokens.</summary>
        public IScanner CreateScanner(string stText, bool bVerbose, bool bWithComments, bool bWithWhitespaces, bool bWithPragmas)
        {
            return new IecScanner(stText, bVerbose, bWithComments, bWithWhitespaces, bWithPragmas);
        }

        /// <summary>A builder of structured language models that writes them as structured text.</summary>
        public event SimulationModeChangedEventHandler AfterSimulationModeChanged;

        public ILanguageModelBuilder CreateLanguageModelBuilder()
        {
            return new StructuredLanguageModelBuilder();
        }

        public IScanner CreateScanner(string stText)
        {
            return CreateScanner(stText, false, false, false, false);
        }

        /// <summary>The context of the application's last code generation, null where none was generated.</summary>
        public ICompileContext GetCompileContext(Guid applicationGuid)
        {
            CompileContext context;
            return _compileContexts.TryGetValue(applicationGuid, out context) ? context : null;
        }

        /// <summary>The context of the application's last download, null where none was downloaded.</summary>
        public ICompileContext[] ReferenceContexts
        {
            get { return System.Linq.Enumerable.ToArray<ICompileContext>(_referenceContexts.Values); }
        }

        public ICompileContext GetReferenceContextIfAvailable(Guid applicationGuid)
        {
            CompileContext context;
            return _referenceContexts.TryGetValue(applicationGuid, out context) ? context : null;
        }

        /// <summary>Never raised: nothing is compiled.</summary>
        public event CompileEventHandler AfterCompile;

        /// <summary>The statement (the line) or the identifier at the position, read from the object's text.</summary>
        public IExprement FindExpressionAtSourcePosition(ISourcePosition position, WhatToFind whatToFind, ref IPreCompileContext context)
        {
            return FindSourceText(position, whatToFind, ref context);
        }

        /// <summary>The variables where they stand in the code of the instance ("Device.Application.PLC_PRG"),
        /// in the layout of the last code generation of the application named in the path; null where the
        /// path names no instance of one.</summary>
        public IVarRef[] GetAllVarReferences(string stInstancePath, ICompileContext compileContext)
        {
            string[] parts = (stInstancePath ?? string.Empty).Split('.');
            foreach (CompileContext context in _compileContexts.Values)
            {
                for (int i = 1; i < parts.Length; i++)
                {
                    if (!string.Equals(parts[i - 1].Trim(), context.Name, StringComparison.OrdinalIgnoreCase))
                        continue;
                    IVarRef[] varRefs = context.VarReferencesOf(string.Join(".", parts, i, parts.Length - i));
                    if (varRefs != null)
                        return varRefs;
                }
            }
            return null;
        }

        public IVarRef[] GetAllFlowVarReferences(string stInstancePath, ICompileContext compileContext)
        {
            return null;
        }

        public IConverterFromIEC GetConverterFromIEC()
        {
            return new IecLiteralConverter(DisplayMode.Decimal);
        }

        public IConverterToIEC GetConverterToIEC(bool bOption1, bool bOption2, DisplayMode displayMode)
        {
            return new IecLiteralConverter(displayMode);
        }

        /// <summary>Raised by Compile (and so by GenerateCode) first.</summary>
        public event CompileEventHandler BeforeCompile;

        /// <summary>Raised by GenerateCode after the compile's checks: the objects that add their own language
        /// models to an application's code make them now (the stand-in lays out none of them).</summary>
        public event AddLanguageModelEventHandler AddLateLanguageModel;

        public event CompileEventHandler CodeChanged;

        /// <summary>Raised by GenerateCode once the application's variables are placed.</summary>
        public event CompileEventHandler AfterLocation;

        /// <summary>Never raised: the stand-in keeps no language model to clear.</summary>
        public event EventHandler BeforeClearAll;

        /// <summary>Never raised: no libraries are loaded into a language model.</summary>
        public event EventHandler AfterLazyLibraryLoad;

        /// <summary>The stand-in keeps no language model (nothing is compiled from it), so the models
        /// that objects put and remove, and the requests of rebuilds and download contexts, change nothing.</summary>
        public void PutLanguageModel(ILanguageModelProvider languageModelProvider, bool bLast)
        {
            KeepProvidedModel(languageModelProvider);
        }

        public void RemoveLanguageModelOfObject(int nProjectHandle, Guid objectGuid)
        {
            DropProvidedModel(objectGuid);
        }

        public void RemoveLanguageModelOfObject(int nProjectHandle, Guid objectGuid, bool bUpdate)
        {
            DropProvidedModel(objectGuid);
        }

        public void RemoveLanguageModelOfProject(string stProjectId)
        {
        }

        /// <summary>Never raised: the stand-in keeps no language model to clear.</summary>
        public event EventHandler AfterClearAll;

        /// <summary>Raised by nobody: the stand-in reads a compiled library's precompile context at once, never in the background.</summary>
        public event EventHandler<SetLibraryPreCompileContextCompletionPostProcessEventArgs> SetLibraryPreCompileContextCompletionPostProcess;

        /// <summary>The language models of the precompile contexts read from compiled libraries, by library id.</summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> s_archivedLibraryModels = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The language model of the compiled library's precompile context, or null where none was read.</summary>
        internal static string ArchivedLibraryModel(string stLibraryId)
        {
            string stModel;
            lock (s_archivedLibraryModels)
                return stLibraryId != null && s_archivedLibraryModels.TryGetValue(stLibraryId, out stModel) ? stModel : null;
        }

        /// <summary>The context of the compiled library: the language model elements that the archive holds.</summary>
        public void SetLibraryPreCompileContextFromArchive(IArchiveReader archiveReader, string stLibraryId)
        {
            string stModel = ((ArchivedPreCompileContext)archiveReader.Load()).LanguageModel;
            lock (s_archivedLibraryModels)
                s_archivedLibraryModels[stLibraryId] = stModel;
        }

        public void SetLibraryPreCompileContextFromArchive(IArchiveReader2 archiveReader, string stLibraryId, ISharedDataStorage sharedDataStorage)
        {
            SetLibraryPreCompileContextFromArchive(archiveReader, stLibraryId);
        }

        /// <summary>There is no background loading (LoadAndSaveOptionsHelper), so nothing is queued.</summary>
        public void EnqueueSetLibraryPreCompileContextFromArchive(System.IO.Stream stream, Guid readerClassId, string stLibraryId, ISharedDataStorage sharedDataStorage, SetLibraryPreCompileContextCompletionHandler completionHandler, object callerData)
        {
            throw new NotSupportedException("The stand-in compiler reads compiled libraries at once only.");
        }

        /// <summary>Writes the language model elements of the context's signatures (their interfaces, no code).</summary>
        public void SavePreCompileContextToArchive(IPreCompileContext2 context, IArchiveWriter archiveWriter)
        {
            archiveWriter.Save(new ArchivedPreCompileContext { LanguageModel = "<language-model>" + string.Concat(((PreCompileContext)context)._signatures.Select(s => s.ModelElement)) + "</language-model>" });
        }

        public void SavePreCompileContextToArchive(IPreCompileContext2 context, IArchiveWriter2 archiveWriter, ISharedDataStorage sharedDataStorage, Profile profile, IArchiveReporter reporter)
        {
            SavePreCompileContextToArchive(context, archiveWriter);
        }

        /// <summary>The stand-in compares no library interfaces (it compiles nothing): no messages.</summary>
        public PELTELOR.ElreVia.Core.Messages.IMessage[] CheckInterfaceLibraryCompatibility(IPreCompileContext olderContext, IPreCompileContext newerContext)
        {
            return null;
        }

        public void ForceRebuildAll(Guid applicationGuid)
        {
        }

        public void ClearDownloadContext(Guid applicationGuid)
        {
            _referenceContexts.Remove(applicationGuid);
        }

        /// <summary>Made from the objects' declarations as they are now.</summary>
        public IPreCompileContext GetPrecompileContext(Guid applicationGuid)
        {
            return SystemInstances.ObjectMgr != null ? PreCompileContext.Build(applicationGuid) : null;
        }

        /// <summary>The name that the application's instance paths begin with, after its device: "PLC.Application".</summary>
        public string GetApplicationNameByGuid(Guid applicationGuid)
        {
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                if (SystemInstances.ObjectMgr.ExistsObject(project.Handle, applicationGuid))
                    return PELTELOR.ElreVia.OnlineCommands.MultipleDownloadCommand.DevicePrefixedName(project.Handle, SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, applicationGuid));
            return null;
        }

        public ISignature[] AllPrecompiledSignatures(bool bWithLibraries, bool bWithImplicit)
        {
            return new ISignature[0];
        }

        /// <summary>The contexts of the open library projects that give a language model and of the open compiled libraries
        /// (the libraries that the library loader of part 027 loaded): each one's signatures, the project's id as its library path.</summary>
        public IPreCompileContext[] LibraryContexts
        {
            get
            {
                if (SystemInstances.ObjectMgr == null)
                    return new IPreCompileContext[0];
                System.Collections.Generic.List<IPreCompileContext> contexts = new System.Collections.Generic.List<IPreCompileContext>();
                foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                    if (project.Library && (project.HasAttribute(ProjectAttributes.ProvidesLanguageModel) || project.HasAttribute(ProjectAttributes.CompiledLibrary)) && !string.IsNullOrEmpty(project.Id))
                        contexts.Add(PreCompileContext.BuildLibrary(project));
                return contexts.ToArray();
            }
        }

        /// <summary>The sizes of the elementary types.</summary>
        public ITypeInfo TypeInfo
        {
            get { return new ElementaryTypeInfo(); }
        }

        public int PendingLibrariesInLoadQueue
        {
            get { return 0; }
        }

        /// <summary>No libraries are loaded, so none is queued.</summary>
        public void ProcessQueuedLibraryPreCompileContexts(bool bWait)
        {
        }

        /// <summary>The object or one of its parents has the build property "exclude from build".</summary>
        public bool IsExcludedFromBuild(int nProjectHandle, Guid objectGuid)
        {
            IObjectManager objectManager = SystemInstances.ObjectMgr;
            for (Guid guid = objectGuid; guid != Guid.Empty; )
            {
                IMetaObjectStub mos = objectManager.GetMetaObjectStub(nProjectHandle, guid);
                foreach (IObjectProperty property in mos.Properties)
                {
                    IBuildProperty build = property as IBuildProperty;
                    if (build != null && build.ExcludeFromBuild)
                        return true;
                }
                guid = mos.ParentObjectGuid;
            }
            return false;
        }
    }
}
