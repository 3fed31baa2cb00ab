/*
 * Numeric tag ids for the PLC shell service: request tags 16 to 19, response container tags 129
 * and 130, and reply text tag 32.
 */
using System;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineManager
{
	class PLCShellTagIds
	{
		public const Int32 TagCommand =				16;
		public const Int32 TagSessionId =			17;
		public const Int32 TagArgs =				18;
		public const Int32 TagNrReceivedBlocks =	19; 
		public const Int32 PlcShellCommandAck =	129;
		public const Int32 PlcShellCommandEnd =	130;
		public const Int32 TagReply =				32;
	}
}
