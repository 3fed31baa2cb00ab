// Part of the stand-in for the platform: the builder of language-model statements for the network
// languages, over the compiler's ILanguageModelBuilder3, which part 111 implements.
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.NWLObject
{
    public interface INWLLanguageModelBuilder
    {
        ISequenceStatement ParseInterfaceSnippet(string snippet);

        ISequenceStatement2 ParseSTSnippet(string snippet);

        IOperatorExpression CreateOperatorExpression(Operator op, List<IExpression> expOperands);

        IConversionExpression CreateConversionExpression(string stFrom, string stTo, IExpression exp);

        IExpression CreateExpression(string text);

        IExpression CreateExpression(string stText, string stAlternativeText);

        IExpression CreateVariableExpression(string text);

        IExpression CreateCompoAccessExpression(string name, string member);

        IOperatorExpression CreateNegatedExpression(IExpression expression);

        IAssignmentExpression CreateAssignmentExpression(IExpression lhs, IExpression rhs, bool outputAssignment);

        IStatement CreateErrorStatement(string pattern, params object[] args);

        IStatement CreateWarningStatement(string pattern, params object[] args);

        IPragmaStatement CreatePragmaAttributeStatement(string attributeName, string attributeValue);

        IStatement CreateAssignmentStatement(IExpression lhs, IExpression rhs, IFlags2 flags, bool noBp);

        ILabelStatement CreateLabelStatement(string label);

        IIfStatement CreateIfStatement(IExpression condition, IStatement thenBlock);

        IIfStatement CreateIfStatement(IExpression expCondition, IStatement thenBlock, IStatement elseBlock);

        IIfStatement CreateIfStatement(IExpression expCondition, ISequenceStatement2 seqThen);

        IIfStatement CreateIfStatement(IExpression expCondition, ISequenceStatement2 seqThen, ISequenceStatement2 seqElse);

        IIfStatement CreateIfStatement(IList<IExpression> exprConditions, IList<ISequenceStatement2> seqThens, ISequenceStatement2 seqElse);

        IVariableDeclarationListStatement CreateImplicitVariableDeclarations(IEnumerable<IImplicitVariable> variables, string action);

        ISequenceStatement CreateSequenceStatement();

        ICallExpression2 CreateCallExpression(IExpression target, bool negate, string callee, List<IAssignmentExpression> inputAssignments, List<IAssignmentExpression> outputAssignments);

        IStatement CreateCallStatement(ICallExpression callExpression);

        IStatement CreateTypeAssertionStatement(string instance, string name, bool qualifiedActionName);

        IStatement CreateNotIsEnumTypeAssertionStatement(string instance, string error);

        IReturnStatement CreateReturnStatement(IExpression condition);

        IJumpStatement CreateJumpStatement(IExpression condition, string label);

        IExpressionStatement CreateExpressionStatement(IExpression expInner);

        IBaseExpression CreateSuperExpression();

        IThisExpression CreateThisExpression();

        IExprementPosition CreateExprementPosition(long position);
    }

    public interface INWLLanguageModelBuilder2 : INWLLanguageModelBuilder
    {
        INWLItem CurrentItem { get; set; }
    }
}
