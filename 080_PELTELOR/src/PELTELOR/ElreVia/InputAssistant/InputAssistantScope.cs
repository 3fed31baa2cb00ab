/*
 * Builds, for one project handle and object, a lookup scope the input assistant uses to resolve
 * signatures, structured-view nodes, icons, variables and sub-signatures. The constructor fetches
 * the relevant precompile contexts and library items, then builds one LibraryScope tree per
 * distinct upper-cased library path, and each tree calls back into this scope to resolve paths.
 * Later lookups try the relevant contexts first. They go to the library scope trees when a context
 * belongs to a library or when a type name has dotted namespace parts. Many results are cached in
 * per-instance dictionaries keyed by GUID, library path, item id or type key, so an instance keeps
 * answers from its first queries.
 */
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PELTELOR.ElreVia.InputAssistant
{
    public class InputAssistantScope
    {
        /// <summary>
        /// -1 means no project; GetProjectHandle uses the same value for a library path that
        /// matches no open project.
        /// </summary>
        private int                                                         _nProjectHandle = -1;
        /// <summary>
        /// Searched in list order by GetSignature and by the local branch of the private
        /// FindSignature; the first hit wins.
        /// </summary>
        private LList<IAPreCompileContext>                                  _alRelevantPccs;
        private System.Guid                                                 _objectGuid = System.Guid.Empty;
        /// <summary>
        /// Library scope trees keyed by the upper-cased path from GetLibraryPath; a scope is stored
        /// only if it found a matching precompile context.
        /// </summary>
        private LDictionary<string, LibraryScope>                           _htLibScopes = new LDictionary<string, LibraryScope>();

        /// <summary>
        /// Cache for GetAllSubSignatures, keyed only by the signature's ObjectGuid, so the context
        /// passed on the first call decides later results; a stored null is returned again as null.
        /// </summary>
        private LDictionary<Guid, List<ISignature>>                         _htSubSignatures = new LDictionary<Guid, List<ISignature>>();
        /// <summary>
        /// Cache for GetAllVariables, keyed only by ObjectGuid; the application GUID of later calls
        /// does not change the cached array.
        /// </summary>
        private LDictionary<Guid, IVariable2[]>                             _htAllVariables = new LDictionary<Guid, IVariable2[]>();
        /// <summary>
        /// Filled through the out parameter of GetPreCompileContexs in the constructor; later read
        /// by the library scope loop and by GetNamespaceOfLibrary.
        /// </summary>
        private LDictionary<string, LibManObject.ILibManItem>               _htLibManItems;
        /// <summary>
        /// Library path to project handle; unresolved paths are cached too, as -1.
        /// </summary>
        private LDictionary<string, int>                                    _htProjectHandles = new LDictionary<string, int>();
        /// <summary>
        /// Keys are either a signature's ObjectGuid or its MessageGuid, depending on which one
        /// GetSVNode resolved; a null node can be stored under a MessageGuid.
        /// </summary>
        private LDictionary<Guid, ISVNode>                                  _svNodes = new LDictionary<Guid, ISVNode>(); // GUID is from a Signature !!!
        /// <summary>
        /// Key comes from Common.GetKey on the type text and context. The value pairs the signature
        /// with the context it was found in. Only hits are stored, so misses are searched again
        /// each time.
        /// </summary>
        private LDictionary<string, KeyValuePair<ISignature, IPreCompileContext>>   _htSignatures = new LDictionary<string, KeyValuePair<ISignature,IPreCompileContext>>();
        /// <summary>
        /// Library item Id to upper-cased path; empty results are not stored.
        /// </summary>
        private LDictionary<long, string>                                   _htResolvedLibraries = new LDictionary<long, string>();
        private ITargetSettings                                             _targetSettings;

        public InputAssistantScope(int nProjectHandle, Guid objectGuid)
        {
            _nProjectHandle = nProjectHandle;
            _objectGuid = objectGuid;
            _targetSettings = Common.GetTargetSettings(nProjectHandle, objectGuid);
            // Passes this scope to the dialog and gets the library items back through the out
            // parameter; the loop below needs that dictionary to be non-null.
            _alRelevantPccs = InputAssistantDialog.GetPreCompileContexs(this, out _htLibManItems);

            // All contexts are passed, not just the relevant ones, so each LibraryScope can match
            // its own library path against every context.
            IPreCompileContext[] pccsAll = SystemInstances.LanguageModelMgr.AllPreCompileContexts(true, true);

            string stLibraryPath;
            LDictionary<string, object> htRecursionCheck;
            LibraryScope ls;
            foreach (ILibManItem libManItem in _htLibManItems.Values)
            {
                stLibraryPath = GetLibraryPath(libManItem);
                // Several items can resolve to the same path; only the first one builds a tree for
                // it.
                if (!_htLibScopes.ContainsKey(stLibraryPath))
                {
                    // A fresh recursion set for each top-level library, so a dependency shared by
                    // two libraries appears in both trees, while inside one tree each path is
                    // visited only once.
                    htRecursionCheck = new LDictionary<string, object>();
                    ls = new LibraryScope(libManItem, pccsAll, this, htRecursionCheck);
                    // A library whose path matches no context gives a scope without PCC, and that
                    // scope is not kept.
                    if (ls.PCC != null)
                        _htLibScopes.Add(stLibraryPath, ls);
                }
            }
        }

        public int ProjectHandle { get { return _nProjectHandle; } }
        public System.Guid ObjectGuid { get { return _objectGuid; } }

        public LList<IAPreCompileContext> PreCompileContexts { get { return _alRelevantPccs; } }

        /// <summary>
        /// Returns the structured-view node for a signature and caches it by GUID. A signature with
        /// the show-toplevel attribute gets an SVNode built from its OrgName and ObjectGuid, with
        /// its parent signature's node (created on demand) as parent. Any other signature is looked
        /// up in its project's device and POU views through the private overload.
        /// </summary>
        public ISVNode GetSVNode(ISignature signature, ISignature signParent)
        {
            System.Diagnostics.Debug.Assert(signature != null);
            ISVNode svNode = null;

            if (signature.HasAttribute("show-toplevel"))
            {
                ISVNode svNodeParent = null;
                if (signParent != null)
                {
                    // The parent node is created once and reused, so siblings under the same
                    // parent signature share one parent instance.
                    if (!_svNodes.ContainsKey(signParent.ObjectGuid))
                    {
                        svNodeParent = new SVNode(signParent.OrgName, signParent.ObjectGuid, null);
                        _svNodes.Add(signParent.ObjectGuid, svNodeParent);
                    }
                    else
                        svNodeParent = _svNodes[signParent.ObjectGuid];
                }

                ISVNode svNode2 = null;
                // An existing node for the signature is reused as it is, even if it was first
                // created under a different parent.
                if (!_svNodes.ContainsKey(signature.ObjectGuid))
                {
                    svNode2 = new SVNode(signature.OrgName, signature.ObjectGuid, svNodeParent as SVNode);
                    _svNodes.Add(signature.ObjectGuid, svNode2);
                }
                else
                    svNode2 = _svNodes[signature.ObjectGuid];

                svNode = svNode2;
            }
            else
            {
                // Cached entries under either GUID are returned first, ObjectGuid before
                // MessageGuid; a cached null under MessageGuid also returns null here.
                if (_svNodes.ContainsKey(signature.ObjectGuid))
                    return _svNodes[signature.ObjectGuid];
                if (_svNodes.ContainsKey(signature.MessageGuid))
                    return _svNodes[signature.MessageGuid];

                int nProjectHandle = GetProjectHandle(signature);
                // -1 comes from GetProjectHandle when the signature's library path matched no open
                // project; no node is looked up or cached then.
                if (nProjectHandle == -1) return null;

                svNode = GetSVNode(nProjectHandle, signature.ObjectGuid);
                // Falls back to MessageGuid when no node exists for ObjectGuid, and caches the
                // result under the GUID tried last, even when that result is null.
                if (svNode == null)
                {
                    svNode = GetSVNode(nProjectHandle, signature.MessageGuid);
                    _svNodes[signature.MessageGuid] = svNode;
                }
                else
                    _svNodes[signature.ObjectGuid] = svNode;
            }
            return svNode;
        }

        /// <summary>
        /// Looks the GUID up in the devices view, then in the POUs view. A node is returned at once
        /// only if one of its ancestors is a folder. Otherwise the device node is returned, else
        /// the POU node, else null. Example: a device node with no folder above it loses to a POU
        /// node that sits under a folder.
        /// </summary>
        private ISVNode GetSVNode(int nProjectHandle, Guid objectGuid)
        {
            IStructuredView sv = SystemInstances.ObjectMgr.GetStructuredView(nProjectHandle, Common.GUID_SVDEVICES);
            System.Diagnostics.Debug.Assert(sv != null);

            ISVNode svNodeDevice = sv.GetNode(objectGuid);
            ISVNode svNodeDevice2;
            if (svNodeDevice != null)
            {
                svNodeDevice2 = svNodeDevice;
                while ((svNodeDevice2 = svNodeDevice2.Parent) != null)
                {
                    if (svNodeDevice2.IsFolder)
                        return svNodeDevice;
                }
            }

            sv = SystemInstances.ObjectMgr.GetStructuredView(nProjectHandle, Common.GUID_SVPOUS);
            System.Diagnostics.Debug.Assert(sv != null);
            ISVNode svNodeApp = sv.GetNode(objectGuid);
            if (svNodeApp != null)
            {
                ISVNode svNodeApp2 = svNodeApp;
                while ((svNodeApp2 = svNodeApp2.Parent) != null)
                {
                    if (svNodeApp2.IsFolder)
                        return svNodeApp;
                }
            }

            return svNodeDevice ?? svNodeApp;
        }

        public Icon GetIcon(ISignature sign)
        {
            return GetIcon(GetProjectHandle(sign), sign.ObjectGuid);
        }

        public Icon GetIcon(ISVNode svNode)
        {
            return GetIcon(svNode.ProjectHandle, svNode.ObjectGuid);
        }

        /// <summary>
        /// Returns null when the object does not exist or any step throws. GetIconForObject is
        /// called with false first, then with true only if that gave null.
        /// </summary>
        private Icon GetIcon(int nProjectHandle, Guid objectGuid)
        {
            try
            {
                if (!SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, objectGuid))
                    return null;
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
                System.Diagnostics.Debug.Assert(mos != null);
                Icon icon = SystemInstances.Engine.Frame.GetIconForObject(mos, false);
                if (icon == null)
                    icon = SystemInstances.Engine.Frame.GetIconForObject(mos, true);
                return icon;
            }
            catch {}
            return null;
        }

        /// <summary>
        /// Maps a signature's library path to a project handle. An empty or null path means the
        /// primary project. Otherwise it is the project whose Id equals the path, ignoring case;
        /// the loop does not stop, so the last match wins, and no match gives -1. Results,
        /// including -1, are cached per path.
        /// </summary>
        public int GetProjectHandle(ISignature sign)
        {
            if (sign == null)
                throw new ArgumentNullException("sign");

            if (_htProjectHandles.ContainsKey(sign.LibraryPath))
                return _htProjectHandles[sign.LibraryPath];

            int nProjectHandle = -1;
            string stLibraryPath = sign.LibraryPath;
            if (string.IsNullOrEmpty(stLibraryPath))
                nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            else
            {
                foreach (IProject proj in SystemInstances.Engine.Projects.Projects)
                {
                    if (string.Compare(proj.Id, stLibraryPath, StringComparison.OrdinalIgnoreCase) == 0)
                        nProjectHandle = proj.Handle;
                }
            }
            _htProjectHandles[stLibraryPath] = nProjectHandle;
            return nProjectHandle;
        }

        /// <summary>
        /// Searches the relevant contexts in list order and returns the first hit. If none has it,
        /// falls back to the language model manager's search across contexts and discards which
        /// context that search found.
        /// </summary>
        public ISignature GetSignature(Guid objectGuid)
        {
            ILanguageModelManager9 languageManager = SystemInstances.LanguageModelMgr as ILanguageModelManager9;

            ISignature signature;
            foreach (IAPreCompileContext iaPcc in _alRelevantPccs)
            {
                IPreCompileContext pcc = iaPcc.PCC;
                signature = pcc.GetSignature(objectGuid);
                if (signature != null)
                    return signature;
            }
            IPreCompileContext pccFound = null;
            return SystemInstances.LanguageModelMgr.FindSignature(objectGuid, out pccFound);
        }

        /// <summary>
        /// Both inputs must implement ISignature2, otherwise false. Equal ObjectGuids return true.
        /// Otherwise both sides move up one level: signatureParam becomes its parent (false if it
        /// has none), and signCurrentParam becomes its parent if it has one. Then the base chain of
        /// that current signature is walked, and the result is true when some base has the other
        /// parent's ObjectGuid. Only the bases are compared, not the current parent itself.
        /// Example: a member of A against a member of B, where B's base is A, gives true.
        /// </summary>
        public bool IsInherited(IPreCompileContext pcc, ISignature signatureParam, ISignature signCurrentParam)
        {
            if (signatureParam == null || signCurrentParam == null)
                return false;
            ISignature2 signature    = signatureParam as ISignature2;
            ISignature2 signCurrent  = signCurrentParam as ISignature2;
            if (signature == null || signCurrent == null)
                return false;

            if (signature.ObjectGuid == signCurrent.ObjectGuid)
                return true;

            if (signature.ParentObjectGuid != Guid.Empty)
                signature = GetSignature(signature.ParentObjectGuid) as ISignature2;
            else
                return false;

            if (signCurrent.ParentObjectGuid != Guid.Empty)
                signCurrent = GetSignature(signCurrent.ParentObjectGuid) as ISignature2;

            ILanguageModelManager9 languageManager = SystemInstances.LanguageModelMgr as ILanguageModelManager9;
            // Only the first step passes the context's application GUID; later steps use the
            // overload without it.
            ISignature2 signBase = languageManager.GetBaseSignature(signCurrent, pcc.ApplicationGuid);
            while (signBase != null)
            {
                if (signBase.ObjectGuid == signature.ObjectGuid)
                    return true;
                signBase = languageManager.GetBaseSignature(signBase);
            }
            return false;
        }

        /// <summary>
        /// True when the two signatures are the same, when signCurrent is a direct child of
        /// signature, or when both share a parent. If none of these hold, the inheritance test of
        /// IsInherited is used only when bWithChilds is set.
        /// </summary>
        public bool IsTopLevel(IPreCompileContext pcc, ISignature signature, ISignature signCurrent, bool bWithChilds)
        {
            if (signature == null || signCurrent == null)
                return false;

            if (signature.ObjectGuid == signCurrent.ObjectGuid)
                return true;

            if (signCurrent.ParentObjectGuid == signature.ObjectGuid)
                return true;

            // The Empty check keeps two parentless signatures from counting as siblings just
            // because both parent GUIDs are Guid.Empty.
            if (signCurrent.ParentObjectGuid != Guid.Empty &&
                signCurrent.ParentObjectGuid == signature.ParentObjectGuid)
                return true;

            return bWithChilds ? IsInherited(pcc, signature, signCurrent) : false;
        }

        /// <summary>
        /// sign must be non-null. The manager's result is cached per ObjectGuid even when it is
        /// null, and the first call's application GUID decides it.
        /// </summary>
        public IVariable2[] GetAllVariables(ISignature sign, Guid guidApplication)
        {
            if (_htAllVariables.ContainsKey(sign.ObjectGuid))
                return _htAllVariables[sign.ObjectGuid];
            ILanguageModelManager9 languageManager = SystemInstances.LanguageModelMgr as ILanguageModelManager9;
            IVariable2[] varAll = languageManager.GetAllVariables((sign as ISignature2), guidApplication);
            _htAllVariables.Add(sign.ObjectGuid, varAll);
            return varAll;
        }

        /// <summary>
        /// Finds the signature of the user-defined type that a type refers to, removing pointer and
        /// array layers recursively. A pointer to an array of a user-defined type resolves to that
        /// type's signature. Pointers or arrays of any other base class, and every other class,
        /// give null. pccFound starts as pcc and is set to the context where the signature was
        /// found.
        /// </summary>
        public ISignature FindSignature(IPreCompileContext pcc, IType type, out IPreCompileContext pccFound)
        {
            pccFound = pcc;
            switch (type.Class)
            {
                case TypeClass.PLC_BLK_USERDEF:
                    IUserdefType2 typeUdt = type as IUserdefType2;
                    string stType = typeUdt.ToString();
                    // The key covers both the type text and the context, so one name can resolve
                    // differently per context.
                    string stKey = Common.GetKey(stType, pcc);
                    if (_htSignatures.ContainsKey(stKey))
                    {
                        KeyValuePair<ISignature, IPreCompileContext> pair = _htSignatures[stKey];
                        pccFound = pair.Value;
                        return pair.Key;
                    }
                    else
                    {
                        // On a miss, the private overload resets pccFound to null before it
                        // searches.
                        ISignature signature = FindSignature(pcc, stType, typeUdt, out pccFound);
                        if (signature != null)
                            _htSignatures[stKey] = new KeyValuePair<ISignature, IPreCompileContext>(signature, pccFound);
                        return signature;
                    }
                case TypeClass.POINTER:
                    IPointerType pointerType = type as IPointerType; // to dereferencing type
                    switch (pointerType.Base.Class)
                    {
                        case TypeClass.POINTER:
                        case TypeClass.ARRAY:
                        case TypeClass.PLC_BLK_USERDEF:
                            return FindSignature(pcc, pointerType.Base, out pccFound);
                        default:
                            return null;
                    }
                case TypeClass.ARRAY:
                    IArrayType arrayType = type as IArrayType;
                    switch (arrayType.Base.Class)
                    {
                        case TypeClass.POINTER:
                        case TypeClass.ARRAY:
                        case TypeClass.PLC_BLK_USERDEF:
                            return FindSignature(pcc, arrayType.Base, out pccFound);
                        default:
                            return null;
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// For a context without a library path, only the top-level library scopes are checked, by
        /// exact match of the upper-cased namespace. For a library context, the search looks below
        /// that library's own scope at any depth, but not at the library's own namespace.
        /// </summary>
        private LibraryScope FindLibraryScope(IPreCompileContext pcc, string stNamespace)
        {
            LibraryScope ls;
            if (string.IsNullOrEmpty(pcc.LibraryPath))
            {
                foreach (LibraryScope ls2 in _htLibScopes.Values)
                {
                    if (ls2.Namespace == stNamespace)
                        return ls2;
                }
            }
            else
            {
                ls = null;
                _htLibScopes.TryGetValue(pcc.LibraryPath.ToUpperInvariant(), out ls);
                if (ls != null)
                    return ls.GetLibScopeByNamespace(stNamespace);
            }
            return null;
        }

        /// <summary>
        /// Resolves a type name to a signature. In a dotted name, the first part picks a library
        /// scope through FindLibraryScope, the middle parts descend as far as they match, and the
        /// last part is searched in the reached scope and its dependencies. Example: for A.B.T it
        /// finds scope A, moves to B below A if there is one, otherwise stays at A, and then looks
        /// up T. pccFound is null unless a hit sets it.
        /// </summary>
        private ISignature FindSignature(IPreCompileContext pcc, string stType, IUserdefType2 typeUdt, out IPreCompileContext pccFound)
        {
            pccFound = null;

            // Try to get namespace scope:
            if (stType.Contains("."))
            {
                string[] astNamespace = stType.Split('.');
                if (astNamespace.Length == 0)
                    return null;
                if (astNamespace.Length == 1)
                    stType = astNamespace[0];
                else
                {
                    LibraryScope ls = FindLibraryScope(pcc, astNamespace[0].ToUpperInvariant());
                    // An unknown first namespace part ends the search with null; the name is not
                    // retried without qualification.
                    if (ls == null)
                        return null;
                    LibraryScope ls2;
                    for (int nI = 1; nI < astNamespace.Length - 1; nI++)
                    {
                        ls2 = ls.GetLibScopeByNamespace(astNamespace[nI].ToUpperInvariant());
                        // A middle part that does not match stops the descent, and the search goes
                        // on from the last scope that matched.
                        if (ls2 == null)
                            break;
                        ls = ls2;
                    }

                    return ls.FindSignature(astNamespace[astNamespace.Length - 1], out pccFound);
                }
            }

            // No namespace. Search local:
            if (string.IsNullOrEmpty(pcc.LibraryPath))
            {
                // An unqualified name in an application context is looked up in the given context
                // first, then in every other relevant context in list order; the first hit sets
                // pccFound.
                ISignature sigLookup = pcc.GetSignature(stType);
                if (sigLookup != null)
                {
                    pccFound = pcc;
                    return sigLookup;
                }

                for (int nI = 0; nI < _alRelevantPccs.Count; nI++)
                {
                    if (_alRelevantPccs[nI].PCC != pcc) // not the one from the head
                    {
                        sigLookup = _alRelevantPccs[nI].PCC.GetSignature(stType);
                        if (sigLookup != null)
                        {
                            pccFound = _alRelevantPccs[nI].PCC;
                            return sigLookup;
                        }
                    }
                }
            }
            else
            {
                // For a library context, an unqualified name is searched only in that library's
                // scope tree: its own context first, then its dependencies depth-first.
                LibraryScope ls = null;
                _htLibScopes.TryGetValue(pcc.LibraryPath.ToUpperInvariant(), out ls);
                if (ls != null)
                    return ls.FindSignature(stType, out pccFound);
            }
            // Not substituted, eg arrays in interfaces or array constants are not!
            return null;
        }

        /// <summary>
        /// Returns the namespace of the first library item whose resolved path equals the context's
        /// upper-cased library path. When none matches, it asserts in debug builds and returns an
        /// empty string; pccLib.LibraryPath must be non-null.
        /// </summary>
        public string GetNamespaceOfLibrary(IPreCompileContext pccLib)
        {
            string stLibraryPath;
            foreach (ILibManItem libManItem in _htLibManItems.Values)
            {
                stLibraryPath = GetLibraryPath(libManItem);
                if (stLibraryPath == pccLib.LibraryPath.ToUpperInvariant())
                    return libManItem.Namespace;
            }
            System.Diagnostics.Debug.Assert(false, "Namespace not found");
            return string.Empty;
        }

        /// <summary>
        /// Resolves a library item to an upper-cased path. A managed item uses its library's
        /// DisplayName, a placeholder item uses its effective resolution's DisplayName, and each
        /// falls back to the item's Name when that library is null; any other item uses Name. An
        /// exception while resolving leaves the empty string. Non-empty results are cached per item
        /// Id.
        /// </summary>
        public string GetLibraryPath(ILibManItem item)
        {
            if (_htResolvedLibraries.ContainsKey(item.Id))
                return _htResolvedLibraries[item.Id];
            try
            {
                // Load is tried before the library properties are read; a failed load is ignored
                // and resolution still goes on.
                item.Load();
            }
            catch {}
            string stLibraryPath = string.Empty;
            try
            {
                if (item is IManagedLibManItem)
                {
                    IManagedLibrary manLib = (item as IManagedLibManItem).ManagedLibrary;
                    if (manLib != null)
                        stLibraryPath = manLib.DisplayName;
                    else
                        stLibraryPath = item.Name;
                }
                else if (item is IPlaceholderLibManItem)
                {
                    IManagedLibrary resolvedLib = (item as IPlaceholderLibManItem).EffectiveResolution;
                    if (resolvedLib != null)
                        stLibraryPath = resolvedLib.DisplayName;
                    else
                        stLibraryPath = item.Name;
                }
                else
                    stLibraryPath = item.Name;
            }
            catch {}
            stLibraryPath = stLibraryPath.ToUpperInvariant();
            // Empty results are not cached, so a later call for the same item tries loading and
            // resolving again.
            if (!string.IsNullOrEmpty(stLibraryPath))
                _htResolvedLibraries[item.Id] = stLibraryPath;
            return stLibraryPath;
        }

        /// <summary>
        /// Returns null for a null signature or one without ISignature2; these cases are not
        /// cached. Otherwise it takes the methods the language model reports for the signature in
        /// the context's application. It drops any method whose name also appears among the
        /// context's sub-signatures under a different parent. Example: Run with parent A is dropped
        /// if the sub-signatures hold Run with parent B, and kept if they hold only Run with parent
        /// A.
        /// </summary>
        public List<ISignature> GetAllSubSignatures(ISignature sign, IPreCompileContext pcc)
        {
            if (sign == null)
                return null;
            ISignature2 signature2 = sign as ISignature2;
            if (signature2 == null)
                return null;

            if (_htSubSignatures.ContainsKey(sign.ObjectGuid))
                return _htSubSignatures[sign.ObjectGuid];
            ILanguageModelManager9 languageManager = SystemInstances.LanguageModelMgr as ILanguageModelManager9;
            ISignature[] sigAll = languageManager.GetAllMethods(signature2, pcc.ApplicationGuid);
            ISignature[] sigSubAll = pcc.GetSubSignatures(sign.ObjectGuid);

            // Stays null when every method is dropped, so callers get null rather than an empty
            // list, and that null is cached.
            List<ISignature> liSub = null;

            bool bFound;
            foreach (ISignature sigSub in sigAll)
            {
                bFound = false;
                foreach (ISignature sigSubAll1 in sigSubAll)
                {
                    if (sigSub.Name == sigSubAll1.Name && sigSub.ParentObjectGuid != sigSubAll1.ParentObjectGuid)
                        bFound = true;
                }
                if (!bFound)
                {
                    if (liSub == null)
                        liSub = new List<ISignature>();
                    liSub.Add(sigSub);
                }
            }
            _htSubSignatures[sign.ObjectGuid] = liSub;
            return liSub;
        }

        /// <summary>
        /// True as soon as the callback accepts one of the collected sub-signatures, tried in list
        /// order. False when there are none or the callback is null.
        /// </summary>
        public bool HasSubSignatures(IPreCompileContext pcc, ISignature sign, Common.CollectSubSignaturesCallback callbackSubSignature)
        {
            List<ISignature> liSub = GetAllSubSignatures(sign, pcc);
            if (liSub == null || liSub.Count == 0)
                return false;
            foreach (ISignature sigSub in liSub)
            {
                if (callbackSubSignature != null && callbackSubSignature(pcc, sign, sigSub))
                    return true;
            }
            return false;
        }
    }
}
