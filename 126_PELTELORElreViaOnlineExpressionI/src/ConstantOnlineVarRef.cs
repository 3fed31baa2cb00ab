using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.OnlineExpressionInterpreter
{
    /// <summary>
    /// Stands in for a monitored variable whose value is already known. It always reports GOOD, is
    /// never forced, and its value cannot change after construction.
    /// </summary>
    internal sealed class ConstantOnlineVarRef : IOnlineVarRef
    {
        private Object _constantValue;

        private DummyExpression _expression;

        /// <summary>
        /// Erstellt eine <see cref="ConstantOnlineVarRef"/>-Instanz fuer einen Wert, der nicht von einer <see cref="IOnlineVarRefProvider2"/>-Instanz abgeholt werden muss, sondern direkt vorliegt.
        /// </summary>
        /// <param name="constantValue">Wert des Expression-Objektes zum Zeitpunkt der Erstellung.</param>
        /// <param name="tc">TypeClass, aus dem der Typ des Parameters constantValue ermittelt wird.</param>
        internal ConstantOnlineVarRef(Object constantValue, TypeClass tc)
        {
            _constantValue = constantValue;

            // The expression text is the value's default string form. A null value renders as
            // empty text through String.Format, so DummyExpression's null check is not hit.
            _expression = new DummyExpression(DeriveType(tc), String.Format("{0}", constantValue));
        }

        #region HelperMethods

        /// <summary>
        /// Caches one parsed type per TypeClass so the scanner and parser run at most once per
        /// class. The null result for ANY is cached as well.
        /// </summary>
        private static Dictionary<TypeClass, ICompiledType> s_dictTypes = new Dictionary<TypeClass, ICompiledType>();

        /// <summary>
        /// Parses the upper-case class name as a type declaration, e.g. TypeClass.INT becomes the
        /// source text "INT". ANY has no declarable type and yields null.
        /// </summary>
        private static ICompiledType DeriveType(TypeClass tc)
        {
            ICompiledType type;

            if (!s_dictTypes.TryGetValue(tc, out type))
            {
                if (tc != TypeClass.ANY)
                {
                    IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(tc.ToString().ToUpperInvariant(), false, false, false, false);
                    IParser parser = SystemInstances.LanguageModelMgr.CreateParser(scanner);
                    type = parser.ParseTypeDeclaration();
                }
                else
                {
                    type = null;
                }

                s_dictTypes.Add(tc, type);
            }

            return type;
        }

        #endregion HelperMethods
        
        #region PropertyDataMembers

        public IExpression Expression
        {
            get { return _expression; }
        }

        public DateTime Timestamp
        {
            get
            {
                // Nur ein Dummy
                return new DateTime();
            }
        }

        public VarRefState State
        {
            get { return VarRefState.GOOD; }
        }

        public Boolean Forced
        {
            get { return false; }
        }

        public Object Value
        {
            get { return _constantValue; }
        }

        public Byte[] RawValue
        {
            // Uninteressant, da Konstante nicht ueber ExpressionTreeEditor modifiziert werden kann.
            get { return null; }
        }

        public Object PreparedValue
        {
            // Uninteressant, da Konstante nicht ueber ExpressionTreeEditor modifiziert werden kann.
            get { return null; }
            set { }
        }

        public Byte[] PreparedRawValue
        {
            // Uninteressant, da Konstante nicht ueber ExpressionTreeEditor modifiziert werden kann.
            get { return null; }
        }

        #endregion PropertyDataMembers

        #region MethodDataMembers

        public void SuspendMonitoring()
        {
            // Nichts zu tun
        }

        public void ResumeMonitoring()
        {
            // Nichts zu tun
        }

        public String GetStateMessage()
        {
            // Aufwand lohnt sich nicht, da der Wert dann ja doch nicht gelesen wird, sondern konstant ist ...
            return null;
        }

        #endregion MethodDataMembers

        #region IDisposable_Members

        public void Release()
        {
            // Nichts zu tun
        }
        #endregion IDisposable_Members

        #region EventDataMembers

        public event OnlineVarRefEventHandler Changed;

        #endregion EventDataMembers
    }
}
