/*
 * Converts runtime trace elements back into trace elements. The trace object reference stored on
 * the element under TRACE_OBJECT_MEMBER, together with the element's position and cursor flag,
 * feeds a trace element creator. The referenced trace object is then marked to generate visu code
 * again.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.VisualElem.ElementCreation;
namespace PELTELOR.ElreVia.VisualElem.Trace.Converter
{
	[TypeGuid("{2C6246A6-4069-4B24-9B40-14DDE46D989A}")]
	public sealed class ElementConverterRuntimeTraceToTrace : TraceElementConverter, IElementConverter
	{
		protected override string TypeNameToReplace
		{
			get { return ("VisuFbElemRuntimeTrace"); }
		}
		
		protected override IVisualElem ReplaceElement(IMetaObject moVisu, IVisualElem visualElem)
		{
			IVisualElem visualElemReplaced = null;
			ElementConfigurationTrace configuration = DetermineConfiguration(visualElem);
			// A null configuration means there is no stored trace reference; returning null makes
			// TraceElementConverter leave this element unchanged.
			if (null != configuration)
			{
				IVisualElemCreatorFactory visualElemCreatorFactory = new VisualElemCreatorFactory();
				ITraceCreator traceCreator = (ITraceCreator) visualElemCreatorFactory.CreateInstance("VisuFbElemTrace");
				traceCreator.Position = configuration.Position;
				traceCreator.Trace = configuration.Trace;
				traceCreator.ShowCursor = configuration.ShowCursor;
				visualElemReplaced = traceCreator.CreateVisualElement(visualElem.InstanceName);
				
				// Enable generation of visu code for trace
				if (null != configuration.Trace)
				{
					IMetaObject moTrace = null;
					
					try
					{
						// Failures while marking the trace are swallowed, so the element is still
						// replaced; any object obtained for modification is handed back with
						// SetObject, even when it is not an ITraceObject6.
						moTrace = SystemInstances.ObjectMgr.GetObjectToModify(moVisu.ProjectHandle, configuration.Trace.Guid);
						if (moTrace.Object is ITraceObject6)
						{
							ITraceObject6 traceObj = (ITraceObject6)moTrace.Object;
							ITraceRecord traceRec = traceObj.Record;
							traceRec.bGenerateVisuCode = true;
						}
					}
					catch
					{
						// ignore
					}
					finally
					{
						if (null != moTrace)
						{
							SystemInstances.ObjectMgr.SetObject(moTrace, true);
						}
					}
				}
			}
			return visualElemReplaced;
		}
		
		private ElementConfigurationTrace DetermineConfiguration(IVisualElem visualElem)
		{
			INameGuidObject traceObject = null;
			
			IVisualElemMember member = visualElem.GetVisualElemMember(TraceElementConverter.TRACE_OBJECT_MEMBER);
			// The stored reference is only read from elements that implement IVisualElem8.
			if ((visualElem is IVisualElem8) && (null != member) && (null != member.Value))
			{
				traceObject = member.Value as INameGuidObject;
			}
			if (null == traceObject)
			{
				return null;
			}
			
			// read the position of the element
			System.Drawing.Rectangle position = base.GetPosition(visualElem);
			
			// read the showCursor of the element
			bool bShowCursor = base.IsShowCursor(visualElem);
			
			return new ElementConfigurationTrace(traceObject, position, bShowCursor);
		}
	}
}
