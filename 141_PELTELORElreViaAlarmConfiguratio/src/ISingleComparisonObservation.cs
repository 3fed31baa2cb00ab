/*
 * An expression observation that compares against one further expression using one operator.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface ISingleComparisonObservation : IExpressionObservation2
	{
		Operator Comparison { get; set; }
		string ExpressionToCompare { get; set; }
	}
}
