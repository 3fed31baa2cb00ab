// Part of the stand-in for the platform: the compiler's build of an application, as far as the build
// commands use it. It checks the bodies of the application's POUs, methods and actions against the declarations
// of its precompile context (a name that nothing declares is an error at its line), reports the language
// models' {warning '...'} and {error '...'} pragmas at their lines and writes the result
// to the build messages; a build without errors makes the task mappings of the I/O configuration
// (LanguageModelManager.TaskMappings.cs); a code generation (LanguageModelManager.Online.cs) then lays out the application
// in a compile context (no machine code). It also compares the signatures of two library versions.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public partial class LanguageModelManager : ILanguageModelManager20
    {
        /// <summary>The messages of each application's last compile.</summary>
        private readonly Dictionary<Guid, IMessage[]> _compilerMessages = new Dictionary<Guid, IMessage[]>();

        /// <summary>A line of a body starts with the pragma {p ID} that gives the line's id.</summary>
        private static readonly Regex LINE_MARKER = new Regex(@"\{p (\d+)\}");

        /// <summary>The line markers, the pragma that names the object of the next message, and the message
        /// pragmas {warning '...'} and {error '...'} (a quote in the text is $', or one not before the pragma's end).</summary>
        private static readonly Regex MESSAGE_PRAGMA = new Regex(@"\{p (\d+)\}|\{messageguid '([^']*)'\}|\{\s*(warning|error)\s+'((?:\$.|[^$])*?)'[^'{}]*\}");

        public bool Compile(Guid applicationGuid)
        {
            // The category is cleared and the build started before BeforeCompile, whose handlers add messages to it (005's data sources).
            IMessageStorage storage = SystemInstances.MessageStorage;
            BuildMessageCategory category = new BuildMessageCategory();
            storage.ClearMessages(category);
            string stApplication = applicationGuid == Guid.Empty ? string.Empty : GetApplicationNameByGuid(applicationGuid, true);
            storage.AddMessage(category, new CompilerMessage(string.Format("------ Build started: Application: {0} -------", stApplication), Severity.Text));
            BeforeCompileEventArgs before = new BeforeCompileEventArgs(applicationGuid);
            CompileEventHandler beforeCompile = BeforeCompile;
            if (beforeCompile != null)
                beforeCompile(this, before);

            List<IMessage> messages = new List<IMessage>(before.Messages);
            PreCompileContext context = PreCompileContext.Build(applicationGuid, ProvidedModels(applicationGuid).SelectMany(m => m.Declarations));
            messages.AddRange(ProvidedModelErrors(applicationGuid, context));
            IObjectManager objectManager = SystemInstances.ObjectMgr;
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
            {
                if (applicationGuid == Guid.Empty ? !project.Primary : !objectManager.ExistsObject(project.Handle, applicationGuid))
                    continue;
                foreach (Guid objectGuid in objectManager.GetAllObjects(project.Handle))
                {
                    if (!IsExcludedFromBuild(project.Handle, objectGuid))
                        messages.AddRange(CheckBodies(context, project.Handle, objectGuid, applicationGuid));
                }
            }
            int nErrors = messages.Count(m => (m.Severity & (Severity.Error | Severity.FatalError)) != 0);
            if (nErrors == 0)
                BuildTaskMappings(applicationGuid);

            // A build without errors makes the language model (CompileContext: the variables placed, the POUs
            // listed) where it is missing or out of date; code generation makes it anew. Its fingerprint is taken
            // once it is there (the symbol configuration's language model is made from it).
            CompileContext built;
            bool bChanged;
            if (nErrors == 0 && (_bGeneratingCode || !_compileContexts.TryGetValue(applicationGuid, out built) || !built.IsUpToDate(out bChanged)))
                (_compileContexts[applicationGuid] = new CompileContext(applicationGuid)).TakeFingerprint();

            // Code generation: the objects that add their own language models make them now, from the context
            // made above (the symbol configuration, part 133, exports the variables it places), before the
            // compile is reported done.
            // Their models' message pragmas (of the branches that apply) count as the application's own: an error fails the code generation.
            if (_bGeneratingCode && nErrors == 0)
            {
                AddLanguageModelEventArgs late = new AddLanguageModelEventArgs(applicationGuid);
                AddLanguageModelEventHandler addLateLanguageModel = AddLateLanguageModel;
                if (addLateLanguageModel != null)
                    addLateLanguageModel(this, late);
                messages.AddRange(late.LanguageModelList.LanguageModels.SelectMany(stModel => LateModelMessages(stModel, context, applicationGuid)));
                nErrors = messages.Count(m => (m.Severity & (Severity.Error | Severity.FatalError)) != 0);
                if (nErrors > 0)
                    _compileContexts.Remove(applicationGuid);
                else
                {
                    _compileContexts[applicationGuid].TakeFingerprint();
                    CompileEventHandler afterLocation = AfterLocation;
                    if (afterLocation != null)
                        afterLocation(this, new CompileEventArgs(applicationGuid));
                }
            }
            _compilerMessages[applicationGuid] = messages.ToArray();

            foreach (IMessage message in messages)
                storage.AddMessage(category, message);
            int nWarnings = messages.Count(m => m.Severity == Severity.Warning);
            storage.AddMessage(category, new CompilerMessage(string.Format("Compile complete -- {0} errors, {1} warnings", nErrors, nWarnings), Severity.Text));

            CompileEventHandler codeChanged = CodeChanged;
            if (_bGeneratingCode && nErrors == 0 && codeChanged != null)
                codeChanged(this, new CompileEventArgs(applicationGuid));
            CompileEventHandler afterCompile = AfterCompile;
            if (afterCompile != null)
                afterCompile(this, new CompileEventArgs(applicationGuid));
            return nErrors == 0;
        }

        public void ClearAll()
        {
            EventHandler beforeClearAll = BeforeClearAll;
            if (beforeClearAll != null)
                beforeClearAll(this, EventArgs.Empty);
            _compilerMessages.Clear();
            _compileContexts.Clear();
            _taskUsages.Clear();
            SystemInstances.MessageStorage.ClearMessages(new BuildMessageCategory());
        }

        public IMessage[] GetCompilerMessages(Guid applicationGuid)
        {
            IMessage[] messages;
            return _compilerMessages.TryGetValue(applicationGuid, out messages) ? messages : null;
        }

        /// <summary>An error for each name in the bodies of the object's language model that nothing
        /// declares, at the line (and column) where it is used; the message pragmas of its interfaces and
        /// bodies (but of the models that a provider put, which ProvidedModelErrors reports) at their lines.</summary>
        private IEnumerable<IMessage> CheckBodies(PreCompileContext context, int nProjectHandle, Guid objectGuid, Guid applicationGuid)
        {
            List<IMessage> messages = new List<IMessage>();
            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
            if (mos == null || !typeof(ILanguageModelProvider).IsAssignableFrom(mos.ObjectType))
                return messages;
            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml(TextModelOf((ILanguageModelProvider)SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid).Object, nProjectHandle, objectGuid) ?? string.Empty);
            }
            catch (Exception)
            {
                return messages;
            }
            string stApplication = document.DocumentElement.GetAttribute("application-id");
            if (stApplication.Length > 0 && (applicationGuid == Guid.Empty || new Guid(stApplication) != applicationGuid))
                return messages;
            foreach (XmlElement element in document.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                Guid elementGuid;
                if (!Guid.TryParse(element.GetAttribute("id"), out elementGuid) || !_providedModels.ContainsKey(elementGuid))
                {
                    foreach (XmlElement text in new[] { element["interface"], element["body"] }.Where(t => t != null))
                        messages.AddRange(PragmaMessages(ConditionalPragmas.Apply(text.InnerText, stName => context.IsDefined(stName, nProjectHandle, mos.ObjectGuid)), nProjectHandle, mos.ObjectGuid));
                }
                XmlElement body = element["body"];
                if ((element.Name != "pou" && element.Name != "method" && element.Name != "action") || body == null)
                    continue;
                ISignature signature = context.GetSignature(XmlConvert.ToGuid(element.GetAttribute("id")));
                if (signature == null)
                    continue;
                ISignature parent = signature.ParentObjectGuid != Guid.Empty ? context.GetSignature(signature.ParentObjectGuid) : null;
                string stPOU = parent != null ? parent.OrgName : signature.OrgName;
                string stAction = parent != null ? signature.OrgName : null;
                // Of the conditional pragmas' branches only the one that applies is compiled.
                string[] lines = LINE_MARKER.Split(ConditionalPragmas.Apply(body.InnerText, stName => context.IsDefined(stName, nProjectHandle, mos.ObjectGuid)));
                // Split gives the text before the first marker, then each line's id and its text. A call's parameters
                // go on over several lines: each line is read with the brackets that are open where it starts (those
                // outside its strings and comments).
                int nOpen = 0;
                for (int i = 1; i + 1 < lines.Length; i += 2)
                {
                    foreach (IDeclarationInfo unknown in context.ParseForUnknownIdentifiers(new string('(', nOpen) + lines[i + 1], stPOU, stAction))
                    {
                        Match match = Regex.Match(lines[i + 1], @"\b" + Regex.Escape(unknown.Name) + @"\b", RegexOptions.IgnoreCase);
                        messages.Add(new CompilerMessage(string.Format("Identifier '{0}' not defined", unknown.Name), Severity.Error,
                            nProjectHandle, mos.ObjectGuid, long.Parse(lines[i]), (short)(match.Success ? match.Index : 0), (short)unknown.Name.Length));
                    }
                    IecScanner scanner = new IecScanner(lines[i + 1], false, false, false);
                    IToken[] before = new IToken[3];
                    for (IToken token = null; scanner.GetNext(ref token) != TokenType.EndOfText; before = new[] { before[1], before[2], token })
                    {
                        nOpen += scanner.GetTokenText(token) == "(" ? 1 : scanner.GetTokenText(token) == ")" ? -1 : 0;
                        // A variable named through its global variable list (GVL.x) or its program (PLC_PRG.x) is one that the list or
                        // program declares (or an object below it: a program's action, method or property, PLC_PRG.A()).
                        ISignature list = before[2] != null && scanner.GetTokenText(before[2]) == "." && before[1] != null && (before[0] == null || scanner.GetTokenText(before[0]) != ".")
                            ? context.GVLSignatures.Concat(context.AllSignatures.Where(s => s.POUType == Operator.PROGRAM))
                                .FirstOrDefault(l => string.Equals(l.OrgName, scanner.GetIdentifier(before[1]), StringComparison.OrdinalIgnoreCase)) : null;
                        string stMember = scanner.GetIdentifier(token);
                        if (list != null && stMember != null && !list.All.Select(v => v.OrgName).Concat(SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, list.ObjectGuid)
                            ? SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, list.ObjectGuid).SubObjectGuids.Select(g => SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, g).Name)
                            : new string[0]).Contains(stMember, StringComparer.OrdinalIgnoreCase))
                            messages.Add(new CompilerMessage(string.Format("Identifier '{0}.{1}' not defined", scanner.GetIdentifier(before[1]), stMember), Severity.Error, nProjectHandle,
                                mos.ObjectGuid, long.Parse(lines[i]), (short)before[1].SourceOffset, (short)(token.SourceOffset + token.Length - before[1].SourceOffset)));
                    }
                    nOpen = Math.Max(0, nOpen);
                }
            }
            return messages;
        }

        /// <summary>The message pragmas of the interfaces and bodies of a late language model, of the branches that apply in the application's context.</summary>
        private static IEnumerable<IMessage> LateModelMessages(string stModel, PreCompileContext context, Guid applicationGuid)
        {
            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml(stModel ?? string.Empty);
            }
            catch (XmlException)
            {
                return new IMessage[0];
            }
            int nProjectHandle = SystemInstances.Engine.Projects.Projects.Where(p => SystemInstances.ObjectMgr.ExistsObject(p.Handle, applicationGuid)).Select(p => p.Handle).DefaultIfEmpty(-1).First();
            return document.DocumentElement.ChildNodes.OfType<XmlElement>().SelectMany(e => new[] { e["interface"], e["body"] }).Where(t => t != null)
                .SelectMany(t => PragmaMessages(ConditionalPragmas.Apply(t.InnerText, stName => context.IsDefined(stName, nProjectHandle, applicationGuid)), nProjectHandle, applicationGuid)).ToList();
        }

        /// <summary>A warning or an error for each message pragma of the text, at the line its {p ID} gives
        /// (none before the first), of the object that a {messageguid} pragma before it names, else of the object.</summary>
        private static IEnumerable<IMessage> PragmaMessages(string stText, int nProjectHandle, Guid objectGuid)
        {
            long lLine = -1;
            Guid messageGuid = objectGuid;
            foreach (Match match in MESSAGE_PRAGMA.Matches(stText))
            {
                if (match.Groups[1].Success)
                    lLine = long.Parse(match.Groups[1].Value);
                else if (match.Groups[2].Success)
                    Guid.TryParse(match.Groups[2].Value, out messageGuid);
                else
                {
                    string stMessage = Regex.Replace(match.Groups[4].Value, @"\$(.)", m => m.Groups[1].Value);
                    yield return new CompilerMessage(stMessage, match.Groups[3].Value == "warning" ? Severity.Warning : Severity.Error,
                        nProjectHandle, messageGuid, lLine, 0, 0);
                    messageGuid = objectGuid;
                }
            }
        }

        public string GetApplicationNameByGuid(Guid applicationGuid, bool bWithProject)
        {
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
            {
                if (SystemInstances.ObjectMgr.ExistsObject(project.Handle, applicationGuid))
                {
                    string stName = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, applicationGuid).Name;
                    return bWithProject ? System.IO.Path.GetFileNameWithoutExtension(project.Path) + "." + stName : stName;
                }
            }
            return null;
        }

        public Guid GetApplicationGuidByName(string stName)
        {
            int nDot = stName == null ? -1 : stName.IndexOf('.');
            if (nDot <= 0)
                return Guid.Empty;
            string stDevice = stName.Substring(0, nDot);
            string stApplication = stName.Substring(nDot + 1);
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
            {
                foreach (Guid objectGuid in SystemInstances.ObjectMgr.GetAllObjects(project.Handle))
                {
                    IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, objectGuid);
                    if (mos.Name != stApplication || !typeof(PELTELOR.ElreVia.Core.Online.IOnlineApplicationObject).IsAssignableFrom(mos.ObjectType))
                        continue;
                    for (Guid parent = mos.ParentObjectGuid; parent != Guid.Empty; parent = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, parent).ParentObjectGuid)
                    {
                        if (SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, parent).Name == stDevice)
                            return objectGuid;
                    }
                }
            }
            return Guid.Empty;
        }

        /// <summary>The content of the code that the device holds (the stand-in's code has no byte order).</summary>
        public IApplicationContent BuildApplicationContentFromUpload(byte[] content, bool bMotorolaByteOrder)
        {
            return content != null ? new ApplicationContent(content) : null;
        }

        public void UpdateDownloadContextSynchWriteContext(Guid applicationGuid, bool bOnlineChange)
        {
            UpdateDownloadContext(applicationGuid);
        }

        /// <summary>An error for each POU of the caller's context that the callee lacks or declares with
        /// other inputs, outputs or in-outs (name and type).</summary>
        public IMessage[] CheckLibraryCompatibility(IPreCompileContext caller, IPreCompileContext callee, bool bWarnings)
        {
            List<IMessage> messages = new List<IMessage>();
            foreach (ISignature signature in caller.AllSignatures)
            {
                ISignature other = callee.GetSignature(signature.OrgName);
                if (other == null)
                    messages.Add(new CompilerMessage(string.Format("'{0}' is missing in the newer version", signature.OrgName), Severity.Error));
                else if (Parameters(signature) != Parameters(other))
                    messages.Add(new CompilerMessage(string.Format("The interface of '{0}' has changed", signature.OrgName), Severity.Error));
            }
            return messages.ToArray();
        }

        private static string Parameters(ISignature signature)
        {
            return string.Join(";", signature.Inputs.Concat(signature.Outputs).Concat(signature.InOuts)
                .Select(v => v.OrgName.ToUpperInvariant() + ":" + (v.Type == null ? string.Empty : v.Type.ToString().ToUpperInvariant())));
        }

        /// <summary>A message of the compiler, at a position of an object or at none.</summary>
        private class CompilerMessage : IMessage2
        {
            internal CompilerMessage(string stText, Severity severity)
                : this(stText, severity, -1, Guid.Empty, -1, -1, 0)
            {
            }

            internal CompilerMessage(string stText, Severity severity, int nProjectHandle, Guid objectGuid, long lPosition, short nOffset, short nLength)
            {
                Text = stText;
                Severity = severity;
                ProjectHandle = nProjectHandle;
                ObjectGuid = objectGuid;
                Position = lPosition;
                PositionOffset = nOffset;
                Length = nLength;
            }

            public string Text { get; private set; }
            public Severity Severity { get; private set; }
            public int ProjectHandle { get; private set; }
            public Guid ObjectGuid { get; private set; }
            public long Position { get; private set; }
            public short PositionOffset { get; private set; }
            public short Length { get; private set; }

            public Color FontColor
            {
                get { return Color.Empty; }
            }
        }
    }
}
