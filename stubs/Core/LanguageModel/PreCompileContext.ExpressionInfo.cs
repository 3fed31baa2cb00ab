// Part of the stand-in for the platform: the expressions of texts in the precompile context. The stand-in's
// expressions are operands; a name (a.b) gets the type of the declaration that it names.
using System;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    internal partial class PreCompileContext
    {
        private class ExpressionInfo : IExpressionInfo
        {
            public IExpression Expression { get; set; }
            public IType Type { get; set; }
        }

        public IExpressionInfo GetExpressionInfo(Guid objectGuid, string stExpression)
        {
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stExpression, false, false, false, false);
            IExpression expression = new IecParser(scanner).ParseExpression();
            if (expression == null)
                return null;
            ExpressionInfo info = new ExpressionInfo { Expression = expression };
            IVariable variable;
            ISignature signature;
            IPrecompileScope scope;
            if (expression is NameExpression && ((PrecompileScope)CreatePrecompileScope(objectGuid)).FindDeclaration(expression.ToString(), out variable, out signature, out scope))
                info.Type = variable.Type;
            return info;
        }
    }
}
