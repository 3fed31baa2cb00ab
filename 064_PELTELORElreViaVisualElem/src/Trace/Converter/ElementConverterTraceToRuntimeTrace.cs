/*
 * Converts trace elements into runtime trace elements. FindTraceObject resolves the element's
 * "Trace" member to a trace object, by guid first and by name second. DetermineConfiguration
 * converts that object into a trace manager packet, turns off its visu code generation and finds
 * its owning application. ReplaceElement then builds the runtime element around the packet, names
 * the application when it differs from the visualization's own, and keeps the old reference under
 * TRACE_OBJECT_MEMBER so that ElementConverterRuntimeTraceToTrace can convert back.
 */
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.VisualElem.ElementCreation;
using PELTELOR.ElreVia.VisualElem.RendererEditor.Trace;
namespace PELTELOR.ElreVia.VisualElem.Trace.Converter
{
	[TypeGuid("{F656CC1F-97F5-4B3C-909A-93315CADE675}")]
	public sealed class ElementConverterTraceToRuntimeTrace : TraceElementConverter, IElementConverter
	{
		protected override string TypeNameToReplace
		{
			get { return ("VisuFbElemTrace"); }
		}
		
		protected override IVisualElem ReplaceElement(IMetaObject moVisu, IVisualElem visualElem)	
		{
			// Unlike the reverse converter, this builds a replacement even when no trace object is
			// found; the packet and mosAppl are then null.
			ElementConfigurationRuntimeTrace configuration = DetermineConfiguration(visualElem, moVisu.ProjectHandle, out IMetaObjectStub mosAppl);
			
			IVisualElemCreatorFactory visualElemCreatorFactory = new VisualElemCreatorFactory();
			IRuntimeTraceCreator runtimeTraceCreator = (IRuntimeTraceCreator) visualElemCreatorFactory.CreateInstance("VisuFbElemRuntimeTrace");
			
			runtimeTraceCreator.Position = configuration.Position;
			// The bundle is handed to the creator before the element exists; its Element is filled
			// in once CreateVisualElement returns.
			ITraceMgrPacketContainer packetBundle = new ElementPacketBundle();
			packetBundle.Packet = configuration.Trace;
			runtimeTraceCreator.Packet = packetBundle;
			runtimeTraceCreator.ShowCursor = configuration.ShowCursor;
			
			IMetaObjectStub mosApplCurrent = ObjectManagerUtilities.FindOwningObject(moVisu.ProjectHandle, moVisu.ObjectGuid, typeof(IApplicationObject));
			// A null mosAppl, or a trace in the visualization's own application, leaves
			// Application unset.
			if ((null != mosAppl) && !mosAppl.ObjectGuid.Equals(mosApplCurrent.ObjectGuid))
			{
				INameGuidObject ngo = new NameGuidObject();
				ngo.Name = ObjectManagerUtilities.GetFullApplicationName(mosAppl);
				ngo.Guid = mosAppl.ObjectGuid;
				runtimeTraceCreator.Application = ngo;
			}
			
			IVisualElem visualElemReplaced = runtimeTraceCreator.CreateVisualElement(visualElem.InstanceName);
			
			packetBundle.Element = visualElemReplaced;
			
			// update ivis3: Set trace object member
			IVisualElemMember vemTrace = visualElem.GetVisualElemMember("Trace");
			// The old reference is copied under TRACE_OBJECT_MEMBER, the member
			// ElementConverterRuntimeTraceToTrace reads; a new element that does not implement
			// IVisualElem8 does not get the copy.
			if ((visualElemReplaced is IVisualElem8) && (null != vemTrace) && (null != vemTrace.Value))
			{
				((IVisualElem8)visualElemReplaced).GetVisualElemMember(TraceElementConverter.TRACE_OBJECT_MEMBER,true, vemTrace.Value);
			}
			return visualElemReplaced;
		}
		
