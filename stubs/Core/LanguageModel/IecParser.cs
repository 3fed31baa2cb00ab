// Part of the stand-in for the platform: the parser of IEC 61131-3 declarations
// (ILanguageModelManager.CreateParser): POU headers (PROGRAM, FUNCTION_BLOCK with EXTENDS and
// IMPLEMENTS, FUNCTION, METHOD, PROPERTY, INTERFACE, ACTION), VAR blocks, TYPE declarations (STRUCT,
// UNION, enumerations, aliases, subranges, with EXTENDS), data types and operands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    internal partial class IecParser : IParser4
    {
        /// <summary>The elementary types and their classes (a BIT, as a structure's member, lies in a byte of its own: the BOOL it holds).</summary>
        private static readonly Dictionary<string, TypeClass> ELEMENTARY_TYPES = new Dictionary<string, TypeClass>(StringComparer.OrdinalIgnoreCase)
        {
            { "BOOL", TypeClass.Bool }, { "BYTE", TypeClass.Byte }, { "WORD", TypeClass.Word }, { "DWORD", TypeClass.DWord },
            { "LWORD", TypeClass.LWord }, { "SINT", TypeClass.SInt }, { "INT", TypeClass.Int }, { "DINT", TypeClass.DInt },
            { "LINT", TypeClass.LInt }, { "USINT", TypeClass.USInt }, { "UINT", TypeClass.UInt }, { "UDINT", TypeClass.UDInt },
            { "ULINT", TypeClass.ULInt }, { "REAL", TypeClass.Real }, { "LREAL", TypeClass.LReal }, { "TIME", TypeClass.Time },
            { "LTIME", TypeClass.LTime }, { "DATE", TypeClass.Date }, { "DATE_AND_TIME", TypeClass.DateAndTime }, { "DT", TypeClass.DateAndTime },
            { "TIME_OF_DAY", TypeClass.TimeOfDay }, { "TOD", TypeClass.TimeOfDay }, { "STRING", TypeClass.String },
            { "WSTRING", TypeClass.WString }, { "CHAR", TypeClass.CHAR }, { "WCHAR", TypeClass.WChar }, { "ANY", TypeClass.Any },
            { "ANY_BIT", TypeClass.Bitstring }, { "BIT", TypeClass.Bool }
        };

        private readonly IScanner _scanner;
        /// <summary>The attributes of the pragmas read since the last declaration.</summary>
        private DeclaredAttributes _pendingAttributes = new DeclaredAttributes();
        /// <summary>Between {implicit on} and {implicit off}: a POU or type declared there is hidden, as with {attribute 'hide'}.</summary>
        private bool _bImplicit;

        internal IecParser(IScanner scanner)
        {
            if (scanner == null)
                throw new ArgumentNullException("scanner");
            _scanner = scanner;
        }

        #region Tokens

        /// <summary>The next token that counts (no whitespace, line break or comment); attribute pragmas are
        /// kept for the next declaration, other pragmas skipped.</summary>
        private IToken Next()
        {
            IToken token;
            while (true)
            {
                TokenType type = _scanner.GetNext(out token);
                if (type == TokenType.Pragma)
                    ReadAttribute(_scanner.GetPragma(token));
                else if (type != TokenType.Whitespace && type != TokenType.Comment && type != TokenType.NewLine)
                    return token;
            }
        }

        private IToken Peek()
        {
            IToken token = Next();
            _scanner.SetPosition(token);
            return token;
        }

        private Operator Op(IToken token)
        {
            return token.Type == TokenType.Operator ? _scanner.GetOperator(token) : Operator.UnknownOrEmpty;
        }

        private bool IsOp(IToken token, Operator op)
        {
            return token.Type == TokenType.Operator && _scanner.GetOperator(token) == op;
        }

        /// <summary>Reads the operator where it comes next.</summary>
        private bool Accept(Operator op)
        {
            IToken token = Next();
            if (IsOp(token, op))
                return true;
            _scanner.SetPosition(token);
            return false;
        }

        private string Text(IToken token)
        {
            return _scanner.GetTokenText(token);
        }

        /// <summary>A name (identifier; an implicit name with several underlines too), null where the token is none.</summary>
        private string Name(IToken token)
        {
            return token.Type == TokenType.Identifier || (token.Type == TokenType.Error && char.IsLetter(Text(token).TrimStart('_').FirstOrDefault()))
                || token.Type == TokenType.Operator && IecScanner.IsBoxOperator(Text(token)) ? Text(token) : null;
        }

        /// <summary>{attribute 'name'} or {attribute 'name' := 'value'}.</summary>
        private void ReadAttribute(string stPragma)
        {
            string[] words = stPragma.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 2 && string.Equals(words[0], "implicit", StringComparison.OrdinalIgnoreCase))
                _bImplicit = string.Equals(words[1], "on", StringComparison.OrdinalIgnoreCase);
            IecScanner scanner = new IecScanner(stPragma, false, false, false);
            IToken token;
            if (((IScannerBase)scanner).GetNext(out token) != TokenType.Identifier
                || !string.Equals(scanner.GetIdentifier(token), "attribute", StringComparison.OrdinalIgnoreCase))
                return;
            if (((IScannerBase)scanner).GetNext(out token) != TokenType.Char)
                return;
            string stName = scanner.GetSingleByteString(token);
            string stValue = null;
            if (((IScannerBase)scanner).GetNext(out token) == TokenType.Operator && scanner.GetOperator(token) == Operator.ASSIGN
                && ((IScannerBase)scanner).GetNext(out token) == TokenType.Char)
                stValue = scanner.GetSingleByteString(token);
            _pendingAttributes.Add(stName, stValue);
        }

        private DeclaredAttributes TakeAttributes()
        {
            DeclaredAttributes attributes = _pendingAttributes;
            _pendingAttributes = new DeclaredAttributes();
            return attributes;
        }

        /// <summary>The text of the tokens up to (not with) one of the stop operators at bracket depth 0, the
        /// tokens separated by a blank where the text has space between them; null where there is none.</summary>
        private string ReadTextUntil(params Operator[] stops)
        {
            StringBuilder sb = new StringBuilder();
            int nDepth = 0;
            int nEnd = -1;
            while (true)
            {
                IToken token = Next();
                Operator op = Op(token);
                if (token.Type == TokenType.EndOfText || (nDepth == 0 && Array.IndexOf(stops, op) >= 0) || op == Operator.END_VAR)
                {
                    _scanner.SetPosition(token);
                    break;
                }
                if (op == Operator.LEFT_PAREN || op == Operator.LEFT_BRACKET)
                    nDepth++;
                else if (op == Operator.RIGHT_PAREN || op == Operator.RIGHT_BRACKET)
                    nDepth--;
                if (nEnd >= 0 && token.SourceOffset > nEnd)
                    sb.Append(' ');
                sb.Append(Text(token));
                nEnd = token.SourceOffset + token.Length;
            }
            return sb.Length > 0 ? sb.ToString() : null;
        }

        /// <summary>a.b.c; null where no name comes.</summary>
        private IExpression ReadQualifiedName()
        {
            string stName = Name(Next());
            if (stName == null)
                return null;
            StringBuilder sb = new StringBuilder(stName);
            while (Accept(Operator.DOT))
            {
                string stPart = Name(Next());
                if (stPart == null)
                    return null;
                sb.Append('.').Append(stPart);
            }
            return new NameExpression(sb.ToString());
        }

        #endregion

        #region IParser

        /// <summary>The statements up to the end of the text, each kept as its text: they end at a ';' outside
        /// of IF, CASE, FOR, WHILE and REPEAT; a text of comments alone is a statement too. Pragmas are
        /// left out.</summary>
        public ISequenceStatement ParseStatement()
        {
            List<IStatement> statements = new List<IStatement>();
            StringBuilder sb = new StringBuilder();
            int nDepth = 0;
            IToken token;
            TokenType type;
            while ((type = _scanner.GetNext(out token)) != TokenType.EndOfText)
            {
                if (type == TokenType.Pragma)
                    continue;
                string stText = Text(token);
                if (type == TokenType.Operator)
                {
                    string stWord = stText.ToUpperInvariant();
                    if (stWord == "IF" || stWord == "CASE" || stWord == "FOR" || stWord == "WHILE" || stWord == "REPEAT")
                        nDepth++;
                    else if (stWord.StartsWith("END_") && nDepth > 0)
                        nDepth--;
                    else if (stWord == ";" && nDepth == 0)
                    {
                        statements.Add(new ExpressionStatement(new TextExpression(sb.ToString().Trim())));
                        sb.Clear();
                        continue;
                    }
                }
                sb.Append(stText);
            }
            if (sb.ToString().Trim().Length > 0)
                statements.Add(new ExpressionStatement(new TextExpression(sb.ToString().Trim())));
            return new SequenceStatement(statements.ToArray());
        }

        /// <summary>The comparisons that join two operands into an expression.</summary>
        private static readonly Operator[] COMPARISONS = { Operator.EQ, Operator.NE, Operator.LE, Operator.GE, Operator.LT, Operator.GT };

        /// <summary>An expression; the stand-in's expressions are operands (a variable or a literal), or a
        /// comparison of two of them (a BOOL).</summary>
        public IExpression ParseExpression()
        {
            IExpression operand = ParseOperand();
            if (operand == null)
                return null;
            foreach (Operator op in COMPARISONS)
            {
                if (Accept(op))
                {
                    IExpression right = ParseOperand();
                    return right == null ? null : new OperatorExpression(op, TypeClass.Bool, operand, right);
                }
            }
            return operand;
        }

        /// <summary>A variable (a.b[i, j]^.c) or a literal; null where the text doesn't start with one.</summary>
        public IExpression ParseOperand()
        {
            IToken token = Next();
            switch (token.Type)
            {
                case TokenType.Integer:
                case TokenType.Real:
                case TokenType.Char:
                case TokenType.WChar:
                case TokenType.Duration:
                case TokenType.Date:
                case TokenType.DateAndTime:
                case TokenType.TimeOfDay:
                    return ParseLiteral(Text(token));
                case TokenType.BOOLEAN:
                    return ParseLiteral(Text(token).ToUpperInvariant());
                case TokenType.Operator:
                    if (!IecScanner.IsBoxOperator(Text(token)))
                        return null;
                    break;
            }
            string stName = Name(token);
            if (stName == null)
                return null;
            StringBuilder sb = new StringBuilder(stName);
            while (true)
            {
                if (Accept(Operator.DOT))
                {
                    string stPart = Name(Next());
                    if (stPart == null)
                        return null;
                    sb.Append('.').Append(stPart);
                }
                else if (Accept(Operator.LEFT_BRACKET))
                {
                    string stIndex = ReadTextUntil(Operator.RIGHT_BRACKET);
                    if (stIndex == null || !Accept(Operator.RIGHT_BRACKET))
                        return null;
                    sb.Append('[').Append(stIndex).Append(']');
                }
                else if (Accept(Operator.CARET))
                    sb.Append('^');
                else
                    return new NameExpression(sb.ToString());
            }
        }

        private static IExpression ParseLiteral(string stLiteral)
        {
            object value = null;
            TypeClass typeClass = TypeClass.None;
            try
            {
                new IecLiteralConverter(DisplayMode.Decimal).GetLiteralValue(stLiteral, ref value, ref typeClass);
            }
            catch (Exception)
            {
                return new TextExpression(stLiteral);
            }
            return new LiteralExpression(typeClass, value);
        }

        /// <summary>A data type: elementary (with a subrange), STRING(n), ARRAY [..] OF, POINTER TO, REFERENCE TO,
        /// REF_TO, an enumeration, STRUCT, UNION or a type's name; null where none comes.</summary>
        public ICompiledType ParseTypeDeclaration()
        {
            return ParseType();
        }

        private DeclaredType ParseType()
        {
            IToken token = Next();
            string stName = Name(token);
            if (stName != null)
            {
                _scanner.SetPosition(token);
                return new DeclaredUserdefType(ReadQualifiedName());
            }
            if (token.Type != TokenType.Operator)
                return null;
            string stWord = Text(token).ToUpperInvariant();
            switch (Op(token))
            {
                case Operator.ARRAY:
                    return ParseArray();
                case Operator.POINTER:
                case Operator.REFERENCE:
                    if (!IsOp(Next(), Operator.TO))
                        return null;
                    DeclaredType baseType = ParseType();
                    return baseType == null ? null : new DeclaredPointerType(Op(token) == Operator.POINTER ? TypeClass.Pointer : TypeClass.Reference, stWord + " TO", baseType);
                case Operator.REF_TO:
                    DeclaredType refType = ParseType();
                    return refType == null ? null : new DeclaredPointerType(TypeClass.Reference, "REF_TO", refType);
                case Operator.STRUCT:
                case Operator.UNION:
                    return ParseStruct(Op(token) == Operator.UNION);
                case Operator.LEFT_PAREN:
                    return ParseEnum();
            }
            TypeClass typeClass;
            if (!ELEMENTARY_TYPES.TryGetValue(stWord, out typeClass))
                return null;
            if (typeClass == TypeClass.String || typeClass == TypeClass.WString)
            {
                // STRING(80) or STRING[80]
                Operator close = Accept(Operator.LEFT_PAREN) ? Operator.RIGHT_PAREN : Accept(Operator.LEFT_BRACKET) ? Operator.RIGHT_BRACKET : Operator.UnknownOrEmpty;
                if (close == Operator.UnknownOrEmpty)
                    return new DeclaredStringType(typeClass, stWord, null);
                string stLength = ReadTextUntil(close);
                if (stLength == null || !Accept(close))
                    return null;
                return new DeclaredStringType(typeClass, string.Format("{0}({1})", stWord, stLength), new TextExpression(stLength));
            }
            DeclaredType elementary = new DeclaredType(typeClass, stWord);
            if (Accept(Operator.LEFT_PAREN))
            {
                // A subrange: INT (0..100)
                string stLower = ReadTextUntil(Operator.RANGE);
                if (stLower == null || !Accept(Operator.RANGE))
                    return null;
                string stUpper = ReadTextUntil(Operator.RIGHT_PAREN);
                if (stUpper == null || !Accept(Operator.RIGHT_PAREN))
                    return null;
                return new DeclaredSubrangeType(elementary, string.Format("{0}({1}..{2})", stWord, stLower, stUpper));
            }
            return elementary;
        }

        /// <summary>ARRAY [1..3, 0..9] OF type (* for a bound of variable length).</summary>
        private DeclaredType ParseArray()
        {
            if (!Accept(Operator.LEFT_BRACKET))
                return null;
            List<IArrayDimension> dimensions = new List<IArrayDimension>();
            do
            {
                string stLower = ReadTextUntil(Operator.RANGE, Operator.COMMA, Operator.RIGHT_BRACKET);
                if (stLower == null)
                    return null;
                string stUpper = stLower;
                if (Accept(Operator.RANGE))
                {
                    stUpper = ReadTextUntil(Operator.COMMA, Operator.RIGHT_BRACKET);
                    if (stUpper == null)
                        return null;
                }
                dimensions.Add(new DeclaredArrayDimension(new TextExpression(stLower), new TextExpression(stUpper)));
            }
            while (Accept(Operator.COMMA));
            if (!Accept(Operator.RIGHT_BRACKET) || !Accept(Operator.OF))
                return null;
            DeclaredType baseType = ParseType();
            return baseType == null ? null : new DeclaredArrayType(dimensions.ToArray(), baseType);
        }

        /// <summary>(a, b := 5, c) with the base type that may follow it; after the opening parenthesis.</summary>
        private DeclaredType ParseEnum()
        {
            List<string> values = new List<string>();
            List<string> initials = new List<string>();
            List<string> texts = new List<string>();
            do
            {
                string stValue = Name(Next());
                if (stValue == null)
                    return null;
                values.Add(stValue);
                if (Accept(Operator.ASSIGN))
                {
                    string stInit = ReadTextUntil(Operator.COMMA, Operator.RIGHT_PAREN);
                    if (stInit == null)
                        return null;
                    initials.Add(stInit);
                    texts.Add(stValue + " := " + stInit);
                }
                else
                {
                    initials.Add(null);
                    texts.Add(stValue);
                }
            }
            while (Accept(Operator.COMMA));
            if (!Accept(Operator.RIGHT_PAREN))
                return null;
            string stText = "(" + string.Join(", ", texts) + ")";
            DeclaredType baseType = null;
            IToken next = Peek();
            if (next.Type == TokenType.Operator && ELEMENTARY_TYPES.ContainsKey(Text(next)))
            {
                baseType = ParseType();
                stText += " " + baseType;
            }
            return new DeclaredEnumType(stText, values.ToArray(), initials.ToArray(), baseType);
        }

        /// <summary>The members up to END_STRUCT (END_UNION); after STRUCT (UNION). A member that is no declaration is
        /// skipped, as in a VAR block.</summary>
        private DeclaredType ParseStruct(bool bUnion)
        {
            List<DeclaredVariable> members = new List<DeclaredVariable>();
            Operator end = bUnion ? Operator.END_UNION : Operator.END_STRUCT;
            while (!Accept(end))
            {
                if (Peek().Type == TokenType.EndOfText)
                    return null;
                ParseDeclaration(members, new VarFlag[0]);
            }
            return new DeclaredStructType(bUnion, members.ToArray());
        }

        /// <summary>
        /// name {, name} [AT address] : type [:= initial value] ; (with its attribute pragmas) into the list;
        /// false where the text is no declaration (the rest of it up to the next ';' or END_VAR is skipped).
        /// </summary>
        private bool ParseDeclaration(List<DeclaredVariable> variables, VarFlag[] flags)
        {
            List<string> names = new List<string>();
            List<IToken> nameTokens = new List<IToken>();
            string stAddress = null;
            bool bOk = true;
            do
            {
                IToken nameToken = Next();
                nameTokens.Add(nameToken);
                string stName = Name(nameToken);
                if (stName == null)
                    bOk = false;
                names.Add(stName);
            }
            while (bOk && Accept(Operator.COMMA));
            if (bOk && Accept(Operator.AT))
            {
                IToken address = Next();
                bOk = address.Type == TokenType.LocationOrDirectVariable || address.Type == TokenType.Location;
                stAddress = Text(address);
            }
            DeclaredType type = bOk && Accept(Operator.COLON) ? ParseType() : null;
            IExpression initial = null;
            if (type != null && Accept(Operator.ASSIGN))
            {
                string stInitial = ReadTextUntil(Operator.SEMICOLON);
                initial = stInitial != null ? new TextExpression(stInitial) : null;
                bOk = initial != null;
            }
            DeclaredAttributes attributes = TakeAttributes();
            if (type == null || !bOk || !Accept(Operator.SEMICOLON))
            {
                ReadTextUntil(Operator.SEMICOLON);
                Accept(Operator.SEMICOLON);
                return false;
            }
            List<VarFlag> varFlags = new List<VarFlag>(flags);
            if (initial != null)
                varFlags.Add(VarFlag.IsValueInited);
            for (int i = 0; i < names.Count; i++)
                variables.Add(new DeclaredVariable(names[i], type, stAddress, initial, attributes, varFlags) { SourcePosition = new DeclaredSourcePosition(nameTokens[i]) });
            return true;
        }

        #endregion

        #region IParser3

        /// <summary>
        /// The signature of a declaration: its header (with access specifiers, EXTENDS, IMPLEMENTS and the
        /// return type), then its VAR blocks, or a TYPE declaration with its type's members. null where the text
        /// doesn't start with a header; a declaration with errors gives what was read up to them.
        /// </summary>
        public ISignature ParseGlobalVarlist(string stName)
        {
            _scanner.AllowMultipleUnderlines = true;
            DeclaredSignature signature = new DeclaredSignature(Operator.VAR_GLOBAL, stName, TakeAttributes());
            while (ParseVarBlock(signature))
            {
            }
            return signature;
        }

        public ISignature ParseInterface()
        {
            _scanner.AllowMultipleUnderlines = true;
            IToken token = Next();
            Operator pouType = Op(token);
            switch (pouType)
            {
                case Operator.PROGRAM:
                case Operator.FUNCTION_BLOCK:
                case Operator.FUNCTION:
                case Operator.METHOD:
                case Operator.PROPERTY:
                case Operator.INTERFACE:
                case Operator.ACTION:
                case Operator.TRANSITION:
                case Operator.TYPE:
                    break;
                default:
                    return null;
            }
            DeclaredAttributes attributes = TakeAttributes();
            if (_bImplicit && !attributes.Has(CompileAttributes.ATTRIBUTE_HIDE))
                attributes.Add(CompileAttributes.ATTRIBUTE_HIDE, null);

            // Access specifiers and ABSTRACT, FINAL: kept as attributes of the signature.
            for (IToken modifier = Peek(); ; modifier = Peek())
            {
                Operator op = Op(modifier);
                if (op != Operator.PUBLIC && op != Operator.PRIVATE && op != Operator.PROTECTED && op != Operator.INTERNAL
                    && op != Operator.ABSTRACT && op != Operator.FINAL)
                    break;
                Next();
                attributes.Add(Text(modifier).ToLowerInvariant(), null);
            }
            string stName = Name(Next());
            if (stName == null)
                return null;
            DeclaredSignature signature = new DeclaredSignature(pouType, stName, attributes);

            if (pouType == Operator.TYPE)
                return ParseTypeBody(signature);

            if (Accept(Operator.EXTENDS))
            {
                signature.BaseExpression = ReadQualifiedName();
                // An interface extends several interfaces: the first is its base, the others follow it.
                while (pouType == Operator.INTERFACE && Accept(Operator.COMMA))
                    AddName(signature._interfaces);
            }
            if (Accept(Operator.IMPLEMENTS))
            {
                do
                    AddName(signature._interfaces);
                while (Accept(Operator.COMMA));
            }
            if (Accept(Operator.COLON))
            {
                // The return value of a function, method or property is its first output, of its name.
                DeclaredType returnType = ParseType();
                if (returnType != null)
                    signature._variables.Add(new DeclaredVariable(stName, returnType, null, null, null, new[] { VarFlag.OUTPUT, VarFlag.Return_Value }));
            }
            Accept(Operator.SEMICOLON);

            while (ParseVarBlock(signature))
            {
            }
            return signature;
        }

        private void AddName(List<IExpression> names)
        {
            IExpression name = ReadQualifiedName();
            if (name != null)
                names.Add(name);
        }

        /// <summary>A VAR block; false where none comes.</summary>
        private bool ParseVarBlock(DeclaredSignature signature)
        {
            IToken token = Next();
            List<VarFlag> flags = new List<VarFlag>();
            switch (Op(token))
            {
                case Operator.VAR_INPUT:
                    flags.Add(VarFlag.INPUT);
                    break;
                case Operator.VAR_OUTPUT:
                    flags.Add(VarFlag.OUTPUT);
                    break;
                case Operator.VAR_IN_OUT:
                    flags.Add(VarFlag.IN_OUT);
                    break;
                case Operator.VAR:
                    flags.Add(VarFlag.Local);
                    break;
                case Operator.VAR_TEMP:
                    flags.Add(VarFlag.Temp);
                    break;
                case Operator.VAR_STAT:
                    flags.Add(VarFlag.Static);
                    break;
                case Operator.VAR_GLOBAL:
                    flags.Add(VarFlag.Global);
                    break;
                case Operator.VAR_EXTERNAL:
                    flags.Add(VarFlag.External);
                    break;
                case Operator.VAR_INST:
                case Operator.VAR_CONFIG:
                case Operator.VAR_ACCESS:
                    break;
                default:
                    _scanner.SetPosition(token);
                    return false;
            }
            // CONSTANT, RETAIN, PERSISTENT, NON_RETAIN
            while (true)
            {
                IToken qualifier = Peek();
                if (IsOp(qualifier, Operator.CONSTANT))
                    flags.Add(VarFlag.IsConstant);
                else if (IsOp(qualifier, Operator.RETAIN))
                    flags.Add(VarFlag.Retain);
                else if (IsOp(qualifier, Operator.PERSISTENT))
                    flags.Add(VarFlag.Persistent);
                else if (!IsOp(qualifier, Operator.RETAIN) && !IsOp(qualifier, Operator.PERSISTENT)
                    && !(qualifier.Type == TokenType.Operator && string.Equals(Text(qualifier), "NON_RETAIN", StringComparison.OrdinalIgnoreCase)))
                    break;
                Next();
            }
            VarFlag[] blockFlags = flags.ToArray();
            while (!Accept(Operator.END_VAR))
            {
                if (Peek().Type == TokenType.EndOfText)
                    return false;
                // An empty declaration (a lone ';') declares nothing.
                if (!Accept(Operator.SEMICOLON))
                    ParseDeclaration(signature._variables, blockFlags);
            }
            return true;
        }

        /// <summary>TYPE name [EXTENDS base] : type [;] END_TYPE, after the name.</summary>
        private ISignature ParseTypeBody(DeclaredSignature signature)
        {
            if (Accept(Operator.EXTENDS))
                signature.BaseExpression = ReadQualifiedName();
            if (!Accept(Operator.COLON))
                return signature;
            DeclaredType type = ParseType();
            signature.DeclaredType = type;
            DeclaredStructType structType = type as DeclaredStructType;
            // A structure, union or enumeration is a signature of that kind, as its readers (002, 064, 095, 133) take it.
            if (structType != null)
            {
                signature._variables.AddRange(structType.Members);
                signature.POUType = structType.IsUnion ? Operator.UNION : Operator.STRUCT;
                if (structType.IsUnion)
                    signature.Flags |= SignatureFlag.Union;
            }
            else if (type is DeclaredEnumType)
            {
                signature._variables.AddRange(((DeclaredEnumType)type).Members);
                signature.POUType = Operator.ENUM;
                signature.Flags |= SignatureFlag.Enum;
            }
            else if (type != null)
            {
                // An alias is a type signature flagged as one (080, 106, 123 read Type, 064 and 080 Alias), of one variable of
                // no name, of its base type and with its initial value (002, 064, 080, 123 read it), not a structure.
                string stInitial = Accept(Operator.ASSIGN) ? ReadTextUntil(Operator.SEMICOLON, Operator.END_TYPE) : null;
                signature._variables.Add(new DeclaredVariable(string.Empty, type, null, stInitial != null ? new TextExpression(stInitial) : null, null, new VarFlag[0]));
                signature.Flags |= SignatureFlag.Type | SignatureFlag.Alias;
            }
            Accept(Operator.SEMICOLON);
            Accept(Operator.END_TYPE);
            return signature;
        }

        /// <summary>Whether a signature of this kind declares a data type (TYPE ... END_TYPE).</summary>
        internal static bool IsDataType(Operator pouType)
        {
            return pouType == Operator.TYPE || pouType == Operator.STRUCT || pouType == Operator.UNION || pouType == Operator.ENUM;
        }

        #endregion
    }
}
