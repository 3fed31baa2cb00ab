/*
 * Bridges visualization variables to the online manager: CreateWatch resolves a variable reference
 * for an application and creates a watch on it, and WriteVariables writes a set of references to
 * one application.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using IOnlineVarRefCreateArguments = PELTELOR.ElreVia.OnlineExpressionInterpreter.IOnlineVarRefCreateArguments;

namespace PELTELOR.ElreVia.VisuGenerated.PluginAccess
{
	internal sealed class OnlineManagerAccess
	{
		internal static IOnlineVarRef CreateWatch(IOnlineVarRefCreateArguments variable)
		{
			OnlineVarRefCreateArguments _ocarg = (OnlineVarRefCreateArguments)variable;
			System.Guid onlineApplication = _ocarg.Application;
			string expression = _ocarg.Variable;
		
			IVarRef varRef = null;
			// The newer manager interface is preferred and called with true as its extra argument;
			// older managers use the two-argument overload.
			ILanguageModelManager9 languageModelMgr2 = SystemInstances.LanguageModelMgr as ILanguageModelManager9;
			if (null == languageModelMgr2) 
			{
				varRef = SystemInstances.LanguageModelMgr.GetVarReference(onlineApplication, expression);	
			}
			else
			{
				varRef = languageModelMgr2.GetVarReference(onlineApplication, expression, true);
			}
			return SystemInstances.OnlineMgr.CreateWatch(varRef);
		}

		internal static void WriteVariables(System.Guid gdOnlineApplication, IOnlineVarRef[] variables)
		{
			SystemInstances.OnlineMgr.GetApplication(gdOnlineApplication).WriteVariables(variables);
		}


		private OnlineManagerAccess()
		{

		}
	}
}
