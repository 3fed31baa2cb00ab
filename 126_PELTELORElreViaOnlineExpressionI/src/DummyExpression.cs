/*
 * Stands in for an expression that has only a type and a text, as used for constant values that
 * need no online lookup. ToString yields the stored text. Every other member answers with null,
 * zero or false, or does nothing, so the object takes no part in code generation, breakpoints or
 * diagnostics.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.OnlineExpressionInterpreter
{
    public class DummyExpression : IExpression
    {
        private ICompiledType _type;
        private string _stExpression;

        public DummyExpression(ICompiledType type, string stExpression)
        {
            // The text must not be null because ToString returns it as is; the type may be null,
            // as ConstantOnlineVarRef passes for the ANY class.
            if (stExpression == null)
                throw new ArgumentNullException("stExpression");

            _type = type;
            _stExpression = stExpression;
        }

        public override string ToString()
        {
            return _stExpression;
        }

        #region IExpression_Members

        public ICompiledType Type
        {
            get { return _type; }
        }

        public int ScratchOffset
        {
            get { return 0; }
        }

        public bool IsStatement
        {
            get { return false; }
        }

        public bool IsLiteral
        {
            get { return false; }
        }

        /// <summary>A dummy is evaluated unconditionally.</summary>
        public IExpression Condition
        {
            get { return null; }
        }

        public ILiteralValue Literal(IScope scope)
        {
            return null;
        }

        public IDataLocation DataLocation(IScope scope)
        {
            return null;
        }

        public ISourcePosition Position
        {
            get { return null; }
        }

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
            get{return null;}
            set{}
        }
        
        public void AddError(string stError)
        {
        }

        public void AddWarning(string stWarning)
        {
        }
        #endregion IExpression_Members

        #region IExprement_Members

        /// <summary>
        /// Visitors get no callback, so a tree walk over this node emits nothing for it.
        /// </summary>
        public void AcceptVisitor(IExprVisitor visitor)
        {
            // dummy -> silent
        }

        #endregion IExprement_Members
    }
}
