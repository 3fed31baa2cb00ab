namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    using System;
    using System.Text;

    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Core.Messages;
    using PELTELOR.ElreVia.Core.Objects;

    /// <summary>
    /// Derived classes must provide the four editor positions. The bound strings and operator
    /// fields declared here are shared with them, while _stExpression and _stHysteresis come from
    /// the base types.
    /// </summary>
    abstract class AreaObservation :
        HysteresisSupportingObservation,
        IExpressionObservation2
    {
        /// <summary>
        /// Text of the lower bound, placed on the left of the lower comparison, as in "0 &lt; x".
        /// </summary>
        [DefaultSerialization("LowerBound"),
            StorageVersion("3.4.3.0"),
            DefaultDuplication(DuplicationMethod.ByValue)]
        protected string _stLowerBound;

        /// <summary>
        /// Operator between the lower bound and the expression; it starts as Less and the setter
        /// runs a support check before changing it.
        /// </summary>
        [DefaultSerialization("ComparisonLowerBound"),
            StorageVersion("3.4.3.0"),
            DefaultDuplication(DuplicationMethod.ByValue)]
        protected Operator _comparisonLowerBound = Operator.Less;

        /// <summary>
        /// Text of the upper bound, placed on the right of the upper comparison, as in "x &lt; 10".
        /// </summary>
        [DefaultSerialization("UpperBound"),
            StorageVersion("3.4.3.0"),
            DefaultDuplication(DuplicationMethod.ByValue)]
        protected string _stUpperBound;

        /// <summary>
        /// Operator between the expression and the upper bound; it starts as Less, like the lower
        /// one.
        /// </summary>
        [DefaultSerialization("ComparisonUpperBound"),
            StorageVersion("3.4.3.0"),
            DefaultDuplication(DuplicationMethod.ByValue)]
        protected Operator _comparisonUpperBound = Operator.Less;

        protected AreaObservation()
            : base()
        {
        }


        #region Properties
        
        public override string Details
        {
            get { return GetAlarmCondition(null, 0); }
        }

        protected abstract EditorPosition ExpressionPosition
        {
            get;
        }

        protected abstract EditorPosition LowerBoundExpressionPosition
        {
            get;
        }

        protected abstract EditorPosition UpperBoundExpressionPosition
        {
            get;
        }

        /// <summary>
        /// Editor position of the hysteresis value, used only by GetHysteresisExpressionPragma
        /// here.
        /// </summary>
        protected abstract EditorPosition HysteresisExpressionPosition
        {
            get;
        }

        #endregion

        #region AlarmConfigurationChildObject override

        protected override string GetAlarmCondition(
            string stMessageGuidPragma,
            EditorPosition tablePosition
        )
        {
            // This must run first. It throws on the first empty part (expression, then lower, then
            // upper), so past this line all three are non-empty and both bounds below are
            // appended.
            CheckIncompleteConfiguration();

            string stExpressionPragma =
                GetExpressionPragma(stMessageGuidPragma, tablePosition);
            string stLowerBoundExpressionPragma =
                GetLowerBoundExpressionPragma(stMessageGuidPragma, tablePosition);
            string stUpperBoundExpressionPragma =
                GetUpperBoundExpressionPragma(stMessageGuidPragma, tablePosition);

            StringBuilder sb = new StringBuilder();

            if (false == string.IsNullOrEmpty(_stLowerBound))
            {
                AppendLowerBound
                (
                    sb,
                    stExpressionPragma,
                    stLowerBoundExpressionPragma
                );
            }

            // The space before AND comes from here; the space after it is added by
            // AppendUpperBound, which inserts one whenever the builder is not empty.
            if
            (
                false == string.IsNullOrEmpty(_stLowerBound)
                && false == string.IsNullOrEmpty(_stUpperBound)
            )
            {
                sb.Append(" AND");
            }

            if (false == string.IsNullOrEmpty(_stUpperBound))
            {
                AppendUpperBound
                (
                    sb,
                    stExpressionPragma,
                    stUpperBoundExpressionPragma
                );
            }

            return sb.ToString();
        }

        #endregion

        #region IExpressionObservation2 Members

        /// <copydoc cref="IExpressionObservation2.SupportedOperators"/>
        public override Operator[] SupportedOperators
        {
            get
            {
                // Only Less and LessOrEqual are listed. The operator-to-text helpers below also
                // map only these two, so any other operator renders as an empty string.
                return new[] { Operator.Less, Operator.LessOrEqual };
            }
        }

        /// <copydoc cref="IExpressionObservation2.DeriveExpression"/>
        public bool DeriveExpression(string stExpression)
        {
            // Expects the shape "L op1 X AND X op2 U". For example, "0 < x AND x <= 10" gives
            // lower bound "0", expression "x", upper bound "10", Less and LessOrEqual, each part
            // taken from the ToString text of its operand.
            IScanner scanner =
                SystemInstances
                    .LanguageModelMgr
                    .CreateScanner
                    (
                        stExpression,
                        false,
                        false,
                        false,
                        false
                    );

            IParser2 parser =
                SystemInstances
                    .LanguageModelMgr
                    .CreateParser(scanner) as IParser2;

            IExpression expression = parser.ParseExpression();

            // Each later check runs only while bSuccess is still true, so the first failing check
            // decides the result.
            bool bSuccess = (null != expression);

            IOperatorExpression opExpr = null;
            if (bSuccess)
            {
                opExpr = expression as IOperatorExpression;
                bSuccess = (null != opExpr);
            }

            if (bSuccess)
            {
                // The top level must be AND; an OR or a single comparison is rejected.
                bSuccess = (Operator.And == opExpr.Code);
            }

            IOperatorExpression lowerOpExpr = null;
            IOperatorExpression upperOpExpr = null;
            if (bSuccess)
            {
                // Operand 0 of the AND is taken as the lower comparison and operand 1 as the upper
                // one; both must themselves be operator expressions.
                lowerOpExpr = opExpr.Operands[0] as IOperatorExpression;
                upperOpExpr = opExpr.Operands[1] as IOperatorExpression;
                bSuccess = ((null != lowerOpExpr) && (null != upperOpExpr));
            }

            if (bSuccess)
            {
                // An ArgumentException from CheckSupportedOperator is turned into a false result
                // here instead of leaving the method.
                try
                {
                    CheckSupportedOperator(lowerOpExpr.Code);
                    CheckSupportedOperator(upperOpExpr.Code);
                }
                catch (ArgumentException)
                {
                    bSuccess = false;
                }
            }

            if (bSuccess)
            {
                // The right side of the lower comparison and the left side of the upper one must
                // be the same text, ignoring case. So "0 < x AND X < 10" passes, while "0 < x AND
                // y < 10" fails.
                bSuccess = lowerOpExpr.Operands[1].ToString().Equals
                (
                    upperOpExpr.Operands[0].ToString(),
                    StringComparison.OrdinalIgnoreCase
                );
            }

            if (bSuccess)
            {
                // Fields change only here, after every check has passed, so a false result leaves
                // the observation as it was.
                _comparisonLowerBound = lowerOpExpr.Code;
                _comparisonUpperBound = upperOpExpr.Code;
                _stExpression = lowerOpExpr.Operands[1].ToString();
                _stLowerBound = lowerOpExpr.Operands[0].ToString();
                _stUpperBound = upperOpExpr.Operands[1].ToString();
            }

            return bSuccess;
        }

        /// <copydoc cref="IExpressionObservation2.ComparisonLowerBound"/>
        public Operator ComparisonLowerBound
        {
            get
            {
                return _comparisonLowerBound;
            }

            // The check runs before the assignment, so if it throws, the stored operator is kept.
            set
            {
                // Check for supported operator.
                CheckSupportedOperator(value);

                _comparisonLowerBound = value;
            }
        }

        /// <copydoc cref="IExpressionObservation2.LowerBound"/>
        public string LowerBound
        {
            get
            {
                return _stLowerBound;
            }

            // Any text, including null or empty, is stored without checks; emptiness is caught
            // later by CheckIncompleteConfiguration.
            set
            {
                _stLowerBound = value;
            }
        }

        /// <copydoc cref="IExpressionObservation2.ComparisonUpperBound"/>
        public Operator ComparisonUpperBound
        {
            get
            {
                return _comparisonUpperBound;
            }

            set
            {
                // Check for supported operator.
                CheckSupportedOperator(value);

                _comparisonUpperBound = value;
            }
        }

        /// <copydoc cref="IExpressionObservation2.UpperBound"/>
        public string UpperBound
        {
            get
            {
                return _stUpperBound;
            }

            set
            {
                _stUpperBound = value;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Appends alarm condition related to the lower bound.
        /// </summary>
        /// <param name="sb">
        /// The destination.
        /// </param>
        /// <param name="stExpressionPragma">
        /// Text to insert before the lower bound.
        /// </param>
        /// <param name="stLowerBoundExpressionPragma">
        /// Text to insert between the comparison operator and the observation's
        /// expression.
        /// </param>
        void AppendLowerBound
        (
            StringBuilder sb,
            string stExpressionPragma,
            string stLowerBoundExpressionPragma
        )
        {
            if (false == string.IsNullOrEmpty(_stLowerBound))
            {
                sb.Append(stExpressionPragma).Append(_stLowerBound).Append(" ");
                sb.Append(GetLowerBoundComparisonOperator(false));
                sb.Append(stLowerBoundExpressionPragma).Append(_stExpression);
            }
        }

        /// <summary>
        /// Appends alarm condition related to the upper bound.
        /// </summary>
        /// <param name="sb">
        /// The destination.
        /// </param>
        /// <param name="stExpressionPragma">
        /// Text to insert before the observation's expression.
        /// </param>
        /// <param name="stUpperBoundExpressionPragma">
        /// Text to insert between the comparison operator and the upper bound.
        /// </param>
        private void AppendUpperBound
        (
            StringBuilder sb,
            string stExpressionPragma,
            string stUpperBoundExpressionPragma
        )
        {
            if (false == string.IsNullOrEmpty(_stUpperBound))
            {
                // A separating space is added only when text precedes it, so the upper part never
                // starts with a space.
                if (0 < sb.Length)
                {
                    sb.Append(" ");
                }
                sb.Append(stExpressionPragma).Append(_stExpression).Append(" ");
                sb.Append(GetUpperBoundComparisonOperator(false));
                sb.Append(stUpperBoundExpressionPragma).Append(_stUpperBound);
            }
        }

        #region Pragma methods
        
        protected string GetExpressionPragma
        (
            string stMessageGuidPragma,
            EditorPosition tablePosition
        )
        {
            if (string.IsNullOrEmpty(stMessageGuidPragma))
            {
                return string.Empty;
            }

            long nPosition = (long)(ExpressionPosition | tablePosition);
            return
                stMessageGuidPragma +
                CodeGeneration.Utils.GetErrorPositionPragma((EditorPosition)nPosition);
        }

        protected string GetLowerBoundExpressionPragma
        (
            string stMessageGuidPragma,
            EditorPosition tablePosition
        )
        {
            if (string.IsNullOrEmpty(stMessageGuidPragma))
            {
                return string.Empty;
            }

            // Same scheme as GetExpressionPragma, using the lower bound's editor position.
            long nPosition = (long)(LowerBoundExpressionPosition | tablePosition);
            return
                stMessageGuidPragma +
                CodeGeneration.Utils.GetErrorPositionPragma((EditorPosition)nPosition);
        }

        protected string GetUpperBoundExpressionPragma
        (
            string stMessageGuidPragma,
            EditorPosition tablePosition
        )
        {
            if (string.IsNullOrEmpty(stMessageGuidPragma))
            {
                return string.Empty;
            }

            // Same scheme, using the upper bound's editor position.
            long nPosition = (long)(UpperBoundExpressionPosition | tablePosition);
            return
                stMessageGuidPragma +
                CodeGeneration.Utils.GetErrorPositionPragma((EditorPosition)nPosition);
        }

        protected string GetHysteresisExpressionPragma
        (
            string stMessageGuidPragma,
            EditorPosition tablePosition
        )
        {
            if (string.IsNullOrEmpty(stMessageGuidPragma))
            {
                return string.Empty;
            }

            // Same scheme, using the hysteresis editor position; this one is called only from
            // subclasses.
            long nPosition = (long)(HysteresisExpressionPosition | tablePosition);
            return
                stMessageGuidPragma +
                CodeGeneration.Utils.GetErrorPositionPragma((EditorPosition)nPosition);
        }
        
        #endregion

        /// <summary>
        /// Checks the expression, then the lower bound, then the upper bound, and reports only the
        /// first empty part, using the position the subclass assigns to it.
        /// </summary>
        protected void CheckIncompleteConfiguration()
        {
            if (string.IsNullOrEmpty(_stExpression))
            {
                throw new IncompleteConfigurationException(this, ExpressionPosition);
            }

            if (string.IsNullOrEmpty(_stLowerBound))
            {
                throw new IncompleteConfigurationException(this, LowerBoundExpressionPosition);
            }

            if (string.IsNullOrEmpty(_stUpperBound))
            {
                throw new IncompleteConfigurationException(this, UpperBoundExpressionPosition);
            }
        }

        /// <summary>
        /// Maps Less to "&lt;" and LessOrEqual to "&lt;=". With bInverse it gives the mirrored
        /// "&gt;" and "&gt;=", the form needed when the two operands are written in the opposite
        /// order. Any other operator yields an empty string.
        /// </summary>
        protected string GetUpperBoundComparisonOperator(bool bInverse)
        {
            string result = string.Empty;
            switch (_comparisonUpperBound)
            {
            case Operator.Less:
                if (bInverse) { result = ">"; }
                else { result = "<"; }
                break;
            case Operator.LessOrEqual:
                if (bInverse) { result = ">="; }
                else { result = "<="; }
                break;
            }
            return result;
        }

        /// <summary>
        /// Same mapping for the lower operator; for example, LessOrEqual with bInverse gives
        /// "&gt;=".
        /// </summary>
        protected string GetLowerBoundComparisonOperator(bool bInverse)
        {
            string result = string.Empty;
            switch (_comparisonLowerBound)
            {
            case Operator.Less:
                if (bInverse) { result = ">"; }
                else { result = "<"; }
                break;
            case Operator.LessOrEqual:
                if (bInverse) { result = ">="; }
                else { result = "<="; }
                break;
            }
            return result;
        }
        
        #endregion
    }
}
