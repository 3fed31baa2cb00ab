// Part of the stand-in for the platform: the structured language model (compilers from 3.5.1.0 on):
// a builder that the compiler hands to the objects, the model and its POUs that they build with it,
// and the objects and embedded objects that give their parts in this form.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    /// <summary>The language model of one object, as a builder made it.</summary>
    public interface ILanguageModel
    {
        void AddPou(ILMPOU pou);

        void AddGlobalVariableList(ILMGlobVarlist globVarlist);

        void AddDataType(ILMDataType dataType);

        /// <summary>The libraries that a library manager's model references.</summary>
        ILMLibraryList LMLibraryList { get; set; }

        // The parts of the model (the visualization, part 073, joins models).
        IEnumerable<ILMPOU> Pous { get; }

        IEnumerable<ILMGlobVarlist> GlobalVariableLists { get; }

        IEnumerable<ILMDataType> DataTypes { get; }
    }

    /// <summary>The values of a library's parameters.</summary>
    public interface ILibParameterTable
    {
        void AddParameter(string stName, string stValue);
    }

    /// <summary>A placeholder of a library list.</summary>
    public interface ILibraryPlaceholder
    {
        // What the visualization (part 073) reads of a placeholder that a compile context references.
        string Name { get; }

        string DefaultLibraryId { get; }

        /// <summary>The TypeGuid of the placeholder's resolver (an ILibraryPlaceholderResolution).</summary>
        Guid Resolver { get; }
    }

    public interface ILibraryPlaceholder2 : ILibraryPlaceholder
    {
        /// <summary>The names are reached only with the namespace, in this reference only.</summary>
        bool QualifiedOnlyLocal { get; set; }
    }

    public interface ILMPlaceholderInfo
    {
        ILibParameterTable ParamTable { get; set; }
        ILibraryPlaceholder PlaceholderInfo { get; }
    }

    public interface ILMLibraryInfo
    {
        ILibParameterTable ParamTable { get; set; }
        bool SystemApplication { get; set; }
    }

    public interface ILMLibraryInfo2 : ILMLibraryInfo
    {
        bool QualifiedOnlyLocal { get; set; }
    }

    public interface ILMLibraryList
    {
        void AddPlaceholderInfo(ILMPlaceholderInfo placeholderInfo);
        void AddLibraryInfo(ILMLibraryInfo libraryInfo);
    }

    /// <summary>A POU of a structured language model.</summary>
    public interface ILMPOU
    {
        Guid POUGuid { get; set; }

        Guid ParentObjectGuid { get; set; }

        /// <summary>The declarations.</summary>
        ISequenceStatement Interface { get; set; }

        ISequenceStatement Body { get; set; }

        /// <summary>The object to which the compiler's messages of the POU go.</summary>
        Guid MessageGuid { get; set; }

        bool InhibitOnlineChange { get; set; }

        /// <summary>The slots (the order) in which the POU is changed online and downloaded, -1 for none.</summary>
        int OnlineChangeSlot { get; set; }

        int DownloadSlot { get; set; }
    }

    /// <summary>A global variable list of a structured language model.</summary>
    public interface ILMGlobVarlist
    {
        ISequenceStatement Interface { get; set; }

        bool InhibitOnlineChange { get; set; }

        Guid ObjectGuid { get; set; }
    }

    public interface ILanguageModelBuilder
    {
        /// <summary>An empty sequence to which statements are added.</summary>
        ISequenceStatement2 CreateSequenceStatement(ISourcePosition position);

        // The builder's parts that the unit conversions (part 011) use.
        ISequenceStatement CreateSequenceStatement(ISourcePosition position, List<IStatement> statements);

        ILMGlobVarlist CreateGlobVarlist(string stName, Guid objectGuid);

        /// <summary>The type of the name (a function block, structure, ...); message null where it is known.</summary>
        ICompiledType CreateComplexType(string stName, out PELTELOR.ElreVia.Core.Messages.IMessage message);

        ICompiledType CreateSimpleType(TypeClass typeClass);

        IVariableDeclarationStatement CreateSimpleVariableDeclarationStatement(ISourcePosition position, string stName, ICompiledType type);

        IVariableDeclarationListStatement CreateVariableDeclarationListStatement(ISourcePosition position, VarFlag flag, ISequenceStatement declarations);

        IPOUDeclarationStatement CreatePOUDeclarationStatement(ISourcePosition position, Operator pouKind, string stName);

        IExpression ParseExpression(string stText);

        ISequenceStatement2 ParseSTSnippet(string stText);

        IVariableExpression2 CreateVariableExpression(ISourcePosition position, string stName);

        IExpression CreateCompoAccessExpression(ISourcePosition position, IExpression expression, IVariableExpression2 member);

        /// <summary>A copy of the expression or statement.</summary>
        IExprement DuplicateExprement(IExprement exprement);

        IExpression CreateLiteralExpression(ISourcePosition position, bool bValue);

        IExpression CreateLiteralExpression(ISourcePosition position, string stValue);

        IOperatorExpression CreateOperatorExpression(ISourcePosition position, Operator op, IExpression operand);

        IVariableReference CreateVariableReference(ISourcePosition position, IExpression expression);

        IDefinedExpression CreateDefinedExpression(ISourcePosition position, IVariableReference reference);

        IHasAttributeExpression CreateHasAttributeExpression(ISourcePosition position, IVariableReference reference, string stAttribute);

        /// <summary>An operator of a compiler directive's condition ({IF a &lt;&gt; b}).</summary>
        IPragmaOperatorExpression CreatePragmaOperatorExpression(ISourcePosition position, Operator op, IExpression left, IExpression right);

        IPragmaIfStatement CreatePragmaIfStatement(ISourcePosition position, IExpression condition, ISequenceStatement thenBlock, ISequenceStatement elseBlock);

        IIfStatement CreateIfStatement(ISourcePosition position, IExpression condition, ISequenceStatement thenBlock, ISequenceStatement elseBlock);

        IExpressionStatement CreateAssignmentStatement(ISourcePosition position, IExpression lhs, IExpression rhs);

        IEmptyStatement CreateEmptyStatement(ISourcePosition position);

        IExprementPosition CreateExprementPosition(long lPosition);

        /// <summary>A message that compiling the statement gives at the position.</summary>
        void CreateCompilerMessage(IExprementPosition position, IStatement statement, string stText, PELTELOR.ElreVia.Core.Messages.Severity severity, ShowAttribute show);

        ILanguageModel CreateLanguageModel(Guid guid1, Guid guid2, Guid objectGuid, string stLibraryId);

        ILMPOU CreatePou(string stName, Guid objectGuid);

        ILMLibraryList CreateLibraryList(Guid libManObjectGuid);

        ILMPlaceholderInfo CreateLibraryPlaceholder(string stName, string stDefaultLibraryId, string stNamespace, bool bPublishSymbols, bool bLinkAll, bool bSimulationLink, Guid resolverGuid);

        ILibParameterTable CreateLibraryParameterTable();

        ILMLibraryInfo CreateLibInfo(string stLibraryId, string stDefaultNamespace, string stNamespace, bool bSystem, bool bPublishSymbols, bool bLinkAll, bool bSimulationLink, bool bQualifiedAccessOnly);
    }

    public interface ILanguageModelBuilder3 : ILanguageModelBuilder
    {
        /// <summary>The model of a textual language model (&lt;language-model&gt; with &lt;pou id name&gt;&lt;interface/&gt;&lt;body/&gt;&lt;/pou&gt;).</summary>
        ILanguageModel CreateLanguageModelOfXml(string stXml, object optContext);

        /// <summary>The declarations of the text; bImplicit for declarations that the object adds itself.</summary>
        ISequenceStatement ParseInterfaceSnippet(string stText, bool bImplicit);

        ISequenceStatement2 ParseSTSnippet(string stText, bool bImplicit);

        /// <summary>The pragma statement {stPragma} (e.g. attribute 'no_check').</summary>
        IStatement CreatePragmaStatement2(ISourcePosition position, string stPragma);

        /// <summary>The call callee(arguments) with its arguments in order (no formal parameters).</summary>
        IStatement CreateNonFormalCallStatement(ISourcePosition position, IExpression callee, IExpression instance, IExpression target, IEnumerable<IExpression> arguments, List<IAssignmentExpression> outputs);

        // The builder's parts that the network languages' structured snippets use (part 111).
        new ISequenceStatement2 CreateSequenceStatement(ISourcePosition position);

        IExprementPosition CreateExprementPosition(long lPosition);

        IExpression ParseExpression(string stText, bool bImplicit);

        IExpression ParseExpression(ISourcePosition position, string stText, bool bImplicit);

        ICompiledType ParseType(string stType);

        ICompiledType ParseType(string stType, bool bImplicit);

        IOperatorExpression CreateOperatorExpression(ISourcePosition position, Operator op, List<IExpression> operands);

        IOperatorExpression CreateOperatorExpression(ISourcePosition position, Operator op, IExpression operand);

        IConversionExpression CreateConversionExpression(ISourcePosition position, TypeClass from, TypeClass to, IExpression expression);

        IVariableExpression2 CreateVariableExpression(ISourcePosition position, string stName);

        IExpression CreateCompoAccessExpression(ISourcePosition position, IExpression expression, IVariableExpression2 member);

        IAssignmentExpression CreateAssignmentExpression(ISourcePosition position, IExpression lhs, IExpression rhs, Operator op);

        IPragmaStatement CreatePragmaAttributeStatement(ISourcePosition position, string stName, string stValue);

        IExpressionStatement CreateExpressionStatement(IExpression expression);

        ILabelStatement CreateLabelStatement(ISourcePosition position, string stLabel);

        IIfStatement CreateIfStatement(ISourcePosition position, IExpression condition, ISequenceStatement2 thenBlock);

        IIfStatement CreateIfStatement(ISourcePosition position, IExpression condition, ISequenceStatement2 thenBlock, ISequenceStatement2 elseBlock);

        IStatement CreateVariableDeclarationStatement(ISourcePosition position, string stName, ICompiledType type, IExpression initValue, IExpression address);

        IVariableDeclarationListStatement CreateVariableDeclarationListStatement(ISourcePosition position, VarFlag flag, ISequenceStatement declarations);

        ICallExpression2 CreateCallExpression(ISourcePosition position, IExpression callee, IExpression instance, IExpression target, List<IAssignmentExpression> inputs, List<IAssignmentExpression> outputs);

        IVariableReference CreateVariableReference(ISourcePosition position, IExpression expression);

        IHasTypeExpression CreateHasTypeExpression(ISourcePosition position, IVariableReference reference, ICompiledType type);

        IStatement CreatePragmaAssertion(ISourcePosition position, IExpression condition, string stMessage);

        IReturnStatement CreateReturnStatement(ISourcePosition position, IExpression condition);

        IJumpStatement CreateJumpStatement(ISourcePosition position, IExpression condition, string stLabel);

        IBaseExpression CreateSuperExpression(ISourcePosition position);

        IThisExpression CreateThisExpression(ISourcePosition position);

        // The builder's parts that the data sources (part 005) use.
        ILMDataType CreateDataType(string stName, Guid guid);

        ITypeDeclarationStatement CreateStructDeclaration(ISourcePosition position, string stName, IExpression baseExpression, IExpression optInitialisation, ISequenceStatement declarationLists, SignatureFlag flags);

        IEnumDeclarationStatement CreateEnumDeclarationStatement(ISourcePosition position, string stName, IExpression optInitialValue);

        IEnumDeclarationListStatement CreateEnumDeclarationListStatement(ISourcePosition position, ICompiledType baseType, List<IEnumDeclarationStatement> values);

        ITypeDeclarationStatement CreateEnumTypeDeclaration(ISourcePosition position, string stName, IExpression optInitialisation, IEnumDeclarationListStatement values, SignatureFlag flags);

        IVariableReference CreateDefineReference(ISourcePosition position, string stDefine);

        IExpression CreateNonFormalCallExpression(ISourcePosition position, IExpression callee, IExpression instance, IExpression target, IEnumerable<IExpression> arguments, List<IAssignmentExpression> outputs);

        IExpression CreateIndexAccessExpression(ISourcePosition position, IExpression array, IExpression index);

        IExpression CreateDeRefAccessExpression(ISourcePosition position, IExpression pointer);

        IArrayInitialisationExpression CreateArrayInitialisation(ISourcePosition position, List<IExpression> values);

        IStructureInitialisationExpression CreateStructureInitialisation(ISourcePosition position, List<IAssignmentExpression> members);

        IOperatorExpression CreateOperatorExpression(ISourcePosition position, Operator op, IExpression left, IExpression right);

        IAssignmentExpression CreateAssignmentExpression(ISourcePosition position, IExpression lhs, IExpression rhs);

        // The builder's parts that the visualization code generation (part 073) uses.
        ICaseLabelStatement CreateCaseLabelStatement(ISourcePosition position, List<IExpression> labels);

        ICase CreateCase(ICaseLabelStatement label, IStatement controlled);

        /// <summary>CASE switch OF cases ELSE elseBlock END_CASE; elseBlock null for none.</summary>
        ICaseStatement CreateCaseStatement(ISourcePosition position, IExpression switchExpression, List<ICase> cases, IStatement elseBlock);

        IExitStatement CreateExitStatement(ISourcePosition position);

        /// <summary>FOR counterStart TO upperBound BY by DO controlled END_FOR (by null: step 1).</summary>
        IForStatement CreateForStatement(ISourcePosition position, IAssignmentExpression counterStart, IExpression upperBound, IExpression by, IStatement controlled);

        /// <summary>The reference to the POU of the name (for defined() and hasattribute()).</summary>
        IVariableReference CreatePouReference(ISourcePosition position, IExpression pouName);

        /// <summary>The array initialisation count(value): value repeated count times.</summary>
        IExpression CreateMultipleIndexInitialisation(ISourcePosition position, IExpression count, IExpression value);

        ILiteralExpression CreateLiteralExpression(ISourcePosition position, long lValue);

        new ILiteralExpression CreateLiteralExpression(ISourcePosition position, string stValue);

        /// <summary>A literal of the text of the type's class: a WSTRING literal ("...") for a wide string, else a STRING literal.</summary>
        ILiteralExpression CreateLiteralExpression(ISourcePosition position, string stValue, TypeClass typeClass);
        /// <summary>An integer literal of the given type (the visualization, part 073, types its 0 and 1 as INT).</summary>
        ILiteralExpression CreateLiteralExpression(ISourcePosition position, long lValue, TypeClass typeClass);

        new ISequenceStatement2 CreateSequenceStatement(ISourcePosition position, List<IStatement> statements);
    }

    public interface IStructuredLanguageModelProvider : ILanguageModelProvider
    {
        /// <summary>The object's language model, null where the builder or the compiler version is too old.</summary>
        ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder builder);
    }

    /// <summary>The out form of the declaration snippet; IStructuredLanguageModelSnippetProvider has the ref form.</summary>
    public interface IStructuredLanguageModelSnippetProviderBase
    {
        ISequenceStatement GetStructuredDeclarationSnippet(ILanguageModelBuilder3 builder, out Operator pouKind, out string stName);
    }

    /// <summary>An embedded object that gives its parts as statements.</summary>
    public interface IStructuredLanguageModelSnippetProvider : IStructuredLanguageModelSnippetProviderBase
    {
        ISequenceStatement GetStructuredDeclarationSnippet(ILanguageModelBuilder3 builder, ref Operator pouKind, ref string stName);

        ISequenceStatement GetStructuredImplementationSnippet(ILanguageModelBuilder3 builder);
    }

    /// <summary>A child object that declares something in its parent (a property), as statements.</summary>
    public interface IStructuredImplicitDeclarationSnippetProvider
    {
        ISequenceStatement GetStructuredImplicitDeclarationSnippet(ILanguageModelBuilder3 builder);
    }
}
