// Part of the stand-in for the platform: the compiler's builder of structured language models
// (ILanguageModelBuilder3, from LanguageModelManager.CreateLanguageModelBuilder). It makes the model,
// POUs, global variable lists, statements and expressions that the objects ask for, parses the
// expressions it is given (IEC operators, calls, {p n} positions) and writes the whole model as
// structured text (ToString); the compiler messages the objects add are kept in Messages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public class StructuredLanguageModelBuilder : ILanguageModelBuilder3
    {
        /// <summary>A message that the object gave for a statement of its model.</summary>
        public class CompilerMessage
        {
            public long Position { get; internal set; }
            public string Text { get; internal set; }
            public Severity Severity { get; internal set; }
            public IStatement Statement { get; internal set; }
        }

        private readonly List<CompilerMessage> m_messages = new List<CompilerMessage>();

        /// <summary>The compiler messages given so far, in order.</summary>
        public CompilerMessage[] Messages
        {
            get { return m_messages.ToArray(); }
        }

        public ISequenceStatement2 CreateSequenceStatement(ISourcePosition position)
        {
            return new StSequence(position);
        }

        public ISequenceStatement CreateSequenceStatement(ISourcePosition position, List<IStatement> statements)
        {
            StSequence sequence = new StSequence(position);
            foreach (IStatement statement in statements ?? new List<IStatement>())
                sequence.AddStatement(statement);
            return sequence;
        }

        public ILanguageModel CreateLanguageModel(Guid guid1, Guid guid2, Guid objectGuid, string stLibraryId)
        {
            return new StLanguageModel();
        }

        /// <summary>Each pou element becomes a POU of its declaration and statements, each global-interface element a global
        /// variable list of its declarations; the stand-in keeps no context.</summary>
        public ILanguageModel CreateLanguageModelOfXml(string stXml, object optContext)
        {
            StLanguageModel model = new StLanguageModel();
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            document.LoadXml(stXml);
            foreach (System.Xml.XmlElement element in document.DocumentElement.ChildNodes.OfType<System.Xml.XmlElement>().Where(e => e.Name == "pou"))
            {
                StPou pou = new StPou(element.GetAttribute("name"), System.Xml.XmlConvert.ToGuid(element.GetAttribute("id")));
                if (element["interface"] != null)
                    pou.Interface = ParseInterfaceSnippet(element["interface"].InnerText, false);
                if (element["body"] != null)
                    pou.Body = ParseSTSnippet(element["body"].InnerText);
                model.AddPou(pou);
            }
            foreach (System.Xml.XmlElement element in document.DocumentElement.ChildNodes.OfType<System.Xml.XmlElement>().Where(e => e.Name == "global-interface"))
                model.AddGlobalVariableList(new StGlobVarlist(element.GetAttribute("name"), System.Xml.XmlConvert.ToGuid(element.GetAttribute("id"))) { Interface = ParseInterfaceSnippet(element["interface"].InnerText, false) });
            return model;
        }

        public ILMPOU CreatePou(string stName, Guid objectGuid)
        {
            return new StPou(stName, objectGuid);
        }

        public ILMLibraryList CreateLibraryList(Guid libManObjectGuid)
        {
            return new StLibraryList();
        }

        public ILMPlaceholderInfo CreateLibraryPlaceholder(string stName, string stDefaultLibraryId, string stNamespace, bool bPublishSymbols, bool bLinkAll, bool bSimulationLink, Guid resolverGuid)
        {
            return new StPlaceholderInfo { Name = stName, DefaultLibraryId = stDefaultLibraryId, Namespace = stNamespace, Resolver = resolverGuid };
        }

        public ILibParameterTable CreateLibraryParameterTable()
        {
            return new StParameterTable();
        }

        public ILMLibraryInfo CreateLibInfo(string stLibraryId, string stDefaultNamespace, string stNamespace, bool bSystem, bool bPublishSymbols, bool bLinkAll, bool bSimulationLink, bool bQualifiedAccessOnly)
        {
            return new StLibraryInfo { LibraryId = stLibraryId, Namespace = stNamespace, SystemApplication = bSystem, QualifiedOnlyLocal = bQualifiedAccessOnly };
        }

        public ILMGlobVarlist CreateGlobVarlist(string stName, Guid objectGuid)
        {
            return new StGlobVarlist(stName, objectGuid);
        }

        public ICompiledType CreateComplexType(string stName, out IMessage message)
        {
            message = null;
            return new StType(TypeClass.Userdef, stName);
        }

        public ICompiledType CreateSimpleType(TypeClass typeClass)
        {
            return new StType(typeClass, IecName(typeClass));
        }

        public IVariableDeclarationStatement CreateSimpleVariableDeclarationStatement(ISourcePosition position, string stName, ICompiledType type)
        {
            return new StVariableDeclaration(stName, type, null, null);
        }

        public IStatement CreateVariableDeclarationStatement(ISourcePosition position, string stName, ICompiledType type, IExpression initValue, IExpression address)
        {
            return new StVariableDeclaration(stName, type, initValue, address);
        }

        public IVariableDeclarationListStatement CreateVariableDeclarationListStatement(ISourcePosition position, VarFlag flag, ISequenceStatement declarations)
        {
            return new StVariableDeclarationList(flag, declarations);
        }

        public IPOUDeclarationStatement CreatePOUDeclarationStatement(ISourcePosition position, Operator pouKind, string stName)
        {
            return new StPouDeclaration(pouKind, stName);
        }

        public IExpression ParseExpression(string stText)
        {
            return StExpressionParser.Parse(stText);
        }

        public IExpression ParseExpression(string stText, bool bImplicit)
        {
            return StExpressionParser.Parse(stText);
        }

        public IExpression ParseExpression(ISourcePosition position, string stText, bool bImplicit)
        {
            return StExpressionParser.Parse(stText);
        }

        /// <summary>Statements are kept as their text (the stand-in compiler parses no statements).</summary>
        public ISequenceStatement2 ParseSTSnippet(string stText)
        {
            StSequence sequence = new StSequence(null);
            if (!string.IsNullOrWhiteSpace(stText))
                sequence.AddStatement(new StText(stText.TrimEnd()));
            return sequence;
        }

        public ISequenceStatement2 ParseSTSnippet(string stText, bool bImplicit)
        {
            return ParseSTSnippet(stText);
        }

        public ISequenceStatement ParseInterfaceSnippet(string stText, bool bImplicit)
        {
            return ParseSTSnippet(stText);
        }

        public ICompiledType ParseType(string stType)
        {
            TypeClass tc;
            if (Enum.TryParse(stType, true, out tc) && !Regex.IsMatch(stType, "^[0-9]"))
                return new StType(tc, stType.ToUpperInvariant());
            return new StType(TypeClass.Userdef, stType);
        }

        public ICompiledType ParseType(string stType, bool bImplicit)
        {
            return ParseType(stType);
        }

        public IVariableExpression2 CreateVariableExpression(ISourcePosition position, string stName)
        {
            return new StVariable(stName);
        }

        public IExpression CreateCompoAccessExpression(ISourcePosition position, IExpression expression, IVariableExpression2 member)
        {
            return new StFormatted("{0}.{1}", expression, member);
        }

        public IExprement DuplicateExprement(IExprement exprement)
        {
            IExpression expression = exprement as IExpression;
            if (expression != null)
                return StExpressionParser.Parse(expression.ToString());
            return exprement == null ? null : new StText(exprement.ToString());
        }

        public IExpression CreateLiteralExpression(ISourcePosition position, bool bValue)
        {
            return new StLiteral(bValue ? "TRUE" : "FALSE");
        }

        public IExpression CreateLiteralExpression(ISourcePosition position, string stValue)
        {
            return new StLiteral("'" + stValue.Replace("'", "$'") + "'");
        }

        public IOperatorExpression CreateOperatorExpression(ISourcePosition position, Operator op, IExpression operand)
        {
            return new StOperator(op, operand);
        }

        public IOperatorExpression CreateOperatorExpression(ISourcePosition position, Operator op, List<IExpression> operands)
        {
            return new StOperator(op, operands.ToArray());
        }

        public IConversionExpression CreateConversionExpression(ISourcePosition position, TypeClass from, TypeClass to, IExpression expression)
        {
            return new StConversion(from, to, expression);
        }

        public IVariableReference CreateVariableReference(ISourcePosition position, IExpression expression)
        {
            return new StVariableReference(expression);
        }

        public IDefinedExpression CreateDefinedExpression(ISourcePosition position, IVariableReference reference)
        {
            return new StDefined(reference);
        }

        public IHasAttributeExpression CreateHasAttributeExpression(ISourcePosition position, IVariableReference reference, string stAttribute)
        {
            return new StHasAttribute(reference, stAttribute);
        }

        public IHasTypeExpression CreateHasTypeExpression(ISourcePosition position, IVariableReference reference, ICompiledType type)
        {
            return new StHasType(reference, type);
        }

        public IPragmaOperatorExpression CreatePragmaOperatorExpression(ISourcePosition position, Operator op, IExpression left, IExpression right)
        {
            return new StPragmaOperator(op, left, right);
        }

        public IPragmaIfStatement CreatePragmaIfStatement(ISourcePosition position, IExpression condition, ISequenceStatement thenBlock, ISequenceStatement elseBlock)
        {
            return new StPragmaIf(condition, thenBlock, elseBlock);
        }

        public IIfStatement CreateIfStatement(ISourcePosition position, IExpression condition, ISequenceStatement thenBlock, ISequenceStatement elseBlock)
        {
            return new StIf(condition, thenBlock, elseBlock);
        }

        public IIfStatement CreateIfStatement(ISourcePosition position, IExpression condition, ISequenceStatement2 thenBlock)
        {
            return new StIf(condition, thenBlock, null);
        }

        public IIfStatement CreateIfStatement(ISourcePosition position, IExpression condition, ISequenceStatement2 thenBlock, ISequenceStatement2 elseBlock)
        {
            return new StIf(condition, thenBlock, elseBlock);
        }

        public IExpressionStatement CreateAssignmentStatement(ISourcePosition position, IExpression lhs, IExpression rhs)
        {
            return new StExpressionStatement(new StAssignment(lhs, rhs, ":="));
        }

        public IAssignmentExpression CreateAssignmentExpression(ISourcePosition position, IExpression lhs, IExpression rhs, Operator op)
        {
            return new StAssignment(lhs, rhs, op == Operator.OutputAssignment ? "=>" : ":=");
        }

        public IExpressionStatement CreateExpressionStatement(IExpression expression)
        {
            return new StExpressionStatement(expression);
        }

        public IEmptyStatement CreateEmptyStatement(ISourcePosition position)
        {
            return new StEmpty();
        }

        public IExprementPosition CreateExprementPosition(long lPosition)
        {
            return new StPosition(lPosition);
        }

        public void CreateCompilerMessage(IExprementPosition position, IStatement statement, string stText, Severity severity, ShowAttribute show)
        {
            m_messages.Add(new CompilerMessage { Position = position == null ? -1 : position.Position, Text = stText, Severity = severity, Statement = statement });
        }

        public IStatement CreatePragmaStatement2(ISourcePosition position, string stPragma)
        {
            return new StPragma(stPragma);
        }

        public IPragmaStatement CreatePragmaAttributeStatement(ISourcePosition position, string stName, string stValue)
        {
            return new StPragma(stValue == null ? "attribute '" + stName + "'" : "attribute '" + stName + "' := '" + stValue + "'");
        }

        public IStatement CreateNonFormalCallStatement(ISourcePosition position, IExpression callee, IExpression instance, IExpression target, IEnumerable<IExpression> arguments, List<IAssignmentExpression> outputs)
        {
            List<IExpression> all = new List<IExpression>(arguments ?? new IExpression[0]);
            all.AddRange((outputs ?? new List<IAssignmentExpression>()).Cast<IExpression>());
            return new StExpressionStatement(new StCall(callee, all));
        }

        public ICallExpression2 CreateCallExpression(ISourcePosition position, IExpression callee, IExpression instance, IExpression target, List<IAssignmentExpression> inputs, List<IAssignmentExpression> outputs)
        {
            List<IExpression> all = new List<IExpression>((inputs ?? new List<IAssignmentExpression>()).Cast<IExpression>());
            all.AddRange((outputs ?? new List<IAssignmentExpression>()).Cast<IExpression>());
            return new StCall(callee, all);
        }

        public ILabelStatement CreateLabelStatement(ISourcePosition position, string stLabel)
        {
            return new StLabel(stLabel);
        }

        public IStatement CreatePragmaAssertion(ISourcePosition position, IExpression condition, string stMessage)
        {
            return new StPragma("assert " + condition + " '" + stMessage + "'");
        }

        public IReturnStatement CreateReturnStatement(ISourcePosition position, IExpression condition)
        {
            return new StReturn(condition);
        }

        public IJumpStatement CreateJumpStatement(ISourcePosition position, IExpression condition, string stLabel)
        {
            return new StJump(condition, stLabel);
        }

        public IBaseExpression CreateSuperExpression(ISourcePosition position)
        {
            return new StSuper();
        }

        public ILMDataType CreateDataType(string stName, Guid guid)
        {
            return new StDataType(stName, guid);
        }

        public ITypeDeclarationStatement CreateStructDeclaration(ISourcePosition position, string stName, IExpression baseExpression, IExpression optInitialisation, ISequenceStatement declarationLists, SignatureFlag flags)
        {
            string stHeader = "TYPE " + stName + (baseExpression != null ? " EXTENDS " + baseExpression : string.Empty) + " :";
            return new StTypeDeclaration(stHeader + Environment.NewLine + "STRUCT" + Environment.NewLine + Text(declarationLists)
                + "END_STRUCT" + Environment.NewLine + "END_TYPE");
        }

        public IEnumDeclarationStatement CreateEnumDeclarationStatement(ISourcePosition position, string stName, IExpression optInitialValue)
        {
            return new StTypeDeclaration(optInitialValue != null ? stName + " := " + optInitialValue : stName);
        }

        public IEnumDeclarationListStatement CreateEnumDeclarationListStatement(ISourcePosition position, ICompiledType baseType, List<IEnumDeclarationStatement> values)
        {
            return new StTypeDeclaration("(" + string.Join(", ", values.Select(v => v.ToString())) + ")" + (baseType != null ? " " + baseType : string.Empty));
        }

        public ITypeDeclarationStatement CreateEnumTypeDeclaration(ISourcePosition position, string stName, IExpression optInitialisation, IEnumDeclarationListStatement values, SignatureFlag flags)
        {
            return new StTypeDeclaration("TYPE " + stName + " : " + values + (optInitialisation != null ? " := " + optInitialisation : string.Empty)
                + ";" + Environment.NewLine + "END_TYPE");
        }

        public IVariableReference CreateDefineReference(ISourcePosition position, string stDefine)
        {
            return new StVariableReference(new StFormatted("{0}", stDefine));
        }

        public IExpression CreateNonFormalCallExpression(ISourcePosition position, IExpression callee, IExpression instance, IExpression target, IEnumerable<IExpression> arguments, List<IAssignmentExpression> outputs)
        {
            List<IExpression> all = new List<IExpression>(arguments ?? new IExpression[0]);
            all.AddRange((outputs ?? new List<IAssignmentExpression>()).Cast<IExpression>());
            return new StCall(callee, all);
        }

        public IExpression CreateIndexAccessExpression(ISourcePosition position, IExpression array, IExpression index)
        {
            return new StFormatted("{0}[{1}]", array, index);
        }

        public IExpression CreateDeRefAccessExpression(ISourcePosition position, IExpression pointer)
        {
            return new StFormatted("{0}^", pointer);
        }

        public IArrayInitialisationExpression CreateArrayInitialisation(ISourcePosition position, List<IExpression> values)
        {
            return new StInitialisation("[" + string.Join(", ", values.Select(v => v.ToString())) + "]");
        }

        public IStructureInitialisationExpression CreateStructureInitialisation(ISourcePosition position, List<IAssignmentExpression> members)
        {
            return new StInitialisation("(" + string.Join(", ", members.Select(m => m.ToString())) + ")");
        }

        public IOperatorExpression CreateOperatorExpression(ISourcePosition position, Operator op, IExpression left, IExpression right)
        {
            return new StOperator(op, left, right);
        }

        public IAssignmentExpression CreateAssignmentExpression(ISourcePosition position, IExpression lhs, IExpression rhs)
        {
            return new StAssignment(lhs, rhs, ":=");
        }

        public ICaseLabelStatement CreateCaseLabelStatement(ISourcePosition position, List<IExpression> labels)
        {
            return new StCaseLabel(labels == null ? new IExpression[0] : labels.ToArray());
        }

        public ICase CreateCase(ICaseLabelStatement label, IStatement controlled)
        {
            return new StCase(label, controlled);
        }

        public ICaseStatement CreateCaseStatement(ISourcePosition position, IExpression switchExpression, List<ICase> cases, IStatement elseBlock)
        {
            return new StCaseStatement(switchExpression, cases == null ? new ICase[0] : cases.ToArray(), elseBlock);
        }

        public IExitStatement CreateExitStatement(ISourcePosition position)
        {
            return new StExit();
        }

        public IForStatement CreateForStatement(ISourcePosition position, IAssignmentExpression counterStart, IExpression upperBound, IExpression by, IStatement controlled)
        {
            return new StFor(counterStart, upperBound, by, controlled);
        }

        public IVariableReference CreatePouReference(ISourcePosition position, IExpression pouName)
        {
            return new StVariableReference(pouName);
        }

        public IExpression CreateMultipleIndexInitialisation(ISourcePosition position, IExpression count, IExpression value)
        {
            return new StInitialisation(count + "(" + value + ")");
        }

        public ILiteralExpression CreateLiteralExpression(ISourcePosition position, long lValue)
        {
            return new StTypedLiteral(new LiteralExpression(TypeClass.LInt, lValue), lValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public ILiteralExpression CreateLiteralExpression(ISourcePosition position, long lValue, TypeClass typeClass)
        {
            return new StTypedLiteral(new LiteralExpression(typeClass, lValue), lValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        ILiteralExpression ILanguageModelBuilder3.CreateLiteralExpression(ISourcePosition position, string stValue)
        {
            return new StTypedLiteral(new LiteralExpression(TypeClass.String, stValue), CreateLiteralExpression(position, stValue).ToString());
        }

        public ILiteralExpression CreateLiteralExpression(ISourcePosition position, string stValue, TypeClass typeClass)
        {
            bool bWide = typeClass == TypeClass.WString;
            string stText = bWide ? "\"" + stValue.Replace("\"", "$\"") + "\"" : CreateLiteralExpression(position, stValue).ToString();
            return new StTypedLiteral(new LiteralExpression(bWide ? TypeClass.WString : TypeClass.String, stValue), stText);
        }

        ISequenceStatement2 ILanguageModelBuilder3.CreateSequenceStatement(ISourcePosition position, List<IStatement> statements)
        {
            return (ISequenceStatement2)CreateSequenceStatement(position, statements);
        }

        public IThisExpression CreateThisExpression(ISourcePosition position)
        {
            return new StThis();
        }

        // ---- the model ----

        private class StLanguageModel : ILanguageModel
        {
            private readonly List<StGlobVarlist> m_gvls = new List<StGlobVarlist>();
            private readonly List<ILMPOU> m_pous = new List<ILMPOU>();

            public void AddPou(ILMPOU pou)
            {
                m_pous.Add(pou);
            }

            public void AddGlobalVariableList(ILMGlobVarlist globVarlist)
            {
                m_gvls.Add((StGlobVarlist)globVarlist);
            }

            public ILMLibraryList LMLibraryList { get; set; }

            private readonly List<ILMDataType> m_dataTypes = new List<ILMDataType>();

            public IEnumerable<ILMPOU> Pous { get { return m_pous; } }

            public IEnumerable<ILMGlobVarlist> GlobalVariableLists { get { return m_gvls.Cast<ILMGlobVarlist>(); } }

            public IEnumerable<ILMDataType> DataTypes { get { return m_dataTypes; } }

            public void AddDataType(ILMDataType dataType)
            {
                m_dataTypes.Add(dataType);
            }

            /// <summary>The data types, the global variable lists, then the POUs, each as structured text.</summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                foreach (ILMDataType dataType in m_dataTypes)
                    sb.Append(dataType).AppendLine();
                foreach (StGlobVarlist gvl in m_gvls)
                    sb.Append(gvl).AppendLine();
                foreach (ILMPOU pou in m_pous)
                    sb.Append(pou).AppendLine();
                return sb.ToString();
            }
        }

        private class StPou : ILMPOU
        {
            internal StPou(string stName, Guid guid)
            {
                Name = stName;
                POUGuid = guid;
            }

            internal string Name { get; private set; }
            public Guid POUGuid { get; set; }
            public Guid ParentObjectGuid { get; set; }
            public ISequenceStatement Interface { get; set; }
            public ISequenceStatement Body { get; set; }
            public Guid MessageGuid { get; set; }
            public bool InhibitOnlineChange { get; set; }
            public int OnlineChangeSlot { get; set; } = -1;
            public int DownloadSlot { get; set; } = -1;

            public override string ToString()
            {
                return Text(Interface) + Text(Body);
            }
        }

        private class StDataType : ILMDataType
        {
            internal StDataType(string stName, Guid guid)
            {
                Name = stName;
                Guid = guid;
            }

            internal string Name { get; private set; }
            internal Guid Guid { get; private set; }
            public ISequenceStatement Interface { get; set; }
            public bool InhibitOnlineChange { get; set; }

            public override string ToString()
            {
                return Text(Interface);
            }
        }

        private class StTypeDeclaration : StText, ITypeDeclarationStatement, IEnumDeclarationStatement, IEnumDeclarationListStatement
        {
            internal StTypeDeclaration(string stText)
                : base(stText)
            {
            }
        }

        private class StInitialisation : StLiteral, IStructureInitialisationExpression, IArrayInitialisationExpression
        {
            internal StInitialisation(string stText)
                : base(stText)
            {
            }

            public override bool IsLiteral
            {
                get { return false; }
            }
        }

        /// <summary>A literal of a number or string: its text as written, its value as the parse tree's literal.</summary>
        private class StTypedLiteral : StLiteral, ILiteralExpression
        {
            private readonly LiteralExpression m_value;

            internal StTypedLiteral(LiteralExpression value, string stText)
                : base(stText)
            {
                m_value = value;
            }

            public ILiteralValue LiteralValue
            {
                get { return m_value; }
            }

            public TypeClass ConstantType
            {
                get { return m_value.ConstantType; }
            }

            public long LongValue
            {
                get { return m_value.LongValue; }
            }
        }

        private class StGlobVarlist : ILMGlobVarlist
        {
            internal StGlobVarlist(string stName, Guid guid)
            {
                Name = stName;
                ObjectGuid = guid;
            }

            internal string Name { get; private set; }
            public ISequenceStatement Interface { get; set; }
            public bool InhibitOnlineChange { get; set; }
            public Guid ObjectGuid { get; set; }

            public override string ToString()
            {
                return "(* " + Name + " *)" + Environment.NewLine + Text(Interface);
            }
        }

        private class StLibraryList : ILMLibraryList
        {
            internal readonly List<object> Entries = new List<object>();

            public void AddPlaceholderInfo(ILMPlaceholderInfo placeholderInfo)
            {
                Entries.Add(placeholderInfo);
            }

            public void AddLibraryInfo(ILMLibraryInfo libraryInfo)
            {
                Entries.Add(libraryInfo);
            }
        }

        private class StParameterTable : ILibParameterTable
        {
            internal readonly Dictionary<string, string> Parameters = new Dictionary<string, string>();

            public void AddParameter(string stName, string stValue)
            {
                Parameters[stName] = stValue;
            }
        }

        private class StPlaceholderInfo : ILMPlaceholderInfo, ILibraryPlaceholder2
        {
            internal string Name, DefaultLibraryId, Namespace;
            internal Guid Resolver;
            string ILibraryPlaceholder.Name { get { return Name; } }
            string ILibraryPlaceholder.DefaultLibraryId { get { return DefaultLibraryId; } }
            Guid ILibraryPlaceholder.Resolver { get { return Resolver; } }
            public ILibParameterTable ParamTable { get; set; }
            public ILibraryPlaceholder PlaceholderInfo { get { return this; } }
            public bool QualifiedOnlyLocal { get; set; }
        }

        private class StLibraryInfo : ILMLibraryInfo2
        {
            internal string LibraryId, Namespace;
            public ILibParameterTable ParamTable { get; set; }
            public bool SystemApplication { get; set; }
            public bool QualifiedOnlyLocal { get; set; }
        }

        /// <summary>The IEC name of an elementary type (the enum's own names are ambiguous: it has aliases).</summary>
        private static string IecName(TypeClass tc)
        {
            string[] names = { "BOOL", "BIT", "BYTE", "WORD", "DWORD", "LWORD", "SINT", "INT", "DINT", "LINT", "USINT", "UINT", "UDINT", "ULINT", "REAL", "LREAL", "STRING", "WSTRING", "TIME", "DATE", "DT", "TOD" };
            int n = (int)tc;
            return n >= 0 && n < names.Length ? names[n] : tc.ToString().ToUpperInvariant();
        }

        /// <summary>The model as the compiler reads a text model (language-model XML): its data types, global variable lists,
        /// POUs and methods (a POU with a parent) with their declarations and bodies, each body line marked {p n}; the
        /// builder's messages as message pragmas of the object.</summary>
        internal string TextModel(ILanguageModel model, Guid applicationGuid, Guid objectGuid)
        {
            XElement root = new XElement("language-model");
            if (applicationGuid != Guid.Empty)
                root.SetAttributeValue("application-id", applicationGuid);
            foreach (StDataType type in model.DataTypes.OfType<StDataType>())
                root.Add(new XElement("data-type", new XAttribute("id", type.Guid), new XAttribute("name", type.Name), new XElement("interface", Text(type.Interface))));
            foreach (StGlobVarlist gvl in model.GlobalVariableLists.OfType<StGlobVarlist>())
                root.Add(new XElement("global-interface", new XAttribute("id", gvl.ObjectGuid), new XAttribute("name", gvl.Name), new XElement("interface", Text(gvl.Interface))));
            int nLine = 0;
            foreach (StPou pou in model.Pous.OfType<StPou>())
            {
                XElement element = new XElement(pou.ParentObjectGuid == Guid.Empty ? "pou" : "method", new XAttribute("id", pou.POUGuid), new XAttribute("name", pou.Name),
                    new XElement("interface", Text(pou.Interface)));
                if (pou.ParentObjectGuid != Guid.Empty)
                    element.SetAttributeValue("pou-id", pou.ParentObjectGuid);
                if (pou.Body != null)
                    element.Add(new XElement("body", string.Concat(Text(pou.Body).Split('\n').Select(stLine => "{p " + ++nLine + "}" + stLine + "\n"))));
                root.Add(element);
            }
            if (m_messages.Count > 0)
                root.Add(new XElement("pou", new XAttribute("id", Guid.NewGuid()), new XAttribute("name", string.Empty), new XElement("interface",
                    string.Concat(m_messages.Select(m => "{messageguid '" + objectGuid + "'}{" + (m.Severity == Severity.Warning ? "warning" : "error") + " '" + m.Text.Replace("'", "$'") + "'}\n")))));
            return root.ToString();
        }

        private static string Text(IStatement statement)
        {
            if (statement == null)
                return string.Empty;
            string st = statement.ToString();
            return st.Length == 0 ? st : st + Environment.NewLine;
        }

        private static string Indent(IStatement statement)
        {
            string st = Text(statement);
            return string.Concat(st.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Select(l => "\t" + l + Environment.NewLine));
        }

        // ---- statements ----

        private class StSequence : Statement, ISequenceStatement3
        {
            private readonly List<IStatement> m_statements = new List<IStatement>();

            internal StSequence(ISourcePosition position)
            {
            }

            public IStatement[] Statements
            {
                get { return m_statements.ToArray(); }
            }

            public IEnumerable<IStatement> StatementList
            {
                get { return m_statements; }
            }

            public void AddStatement(IStatement statement)
            {
                m_statements.Add(statement);
            }

            public void InsertStatement(int nIndex, IStatement statement)
            {
                m_statements.Insert(nIndex, statement);
            }

            public override string ToString()
            {
                return string.Join(Environment.NewLine, m_statements.Select(s => s.ToString()).Where(s => s.Length > 0));
            }
        }

        private class StText : Statement
        {
            private readonly string m_text;

            internal StText(string stText)
            {
                m_text = stText;
            }

            public override string ToString()
            {
                return m_text;
            }
        }

        private class StPragma : Statement, IPragmaStatement
        {
            internal StPragma(string stText)
            {
                Text = stText;
            }

            public string Text { get; private set; }

            public override string ToString()
            {
                return "{" + Text + "}";
            }
        }

        private class StLabel : Statement, ILabelStatement
        {
            internal StLabel(string stText)
            {
                Text = stText;
            }

            public string Text { get; private set; }

            public override string ToString()
            {
                return Text + ":";
            }
        }

        private class StEmpty : Statement, IEmptyStatement
        {
            public override string ToString()
            {
                return ";";
            }
        }

        private class StExpressionStatement : Statement, IExpressionStatement
        {
            internal StExpressionStatement(IExpression expression)
            {
                Expr = expression;
            }

            public IExpression Expr { get; private set; }

            public override string ToString()
            {
                return Expr + ";";
            }
        }

        private class StReturn : Statement, IReturnStatement
        {
            internal StReturn(IExpression condition)
            {
                Condition = condition;
            }

            public IExpression Condition { get; private set; }

            public override string ToString()
            {
                return Condition == null ? "RETURN;" : "IF " + Condition + " THEN RETURN; END_IF";
            }
        }

        private class StJump : Statement, IJumpStatement
        {
            internal StJump(IExpression condition, string stLabel)
            {
                Condition = condition;
                Label = stLabel;
            }

            public string Label { get; private set; }
            public IExpression Condition { get; private set; }

            public override string ToString()
            {
                return Condition == null ? "JMP " + Label + ";" : "IF " + Condition + " THEN JMP " + Label + "; END_IF";
            }
        }

        private class StVariableDeclaration : Statement, IVariableDeclarationStatement
        {
            private readonly string m_name;
            private readonly ICompiledType m_type;
            private readonly IExpression m_init;
            private readonly IExpression m_address;

            internal StVariableDeclaration(string stName, ICompiledType type, IExpression init, IExpression address)
            {
                m_name = stName;
                m_type = type;
                m_init = init;
                m_address = address;
            }

            public IExpression InitializationExpression
            {
                get { return m_init; }
            }

            public override string ToString()
            {
                return m_name + (m_address == null ? string.Empty : " AT " + m_address) + " : " + m_type + (m_init == null ? string.Empty : " := " + m_init) + ";";
            }
        }

        private class StVariableDeclarationList : Statement, IVariableDeclarationListStatement
        {
            private readonly VarFlag m_flag;
            private readonly ISequenceStatement m_declarations;

            internal StVariableDeclarationList(VarFlag flag, ISequenceStatement declarations)
            {
                m_flag = flag;
                m_declarations = declarations;
            }

            public override string ToString()
            {
                string stSection;
                switch (m_flag)
                {
                    case VarFlag.INPUT: stSection = "VAR_INPUT"; break;
                    case VarFlag.OUTPUT: stSection = "VAR_OUTPUT"; break;
                    case VarFlag.IN_OUT: stSection = "VAR_IN_OUT"; break;
                    case VarFlag.Global: case VarFlag.DUT: stSection = "VAR_GLOBAL"; break;
                    case VarFlag.Temp: stSection = "VAR_TEMP"; break;
                    case VarFlag.Static: stSection = "VAR_STAT"; break;
                    case VarFlag.Struct: return "STRUCT" + Environment.NewLine + Indent(m_declarations) + "END_STRUCT";
                    default: stSection = "VAR"; break;
                }
                return stSection + Environment.NewLine + Indent(m_declarations) + "END_VAR";
            }
        }

        private class StPouDeclaration : Statement, IPOUDeclarationStatement
        {
            private readonly Operator m_kind;
            private readonly string m_name;

            internal StPouDeclaration(Operator kind, string stName)
            {
                m_kind = kind;
                m_name = stName;
            }

            public List<IExpression> ImplementsList { get; set; }
            public List<IExpression> ExtendsList { get; set; }
            public ICompiledType ReturnType { get; set; }
            public List<IVariableDeclarationListStatement> DeclarationLists { get; set; }

            public override string ToString()
            {
                string stKind;
                if (m_kind == Operator.PROGRAM) stKind = "PROGRAM";
                else if (m_kind == Operator.FUNCTION_BLOCK) stKind = "FUNCTION_BLOCK";
                else if (m_kind == Operator.FUNCTION) stKind = "FUNCTION";
                else if (m_kind == Operator.METHOD) stKind = "METHOD";
                else stKind = m_kind.ToString().ToUpperInvariant();
                string st = stKind + " " + m_name;
                if (ExtendsList != null && ExtendsList.Count > 0)
                    st += " EXTENDS " + string.Join(", ", ExtendsList.Select(e => e.ToString()));
                if (ImplementsList != null && ImplementsList.Count > 0)
                    st += " IMPLEMENTS " + string.Join(", ", ImplementsList.Select(e => e.ToString()));
                if (ReturnType != null)
                    st += " : " + ReturnType;
                if (DeclarationLists != null)
                    foreach (IVariableDeclarationListStatement list in DeclarationLists)
                        st += Environment.NewLine + list;
                return st;
            }
        }

        private class StIf : Statement, IIfStatement
        {
            internal StIf(IExpression condition, IStatement ifThen, IStatement ifElse)
            {
                Condition = condition;
                IfThen = ifThen;
                IfElse = ifElse;
            }

            public IExpression Condition { get; private set; }
            public IStatement IfThen { get; private set; }
            public IElseIf[] ElseIf { get { return new IElseIf[0]; } }
            public IStatement IfElse { get; private set; }

            public override string ToString()
            {
                return "IF " + Condition + " THEN" + Environment.NewLine + Indent(IfThen)
                    + (IfElse == null ? string.Empty : "ELSE" + Environment.NewLine + Indent(IfElse)) + "END_IF";
            }
        }

        private class StCaseLabel : Statement, ICaseLabelStatement
        {
            internal StCaseLabel(IExpression[] labels)
            {
                cases = labels;
            }

            public IExpression[] cases { get; private set; }

            public override string ToString()
            {
                return string.Join(", ", cases.Select(c => c.ToString())) + ":";
            }
        }

        private class StCase : ICase
        {
            internal StCase(ICaseLabelStatement label, IStatement controlled)
            {
                Label = label;
                Controlled = controlled;
            }

            public ICaseLabelStatement Label { get; private set; }
            public IStatement Controlled { get; private set; }

            public override string ToString()
            {
                return Label + Environment.NewLine + Indent(Controlled);
            }
        }

        private class StCaseStatement : Statement, ICaseStatement
        {
            internal StCaseStatement(IExpression switchExpression, ICase[] cases, IStatement elseBlock)
            {
                Switch = switchExpression;
                Cases = cases;
                Else = elseBlock;
            }

            public IExpression Switch { get; private set; }
            public ICase[] Cases { get; private set; }
            public IStatement Else { get; private set; }

            public override string ToString()
            {
                return "CASE " + Switch + " OF" + Environment.NewLine + string.Concat(Cases.Select(c => c.ToString()))
                    + (Else == null ? string.Empty : "ELSE" + Environment.NewLine + Indent(Else)) + "END_CASE";
            }
        }

        private class StExit : Statement, IExitStatement
        {
            public override string ToString()
            {
                return "EXIT;";
            }
        }

        private class StFor : Statement, IForStatement
        {
            private readonly IAssignmentExpression m_start;

            internal StFor(IAssignmentExpression counterStart, IExpression upperBound, IExpression by, IStatement controlled)
            {
                m_start = counterStart;
                UpperBound = upperBound;
                By = by;
                Controlled = controlled;
            }

            public IExpression CounterStart { get { return m_start; } }
            public IExpression UpperBound { get; private set; }
            public IExpression By { get; private set; }
            public IExpression Condition { get { return null; } }
            public IExpression Counter { get { return m_start == null ? null : m_start.LValue; } }
            public IStatement Controlled { get; private set; }

            public override string ToString()
            {
                return "FOR " + CounterStart + " TO " + UpperBound + (By == null ? string.Empty : " BY " + By) + " DO" + Environment.NewLine
                    + Indent(Controlled) + "END_FOR";
            }
        }

        private class StPragmaIf : Statement, IPragmaIfStatement
        {
            internal StPragmaIf(IExpression condition, IStatement ifThen, IStatement ifElse)
            {
                ConditionExpression = condition;
                IfThenStatement = ifThen;
                IfElseStatement = ifElse;
            }

            public IExpression ConditionExpression { get; private set; }
            public IStatement IfThenStatement { get; private set; }
            public IElseIf[] ElseIfs { get { return new IElseIf[0]; } }
            public IStatement IfElseStatement { get; private set; }

            public override string ToString()
            {
                return "{IF " + ConditionExpression + "}" + Environment.NewLine + Text(IfThenStatement)
                    + (IfElseStatement == null ? string.Empty : "{ELSE}" + Environment.NewLine + Text(IfElseStatement)) + "{END_IF}";
            }
        }

        // ---- expressions ----

        private class StType : ICompiledType
        {
            private readonly string m_name;

            internal StType(TypeClass tc, string stName)
            {
                Class = tc;
                m_name = stName;
            }

            public TypeClass Class { get; private set; }

            /// <summary>Assignable without a cast: to a type of the same class, or to ANY.</summary>
            public bool IsCompatible(ICompiledType ctDest)
            {
                return ctDest != null && (ctDest.Class == Class || ctDest.Class == TypeClass.Any);
            }
            public ICompiledType DeRefType { get { return this; } }
            public ICompiledType BaseType { get { return null; } }
            public int Size(IScope scope) { return CodeAdapter.TypeSize(Class); }
            public bool IsInteger { get { return IntegerClasses.Is(Class); } }

            public override string ToString()
            {
                return m_name;
            }
        }

        private class StPosition : IExprementPosition
        {
            internal StPosition(long lPosition)
            {
                Position = lPosition;
            }

            public long Position { get; private set; }
            public short PositionOffset { get { return 0; } }
            public short Length { get { return 0; } }
            public long PositionCombination { get { return Position; } }
            public int ProjectHandle { get { return -1; } }
            public Guid ObjectGuid { get { return Guid.Empty; } }
        }

        private abstract class StExpression : Expression
        {
            protected StExpression()
                : base(null)
            {
            }

            /// <summary>Operands that are themselves operations are bracketed.</summary>
            internal virtual bool Compound
            {
                get { return false; }
            }

            internal static string Operand(IExpression expression)
            {
                StExpression st = expression as StExpression;
                return st != null && st.Compound ? "(" + st + ")" : expression.ToString();
            }
        }

        private class StVariable : StExpression, IVariableExpression2
        {
            private readonly string m_name;

            internal StVariable(string stName)
            {
                m_name = stName;
            }

            public string Name
            {
                get { return m_name; }
            }

            // A built expression is not bound to a declaration.
            public int SignatureId { get { return -1; } }

            public int VariableId { get { return -1; } }

            public int ScopeId { get { return -1; } }

            public IVariable GetVariable(IPrecompileScope scope)
            {
                return null;
            }

            public override string ToString()
            {
                return m_name;
            }
        }

        private class StLiteral : StExpression
        {
            private readonly string m_text;

            internal StLiteral(string stText)
            {
                m_text = stText;
            }

            public override bool IsLiteral
            {
                get { return true; }
            }

            public override string ToString()
            {
                return m_text;
            }
        }

        private class StFormatted : StExpression
        {
            private readonly string m_format;
            private readonly object[] m_parts;

            internal StFormatted(string stFormat, params object[] parts)
            {
                m_format = stFormat;
                m_parts = parts;
            }

            public override string ToString()
            {
                return string.Format(m_format, m_parts);
            }
        }

        private class StSuper : StExpression, IBaseExpression
        {
            public override string ToString() { return "SUPER"; }
        }

        private class StThis : StExpression, IThisExpression
        {
            public override string ToString() { return "THIS"; }
        }

        private class StVariableReference : ParseTreeElement, IVariableReference
        {
            private readonly IExpression m_expression;

            internal StVariableReference(IExpression expression)
            {
                m_expression = expression;
            }

            public override string ToString()
            {
                return m_expression.ToString();
            }
        }

        private class StDefined : StExpression, IDefinedExpression
        {
            private readonly IVariableReference m_reference;

            internal StDefined(IVariableReference reference)
            {
                m_reference = reference;
            }

            public override string ToString()
            {
                return "defined(" + m_reference + ")";
            }
        }

        private class StHasAttribute : StExpression, IHasAttributeExpression
        {
            private readonly IVariableReference m_reference;
            private readonly string m_attribute;

            internal StHasAttribute(IVariableReference reference, string stAttribute)
            {
                m_reference = reference;
                m_attribute = stAttribute;
            }

            public override string ToString()
            {
                return "hasattribute(" + m_reference + ", '" + m_attribute + "')";
            }
        }

        private class StHasType : StExpression, IHasTypeExpression
        {
            private readonly IVariableReference m_reference;
            private readonly ICompiledType m_type;

            internal StHasType(IVariableReference reference, ICompiledType type)
            {
                m_reference = reference;
                m_type = type;
            }

            public override string ToString()
            {
                return "hastype(" + m_reference + ", " + m_type + ")";
            }
        }

        private class StConversion : StExpression, IConversionExpression
        {
            internal StConversion(TypeClass from, TypeClass to, IExpression expression)
            {
                From = from;
                To = to;
                Exp = expression;
            }

            public IExpression Exp { get; private set; }
            public TypeClass From { get; private set; }
            public TypeClass To { get; private set; }
            public bool Implicit { get { return false; } }

            public override string ToString()
            {
                return IecName(From) + "_TO_" + IecName(To) + "(" + Exp + ")";
            }
        }

        private class StAssignment : StExpression, IAssignmentExpression
        {
            private readonly string m_operator;

            internal StAssignment(IExpression lhs, IExpression rhs, string stOperator)
            {
                LValue = lhs;
                RValue = rhs;
                m_operator = stOperator;
            }

            public IExpression LValue { get; private set; }
            public IExpression RValue { get; private set; }

            public override string ToString()
            {
                return LValue + " " + m_operator + " " + RValue;
            }
        }

        private class StCall : StExpression, ICallExpression2
        {
            private readonly List<IExpression> m_arguments;

            internal StCall(IExpression callee, List<IExpression> arguments)
            {
                Callee = callee;
                m_arguments = arguments;
            }

            public IExpression Callee { get; private set; }
            public IAssignmentExpression[] InputAssigns { get { return m_arguments.OfType<IAssignmentExpression>().ToArray(); } }
            public IAssignmentExpression[] OutputAssigns { get { return new IAssignmentExpression[0]; } }

            public IBreakpoint SetCallBreakpoint(int nOffset, byte bySize)
            {
                return SetBreakpoint(nOffset, bySize);
            }

            public override string ToString()
            {
                return Callee + "(" + string.Join(", ", m_arguments.Select(a => a.ToString())) + ")";
            }
        }

        /// <summary>The IEC spelling of each operator that the parser and the builder know, with its binding (higher binds closer).</summary>
        private static readonly Dictionary<Operator, KeyValuePair<string, int>> s_operators = new Dictionary<Operator, KeyValuePair<string, int>>
        {
            { Operator.OR, new KeyValuePair<string, int>("OR", 1) },
            { Operator.XOR, new KeyValuePair<string, int>("XOR", 2) },
            { Operator.AND, new KeyValuePair<string, int>("AND", 3) },
            { Operator.EQ, new KeyValuePair<string, int>("=", 4) },
            { Operator.NE, new KeyValuePair<string, int>("<>", 4) },
            { Operator.LT, new KeyValuePair<string, int>("<", 5) },
            { Operator.GT, new KeyValuePair<string, int>(">", 5) },
            { Operator.LE, new KeyValuePair<string, int>("<=", 5) },
            { Operator.GE, new KeyValuePair<string, int>(">=", 5) },
            { Operator.ADD, new KeyValuePair<string, int>("+", 6) },
            { Operator.SUB, new KeyValuePair<string, int>("-", 6) },
            { Operator.MUL, new KeyValuePair<string, int>("*", 7) },
            { Operator.DIV, new KeyValuePair<string, int>("/", 7) },
            { Operator.MOD, new KeyValuePair<string, int>("MOD", 7) },
            { Operator.EXPT, new KeyValuePair<string, int>("**", 8) },
        };

        private class StOperator : StExpression, IOperatorExpression, IPragmaOperatorExpression
        {
            internal StOperator(Operator op, params IExpression[] operands)
            {
                Code = op;
                Operands = operands;
            }

            public Operator Code { get; private set; }
            public IExpression[] Operands { get; private set; }

            internal override bool Compound
            {
                get { return Operands.Length == 2 && s_operators.ContainsKey(Code); }
            }

            public override string ToString()
            {
                if (Compound)
                    return Operand(Operands[0]) + " " + s_operators[Code].Key + " " + Operand(Operands[1]);
                if (Code == Operator.NOT)
                    return "NOT " + Operand(Operands[0]);
                if (Code == Operator.NEG)
                    return "-" + Operand(Operands[0]);
                return Code.ToString().ToUpperInvariant() + "(" + string.Join(", ", Operands.Select(o => o.ToString())) + ")";
            }
        }

        private class StPragmaOperator : StOperator
        {
            internal StPragmaOperator(Operator op, IExpression left, IExpression right)
                : base(op, left, right)
            {
            }
        }

        /// <summary>An expression that could not be parsed: its text, with the error.</summary>
        private class StError : StExpression, IErrorExpression
        {
            private readonly string m_text;

            internal StError(string stText, string stError)
            {
                m_text = stText;
                AddError(stError);
            }

            public override string ToString()
            {
                return m_text;
            }
        }

        /// <summary>Parses an IEC expression: operators by their binding, NOT and unary minus, brackets,
        /// calls, member access, literals; the source positions {p n} in the text are passed over.</summary>
        private class StExpressionParser
        {
            private static readonly Regex s_token = new Regex(
                @"\s*(?:(?<pos>\{p\s+(?<n>-?\d+)\})|(?<str>'(?:\$.|[^'])*')|(?<num>[0-9][0-9_]*(?:\.[0-9_]+)?(?:[eE][+-]?[0-9]+)?|\w+#[\w.#:+-]+)|(?<id>[A-Za-z_][A-Za-z0-9_]*)|(?<op>:=|<>|<=|>=|\*\*|[-+*/=<>(),.&\^]))",
                RegexOptions.Compiled);

            private readonly List<Match> m_tokens = new List<Match>();
            private int m_index;

            internal static IExpression Parse(string stText)
            {
                StExpressionParser parser = new StExpressionParser(stText ?? string.Empty);
                if (parser.m_tokens == null)
                    return new StError(stText, "Unexpected character in expression");
                try
                {
                    IExpression expression = parser.ParseBinary(1);
                    if (parser.m_index != parser.m_tokens.Count)
                        return new StError(stText, "Unexpected '" + parser.m_tokens[parser.m_index].Value.Trim() + "'");
                    return expression;
                }
                catch (FormatException e)
                {
                    return new StError(stText, e.Message);
                }
            }

            private StExpressionParser(string stText)
            {
                int nAt = 0;
                while (nAt < stText.Length)
                {
                    if (stText.Substring(nAt).Trim().Length == 0)
                        break;
                    Match m = s_token.Match(stText, nAt);
                    if (!m.Success || m.Index != nAt || m.Length == 0)
                    {
                        m_tokens = null;
                        return;
                    }
                    nAt += m.Length;
                    if (!m.Groups["pos"].Success)
                        m_tokens.Add(m);
                }
            }

            private string Peek()
            {
                if (m_index >= m_tokens.Count)
                    return null;
                Match m = m_tokens[m_index];
                return (m.Groups["id"].Success ? m.Groups["id"].Value.ToUpperInvariant() : m.Value.Trim());
            }

            private Match Next()
            {
                if (m_index >= m_tokens.Count)
                    throw new FormatException("Unexpected end of expression");
                return m_tokens[m_index++];
            }

            private void Expect(string st)
            {
                if (Peek() != st)
                    throw new FormatException("'" + st + "' expected");
                m_index++;
            }

            private bool BinaryAt(int nLevel, out Operator op)
            {
                string st = Peek();
                if (st == "&")
                    st = "AND";
                foreach (KeyValuePair<Operator, KeyValuePair<string, int>> entry in s_operators)
                {
                    if (entry.Value.Value == nLevel && entry.Value.Key == st)
                    {
                        op = entry.Key;
                        return true;
                    }
                }
                op = Operator.UnknownOrEmpty;
                return false;
            }

            private IExpression ParseBinary(int nLevel)
            {
                if (nLevel > 8)
                    return ParseUnary();
                IExpression left = ParseBinary(nLevel + 1);
                Operator op;
                while (BinaryAt(nLevel, out op))
                {
                    m_index++;
                    left = new StOperator(op, left, ParseBinary(nLevel + 1));
                }
                return left;
            }

            private IExpression ParseUnary()
            {
                if (Peek() == "NOT")
                {
                    m_index++;
                    return new StOperator(Operator.NOT, ParseUnary());
                }
                if (Peek() == "-")
                {
                    m_index++;
                    return new StOperator(Operator.NEG, ParseUnary());
                }
                return ParsePrimary();
            }

            private IExpression ParsePrimary()
            {
                Match m = Next();
                IExpression expression;
                if (m.Value.Trim() == "(")
                {
                    expression = ParseBinary(1);
                    Expect(")");
                }
                else if (m.Groups["num"].Success || m.Groups["str"].Success)
                    expression = new StLiteral(m.Value.Trim());
                else if (m.Groups["id"].Success)
                {
                    string stName = m.Groups["id"].Value;
                    if (stName.ToUpperInvariant() == "TRUE" || stName.ToUpperInvariant() == "FALSE")
                        expression = new StLiteral(stName.ToUpperInvariant());
                    else
                        expression = new StVariable(stName);
                }
                else
                    throw new FormatException("Unexpected '" + m.Value.Trim() + "'");
                while (Peek() == "." || Peek() == "(" || Peek() == "^")
                {
                    string st = Next().Value.Trim();
                    if (st == ".")
                    {
                        Match member = Next();
                        if (!member.Groups["id"].Success)
                            throw new FormatException("Member name expected");
                        expression = new StFormatted("{0}.{1}", expression, member.Groups["id"].Value);
                    }
                    else if (st == "^")
                        expression = new StFormatted("{0}^", expression);
                    else
                    {
                        List<IExpression> arguments = new List<IExpression>();
                        while (Peek() != ")")
                        {
                            IExpression argument = ParseBinary(1);
                            if (Peek() == ":=")
                            {
                                m_index++;
                                argument = new StAssignment(argument, ParseBinary(1), ":=");
                            }
                            arguments.Add(argument);
                            if (Peek() != ",")
                                break;
                            m_index++;
                        }
                        Expect(")");
                        expression = new StCall(expression, arguments);
                    }
                }
                return expression;
            }
        }
    }
}
