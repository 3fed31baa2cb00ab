// Part of the stand-in for the platform: the libraries an application's precompile context reaches (those its
// library managers reference, by their namespaces) and what the conditional pragmas' defined(...) asks of it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    internal partial class PreCompileContext
    {
        private Dictionary<string, IPreCompileContext> _libraries;

        /// <summary>The contexts of the open libraries (LanguageModelManager.LibraryContexts) that the library and
        /// placeholder elements of the language models of the library managers of the application and of the
        /// applications above it name, by their namespaces.</summary>
        internal Dictionary<string, IPreCompileContext> Libraries
        {
            get
            {
                if (_libraries != null)
                    return _libraries;
                _libraries = new Dictionary<string, IPreCompileContext>(StringComparer.OrdinalIgnoreCase);
                IObjectManager objectManager = SystemInstances.ObjectMgr;
                IPreCompileContext[] open = null;
                List<Guid> applications = new List<Guid>();
                for (Guid guid = ApplicationGuid; guid != Guid.Empty; guid = ((ILanguageModelManager6)SystemInstances.LanguageModelMgr).GetParentApplicationGuid(guid))
                    applications.Add(guid);
                foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                {
                    if (ApplicationGuid == Guid.Empty ? !project.Primary : !objectManager.ExistsObject(project.Handle, ApplicationGuid))
                        continue;
                    foreach (Guid objectGuid in objectManager.GetAllObjects(project.Handle))
                    {
                        IMetaObjectStub mos = objectManager.GetMetaObjectStub(project.Handle, objectGuid);
                        if (mos == null || !typeof(PELTELOR.ElreVia.LibManObject.ILibManObject).IsAssignableFrom(mos.ObjectType)
                            || !typeof(ILanguageModelProvider).IsAssignableFrom(mos.ObjectType))
                            continue;
                        XmlDocument document = new XmlDocument();
                        try
                        {
                            document.LoadXml(((ILanguageModelProvider)objectManager.GetObjectToRead(project.Handle, objectGuid).Object).GetLanguageModel() ?? string.Empty);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        string stApplication = document.DocumentElement.GetAttribute("application-id");
                        if (stApplication.Length > 0 && (ApplicationGuid == Guid.Empty || !applications.Contains(new Guid(stApplication))))
                            continue;
                        foreach (XmlElement library in document.DocumentElement.GetElementsByTagName("library").OfType<XmlElement>()
                            .Concat(document.DocumentElement.GetElementsByTagName("placeholder").OfType<XmlElement>()))
                        {
                            string stLibrary = library.Name == "library" ? library.GetAttribute("library-id") : ResolvePlaceholder(library);
                            open = open ?? SystemInstances.LanguageModelMgr.LibraryContexts;
                            IPreCompileContext context = open.FirstOrDefault(c => string.Equals(c.LibraryPath, stLibrary, StringComparison.OrdinalIgnoreCase));
                            if (context != null && library.GetAttribute("namespace").Length > 0)
                                _libraries[library.GetAttribute("namespace")] = context;
                        }
                    }
                }
                return _libraries;
            }
        }

        /// <summary>The libraries that the application's library managers reference directly (IPreCompileContext4).</summary>
        public IPrecompileLibInfo[] ReferencedLibraries
        {
            get { return LibraryElements("library").Select(e => (IPrecompileLibInfo)new ReferencedLibrary(e.GetAttribute("library-id"))).ToArray(); }
        }

        /// <summary>The placeholders that the application's library managers reference (IPreCompileContext4).</summary>
        public ILibraryPlaceholder[] ReferencedPlaceholders
        {
            get
            {
                return LibraryElements("placeholder").Select(e => (ILibraryPlaceholder)new ReferencedPlaceholder(e.GetAttribute("name"), e.GetAttribute("default-library"),
                    e.GetAttribute("library_resolution_id").Length > 0 ? XmlConvert.ToGuid(e.GetAttribute("library_resolution_id")) : Guid.Empty)).ToArray();
            }
        }

        /// <summary>The elements of the tag in the language models of the application's library managers.</summary>
        private IEnumerable<XmlElement> LibraryElements(string stTag)
        {
            IObjectManager objectManager = SystemInstances.ObjectMgr;
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
            {
                if (ApplicationGuid == Guid.Empty ? !project.Primary : !objectManager.ExistsObject(project.Handle, ApplicationGuid))
                    continue;
                foreach (Guid objectGuid in objectManager.GetAllObjects(project.Handle))
                {
                    IMetaObjectStub mos = objectManager.GetMetaObjectStub(project.Handle, objectGuid);
                    if (mos == null || !typeof(PELTELOR.ElreVia.LibManObject.ILibManObject).IsAssignableFrom(mos.ObjectType)
                        || !typeof(ILanguageModelProvider).IsAssignableFrom(mos.ObjectType))
                        continue;
                    XmlDocument document = new XmlDocument();
                    try
                    {
                        document.LoadXml(((ILanguageModelProvider)objectManager.GetObjectToRead(project.Handle, objectGuid).Object).GetLanguageModel() ?? string.Empty);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    string stApplication = document.DocumentElement.GetAttribute("application-id");
                    if (stApplication.Length > 0 && (ApplicationGuid == Guid.Empty || new Guid(stApplication) != ApplicationGuid))
                        continue;
                    foreach (XmlElement element in document.DocumentElement.GetElementsByTagName(stTag).OfType<XmlElement>())
                        yield return element;
                }
            }
        }

        private class ReferencedLibrary : IPrecompileLibInfo
        {
            internal ReferencedLibrary(string stIdentification) { Identification = stIdentification; }
            public string Identification { get; private set; }
        }

        private class ReferencedPlaceholder : ILibraryPlaceholder
        {
            internal ReferencedPlaceholder(string stName, string stDefaultLibraryId, Guid resolver) { Name = stName; DefaultLibraryId = stDefaultLibraryId; Resolver = resolver; }
            public string Name { get; private set; }
            public string DefaultLibraryId { get; private set; }
            public Guid Resolver { get; private set; }
        }

        /// <summary>The library that the placeholder element stands for in the application: its resolver's
        /// (library_resolution_id) answer, with the device's target settings and the project's redirections;
        /// null where it resolves to none.</summary>
        private string ResolvePlaceholder(XmlElement placeholder)
        {
            object resolver;
            try
            {
                resolver = PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(XmlConvert.ToGuid(placeholder.GetAttribute("library_resolution_id")));
            }
            catch (Exception)
            {
                return null;
            }
            string stName = placeholder.GetAttribute("name");
            string stDefault = placeholder.GetAttribute("default-library");
            string stNamespace, stInfo;
            bool bRedirected;
            if (resolver is PELTELOR.ElreVia.LibManObject.ILibraryPlaceholderResolution3)
                return ((PELTELOR.ElreVia.LibManObject.ILibraryPlaceholderResolution3)resolver).ResolvePlaceholder(CompileContext.TargetSettingsOf(ApplicationGuid), ApplicationGuid,
                    stName, stDefault, true, out stNamespace, out stInfo, out bRedirected);
            if (resolver is PELTELOR.ElreVia.LibManObject.ILibraryPlaceholderResolutionEx)
                return ((PELTELOR.ElreVia.LibManObject.ILibraryPlaceholderResolutionEx)resolver).ResolvePlaceholder(ApplicationGuid, stName, stDefault, out stNamespace);
            return null;
        }

        /// <summary>Whether defined(stName) holds in the object's code: a compile define of the object or of an
        /// object above it (build property), or with "variable:" a variable of the object, else of a global variable list (or a member path through it), with
        /// "pou:" a POU, with "type:" a data type, of the application or of a library (reached through its
        /// namespace, or without one).</summary>
        internal bool IsDefined(string stName, int nProjectHandle, Guid objectGuid)
        {
            System.Text.RegularExpressions.Match call = System.Text.RegularExpressions.Regex.Match(stName,
                @"^(hastype|hasattribute)\(\s*variable\s*:\s*([\w.]+)\s*,\s*'?([^,']*?)'?\s*(,.*)?\)$");
            if (call.Success)
                return HasTypeOrAttribute(call.Groups[1].Value == "hastype", call.Groups[2].Value, call.Groups[3].Value, objectGuid);
            int nColon = stName.IndexOf(':');
            if (nColon < 0)
                return CompilerDefines(nProjectHandle, objectGuid).Contains(stName.Trim(), StringComparer.OrdinalIgnoreCase);
            string stKind = stName.Substring(0, nColon).Trim().ToLowerInvariant();
            string stDeclared = stName.Substring(nColon + 1).Trim();
            IEnumerable<IPreCompileContext> contexts = new IPreCompileContext[] { this }.Concat(Libraries.Values);
            IPreCompileContext library;
            int nDot = stDeclared.IndexOf('.');
            if (nDot > 0 && Libraries.TryGetValue(stDeclared.Substring(0, nDot), out library))
            {
                contexts = new[] { library };
                stDeclared = stDeclared.Substring(nDot + 1);
            }
            switch (stKind)
            {
                case "variable":
                    // A member path (list.instance.member) names a member of the type of what is before it.
                    int nMember = stDeclared.LastIndexOf('.');
                    bool bImplementation;
                    if (contexts.Contains(this) && Variable(stDeclared, objectGuid, false) != null)
                        return true;
                    return contexts.Any(c => c.GetIdentifierInfo(Guid.Empty, stDeclared).Length > 0 || nMember > 0 && (c.FindSubelements(Guid.Empty, stDeclared.Substring(0, nMember),
                        FindSubelementsFlags.None, out bImplementation) ?? new IIdentifierInfo[0]).Any(i => string.Equals(i.Variable.OrgName, stDeclared.Substring(nMember + 1), StringComparison.OrdinalIgnoreCase)));
                case "pou":
                    return contexts.Any(c => c.FindSignature(stDeclared).Any(s => s.POUType != Operator.VAR_GLOBAL && !IecParser.IsDataType(s.POUType)));
                case "type":
                    return contexts.Any(c => c.FindSignature(stDeclared).Any(s => IecParser.IsDataType(s.POUType)));
            }
            return false;
        }

        /// <summary>hastype(variable:name, type): the variable (of the object's signature, else a global one; a
        /// member path through the types of its parts) is declared with the type, and the type is elementary or
        /// declared in the application or a library (a namespace before it names the library);
        /// hasattribute(variable:name, 'attribute'): the variable is declared with the attribute.</summary>
        private bool HasTypeOrAttribute(bool bType, string stVariable, string stTypeOrAttribute, Guid objectGuid)
        {
            IVariable variable = Variable(stVariable, objectGuid, true);
            if (variable == null)
                return false;
            if (!bType)
                return variable.HasAttribute(stTypeOrAttribute);
            string stType = System.Text.RegularExpressions.Regex.Replace(stTypeOrAttribute, @"\s+", string.Empty);
            return variable.Type != null && string.Equals(System.Text.RegularExpressions.Regex.Replace(variable.Type.ToString(), @"\s+", string.Empty), stType, StringComparison.OrdinalIgnoreCase)
                && (IecScanner.IsDataType(stType) || DataType(stType) != null);
        }

        /// <summary>The variable of the object's signature (else, with bGlobal, a global one) at the end of the member path
        /// through the types of its parts; null where none is.</summary>
        private IVariable Variable(string stVariable, Guid objectGuid, bool bGlobal)
        {
            string[] path = stVariable.Split('.');
            IIdentifierInfo[] infos = GetIdentifierInfo(objectGuid, path[0]);
            IVariable variable = (infos.Length > 0 || !bGlobal ? infos : GetIdentifierInfo(Guid.Empty, path[0])).Select(i => i.Variable).FirstOrDefault();
            for (int i = 1; i < path.Length && variable != null; i++)
            {
                ISignature type = variable.Type == null ? null : DataType(variable.Type.ToString());
                variable = type == null ? null : type.All.FirstOrDefault(v => string.Equals(v.OrgName, path[i], StringComparison.OrdinalIgnoreCase));
            }
            return variable;
        }

        /// <summary>The data type or POU of the name in the application or in a library (a namespace before it
        /// names the library); null where none declares it.</summary>
        internal ISignature DataType(string stName)
        {
            int nDot = stName.LastIndexOf('.');
            IPreCompileContext library;
            if (nDot > 0 && Libraries.TryGetValue(stName.Substring(0, nDot), out library))
                return library.GetSignature(stName.Substring(nDot + 1));
            return new IPreCompileContext[] { this }.Concat(Libraries.Values).Select(c => c.GetSignature(stName)).FirstOrDefault(s => s != null);
        }

        private static IEnumerable<string> CompilerDefines(int nProjectHandle, Guid objectGuid)
        {
            List<string> defines = new List<string>();
            for (Guid guid = objectGuid; guid != Guid.Empty; )
            {
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
                foreach (IBuildProperty build in mos.Properties.OfType<IBuildProperty>())
                    defines.AddRange((build.CompilerDefines ?? string.Empty).Split(',').Select(d => d.Trim()));
                guid = mos.ParentObjectGuid;
            }
            return defines;
        }
    }
}
