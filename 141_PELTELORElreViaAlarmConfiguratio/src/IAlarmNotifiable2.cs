/*
 * Adds a check on whether an expression is supported, and derives the configuration from a detail
 * string.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAlarmNotifiable2 : IAlarmNotifiable
	{
		bool IsSupportedExpression(IExpression expression);
		bool DeriveConfiguration(string stDetail);
	}
}
