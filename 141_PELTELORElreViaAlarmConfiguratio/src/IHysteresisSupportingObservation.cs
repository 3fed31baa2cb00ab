/*
 * An expression observation that also carries a hysteresis and can build an expression that takes
 * it into account.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IHysteresisSupportingObservation : IExpressionObservation
	{
		string Hysteresis { get; set; }
		string GetHysteresisConsideringExpression(string stMessageGuidPragma, EditorPosition tablePosition);
	}
}
