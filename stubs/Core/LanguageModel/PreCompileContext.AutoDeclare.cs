// Part of the stand-in for the platform: what the precompile context tells auto declare: the global variable
// lists and the names that a text uses and nothing declares, with the type that
// their use suggests (the other side of an assignment or comparison: a literal's type, a variable's type).
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    internal partial class PreCompileContext
    {
        private static readonly string[] OPERATOR_NEIGHBOURS = { ":=", "+", "-", "*", "/", "=", "<>", "<", ">", "<=", ">=" };

        public ISignature[] GVLSignatures
        {
            get { return _signatures.Where(s => s.POUType == Operator.GlobalVariableList).ToArray<ISignature>(); }
        }

        public IDeclarationInfo[] ParseForUnknownIdentifiers(string stContent, string stPOUName, string stActionName)
        {
            List<IDeclarationInfo> unknown = new List<IDeclarationInfo>();
            if (string.IsNullOrEmpty(stContent))
                return unknown.ToArray();
            List<IVariable> known = new List<IVariable>();
            ISignature pou = string.IsNullOrEmpty(stPOUName) ? null : GetSignature(stPOUName);
            Guid objectGuid = Guid.Empty;
            if (pou != null)
            {
                known.AddRange(pou.All);
                objectGuid = pou.ObjectGuid;
                // A block uses the variables that it inherits (EXTENDS) by their names too.
                HashSet<ISignature> blocks = new HashSet<ISignature> { pou };
                for (ISignature2 block = pou as ISignature2; block != null && block.BaseExpression != null; )
                {
                    block = GetSignature(block.BaseExpression.ToString()) as ISignature2;
                    if (block == null || !blocks.Add(block))
                        break;
                    known.AddRange(block.All);
                }
                // A method or an action is named by its signature, a property accessor by its object (Get, Set): of the
                // accessors of several properties so named, the one that the editor in front shows.
                ISignature[] subs = GetSubSignatures(pou.ObjectGuid).Where(sub => string.Equals(sub.OrgName, stActionName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(ObjectName(sub.ObjectGuid), stActionName, StringComparison.OrdinalIgnoreCase)).ToArray();
                IEditor editor = SystemInstances.Engine.Frame == null ? null : SystemInstances.Engine.Frame.ActiveView as IEditor;
                if (subs.Length > 1 && editor != null && subs.Any(sub => sub.ObjectGuid == editor.ObjectGuid))
                    subs = subs.Where(sub => sub.ObjectGuid == editor.ObjectGuid).ToArray();
                foreach (ISignature sub in subs)
                {
                    known.AddRange(sub.All);
                    objectGuid = sub.ObjectGuid;
                }
            }
            foreach (ISignature gvl in GVLSignatures)
                known.AddRange(gvl.All);
            // A value of an enumeration of the application is named without its type too.
            foreach (ISignature enumeration in _signatures.Where(s => s.POUType == Operator.ENUM))
                known.AddRange(enumeration.All);

            IecScanner scanner = new IecScanner(stContent, false, false, false, false);
            List<IToken> tokens = new List<IToken>();
            IToken token = null;
            while (scanner.GetNext(ref token) != TokenType.EndOfText)
                tokens.Add(token);
            // A name before := or => within brackets is a parameter of the call; a library's namespace is followed by a dot.
            int nBrackets = 0;
            for (int i = 0; i < tokens.Count; i++)
            {
                nBrackets += TextAt(scanner, tokens, i) == "(" ? 1 : TextAt(scanner, tokens, i) == ")" ? -1 : 0;
                string stName = scanner.GetIdentifier(tokens[i]);
                if (stName == null || TextAt(scanner, tokens, i - 1) == "." || TextAt(scanner, tokens, i + 1) == "(" || TextAt(scanner, tokens, i + 1) == "#"
                    || (nBrackets > 0 && (TextAt(scanner, tokens, i + 1) == ":=" || TextAt(scanner, tokens, i + 1) == "=>"))
                    || IecScanner.IsDataType(stName) || stName.IndexOf("_TO_", StringComparison.OrdinalIgnoreCase) > 0 || GetSignature(stName) != null
                    || FindVariable(known, stName) != null || unknown.Any(d => string.Equals(d.Name, stName, StringComparison.OrdinalIgnoreCase))
                    || (TextAt(scanner, tokens, i + 1) == "." && Libraries.ContainsKey(stName)) || IsSetOrResetAssignment(scanner, tokens, i)
                    || (pou != null && GetSubSignatures(pou.ObjectGuid).Any(sub => sub.POUType == Operator.ACTION && string.Equals(sub.OrgName, stName, StringComparison.OrdinalIgnoreCase))))
                    continue;
                IType type = null;
                if (Array.IndexOf(OPERATOR_NEIGHBOURS, TextAt(scanner, tokens, i + 1)) >= 0)
                    type = TypeOf(scanner, tokens, i + 2, known);
                if (type == null && Array.IndexOf(OPERATOR_NEIGHBOURS, TextAt(scanner, tokens, i - 1)) >= 0)
                    type = TypeOf(scanner, tokens, i - 2, known);
                unknown.Add(new UnknownIdentifier(stName, type, objectGuid));
            }
            return unknown.ToArray();
        }

        /// <summary>S or R right before '=' after an operand (a name, ')' or ']'): the S= or R= assignment, no name.</summary>
        private static bool IsSetOrResetAssignment(IecScanner scanner, List<IToken> tokens, int i)
        {
            string stName = scanner.GetIdentifier(tokens[i]).ToUpperInvariant();
            return (stName == "S" || stName == "R") && TextAt(scanner, tokens, i + 1) == "=" && tokens[i + 1].SourceOffset == tokens[i].SourceOffset + tokens[i].Length
                && i > 0 && (scanner.GetIdentifier(tokens[i - 1]) != null || TextAt(scanner, tokens, i - 1) == ")" || TextAt(scanner, tokens, i - 1) == "]");
        }

        /// <summary>The name of the object in the open projects; null where none is.</summary>
        private static string ObjectName(Guid objectGuid)
        {
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
            {
                if (SystemInstances.ObjectMgr.ExistsObject(project.Handle, objectGuid))
                    return SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, objectGuid).Name;
            }
            return null;
        }

        private static string TextAt(IecScanner scanner, List<IToken> tokens, int i)
        {
            return i >= 0 && i < tokens.Count ? scanner.GetTokenText(tokens[i]) : null;
        }

        private static IVariable FindVariable(List<IVariable> variables, string stName)
        {
            return variables.FirstOrDefault(v => string.Equals(v.OrgName, stName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The type of the literal or declared variable at the token, null where it has none.</summary>
        private static IType TypeOf(IecScanner scanner, List<IToken> tokens, int i, List<IVariable> known)
        {
            if (i < 0 || i >= tokens.Count)
                return null;
            string stText = scanner.GetTokenText(tokens[i]);
            switch (tokens[i].Type)
            {
                case TokenType.Integer: return new DeclaredType(TypeClass.Int, "INT");
                case TokenType.Real: return new DeclaredType(TypeClass.Real, "REAL");
                case TokenType.Char: return new DeclaredType(TypeClass.String, "STRING");
                case TokenType.WChar: return new DeclaredType(TypeClass.WString, "WSTRING");
                case TokenType.Duration: return new DeclaredType(TypeClass.Time, "TIME");
                case TokenType.Date: return new DeclaredType(TypeClass.Date, "DATE");
                case TokenType.DateAndTime: return new DeclaredType(TypeClass.DateAndTime, "DT");
                case TokenType.TimeOfDay: return new DeclaredType(TypeClass.TimeOfDay, "TOD");
                case TokenType.Identifier:
                    IVariable variable = FindVariable(known, stText);
                    return variable != null ? variable.Type : null;
            }
            return string.Equals(stText, "TRUE", StringComparison.OrdinalIgnoreCase) || string.Equals(stText, "FALSE", StringComparison.OrdinalIgnoreCase)
                ? new DeclaredType(TypeClass.Bool, "BOOL") : null;
        }

        private class UnknownIdentifier : IDeclarationInfo
        {
            internal UnknownIdentifier(string stName, IType derivedType, Guid objectGuid)
            {
                Name = stName;
                DerivedType = derivedType;
                ObjectGuid = objectGuid;
            }

            public string Name { get; private set; }

            public Guid ObjectGuid { get; private set; }

            /// <summary>A name used in a body is offered as a local variable.</summary>
            public VarFlag VarFlag
            {
                get { return VarFlag.Local; }
            }

            public IType DerivedType { get; private set; }
        }
    }
}
