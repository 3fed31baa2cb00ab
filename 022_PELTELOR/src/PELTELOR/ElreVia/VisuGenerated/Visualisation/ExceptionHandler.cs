/*
 * Reports exceptions raised around visual elements to the visualization's message manager. When
 * the element supports IVisualElementIECGenericAccess, it also registers the exception with the
 * visualization's error handling and stores the returned code as the element's error state. All
 * overloads end in the private one, which adds the message with a source position.
 */
using PELTELOR.ElreVia.VisuGenerated.PluginAccess;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisuGenerated.VisualElement;

using System;

namespace PELTELOR.ElreVia.VisuGenerated.Visualisation
{
	/// <summary/>
	sealed class ExceptionHandler
	{
		/// <summary/>
		private IVisuMessageManager _visuMessageManager;
		
		/// <summary/>
		private IElementErrorHandling _errorHandling;

		/// <summary/>
		internal ExceptionHandler(VisualisationFactoryCreateArguments createArguments)
		{
			this._visuMessageManager = createArguments.VisuMessageManager;
			this._errorHandling = createArguments.VisualizationInstance.VisualizationData.ErrorHandling;
		}
		/// <summary/>
		internal void HandleException(Exception exception)
		{
			// No element is known, so the message carries source position 0.
			this.HandleException(0, exception);
		}
		/// <summary/>
		internal void HandleException(HierarchicalVisualElement hierarchicalVisualElement, Exception exception)
		{
			if (hierarchicalVisualElement.VisualElementIEC is IVisualElementIECGenericAccess)
			{
				IVisualElementIECGenericAccess accessor = (IVisualElementIECGenericAccess)hierarchicalVisualElement.VisualElementIEC;
				uint errorCode = this._errorHandling.RegisterException(exception);
				accessor.SetErrorState(errorCode);
			}

			// The position comes from setting the element's top-level position on the shared
			// source-position service and reading Position back.
			IVisualSourcePosition2 visuSourcePos = ComponentManagerAccess.VisualSourcePosition2;
			visuSourcePos.SetElementNumber((short)hierarchicalVisualElement.TopLevelPosition);
			long lPosition = visuSourcePos.Position;
			this.HandleException(lPosition, exception);
		}
		/// <summary/>
		internal void HandleException(IVisualElementIEC visualElementIEC, Exception exception)
		{
			if (visualElementIEC is IVisualElementIECGenericAccess)
			{
				IVisualElementIECGenericAccess accessor = (IVisualElementIECGenericAccess)visualElementIEC;
				uint errorCode = this._errorHandling.RegisterException(exception);
				accessor.SetErrorState(errorCode);
			}
			// Unlike the hierarchical overload, no source position is derived here, so 0 is
			// passed.
			this.HandleException(0, exception);
		}
		/// <summary/>
		private void HandleException(long lSourcePos, Exception exception)
		{
			this._visuMessageManager.AddError(exception.Message, lSourcePos);
		}
	}
}
