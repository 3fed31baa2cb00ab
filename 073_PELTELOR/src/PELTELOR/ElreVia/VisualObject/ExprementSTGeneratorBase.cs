// The base of the expression rewriters (HMI qualifier, checker placeholder replacer) that write an expression
// back as structured text; the class was missing from the source. (Session 6: declared with the visits its
// subclasses override; the rest follows from the callers.)
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject
{
    internal abstract class ExprementSTGeneratorBase : IExprVisitor
    {
        protected StringBuilder _sbResult = new StringBuilder();

        public virtual void visit(IVariableExpression variable)
        {
            _sbResult.Append(variable.Name);
        }

        public virtual void visit(ICompoAccessExpression compo)
        {
            compo.Left.AcceptVisitor(this);
            _sbResult.Append(".");
            compo.Right.AcceptVisitor(this);
        }

        public virtual void visit(IGlobalScopeExpression globexp)
        {
            _sbResult.Append(".");
            globexp.Base.AcceptVisitor(this);
        }
    }
}
