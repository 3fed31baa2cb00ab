/*
 * Numeric tags of the trace services: packet setup, trigger, traced variables and their warning
 * limits, record reads, trace state, and monitoring based tracing. Several values are shared by
 * two names, so a value alone does not say which member is meant.
 */
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.OnlineManager
{
	#region enums

	internal enum TraceManagerTags : uint
	{
		//Packet Manager
		PacketName = 16,
		PacketComment = 22,
		ApplicationName = 17,
		TaskName = 18,
		EvertNCycles = 19,
		BufferEntries = 20,
		PacketFlags = 21,
		Trigger = 134,

		TriggerLevel = 48,
		TriggerEdge = 49,
		TriggerPosition = 50,
		TriggerFlags = 51,
		TriggerUpdatesAfterTrigger = 52,

		Variable = 131,
		VariableAddressFlag = 33,
		VariableAddressPointer = 34,
		VariableAddressArea = 35,
		VariableAddressOffset = 36,
		VariableName = 32,
		GraphType = 39,
		GraphColor = 40,
		ParameterId = 41,
        /// <summary>
        /// ParameterModuleType through Min_Warning_Color reuse the values 48 to 52, which
        /// TriggerLevel through TriggerUpdatesAfterTrigger also hold, so a switch on this enum
        /// cannot list both members of a pair.
        /// </summary>
        ParameterModuleType = 48,
        ParameterInstance = 49,
        Activate_Min_Warning = 50,
        Critical_Lower_Limit = 51,
        Min_Warning_Color = 52,
        Activate_Max_Warning = 53,
        Critical_Upper_Limit = 54,
        Max_Warning_Color = 55,
        Second_YAxis = 56, 
		VariableTypeClass = 37,
		VariableSize = 38,
		Condition = 133,

		//Trace
		PacketHandle = 64,
		RecordConfiguration = 132,
		RecordBuffer = 66,
		RecordHandle = 65,
		RecordResult = 71,
		RecordLastTimestamp = 72,
		RecordEntries = 73,
		PacketTimestamp = 74,

		/// <summary>
		/// Error has the value of GlobalReplyTags.TAG_ERROR, 65407.
		/// </summary>
		Error = 65407,
		PacketReply = 129,
		ReplyName = 1,

		TraceStateStruct = 135,
		TraceState = 80,
		TraceStartTime = 81,
		TriggerState = 82,
		TriggerTimestamp = 83,
		TriggerDate = 84,
		InstanceArea = 67,
		InstanceOffset = 68,
		PropertyArea = 69,
		PropertyOffset = 70,


		//Easy Trace
		MonitoringService = 75,	
		FileName = 76,		

		//advanced Trace
		Monitoring2ByteCode = 77,
		Monitoring2SizeBytes = 78,
	}	
	#endregion
}