		private ElementConfigurationRuntimeTrace DetermineConfiguration(IVisualElem visualElem, int iProjectHandle, out IMetaObjectStub mosApplTrace)
		{
			mosApplTrace = null;
			
			// find the trace object
			ITraceMgrPacket traceMgrPacket = null;
			string stPacketName = null;
			IMetaObject moTrace = FindTraceObject(visualElem, iProjectHandle, out stPacketName);
			
			if (null != moTrace)
			{
				// convert trace object to trace manager objects
				ITraceObjectConverter converter = new Trace.Copy.CopyFromTraceDialogController();
				ITraceObject6 traceObj = moTrace.Object as ITraceObject6;
				traceMgrPacket = converter.Convert(traceObj);
				// Disable generation of visu code for trace
				if ((null != traceObj) && (null != traceObj.Record))
				{
					// The flag is cleared on the read copy here and again on a copy obtained for
					// modification, and that second copy is the one written back through
					// SetObject.
					traceObj.Record.bGenerateVisuCode = false;
					
					// New version 2.3.9.19: A new TraceManager must be initialized
					SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(moTrace.ProjectHandle, moTrace.ObjectGuid);
					
					IMetaObject moTraceToModify = null;
					// Errors are swallowed; the finally block returns any obtained object with
					// SetObject, even when it is not an ITraceObject6.
					try
					{
						moTraceToModify = SystemInstances.ObjectMgr.GetObjectToModify(moTrace.ProjectHandle, moTrace.ObjectGuid);
						
						if (moTraceToModify.Object is ITraceObject6)
						{
							traceObj = (ITraceObject6) moTraceToModify.Object;
							ITraceRecord traceRec = traceObj.Record;
							traceRec.bGenerateVisuCode = false;
						}
					}
					catch
					{
						// igrone
					}
					finally
					{
						if (null != moTraceToModify)
						{
							SystemInstances.ObjectMgr.SetObject(moTraceToModify, true);
						}
					}
				}
				// The last dot-separated part of the element's trace name overrides the converted
				// packet name: a name "T.P" sets PacketName to "P", while a name ending in a dot
				// leaves the converted name in place.
				if (!string.IsNullOrEmpty(stPacketName))
				{
					traceMgrPacket.PacketName = stPacketName;
				}
				
				// find the application of the trace
				mosApplTrace = ObjectManagerUtilities.FindOwningObject(iProjectHandle, moTrace.ObjectGuid, typeof(IApplicationObject));
			}
			
			// read the position of the element
			System.Drawing.Rectangle position = base.GetPosition(visualElem);
			
			// read the showCursor of the element
			bool bShowCursor = base.IsShowCursor(visualElem);
			
			return new ElementConfigurationRuntimeTrace(traceMgrPacket, position, bShowCursor);
		}
		
		private IMetaObject FindTraceObject(IVisualElem visualElem, int iProjectHandle, out string stPacketName)
		{
			stPacketName = null;
			IMetaObject moTrace = null;
			
			// evaluate the trace object member
			IVisualElemMember member = visualElem.GetVisualElemMember("Trace");
			if ((null != member) && (member.Value is INameGuidObject))
			{
				INameGuidObject traceObject = (INameGuidObject) member.Value;

				// read packet name
				string[] arstSplitted = traceObject.Name.Split('.');
				// For example, "A.B.C" becomes name
				// "A.B" with packet "C". A name with no dot becomes "" with packet equal to the
				// whole name.
				string stTraceName = string.Join(".", arstSplitted, 0, (arstSplitted.Length - 1));
				stPacketName = arstSplitted[arstSplitted.Length - 1];

				// find the trace object on the basis of the guid
				try
				{
					// An unknown guid throws InvalidObjectGuidException, which is caught so that
					// the name search below can run.
					moTrace = SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle, traceObject.Guid);
				}
				catch (InvalidObjectGuidException)
				{
				}
				
				// find the trace object on the basis of the name
				if (null == moTrace)
				{
					// The name search looks for an ITraceObject named by the part before the last
					// dot, with device, application and trace objects as the searchable types.
					System.Collections.Generic.List<System.Type> searchableObjectTypes = 
						new System.Collections.Generic.List<System.Type>();
					searchableObjectTypes.Add(typeof(IDeviceObject));
					searchableObjectTypes.Add(typeof(IApplicationObject));
					searchableObjectTypes.Add(typeof(ITraceObject));

					IMetaObjectStub mostTraceByName = ObjectManagerUtilities.FindObject(iProjectHandle, typeof(ITraceObject), stTraceName, searchableObjectTypes);
					if (null != mostTraceByName)
					{
						moTrace = SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle, mostTraceByName.ObjectGuid);
					}
				}
			}
			
			return moTrace;
		}
	}
}
