/*
 * Holds the registered online variable references and online expressions as two collections behind
 * getter-only properties, and keeps three string-keyed lookups that IInputVariables2 supersedes.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IInputVariables {
		System.Collections.Generic.ICollection<IOnlineVarRef> OnlineVarRefs { get; }
		System.Collections.Generic.ICollection<IOnlineExpression> OnlineExpressions { get; }
		
		/// <summary>
		/// ObsoleteAttribute without the error flag only warns, so these three string overloads
		/// stay callable and every implementer must still provide them.
		/// </summary>
		[Obsolete("No longer used. Replaced by IInputVariables2.ContainsVariable(IOnlineVarRefCreateArguments)")]
		bool ContainsVariable(string stVariable);
		
		[Obsolete("No longer used. Replaced by IInputVariables2.GetOnlineVarRef(IOnlineVarRefCreateArguments)")]
		IOnlineVarRef GetOnlineVarRef(string stVariable);
		
		[Obsolete("No longer used. Replaced by IInputVariables2.GetOnlineExpression(IOnlineVarRefCreateArguments)")]
		IOnlineExpression GetOnlineExpression(string stVariable);
	}
}
