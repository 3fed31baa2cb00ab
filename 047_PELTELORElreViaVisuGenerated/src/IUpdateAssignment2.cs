/*
 * Initializes an update assignment and exposes its source position and type string; it does not
 * extend IUpdateAssignment.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.IECCodeConverter;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IUpdateAssignment2 {
		/// <summary>
		/// Besides id, value, path, source position and type, this overload takes the online
		/// application, visualization, message manager, visualization data, result type class and
		/// two bool switches.
		/// </summary>
		void Initialize(Guid gdOnlineApplication, long lId, object value, string stCompletePath, IVisualisationIEC visualisationIEC, IVisuMessageManager messageManager, IVisualizationData visualizationData, long lSourcePosition, TypeClass resultType, bool bIgnoreOnlineExpressionErrors, bool bExpressionAllowed, string stType);
		
		[Obsolete("No longer used. Replaced by IUpdateAssignment3.Initialize(long, object, string, IVisualizationData, bool, long, string)")]
		void Initialize(Guid gdOnlineExpression, long lId, object value, string stCompletePath, bool bExpressionAllowed, long lSourcePosition, string stType);

        long SourcePosition { get; }
		string Type { get; }
	}
}
