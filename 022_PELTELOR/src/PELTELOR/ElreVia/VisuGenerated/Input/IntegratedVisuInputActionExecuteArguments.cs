/*
 * Bundles what an input action needs when it runs. The creation arguments and the visualisation
 * are fixed at construction. Client data, the IEC element and the visual element start out null,
 * and callers set them later through property setters. Every other property reads straight through
 * to the creation arguments.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.VisuGenerated.Visualisation;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;


namespace PELTELOR.ElreVia.VisuGenerated.Input
{
	#region internal datatypes

	internal sealed class IntegratedVisuInputActionExecuteArguments : IIntegratedVisuInputActionExecuteArguments2, IIntegratedVisuInputActionExecuteArguments
	{
		/// <summary>
		/// Source of every read-only property except Visualisation; it is stored as given and never
		/// replaced after construction.
		/// </summary>
		VisualisationFactoryCreateArguments _createArguments;
		/// <summary>
		/// Holds null until a caller assigns ClientData.
		/// </summary>
		IVisuStructClientData _pCurrentClientData;
		IVisualisationIEC _visualisationIEC;
		IVisualElementIEC _visualElementIEC;
		IVisualElem _visualElem;
		/// <summary>
		/// Only the creation arguments and the visualisation are captured here; the three settable
		/// properties stay null until assigned.
		/// </summary>
		internal IntegratedVisuInputActionExecuteArguments(VisualisationFactoryCreateArguments createArguments, IVisualisationIEC visualisationIEC)
		{
			_createArguments = createArguments;
			_visualisationIEC = visualisationIEC;
		}

		#region IIntegratedVisuInputActionExecuteArguments Members

		public Guid OnlineApplication
		{
			get { return _createArguments.OnlineApplication; }
		}

		public IGeneratedVisualizationInstance GeneratedVisualizationInstance
		{
			get { return _createArguments.VisualizationInstance; }
		}

		public IVisuStructClientData ClientData
		{
			get { return _pCurrentClientData; }
			set { _pCurrentClientData = value; }
		}

		public IVisualisationIEC Visualisation
		{
			get { return _visualisationIEC; }
		}

		public IVisualElementIEC VisualElementIEC
		{
			get { return _visualElementIEC; }
			set { _visualElementIEC = value; }
		}

		public IVisualElem VisualElem
		{
			get { return _visualElem;}
			set { _visualElem = value; }
		}

		public IGeneratedAssemblyObjectFactory ObjectFactory
		{
			get { return _createArguments.AssemblyObjectFactory; }
		}

		public IEnumValueLookup EnumValueLookup
		{
			get { return _createArguments.EnumValueLookup; }
		}

		public int VisuProjectHandle
		{
			get { return _createArguments.VisuContainingProjectHandle; }
		}

		public Guid VisuObjectGuid
		{
			get { return _createArguments.VisualObject; }
		}

		#endregion
	}

	#endregion
}
