/*
 * An expression observation with hysteresis that compares against a lower bound and an upper
 * bound, each bound with its own operator.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAreaObservation : IHysteresisSupportingObservation, IExpressionObservation2
	{
		Operator ComparisonLowerBound { get; set; }
		string LowerBound { get; set; }
		Operator ComparisonUpperBound { get; set; }
		string UpperBound { get; set; }
	}
}
