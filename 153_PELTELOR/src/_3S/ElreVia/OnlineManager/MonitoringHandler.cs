using System;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.PlcLogicObject;
using System.Windows.Forms;
using System.Collections.Generic;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.OnlineManager
{
	/// <summary>
	/// Write is 0, so the default value of this enum means a plain write.
	/// </summary>
	internal enum Monitoring2WFCommands : uint
	{
		Write = 0,
		Unforce = 1,
		UnforceAndRestore = 2,
		Force = 3
	};

	/// <summary>
	/// Request tags lie below 64 and reply tags start at 64, as the Read comment in
	/// Monitoring2Commands shows.
	/// </summary>
	internal enum Monitoring2Tags : uint
	{
		AppHeader = 1,

		ReadExpList = 2,
		WFExpList = 3,

		ReadValueList = 64,
		ReadError = 65,
	}

	/// <summary>
	/// Codes 0 to 19 are contiguous and Unknown = 255 stands apart. Any other number casts to an
	/// unnamed value.
	/// </summary>
	internal enum MonitoringErrorCode : uint
	{
		OK                  = 0,
		InvalidArea         = 1,
		UnsupportedDataType = 2,
		Size0               = 3,
		NoBP                = 4,
		InvalidPointer      = 5,
		NestingDepth        = 6,
		ConsistencyError    = 7,
		BufferSizeExceeded  = 8,
		InvalidIndex        = 9,
		UnsupportedOperator = 10,
		OperationDenied     = 11,
        Exception = 12,
        StackOverflow       = 13,
        StackUnderflow      = 14,
        IoParam				= 15,
        DivisionByZero				= 16,
        InvalidBranchOffset = 17,        
        NoApp				= 18, 
		WrongFunction		= 19,         
		
		Unknown = 255
	}

	internal enum MonitoringCommands : ushort
	{ 
		MonitoringListOnce = 1,	// in:  MonitoringTags.List
								// out: MonitoringTags.List
										 
		WriteVariables     = 2,	// in:  AppDownloadControlTags.Application, (MonitoringTags.List with VariableValues)*
								// out: AppDownloadControlTags.Application, MonitoringTags.List*

		ForceVariables     = 3,	// in:  AppDownloadControlTags.Application, (MonitoringTags.List with VariableValues)*
								// out: AppDownloadControlTags.Application, MonitoringTags.List*
	}

	/// <summary>
	/// None = 0 is the default value of an unset field.
	/// </summary>
	internal enum OperatorCodes : ushort
	{
		None                     = 0,
		/// <summary>
		/// binary plus
		/// </summary>
		Addition                 = 1,
		/// <summary>
		/// binary minus
		/// </summary>
		Subtraction              = 2,
		Multiplication           = 3,
		Division                 = 4,
		Modulo                   = 5,
		CastUnsignedToSigned     = 6,
		// The operators of an address calculation (address, contents, component, subscript,
		// dereference, call).
		Address = 7,
		Contents = 8,
		Component = 9,
		Subscript = 10,
		Dereference = 11,
		Call = 12,
	}

	/// <summary>
	/// Write and Force have the same numbers as in MonitoringCommands, while Read = 1 takes the
	/// place of MonitoringListOnce.
	/// </summary>
	internal enum Monitoring2Commands : ushort
	{ 
		Read = 1,	// in:  Monitoring2Tags.ReadExpList
					// out: Monitoring2Tags.ReadValueList, Monitoring2Tags.ReadError
		
		Write= 2,
		Force = 3,
	}

	/// <summary>
	/// Two ranges, 129 to 138 and 16 to 41. Tags 21 and 25 to 31 are unused, and no number is
	/// shared.
	/// </summary>
	internal enum MonitoringTags : uint
	{
		// request
		List = 129,        // in
        PointerRef = 130,  
        CompoBase = 131, 
        ArrayAccess = 132,
        IndexRef = 133,
        OperatorEvaluation = 134,
        NewBit = 135,
        PropertyCallComplex = 136,
        FunctionAddressInfo = 137,  
        FunctionParameterInfo = 138,

		DataId           = 16,
		AbsoluteRef      = 17,          
		Relative         = 18,           
		CompoData        = 19,
		VarId            = 20,           
		Parameter	     = 22,           
		DeRefData	     = 23,
		Bit              = 24,
		
		PropertyCallRef  = 32,          
		ArrayAccessData  = 33,		 
		ArrayBounds  = 34,		 
		OperatorData  = 35,          
		SignedConstData  = 36,          
		NewBitData = 37,
		StackRelative = 38,
		PropertyCallInfo = 39,
		FunctionCallData = 40,
		FunctionParameterInfoData = 41,
		// The tags of the address info writers: the read and write request, an application header,
		// a container, and the parts of an address (component, bit access, dereference, stack
		// relative address, index calculation, operator calculation, property, signed constant).
		Read = 139,
		Write = 140,
		AppHeader = 141,
		Container = 142,
		Component = 143,
		CrossReference = 144,
		BitAccess = 145,
		Dereference = 146,
		StackRelativeAddress = 147,
		IndexOffsetAddress = 148,
		Calculation = 149,
		ExtendedPouInstance = 150,
		ExtendedProperty = 151,
		Bitoffset = 42,
		Dereferoffset = 43,
		Stackaddress = 44,
		ElementSizeIndex = 45,
		IndexOffsetInfoIndex = 46,
		IndexOffsetInfoElement = 47,
		CalculationAddress = 48,
		PropOffsetAddr = 49,
		Lorvara = 50,
	};

	/// <summary>
	/// Writes address information of monitoring expressions into a service.
	/// </summary>
	internal interface IAddressInfoWriter
	{
		bool WriteAddressInfo(IComplexNodeWriter tagList, bool bByteSupport, IAddressInfo addrInfo, int? nVarId, byte[] rawDataToWrite, ushort? usForceFlags, out string stErrorMsg);

		bool CanWrite { get; }

		bool CanForce { get; }

		int GetNecessaryWriteSize(bool bByteSupport, IAddressInfo adrinfo);

		bool IsSupported(IAddressInfo addrInfo, bool bComplexMonitoringSupported);

		bool RequiresComplexMonitoringSupport { get; }
	}

	/// <summary>
	/// Interprets the reply of a monitoring service.
	/// </summary>
	internal interface IMonitoringServiceReader
	{
		MonitoringErrorCode ErrorCode { get; }

		IEnumerable<MonitoringReadResult> GetValues(IServiceReader reply);

		int GetResultValueSize(IAddressInfo ai);
	}

	/// <summary>
	/// Creates telegrams describing a variable list for online monitoring.
	/// </summary>
	internal interface IMonitoringServiceWriter
	{
		void CreateService(EMonitoringServiceCmd cmd);

		/// <summary>
		/// The session id is an int here, while SERVICEHEADER carries it as a UInt32.
		/// </summary>
		void WriteAppHeader(int iSessionId, Guid gdDataId);

		void BeginExpressions();

		bool AddReadExpression(IAddressInfo ai, ushort usVarId, out string stErrorMsg);

		bool AddWriteExpression(IMonitoringExpression var, out string stErrorMsg);

		bool AddForceExpression(IMonitoringExpression var, out string stErrorMsg);

		void EndExpressions();

		ITaggedServiceWriter GetServiceWriter();

		bool EmbedFlowExpression(IComplexNodeWriter cnode, IFlowVarRef flowvarref, int iId, bool bWrite);
	}
}
