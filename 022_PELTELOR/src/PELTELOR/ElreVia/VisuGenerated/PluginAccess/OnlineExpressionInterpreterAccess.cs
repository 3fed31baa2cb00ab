/*
 * Parses online expressions with the interpreter registered as a system instance. Each call
 * unpacks the variable text and application GUID from the create arguments and passes them on; the
 * overloads differ in whether a result type and variable-reference provider are given, and whether
 * a parse error is returned or thrown.
 */
using System;

using PELTELOR.ElreVia.Core.LanguageModel;
using IOnlineExpressionInterpreter2 = PELTELOR.ElreVia.OnlineExpressionInterpreter.IOnlineExpressionInterpreter2;
using IOnlineExpression = PELTELOR.ElreVia.OnlineExpressionInterpreter.IOnlineExpression;
using IOnlineVarRefCreateArguments = PELTELOR.ElreVia.OnlineExpressionInterpreter.IOnlineVarRefCreateArguments;
using IOnlineVarRefProvider2 = PELTELOR.ElreVia.OnlineExpressionInterpreter.IOnlineVarRefProvider2;
using OnlineExpressionException = PELTELOR.ElreVia.OnlineExpressionInterpreter.OnlineExpressionException;
using ComponentManager = PELTELOR.ElreVia.Core.Components.ComponentManager;
using IOnlineManager = PELTELOR.ElreVia.Core.Online.IOnlineManager;

namespace PELTELOR.ElreVia.VisuGenerated.PluginAccess
{
	internal sealed class OnlineExpressionInterpreterAccess
	{
		internal static IOnlineExpression Parse(IOnlineVarRefCreateArguments expression, TypeClass resultType, out OnlineExpressionException ex)
		{
			return Parse(expression, resultType, null, out ex);
		}

		internal static IOnlineExpression Parse(IOnlineVarRefCreateArguments expression, TypeClass resultType, IOnlineVarRefProvider2 onlineVarRefProvider, out OnlineExpressionException ex)
		{
			// The instance is looked up by the base interface name and cast to the second
			// interface, so a registered interpreter lacking it raises InvalidCastException.
			PELTELOR.ElreVia.OnlineExpressionInterpreter.IOnlineExpressionInterpreter2 interpreter = (PELTELOR.ElreVia.OnlineExpressionInterpreter.IOnlineExpressionInterpreter2)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(PELTELOR.ElreVia.OnlineExpressionInterpreter.IOnlineExpressionInterpreter).FullName);
			// Arguments must be the concrete OnlineVarRefCreateArguments type; any other
			// implementation raises InvalidCastException.
			OnlineVarRefCreateArguments _expression = (OnlineVarRefCreateArguments)expression; 
			string stExpression = _expression.Variable;
			System.Guid onlineApplication = _expression.Application;
			return interpreter.Parse(onlineApplication, stExpression, resultType, onlineVarRefProvider, out ex);
		}

		internal static IOnlineExpression Parse(IOnlineVarRefCreateArguments expression)
		{
			OnlineExpressionException ex = null;
			// Uses BOOL as result type and no provider, then throws the reported exception instead
			// of returning it.
			IOnlineExpression onlineExpression = OnlineExpressionInterpreterAccess.Parse(expression, TypeClass.BOOL, null, out ex);
			if (null == ex)
			{
				return onlineExpression;
			}
			else
			{
				throw ex;
			}
		}

		private OnlineExpressionInterpreterAccess()
		{

		}
	}
}
