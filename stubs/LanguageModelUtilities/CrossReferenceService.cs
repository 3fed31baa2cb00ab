// Part of the stand-in for the platform: the compiler's cross reference service, which finds the
// reads and writes of a name in the texts of the objects (their declarations and bodies, as find and
// replace searches them) with the object and the position.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LanguageModelUtilities
{
    [TypeGuid("{46B78F02-D871-41DF-A993-382AFF8FC20C}")]
    public class CrossReferenceService : ICrossReferenceService
    {
        /// <summary>A typed literal (T#1S500MS, D#2024-01-01, 16#FF, INT#5) gives no name: neither its prefix nor the letters after its '#' (as an enumeration's value after its type, E_Col#Red);
        /// nor does a comment (also one with comments nested in it) or a string (also after its quote written as $' or $").</summary>
        private static readonly Regex s_token = new Regex(@"\(\*(?>\(\*(?<c>)|\*\)(?<-c>)|(?!\(\*|\*\)).)*\*\)|/\*.*?\*/|//[^\n]*|'(?:\$.|[^'$])*'|""(?:\$.|[^""$])*""|(?<!\w|#)(?!(?:" + string.Join("|", IecScanner.LITERAL_PREFIXES.Keys)
            + @")#)[A-Za-z_][A-Za-z0-9_]*|:=|=>|[:;()]", RegexOptions.Singleline | RegexOptions.IgnoreCase);

        /// <summary>The path before a member's '.' or a call's '(': names, each maybe with an index (also one with an index in it) and a '^' (p.q, arr[1], arr[i[1]], pp^, THIS^).</summary>
        private static readonly Regex s_path = new Regex(@"(?:[A-Za-z_]\w*(?:\[(?:[^\[\]]|\[[^\]]*\])*\])*\^?\.)*[A-Za-z_]\w*(?:\[(?:[^\[\]]|\[[^\]]*\])*\])*\^?$", RegexOptions.RightToLeft);

        /// <summary>The text before a base's name: EXTENDS or IMPLEMENTS (a keyword, not a comment's word) and the names listed before it (IMPLEMENTS I_A, I_X).</summary>
        private static readonly Regex s_base = new Regex(@"\b(?:EXTENDS|IMPLEMENTS)\s+(?:[\w.]+\s*,\s*)*$", RegexOptions.RightToLeft | RegexOptions.IgnoreCase);

        /// <summary>The stand-in compiler knows no inheritance between signatures: none are related.</summary>
        public IList<IRelatedSignature> GetRelatedSignatures(ISignature signature, SignatureRelationFlags flags)
        {
            return new List<IRelatedSignature>();
        }

        public IList<ICrossReferenceNode> GetCrossReferenceNodesWithinProject(string stName, string stScope, Guid guidObject, CrossRefSearchType type, CrossRefOccurence occurence, CrossReferenceMatchType matchType)
        {
            int nProject = ProjectOf(guidObject);
            return Collect(nProject, SystemInstances.ObjectMgr.GetAllObjects(nProject), Matcher(stName), type);
        }

        public IList<ICrossReferenceNode> GetCrossReferenceNodesWithinSignature(string stName, string stScope, Guid guidObject, CrossRefSearchType type, CrossRefOccurence occurence, CrossReferenceMatchType matchType, Guid guidSignature)
        {
            int nProject = ProjectOf(guidSignature);
            return Collect(nProject, Below(nProject, guidSignature), Matcher(stName), type);
        }

        public IList<ICrossReferenceNode> GetCrossReferenceNodesWithinApplication(string stName, string stScope, Guid guidObject, CrossRefSearchType type, CrossRefOccurence occurence, CrossReferenceMatchType matchType, Guid guidApplication)
        {
            int nProject = ProjectOf(guidApplication);
            return Collect(nProject, Below(nProject, guidApplication), Matcher(stName), type);
        }

        public IList<ICrossReferenceNode> GetCrossReferenceNodesWithinProject(Regex regex, Guid guidObject, CrossRefSearchType type, CrossRefOccurence occurence, CrossReferenceMatchType matchType)
        {
            int nProject = ProjectOf(guidObject);
            return Collect(nProject, SystemInstances.ObjectMgr.GetAllObjects(nProject), Matcher(regex), type);
        }

        public IList<ICrossReferenceNode> GetCrossReferenceNodesWithinSignature(Regex regex, Guid guidObject, CrossRefSearchType type, CrossRefOccurence occurence, CrossReferenceMatchType matchType, Guid guidSignature)
        {
            int nProject = ProjectOf(guidSignature);
            return Collect(nProject, Below(nProject, guidSignature), Matcher(regex), type);
        }

        public IList<ICrossReferenceNode> GetCrossReferenceNodesWithinApplication(Regex regex, Guid guidObject, CrossRefSearchType type, CrossRefOccurence occurence, CrossReferenceMatchType matchType, Guid guidApplication)
        {
            int nProject = ProjectOf(guidApplication);
            return Collect(nProject, Below(nProject, guidApplication), Matcher(regex), type);
        }

        private static Func<string, bool> Matcher(string stName)
        {
            return st => string.Equals(st, stName, StringComparison.OrdinalIgnoreCase);
        }

        private static Func<string, bool> Matcher(Regex regex)
        {
            return st =>
            {
                Match m = regex.Match(st);
                return m.Success && m.Length == st.Length;
            };
        }

        /// <summary>The project that holds the object; the primary project for none.</summary>
        private static int ProjectOf(Guid guidObject)
        {
            IProject primary = SystemInstances.Engine.Projects.PrimaryProject;
            if (guidObject != Guid.Empty)
            {
                foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                {
                    if (SystemInstances.ObjectMgr.ExistsObject(project.Handle, guidObject))
                        return project.Handle;
                }
            }
            return primary != null ? primary.Handle : -1;
        }

        /// <summary>The object and all objects below it.</summary>
        private static IEnumerable<Guid> Below(int nProjectHandle, Guid guidObject)
        {
            if (nProjectHandle < 0 || !SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, guidObject))
                yield break;
            yield return guidObject;
            foreach (Guid sub in SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObject).SubObjectGuids)
            {
                foreach (Guid guid in Below(nProjectHandle, sub))
                    yield return guid;
            }
        }

        /// <summary>
        /// The uses of the matching names in the texts of the objects. In a VAR section (or a STRUCT of a DUT) a name before
        /// the ':' is declared (counted as a write, the declaration of the name); the other names are
        /// reads, those before ':=' writes. Each use names the object declaring it: the object of the
        /// text or the nearest object above it with a declaration of the name, or a block that its block
        /// extends, else any object of the project but a POU with one (a global variable list). A name after '.' is a use of a member, of
        /// no object's variable of that name: it names none, but after the name of an object declaring it
        /// (GVL.x, PLC_PRG.x) or typing the variable before it (fb1.x of fb1 : FB) that object. A name before ':=' or '=>' in a
        /// call's brackets is the called POU's input or output, a member of the name before the bracket (F(a := 1), fb(Q => x)).
        /// </summary>
        internal IList<ICrossReferenceNode> Collect(int nProjectHandle, IEnumerable<Guid> objectGuids, Func<string, bool> match, CrossRefSearchType type)
        {
            List<CrossReferenceNode> all = new List<CrossReferenceNode>();
            if (nProjectHandle < 0)
                return new List<ICrossReferenceNode>();
            // All objects: a name used in the searched ones may be declared in another (a GVL, a function block).
            foreach (Guid guid in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
            {
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guid);
                // A DUT's text is its declaration's.
                IFindReplace fr = mo != null ? mo.Object as IFindReplace ?? (mo.Object is DUTObject.IDUTObject ? ((DUTObject.IDUTObject)mo.Object).Interface as IFindReplace : null) : null;
                if (fr == null)
                    continue;
                foreach (SearchableTextBlock block in fr.GetSearchableTextBlocks() ?? new SearchableTextBlock[0])
                    Scan(nProjectHandle, guid, block, match, all);
            }
            List<CrossReferenceNode> nodes = objectGuids.SelectMany(g => all.Where(n => n.PositionGuid == g)).ToList();
            foreach (CrossReferenceNode node in nodes)
                node.ObjectGuid = node.IsMember ? QualifyingObject(nProjectHandle, node, all) : DeclaringObject(nProjectHandle, node, all);
            return nodes.Where(n => type != CrossRefSearchType.Declarations || n.IsDeclaration).Cast<ICrossReferenceNode>().ToList();
        }

        private static void Scan(int nProjectHandle, Guid guidObject, SearchableTextBlock block, Func<string, bool> match, List<CrossReferenceNode> nodes)
        {
            if (block.Text == null || block.PositionOffsets == null || block.PositionOffsets.Length == 0)
                return;
            bool bInVar = false;
            bool bAfterColon = false;
            List<string> calls = new List<string>();
            List<Match> tokens = s_token.Matches(block.Text).Cast<Match>().ToList();
            for (int i = 0; i < tokens.Count; i++)
            {
                string st = tokens[i].Value;
                string stUpper = st.ToUpperInvariant();
                if (stUpper.StartsWith("VAR") && (stUpper.Length == 3 || stUpper[3] == '_') || stUpper == "STRUCT")
                {
                    bInVar = true;
                    bAfterColon = false;
                    continue;
                }
                if (stUpper == "END_VAR" || stUpper == "END_STRUCT")
                {
                    bInVar = false;
                    continue;
                }
                if (st == ":")
                    bAfterColon = true;
                else if (st == ";")
                    bAfterColon = false;
                else if (st == "(")
                {
                    // The called name with the path before its '.' and its '^' (fbm.Meth, GVL.gfb, afbm[1].Meth, SUPER^); an initialiser's brackets (fbi : FB_T := (PT := 4)) are its type's.
                    calls.Add(i > 0 && (char.IsLetter(tokens[i - 1].Value[0]) || tokens[i - 1].Value[0] == '_') ? s_path.Match(block.Text.Substring(0, tokens[i].Index).TrimEnd()).Value
                        : bInVar && i > 1 && tokens[i - 1].Value == ":=" ? tokens[i - 2].Value : null);
                }
                else if (st == ")" && calls.Count > 0)
                    calls.RemoveAt(calls.Count - 1);
                if (!(char.IsLetter(st[0]) || st[0] == '_') || !match(st))
                    continue;
                // An operator called by its word (MAX(max, x), ADD(add, 1)) is no use of a variable of that name; a method's (fb.MAX()) is, and so is
                // an instance's call, with named inputs or none (lt(IN := x), lt()).
                if (i + 1 < tokens.Count && tokens[i + 1].Value == "(" && IecScanner.IsOperatorWord(st) && (tokens[i].Index == 0 || block.Text[tokens[i].Index - 1] != '.')
                    && !(i + 3 < tokens.Count && (tokens[i + 3].Value == ":=" || tokens[i + 3].Value == "=>")) && !block.Text.Substring(tokens[i + 1].Index + 1).TrimStart().StartsWith(")"))
                    continue;
                bool bDeclaration = bInVar && !bAfterColon;
                bool bWrite = bDeclaration || ((!bInVar || calls.Count > 0) && i + 1 < tokens.Count && tokens[i + 1].Value == ":=");
                // A POU's, a method's, a property's, a DUT's or an interface's name after its keyword is its declaration; as a type (fb : FB_T, ARRAY[1..2] OF FB_T), a
                // base (EXTENDS, IMPLEMENTS) or called in a declaration (v : INT := F_Add(a := 1)) it is a use of the POU, as a call is.
                string stPrevious = i > 0 ? tokens[i - 1].Value.ToUpperInvariant() : null;
                bDeclaration |= stPrevious == "PROGRAM" || stPrevious == "FUNCTION" || stPrevious == "FUNCTION_BLOCK" || stPrevious == "METHOD" || stPrevious == "PROPERTY" || stPrevious == "TYPE" || stPrevious == "INTERFACE";
                Match bases = s_base.Match(block.Text.Substring(0, tokens[i].Index));
                AccessFlag access = bDeclaration || bWrite ? AccessFlag.Write : bases.Success && tokens.Any(t => t.Index == bases.Index) || bInVar && (stPrevious == ":" || stPrevious == "OF" || stPrevious == "TO" || i + 1 < tokens.Count && tokens[i + 1].Value == "(") ? AccessFlag.Execute : AccessFlag.Read;
                int nLine = Array.FindLastIndex(block.PositionOffsets, n => n <= tokens[i].Index);
                if (nLine < 0)
                    continue;
                // The path up to the '.' before this one: a qualifier, also with '^' (THIS^.x, SUPER^.x), a member (p.q.x) or an element (arr[1].x).
                Match path = tokens[i].Index > 0 && block.Text[tokens[i].Index - 1] == '.' ? s_path.Match(block.Text.Substring(0, tokens[i].Index - 1)) : Match.Empty;
                string stCallee = calls.Count > 0 && i + 1 < tokens.Count && (tokens[i + 1].Value == ":=" || tokens[i + 1].Value == "=>") ? calls[calls.Count - 1] : null;
                nodes.Add(new CrossReferenceNode(nProjectHandle, guidObject, st, block.PositionIds[nLine],
                    (short)(tokens[i].Index - block.PositionOffsets[nLine]), access, bDeclaration)
                    { IsMember = stCallee != null || (tokens[i].Index > 0 && block.Text[tokens[i].Index - 1] == '.'), Qualifier = stCallee ?? (path.Success ? path.Value : null) });
            }
        }

        /// <summary>The object that declares the member and has the name before its '.', or is the type of the variable of that
        /// name in the object of the use (fb1.x of fb1 : FB), or is the block of the use (THIS^.x) or its base (SUPER^.x), or a block that this one extends; none else.</summary>
        private static Guid QualifyingObject(int nProjectHandle, CrossReferenceNode node, List<CrossReferenceNode> nodes)
        {
            IPreCompileContext context = null;
            ISignature signature = node.Qualifier != null ? SystemInstances.LanguageModelMgr.FindSignature(node.PositionGuid, out context) : null;
            ISignature2 block = (signature != null && signature.ParentObjectGuid != Guid.Empty ? context.GetSignature(signature.ParentObjectGuid) : signature) as ISignature2;
            // The variable of the name before the '.' (also the block's or a base's, after THIS^ or SUPER^), or a global one (gfb, GVL.gfb), or a
            // member of the type of the path before it (p.q, arr[2].q, pp^.q, THIS^.p.q, SUPER^.p.q); else a method called through it (fbm.Meth).
            string stQualifier = node.Qualifier, stMethod = null;
            Func<string, IVariable> find = null;
            find = st =>
            {
                st = Regex.Replace(st, @"^(?:THIS|SUPER)\^\.|\[(?:[^\[\]]|\[[^\]]*\])*\]|\^", "", RegexOptions.IgnoreCase);
                IVariable owner = st.Contains('.') ? find(st.Remove(st.LastIndexOf('.'))) : null;
                ISignature members = owner != null ? context.GetSignature(Convert.ToString(Element(owner.Type))) : null;
                return signature[st] ?? (block != null ? block[st] : null) ?? Bases(context, block).Select(b => b[st]).FirstOrDefault(v => v != null) ?? context.GetIdentifierInfo(Guid.Empty, st).Select(info => info.Variable).FirstOrDefault() ?? (members != null ? members[st.Substring(st.LastIndexOf('.') + 1)] : null);
            };
            IVariable instance = signature != null ? find(stQualifier) : null;
            if (instance == null && signature != null && stQualifier.Contains('.'))
            {
                stMethod = stQualifier.Substring(stQualifier.LastIndexOf('.') + 1);
                stQualifier = stQualifier.Remove(stQualifier.LastIndexOf('.'));
                instance = find(stQualifier);
            }
            // A call of a method by its name alone (Meth(a := 1)) in its block is one after THIS^.
            else if (instance == null && OwnMethod(nProjectHandle, context, block, stQualifier) != Guid.Empty)
            {
                stMethod = stQualifier;
                stQualifier = "THIS^";
            }
            IType type = instance != null ? Element(instance.Type) : null;
            string stType = type != null ? type.ToString() : null;
            // After THIS^ the block of the use (that of a method or an action, or its own body), after SUPER^ its base.
            if (block != null && string.Equals(stQualifier, "THIS^", StringComparison.OrdinalIgnoreCase))
                stType = block.OrgName;
            else if (block != null && block.BaseExpression != null && string.Equals(stQualifier, "SUPER^", StringComparison.OrdinalIgnoreCase))
                stType = block.BaseExpression.ToString();
            // Or a block that the type extends (EXTENDS), whose member it inherits; a method (fbm.Meth, THIS^.Meth) is the object of its name below one of them.
            string[] types = new[] { stQualifier, stType }.Concat(stType != null ? Bases(context, context.GetSignature(stType) as ISignature2).Select(b => b.OrgName) : new string[0]).ToArray();
            Func<Guid, string> name = g => g != Guid.Empty ? SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, g).Name : null;
            // A property's line (PROPERTY Speed, also while a rename has given its object the new name) before a variable of its name in any case (speed : INT).
            Func<CrossReferenceNode, bool> property = n => stMethod == null && SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, n.PositionGuid).Object is PropertyObject.IPropertyObject;
            CrossReferenceNode declaration = nodes.Where(n => n.IsDeclaration && string.Equals(n.Name, node.Name, StringComparison.OrdinalIgnoreCase)
                && (stMethod == null && types.Contains(name(n.PositionGuid), StringComparer.OrdinalIgnoreCase) || (string.Equals(name(n.PositionGuid), stMethod ?? node.Name, StringComparison.OrdinalIgnoreCase) || property(n))
                    && types.Contains(name(SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, n.PositionGuid).ParentObjectGuid), StringComparer.OrdinalIgnoreCase))).OrderBy(n => !property(n)).FirstOrDefault();
            // An action (fbm.Act(), no declaration of its name) is the object of its name below the type or a block it extends.
            return declaration != null ? declaration.PositionGuid : stMethod == null && stType != null ? OwnMethod(nProjectHandle, context, context.GetSignature(stType) as ISignature2, node.Name) : Guid.Empty;
        }

        private static Guid DeclaringObject(int nProjectHandle, CrossReferenceNode node, List<CrossReferenceNode> nodes)
        {
            // A name as a type or a base (Execute: p : ST_P, EXTENDS FB) is no variable's, also where a variable has its name.
            Func<Guid, bool> declares = g => node.Access != AccessFlag.Execute && nodes.Any(n => n.IsDeclaration && n.PositionGuid == g && string.Equals(n.Name, node.Name, StringComparison.OrdinalIgnoreCase));
            for (Guid guid = node.PositionGuid; guid != Guid.Empty && SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, guid);
                 guid = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid).ParentObjectGuid)
            {
                if (declares(guid))
                    return guid;
            }
            // A block's variable is seen in the blocks that extend it (EXTENDS), by its name alone too.
            IPreCompileContext context;
            ISignature signature = SystemInstances.LanguageModelMgr.FindSignature(node.PositionGuid, out context);
            ISignature2 block = signature != null ? (signature.ParentObjectGuid != Guid.Empty ? context.GetSignature(signature.ParentObjectGuid) : signature) as ISignature2 : null;
            ISignature2 inherited = Bases(context, block).FirstOrDefault(b => declares(b.ObjectGuid));
            if (inherited != null)
                return inherited.ObjectGuid;
            // A method called by its name alone (Meth(), in its block's body or another of its methods) is the block's own, or one of a block it extends.
            Guid method = OwnMethod(nProjectHandle, context, block, node.Name);
            if (method != Guid.Empty)
                return method;
            // A POU's name is the POU's (its declaration after PROGRAM, FUNCTION or FUNCTION_BLOCK), wherever it is used; a method's is called after an instance or THIS^.
            CrossReferenceNode pou = nodes.FirstOrDefault(n => n.IsDeclaration && string.Equals(n.Name, node.Name, StringComparison.OrdinalIgnoreCase)
                && string.Equals(SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, n.PositionGuid).Name, n.Name, StringComparison.OrdinalIgnoreCase)
                && !(SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, n.PositionGuid).Object is MethodObject.IMethodObject));
            if (pou != null)
                return pou.PositionGuid;
            // A POU's (a method's) own variables are not seen from outside it, nor a structure's members.
            CrossReferenceNode global = nodes.FirstOrDefault(n => n.IsDeclaration && string.Equals(n.Name, node.Name, StringComparison.OrdinalIgnoreCase)
                && !(SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, n.PositionGuid).Object is POUObject.IPOUObject)
                && !(SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, n.PositionGuid).Object is MethodObject.IMethodObject)
                && !(SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, n.PositionGuid).Object is DUTObject.IDUTObject));
            return global != null ? global.PositionGuid : Guid.Empty;
        }

        /// <summary>The block's method or action of the name, else that of the nearest block that it extends (EXTENDS).</summary>
        private static Guid OwnMethod(int nProjectHandle, IPreCompileContext context, ISignature2 block, string stName)
        {
            return new[] { block }.Concat(Bases(context, block)).Where(b => b != null && SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, b.ObjectGuid))
                .SelectMany(b => SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, b.ObjectGuid).SubObjectGuids).FirstOrDefault(g => string.Equals(SystemInstances.ObjectMgr
                .GetMetaObjectStub(nProjectHandle, g).Name, stName, StringComparison.OrdinalIgnoreCase) && SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, g).Object is var o && (o is MethodObject.IMethodObject || o is ActionObject.IActionObject));
        }

        /// <summary>An array's element type (afb[1]), a pointer's or reference's base (pp^); else the type.</summary>
        private static IType Element(IType type)
        {
            return type is IArrayType ? Element(((IArrayType)type).Base) : type is IPointerType ? ((IPointerType)type).Base : type;
        }

        /// <summary>The block's base (EXTENDS), that one's base and so on.</summary>
        private static IEnumerable<ISignature2> Bases(IPreCompileContext context, ISignature2 block)
        {
            HashSet<ISignature2> seen = new HashSet<ISignature2>();
            for (ISignature2 current = block; current != null && current.BaseExpression != null && seen.Add(current); )
            {
                current = context.GetSignature(current.BaseExpression.ToString()) as ISignature2;
                if (current != null)
                    yield return current;
            }
        }

        public ISourcePosition CreateSourcePosition(int nProjectHandle, Guid objectGuid, long nPosition, short? nPositionOffset, short nLength)
        {
            return new ObjectSourcePosition(nProjectHandle, objectGuid, nPosition, nPositionOffset ?? 0, nLength);
        }

        public IAccessInfo CreateAccessInfo(ISourcePosition position, AccessFlag access, Guid parentObjectGuid, Guid objectGuid)
        {
            return new ProvidedAccessInfo(position, access, objectGuid);
        }

        public ICrossReferenceNode CreateNode(string stName, IAccessInfo accessInfo, CrossRefSearchType searchType, CrossRefOccurence occurence, CrossReferenceMatchType matchType)
        {
            return new ProvidedCrossReferenceNode(stName, (ProvidedAccessInfo)accessInfo, occurence == CrossRefOccurence.Declaration, matchType);
        }

        /// <summary>A position in the text of an object.</summary>
        private class ObjectSourcePosition : ISourcePosition
        {
            public ObjectSourcePosition(int nProjectHandle, Guid objectGuid, long nPosition, short nOffset, short nLength)
            {
                ProjectHandle = nProjectHandle;
                ObjectGuid = objectGuid;
                Position = nPosition;
                PositionOffset = nOffset;
                Length = nLength;
            }

            public long Position { get; private set; }

            public short PositionOffset { get; private set; }

            public short Length { get; private set; }

            public long PositionCombination
            {
                get { return PositionHelper.CombinePosition(Position, PositionOffset); }
            }

            public int ProjectHandle { get; private set; }

            public Guid ObjectGuid { get; private set; }
        }

        private class ProvidedAccessInfo : IAccessInfo
        {
            public ProvidedAccessInfo(ISourcePosition position, AccessFlag access, Guid objectGuid)
            {
                Position = position;
                Access = access;
                ObjectGuid = objectGuid;
            }

            public AccessFlag Access { get; private set; }

            public ISourcePosition Position { get; private set; }

            public Guid ObjectGuid { get; private set; }
        }

        /// <summary>A cross reference that a provider (an object of a part) found in its own object.</summary>
        private class ProvidedCrossReferenceNode : ICrossReferenceNode
        {
            private readonly ProvidedAccessInfo _accessInfo;

            public ProvidedCrossReferenceNode(string stName, ProvidedAccessInfo accessInfo, bool bDeclaration, CrossReferenceMatchType matchType)
            {
                Name = stName;
                _accessInfo = accessInfo;
                IsDeclaration = bDeclaration;
                MatchType = matchType;
            }

            public IAccessInfo AccessInfo
            {
                get { return _accessInfo; }
            }

            public string Name { get; private set; }

            public int ProjectHandle
            {
                get { return _accessInfo.Position.ProjectHandle; }
            }

            public Guid ObjectGuid
            {
                get { return _accessInfo.ObjectGuid; }
            }

            public Guid PositionGuid
            {
                get { return _accessInfo.Position.ObjectGuid; }
            }

            public long Position
            {
                get { return _accessInfo.Position.Position; }
            }

            public short PositionOffset
            {
                get { return _accessInfo.Position.PositionOffset; }
            }

            public int Length
            {
                get { return Name.Length; }
            }

            public bool IsDeclaration { get; private set; }

            public CrossReferenceMatchType MatchType { get; private set; }

            public IIdentifierInfo IdentifierInfo
            {
                get { return null; }
            }

            public IIdentifierInfo ShadowConflictIdentifierInfo
            {
                get { return null; }
            }
        }

        private class SourcePosition : ISourcePosition
        {
            public SourcePosition(long nPosition, short nOffset, short nLength)
            {
                Position = nPosition;
                PositionOffset = nOffset;
                Length = nLength;
            }

            public long Position { get; private set; }

            public short PositionOffset { get; private set; }

            public short Length { get; private set; }

            public long PositionCombination
            {
                get { return PositionHelper.CombinePosition(Position, PositionOffset); }
            }

            /// <summary>The stand-in's reference positions name no object.</summary>
            public int ProjectHandle { get { return -1; } }

            public System.Guid ObjectGuid { get { return System.Guid.Empty; } }
        }

        private class CrossReferenceNode : ICrossReferenceNode, IAccessInfo
        {
            public CrossReferenceNode(int nProjectHandle, Guid guidPosition, string stName, long nPosition, short nOffset, AccessFlag access, bool bDeclaration)
            {
                ProjectHandle = nProjectHandle;
                PositionGuid = guidPosition;
                Name = stName;
                Position = nPosition;
                PositionOffset = nOffset;
                Access = access;
                IsDeclaration = bDeclaration;
            }

            public bool IsMember { get; set; }

            /// <summary>The name before the '.' of a member.</summary>
            public string Qualifier { get; set; }

            public IAccessInfo AccessInfo
            {
                get { return this; }
            }

            public AccessFlag Access { get; private set; }

            ISourcePosition IAccessInfo.Position
            {
                get { return new SourcePosition(Position, PositionOffset, (short)Length); }
            }

            public string Name { get; private set; }

            public int ProjectHandle { get; private set; }

            public Guid ObjectGuid { get; set; }

            public Guid PositionGuid { get; private set; }

            public long Position { get; private set; }

            public short PositionOffset { get; private set; }

            public int Length
            {
                get { return Name.Length; }
            }

            public bool IsDeclaration { get; private set; }

            /// <summary>The service finds the plain name only.</summary>
            public CrossReferenceMatchType MatchType
            {
                get { return CrossReferenceMatchType.Simple; }
            }

            public IIdentifierInfo IdentifierInfo
            {
                get { return null; }
            }

            public IIdentifierInfo ShadowConflictIdentifierInfo
            {
                get { return null; }
            }
        }
    }
}
