/*
 * Minimal IExpression that carries only a compiled type and its source text, for places that need
 * an expression object without a parsed one. The text must be non-null, while the type may be
 * null. Every other member answers with null, zero or false, and the error, warning, visitor and
 * attribute setters do nothing.
 */
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisuGenerated.Online
{
    [DebuggerDisplay("DummyExpression: {_stExpression}, {_type}")]
    public class DummyExpression : IExpression
    {
        ICompiledType _type;
        string _stExpression;

        public DummyExpression(ICompiledType type, string stExpression)
        {
            if (stExpression == null)
                throw new System.ArgumentNullException("stExpression");
            _type = type;
            _stExpression = stExpression;
        }

        /// <summary>
        /// Returns the stored text unchanged, so the object prints as the expression it represents.
        /// </summary>
        public override string ToString()
        {
            return _stExpression;
        }

        #region IExpression Members

        public ICompiledType Type
        {
            get { return _type; }
        }

        public int ScratchOffset
        {
            get { return 0; }
        }

        public IExpression Condition
        {
            get { return null; }
        }

        public bool IsStatement
        {
            get { return false; }
        }

        public bool IsLiteral
        {
            get { return false; }
        }

        public ILiteralValue Literal(IScope scope)
        {
            return null;
        }

        public IDataLocation DataLocation(IScope scope)
        {
            return null;
        }

        #endregion

        #region IExprement Members

        public ISourcePosition Position
        {
            get { return null; }
        }

        /// <summary>
        /// No breakpoint is ever created here; callers always get null.
        /// </summary>
        public IBreakpoint SetBreakpoint(int nOffset, byte bySize)
        {
            return null;
        }

        public IBreakpoint Breakpoint
        {
            get { return null; }
        }

        public ICodeGeneratorAttributes CGAttributes
        {
            get { return null; }
            set { }
        }

        public void AddError(string stError)
        {
        }

        public void AddWarning(string stWarning)
        {
        }

        public void AcceptVisitor(IExprVisitor visitor)
        {
        }

        #endregion
    }
}
