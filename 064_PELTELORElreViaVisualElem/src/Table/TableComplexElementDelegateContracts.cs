// The table delegate's interfaces that name part 126's online variable arguments (the stand-in platform can't reference
// a part, so they are here, beside their implementer TableComplexElementDelegate); part 082's table calls use them.
using System;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;

namespace PELTELOR.ElreVia.VisualElem
{
    public interface ITableComplexElementDelegate2 : ITableComplexElementDelegate
    {
        bool IsTemplateSelected(int iColIndex);
        void CollectAssignments(ITypeNode columnRootNode, int iColIndex, out object initializeAssignments, out object updateAssignments, object initParams,
            ITableComplexElementDelegate tableComplexElementDelegate);
        bool ContainsTokenInString(string stOrg, string stToken);
        bool ContainsTokenInString(string stOrg, string stToken, object visualObject);
        string GetResolvedIndexExpression(IOnlineVarRefCreateArguments expression, string stCurrRowIndex, object visualObject);
    }

    public interface ITableComplexElementDelegate4 : ITableComplexElementDelegate3, ITableComplexElementDelegate2
    {
        IOnlineVarRefCreateArguments GetResolvedIndexExpression(IOnlineVarRefCreateArguments expression, string stCurrRowIndex,
            IOnlineVarRefCreateArgumentsFactory onlineVarRefCreateArgumentsFactory, object visualObject, out bool bReplacementPerformed);
        string GetVariableDeclarationInfo(string sVariable, int iProjectHandleVisualization, Guid gdVisualization, Guid gdApplication, Guid gdLanguageModelContext);
    }
}
