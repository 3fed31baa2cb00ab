/*
 * An alarm observation type that holds an expression text and lists the operators it supports.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IExpressionObservation : IObservationType
	{
		string Expression { get; set; }
		Operator[] SupportedOperators { get; }
		string GetLanguageModelContribution(string stMessageGuidPragma, EditorPosition tablePosition);
	}
}
