// Part of the stand-in for the platform: the precompile context of an application: the signatures that
// the language models of its objects declare (POUs, interfaces, data types, with methods and property
// accessors as the sub-signatures of their POU), read from the declarations with the parser. It is made
// from the objects each time it is asked for; each object's model is read once per change of the objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    internal class IdentifierInfo : IIdentifierInfo2
    {
        internal IdentifierInfo(IType type)
        {
            Type = type;
        }

        /// <summary>The variable of the signature.</summary>
        internal IdentifierInfo(IVariable variable, ISignature signature)
            : this(variable.Type)
        {
            Variable = variable;
            Signature = signature;
        }

        public IType Type { get; private set; }

        public string Name { get { return Variable != null ? Variable.OrgName : Signature != null ? Signature.OrgName : null; } }

        public string Comment { get { return Variable != null ? Variable.Comment : null; } }

        public IVariable Variable { get; private set; }

        public ISignature Signature { get; private set; }

        public ISignature ContainingSignature { get { return Signature; } }

        public IdentifierInfoFlags Flags
        {
            get { return Variable != null ? IdentifierInfoFlags.Variable : Signature != null ? IdentifierInfoFlags.Signature : IdentifierInfoFlags.None; }
        }
    }

    /// <summary>Names are looked up in the whole context (the stand-in has no libraries).</summary>
    internal class PrecompileScope : IPrecompileScope4
    {
        private readonly PreCompileContext _context;

        internal PrecompileScope(PreCompileContext context)
        {
            _context = context;
        }

        public ISignature FindSignatureGlobal(IExpression nameExpression)
        {
            return nameExpression == null ? null : _context.GetSignature(nameExpression.ToString());
        }

        public ISignature FindSignatureGlobal(string stName)
        {
            return _context.GetSignature(stName);
        }

        public ISignature FindSignatureGlobal(IExpression nameExpression, out string stNamespace)
        {
            stNamespace = string.Empty;
            return FindSignatureGlobal(nameExpression);
        }

        public bool FindDeclaration(string stName, out IVariable variable, out ISignature signature, out IPrecompileScope scope)
        {
            variable = null;
            signature = null;
            scope = this;
            int nDot = stName.LastIndexOf('.');
            foreach (ISignature candidate in nDot < 0 ? _context.AllSignatures : new[] { _context.GetSignature(stName.Substring(0, nDot)) })
            {
                if (candidate == null)
                    continue;
                string stVariable = nDot < 0 ? stName : stName.Substring(nDot + 1);
                variable = candidate.All.FirstOrDefault(v => string.Equals(v.OrgName, stVariable, StringComparison.OrdinalIgnoreCase));
                if (variable != null)
                {
                    signature = candidate;
                    return true;
                }
            }
            return false;
        }
    }

    internal partial class PreCompileContext : IPreCompileContext7
    {
        internal readonly List<DeclaredSignature> _signatures;

        internal PreCompileContext(Guid applicationGuid, IEnumerable<DeclaredSignature> signatures)
        {
            ApplicationGuid = applicationGuid;
            _signatures = signatures.ToList();
        }

        /// <summary>
        /// The context of the application (Guid.Empty: the objects outside any application in the primary
        /// project): the signatures of the objects below it and of those outside any application (and those given).
        /// </summary>
        internal static PreCompileContext Build(Guid applicationGuid, IEnumerable<DeclaredSignature> provided = null)
        {
            List<DeclaredSignature> signatures = new List<DeclaredSignature>(provided ?? new DeclaredSignature[0]);
            IObjectManager objectManager = SystemInstances.ObjectMgr;
            IProjectManager projects = SystemInstances.Engine.Projects;
            foreach (IProject project in projects.Projects)
            {
                if (applicationGuid == Guid.Empty ? !project.Primary : !objectManager.ExistsObject(project.Handle, applicationGuid))
                    continue;
                foreach (Guid objectGuid in objectManager.GetAllObjects(project.Handle))
                    signatures.AddRange(ReadLanguageModel(project.Handle, objectGuid, applicationGuid));
            }
            return new PreCompileContext(applicationGuid, signatures);
        }

        /// <summary>The signatures in the object's language model that belong to the application (to none
        /// where it is Guid.Empty; objects outside any application belong to every one).</summary>
        [ThreadStatic]
        private static HashSet<Guid> s_reading;

        internal static IEnumerable<DeclaredSignature> ReadLanguageModel(int nProjectHandle, Guid objectGuid, Guid applicationGuid)
        {
            IObjectManager objectManager = SystemInstances.ObjectMgr;
            Follow(objectManager);
            Tuple<int, Guid, Guid> key = Tuple.Create(nProjectHandle, objectGuid, applicationGuid);
            DeclaredSignature[] read;
            bool bModifying;
            lock (s_read)
            {
                bModifying = s_modifying.Contains(Tuple.Create(nProjectHandle, objectGuid));
                if (!bModifying && s_read.TryGetValue(key, out read))
                    return read;
            }
            IMetaObjectStub mos = objectManager.GetMetaObjectStub(nProjectHandle, objectGuid);
            if (mos == null || !typeof(ILanguageModelProvider).IsAssignableFrom(mos.ObjectType))
                return new DeclaredSignature[0];
            string stLanguageModel;
            // An object whose language model is being made (it asks for a context itself) declares nothing yet.
            if (s_reading == null)
                s_reading = new HashSet<Guid>();
            if (!s_reading.Add(objectGuid))
                return new DeclaredSignature[0];
            int nChanges = s_nChanges;
            try
            {
                stLanguageModel = LanguageModelManager.TextModelOf((ILanguageModelProvider)objectManager.GetObjectToRead(nProjectHandle, objectGuid).Object, nProjectHandle, objectGuid);
            }
            catch (Exception)
            {
                // An object that can't give its language model now declares nothing.
                return new DeclaredSignature[0];
            }
            finally
            {
                s_reading.Remove(objectGuid);
            }
            read = ReadLanguageModel(stLanguageModel, applicationGuid).ToArray();
            lock (s_read)
                if (nChanges == s_nChanges && !bModifying)
                    s_read[key] = read;
            return read;
        }

        /// <summary>The signatures read from each object's language model (by project, object and application): each
        /// model is read once per change of the projects' objects, as the platform compiles it once per change.</summary>
        private static readonly Dictionary<Tuple<int, Guid, Guid>, DeclaredSignature[]> s_read = new Dictionary<Tuple<int, Guid, Guid>, DeclaredSignature[]>();
        private static readonly HashSet<Tuple<int, Guid>> s_modifying = new HashSet<Tuple<int, Guid>>();
        private static IObjectManager s_followed;
        private static int s_nChanges;

        /// <summary>An object or project changed: every model is read again.</summary>
        internal static void Forget()
        {
            lock (s_read)
            {
                s_read.Clear();
                s_nChanges++;
            }
        }

        private static void Follow(IObjectManager objectManager)
        {
            lock (s_read)
            {
                if (objectManager == s_followed)
                    return;
                s_followed = objectManager;
            }
            Forget();
            // The early events come before any other listener's, which may read the models again.
            IEarlyObjectManagerEvents early = (IEarlyObjectManagerEvents)objectManager;
            early.EProjectCreated += (sender, e) => Forget();
            early.EProjectLoaded += (sender, e) => Forget();
            early.EProjectClosed += (sender, e) => Forget();
            early.EObjectAdded += (sender, e) => Forget();
            early.EObjectLoaded += (sender, e) => Forget();
            early.EObjectRemoved += (sender, e) => Forget();
            early.EObjectModified += (sender, e) => Forget();
            early.EObjectMoved += (sender, e) => Forget();
            early.EObjectRenamed += (sender, e) => Forget();
            early.EObjectPropertyModified += (sender, e) => Forget();
            // An object handed out to be modified (an open editor's) changes without events until it is committed.
            objectManager.ObjectModifying += (sender, e) => { lock (s_read) s_modifying.Add(Tuple.Create(e.ProjectHandle, e.ObjectGuid)); };
            early.EObjectModified += (sender, e) => { lock (s_read) s_modifying.Remove(Tuple.Create(e.ProjectHandle, e.ObjectGuid)); };
        }

        /// <summary>The pou, method, action, global-interface (variable list) and data-type elements of a language model: each one's
        /// interface parsed, with its id (and the pou-id of a method or action as the parent).</summary>
        internal static IEnumerable<DeclaredSignature> ReadLanguageModel(string stLanguageModel, Guid applicationGuid)
        {
            List<DeclaredSignature> signatures = new List<DeclaredSignature>();
            if (string.IsNullOrEmpty(stLanguageModel))
                return signatures;
            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml(stLanguageModel);
            }
            catch (XmlException)
            {
                return signatures;
            }
            XmlElement root = document.DocumentElement;
            string stApplication = root.GetAttribute("application-id");
            if (stApplication.Length > 0 && (applicationGuid == Guid.Empty || new Guid(stApplication) != applicationGuid))
                return signatures;
            foreach (XmlElement element in root.ChildNodes.OfType<XmlElement>())
            {
                if (element.Name != "pou" && element.Name != "method" && element.Name != "action" && element.Name != "global-interface" && element.Name != "data-type")
                    continue;
                XmlElement declaration = element["interface"];
                if (declaration == null)
                    continue;
                IecScanner scanner = new IecScanner(declaration.InnerText, false, false, false, true);
                DeclaredSignature signature = (element.Name == "global-interface" ? new IecParser(scanner).ParseGlobalVarlist(element.GetAttribute("name"))
                    : new IecParser(scanner).ParseInterface()) as DeclaredSignature;
                if (signature == null)
                    continue;
                signature.ObjectGuid = XmlConvert.ToGuid(element.GetAttribute("id"));
                PELTELOR.ElreVia.Compression.Checksums.Crc32 crc = new PELTELOR.ElreVia.Compression.Checksums.Crc32();
                crc.Update(System.Text.Encoding.UTF8.GetBytes(element.OuterXml));
                signature.ModelChecksum = crc.Value;
                XmlElement kept = (XmlElement)element.CloneNode(false);
                kept.AppendChild(declaration.CloneNode(true));
                signature.ModelElement = kept.OuterXml;
                if (element.HasAttribute("pou-id"))
                    signature.ParentObjectGuid = XmlConvert.ToGuid(element.GetAttribute("pou-id"));
                signatures.Add(signature);
            }
            return signatures;
        }

        public Guid ApplicationGuid { get; private set; }

        /// <summary>The library of a library's context (its project's id); empty for an application's.</summary>
        public string LibraryPath
        {
            get { return _stLibraryPath ?? string.Empty; }
        }

        private string _stLibraryPath;

        /// <summary>The context of a library project: the signatures of its objects (of a compiled library: those
        /// of the context read from its archive).</summary>
        internal static PreCompileContext BuildLibrary(IProject project)
        {
            List<DeclaredSignature> signatures = new List<DeclaredSignature>();
            string stArchived = LanguageModelManager.ArchivedLibraryModel(project.Id);
            if (stArchived != null)
                signatures.AddRange(ReadLanguageModel(stArchived, Guid.Empty));
            else
                foreach (Guid objectGuid in SystemInstances.ObjectMgr.GetAllObjects(project.Handle))
                    signatures.AddRange(ReadLanguageModel(project.Handle, objectGuid, Guid.Empty));
            return new PreCompileContext(Guid.Empty, signatures) { _stLibraryPath = project.Id };
        }

        public string Namespace
        {
            get { return string.Empty; }
        }

        public IPreCompileContext[] LibraryContexts
        {
            get { return new IPreCompileContext[0]; }
        }

        /// <summary>The signatures of the POUs, interfaces and types (not those of methods and accessors).</summary>
        public ISignature[] AllSignatures
        {
            get { return _signatures.Where(s => s.ParentObjectGuid == Guid.Empty).ToArray<ISignature>(); }
        }

        public IPrecompileScope CreatePrecompileScope(Guid objectGuid)
        {
            return new PrecompileScope(this);
        }

        public ISignature GetSignature(Guid objectGuid)
        {
            return _signatures.FirstOrDefault(s => s.ObjectGuid == objectGuid);
        }

        public ISignature GetSignature(string stName)
        {
            return _signatures.FirstOrDefault(s => s.ParentObjectGuid == Guid.Empty && string.Equals(s.OrgName, stName, StringComparison.OrdinalIgnoreCase));
        }

        public ISignature[] FindSignature(string stName)
        {
            return _signatures.Where(s => s.ParentObjectGuid == Guid.Empty && string.Equals(s.OrgName, stName, StringComparison.OrdinalIgnoreCase)).ToArray<ISignature>();
        }

        /// <summary>The stand-in makes no code; the POU's "compiled" form has a breakpoint position at each
        /// line of its body that holds a statement (its line id, offset 0, the line's length), with the calls
        /// the line makes, at its place in the code that PlainCodegenerator makes. Null where the object
        /// declares no POU or method with a body.</summary>
        public ICompiledPOU GetCompiledPOU(Guid objectGuid)
        {
            ISignature signature = GetSignature(objectGuid);
            if (signature == null)
                return null;
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
            {
                if (!SystemInstances.ObjectMgr.ExistsObject(project.Handle, objectGuid))
                    continue;
                // The object whose language model declares it (146 declares each task's CallTask__ POU for the task).
                string stProvider = new System.Text.RegularExpressions.Regex("^<pou [^>]*object-id=\"([^\"]+)\"").Match(((DeclaredSignature)signature).ModelElement ?? string.Empty).Groups[1].Value;
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, stProvider.Length > 0 ? new Guid(stProvider) : objectGuid);
                ILanguageModelProvider provider = mo.Object as ILanguageModelProvider;
                XmlDocument document = new XmlDocument();
                try
                {
                    document.LoadXml(provider == null ? string.Empty : provider.GetLanguageModel() ?? string.Empty);
                }
                catch (XmlException)
                {
                    return null;
                }
                foreach (XmlElement element in document.DocumentElement.ChildNodes.OfType<XmlElement>())
                {
                    XmlElement body = element["body"];
                    if (body == null || XmlConvert.ToGuid(element.GetAttribute("id")) != objectGuid)
                        continue;
                    List<IBreakpoint> breakpoints = new List<IBreakpoint>();
                    int nOffset = 0;
                    string[] lines = System.Text.RegularExpressions.Regex.Split(body.InnerText, @"\{p (\d+)\}");
                    // Split gives the text before the first marker, then each line's id and its text.
                    for (int i = 1; i + 1 < lines.Length; i += 2)
                    {
                        string stLine = lines[i + 1].Trim();
                        if (stLine.Length == 0 || stLine.StartsWith("//"))
                            continue;
                        Breakpoint statement = new Breakpoint { Offset = nOffset, Position = new LineSourcePosition(project.Handle, objectGuid, long.Parse(lines[i]), (short)lines[i + 1].TrimEnd().Length) };
                        statement.StepInSuccessors = Calls(signature, stLine, statement);
                        nOffset += PlainCodegenerator.StatementSize(statement.StepInSuccessors.Length);
                        breakpoints.Add(statement);
                    }
                    // Its end (the implicit return, coded after the last statement) stands at the end of its last line.
                    Breakpoint end = lines.Length < 3 ? null : new Breakpoint { Offset = nOffset, Position = new CodeSourcePosition(project.Handle, objectGuid, long.Parse(lines[lines.Length - 2]), (short)lines[lines.Length - 1].TrimEnd('\r', '\n').Length, 0) };
                    return new CompiledPOU(new Signature(signature.Id, signature.Name, signature.POUType, 0), null) { BreakpointList = new BreakpointList(breakpoints, end) };
                }
                return null;
            }
            return null;
        }

        /// <summary>The calls of the statement's line, in their order: of a function or a program, of a function block instance
        /// of the POU, of a method or action of one (instance.Method) or of the POU itself; each after the statement's start in its code.
        /// An action's or method's code calls those of its POU, as the POU's body does.</summary>
        private IStepInPosition[] Calls(ISignature signature, string stLine, Breakpoint statement)
        {
            List<IStepInPosition> calls = new List<IStepInPosition>();
            ISignature pou = (signature.ParentObjectGuid != Guid.Empty ? GetSignature(signature.ParentObjectGuid) : null) ?? signature;
            foreach (System.Text.RegularExpressions.Match call in System.Text.RegularExpressions.Regex.Matches(stLine, @"\b([A-Za-z_]\w*)(?:\s*\.\s*([A-Za-z_]\w*))?\s*\("))
            {
                ISignature callee = call.Groups[2].Success ? null : GetSignature(call.Groups[1].Value);
                if (callee == null || callee.POUType != Operator.FUNCTION && callee.POUType != Operator.PROGRAM)
                {
                    IVariable instance = signature[call.Groups[1].Value] ?? pou[call.Groups[1].Value];
                    callee = instance != null && instance.Type != null ? DataType(instance.Type.ToString()) : null;
                    if (callee != null && call.Groups[2].Success)
                        callee = GetSubSignatures(callee.ObjectGuid).FirstOrDefault(m => (m.POUType == Operator.METHOD || m.POUType == Operator.ACTION) && string.Equals(m.OrgName, call.Groups[2].Value, StringComparison.OrdinalIgnoreCase));
                    else if (callee != null && callee.POUType != Operator.FUNCTION_BLOCK)
                        callee = null;
                }
                // An action or method of the POU itself, called by its name (for the POU's own instance, the empty name).
                bool own = callee == null && !call.Groups[2].Success;
                if (own)
                    callee = GetSubSignatures(pou.ObjectGuid).FirstOrDefault(m => (m.POUType == Operator.METHOD || m.POUType == Operator.ACTION) && string.Equals(m.OrgName, call.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
                if (callee == null)
                    continue;
                int nCall = statement.Offset + PlainCodegenerator.StatementSize(calls.Count);
                calls.Add(new StepInPosition { KindOfCall = call.Groups[2].Success ? KindOfCall.MethodCall : KindOfCall.FunctionCall, SignatureId = callee.Id, CallOffset = nCall,
                    Instance = callee.POUType == Operator.FUNCTION || callee.POUType == Operator.PROGRAM ? null : own ? "" : call.Groups[1].Value,
                    StepOutBreakpoint = new Breakpoint { Offset = nCall + PlainCodegenerator.CALL_SIZE, Position = statement.Position } });
            }
            return calls.ToArray();
        }

        /// <summary>A line of an object's body as a source position.</summary>
        private class LineSourcePosition : ISourcePosition
        {
            public LineSourcePosition(int nProjectHandle, Guid objectGuid, long nLineId, short nLength)
            {
                ProjectHandle = nProjectHandle;
                ObjectGuid = objectGuid;
                Position = nLineId;
                Length = nLength;
            }

            public long Position { get; private set; }

            public short PositionOffset { get { return 0; } }

            public short Length { get; private set; }

            public long PositionCombination { get { return PELTELOR.ElreVia.Utilities.PositionHelper.CombinePosition(Position, 0); } }

            public int ProjectHandle { get; private set; }

            public Guid ObjectGuid { get; private set; }
        }

        /// <summary>An application's names are reached without a namespace.</summary>
        public bool QualifiedAccessOnly
        {
            get { return false; }
        }

        public ISignature[] GetSubSignatures(Guid objectGuid)
        {
            return _signatures.Where(s => s.ParentObjectGuid == objectGuid).ToArray<ISignature>();
        }

        /// <summary>The variable of the name in the object's signature; in the global scope (Guid.Empty) the
        /// variable of a global variable list (the name qualified by the list's name, or not).</summary>
        public IIdentifierInfo[] GetIdentifierInfo(Guid objectGuid, string stIdentifier)
        {
            ISignature2 signature = GetSignature(objectGuid) as ISignature2;
            IVariable variable = signature != null ? signature[stIdentifier] : null;
            if (signature == null && objectGuid == Guid.Empty && !string.IsNullOrEmpty(stIdentifier))
            {
                int nDot = stIdentifier.LastIndexOf('.');
                foreach (ISignature2 list in (nDot < 0 ? GVLSignatures : new[] { GetSignature(stIdentifier.Substring(0, nDot)) }).OfType<ISignature2>())
                {
                    variable = list[nDot < 0 ? stIdentifier : stIdentifier.Substring(nDot + 1)];
                    if (variable != null)
                    {
                        signature = list;
                        break;
                    }
                }
            }
            return variable != null ? new IIdentifierInfo[] { new IdentifierInfo(variable, signature) } : new IIdentifierInfo[0];
        }

        /// <summary>
        /// The members of what the access path ("fb." or "fb.inner") names, seen from the object: the
        /// variables of the signature of its type (the object's own variables for an empty path); the
        /// stand-in's members are all variables, whatever the flags. Null where the path names nothing
        /// with members.
        /// </summary>
        public IIdentifierInfo[] FindSubelements(Guid objectGuid, string stAccessPath, FindSubelementsFlags flags, out bool bIsImplementation)
        {
            bIsImplementation = false;
            ISignature signature = GetSignature(objectGuid);
            foreach (string stPart in (stAccessPath ?? string.Empty).Trim().TrimEnd('.').Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                IVariable variable = signature == null ? null : signature.All.FirstOrDefault(v => string.Equals(v.OrgName, stPart.Trim(), StringComparison.OrdinalIgnoreCase));
                signature = variable != null ? (variable.Type == null ? null : GetSignature(variable.Type.ToString())) : GetSignature(stPart.Trim());
            }
            if (signature == null)
                return null;
            return signature.All.Select(v => (IIdentifierInfo)new IdentifierInfo(v, signature)).ToArray();
        }

        /// <summary>An application's own names need no namespace.</summary>
        public string GetNamespaceOfLibrary(IPreCompileContext libraryContext, string stDefault)
        {
            return libraryContext == null || libraryContext == this || string.IsNullOrEmpty(libraryContext.LibraryPath) ? string.Empty : stDefault;
        }
    }
}
