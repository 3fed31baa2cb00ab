/*
 * Adds deriving the expression from a string and checking one operator against the supported ones.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IExpressionObservation2 : IExpressionObservation
	{
		bool DeriveExpression(string stExpression);
		void CheckSupportedOperator(Operator op);
	}
}
