using PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    /// <summary>
    /// Abstracts from an observation <see cref="ExpressionObservation"/> which supports hysteresis calculation.<br/>
    /// An example for this is the absolute value observation (<see cref="AbsoluteValueObservation"/>).
    /// </summary>
    internal abstract class HysteresisSupportingObservation : ExpressionObservation, IHysteresisSupportingObservation
    {
		/// <summary>
		/// Kept as text and inserted verbatim into the generated expressions as a percentage; it is
		/// not parsed or range-checked here.
		/// </summary>
		[DefaultSerialization("Hysteresis"), DefaultDuplication(DuplicationMethod.Ignore)]
        [StorageVersion("3.4.3.0")]
        protected string _stHysteresis;

        #region IAlarmObservationWithHysteresis

        public string Hysteresis
        {
            get
            {
                return _stHysteresis;
            }
            set
            {
                _stHysteresis = value;
            }
        }
        #endregion

		protected string ExpressionForHysteresisExpression
		{
			get
			{
				string stExpression = _stExpression;
				// From that compiler version on, the observed expression is converted with
				// ANY_TO_REAL so that it is compared as a real value with the real-valued scaled
				// limit.
				if (CompilerVersions.GE_V35)
				{
					stExpression = string.Format("ANY_TO_REAL({0})", stExpression);
				}
				return stExpression;
			}
		}

		protected string GetUpperLimitHysteresisExpression(string stExpressionPragma, string stComparisonOperator, string stHysteresisExpressionPragma, string stExpressionToComparePragma, string stExpressionToCompare)
		{
			string expressionForLatchBitTrue = string.Format("{0}{1} {2} ((100.0 - {3}{4}) / 100.0) * {5}{6}", stExpressionPragma, ExpressionForHysteresisExpression, stComparisonOperator, stHysteresisExpressionPragma, _stHysteresis, stExpressionToComparePragma, stExpressionToCompare);
			string expressionForLatchBitFalse = string.Format("{0}{1} {2} ((100.0 + {3}{4}) / 100.0) * {5}{6}", stExpressionPragma, ExpressionForHysteresisExpression, stComparisonOperator, stHysteresisExpressionPragma, _stHysteresis, stExpressionToComparePragma, stExpressionToCompare);
			// SEL returns its third argument when the condition is true. A non-negative limit is
			// therefore multiplied by (100 - h)/100 and a negative one by (100 + h)/100. Either
			// way the threshold moves down by h percent of its magnitude: 50 becomes 45, and -50
			// becomes -55.
			return string.Format("SEL(0 <= {0},{1},{2})", stExpressionToCompare, expressionForLatchBitFalse, expressionForLatchBitTrue);
		}

		protected string GetLowerLimitHysteresisExpression(string stExpressionPragma, string stComparisonOperator, string stHysteresisExpressionPragma, string stExpressionToComparePragma, string stExpressionToCompare)
		{
			string expressionForLatchBitTrue = string.Format("{0}{1} {2} ((100.0 + {3}{4}) / 100.0) * {5}{6}", stExpressionPragma, ExpressionForHysteresisExpression, stComparisonOperator, stHysteresisExpressionPragma, _stHysteresis, stExpressionToComparePragma, stExpressionToCompare);
			string expressionForLatchBitFalse = string.Format("{0}{1} {2} ((100.0 - {3}{4}) / 100.0) * {5}{6}", stExpressionPragma, ExpressionForHysteresisExpression, stComparisonOperator, stHysteresisExpressionPragma, _stHysteresis, stExpressionToComparePragma, stExpressionToCompare);
			// This is the mirror image of the upper limit: the threshold moves up by h percent of
			// its magnitude, so 50 becomes 55 and -50 becomes -45.
			return string.Format("SEL(0 <= {0},{1},{2})", stExpressionToCompare, expressionForLatchBitFalse, expressionForLatchBitTrue);
		}


		#region IObservationType

		public abstract string GetHysteresisConsideringExpression(string stMessageGuidPragma, EditorPosition tablePosition);

		#endregion
	}
}
