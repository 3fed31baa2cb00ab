/*
 * Models one EtherNet/IP connection read from a device's EDS connection entry, keeping two groups
 * of packed bit fields. The EDS words uiEDSTriggerTransportMask and uiEDSConnectionParams hold
 * what the device declares, while usOTConnectionParams, usTOConnectionParams, usConnectionFlags
 * and byTransportClass_Trigger hold the chosen settings, each exposed through typed properties
 * that mask and shift one bit range. ParseConnectionLine fills the EDS words and RPI, size, format
 * and config fields by position. It then builds default config bytes from parameter defaults and
 * copies priority, direction, redundant owner and transport class from the EDS words into the
 * runtime words. The size properties depend on the real-time format bits, so the format must be in
 * place before a size is written.
 */
namespace PELTELOR.ElreVia.DeviceEditorCIP.EtherNetIP
{
	using System;
	using System.Globalization;
	using System.Collections.Generic;
	using System.Windows.Forms;
	
	using PELTELOR.ElreVia.Core;
	
	/// <summary>
	/// A connection is identified by its ConnectionPath in Equals. EqualsFormat instead matches on
	/// the O-&gt;T or T-&gt;O format text.
	/// </summary>
	public class EthernetIPConnection
	{
		public EthernetIPConnection()
		{
		}
		
		// constants EDS
		public const uint MAXRPI = 4294967;

		// OT size constant fixed header
		public const uint OTFIXEDSIZE = 1;
		
		// OT size constant several headers
		public const uint OTVARIABLESIZE = 2;
		
		// TO size constant fixed header
		public const uint TOFIXEDSIZE = 4;
		
		// TO size constant several headers
		public const uint TOVARIABLESIZE = 8;
		
		// OT parameter
		public const uint OTNULLSUPPORTED = 0x10000;
		/// <summary>
		/// With OTNULLSUPPORTED these are bits 16 to 18 of uiEDSConnectionParams; the matching TO
		/// flags below are bits 20 to 22.
		/// </summary>
		public const uint OTMULTICASTSUPPORTED = 0x20000;
		public const uint OTPOINT2POINTSUPPORTED = 0x40000;
		
		// TO parameter
		public const uint TONULLSUPPORTED = 0x100000;
		public const uint TOMULTICASTSUPPORTED = 0x200000;
		public const uint TOPOINT2POINTSUPPORTED = 0x400000;
		
		/// <summary>
		/// Selects bits 8 to 10 of uiEDSConnectionParams; OTRealTimeFormatEDS compares the masked
		/// value against the three patterns that follow.
		/// </summary>
		public const uint OTREALTIMEFORMATMASK = 0x0700;
		public const uint OTZEROLENGTHPACKET = 0x0100;
		public const uint OTHEARTBEAT = 0x0300;
		public const uint OT32BITRUNIDLE = 0x0400;

		/// <summary>
		/// Selects bits 12 to 14 of uiEDSConnectionParams for TORealTimeFormatEDS; PUREDATA is the
		/// all-zero pattern for either direction.
		/// </summary>
		public const uint TOREALTIMEFORMATMASK = 0x07000;
		public const uint PUREDATA = 0x0000;
		public const uint TOZEROLENGTHPACKET = 0x1000;
		public const uint TOHEARTBEAT = 0x3000;
		public const uint TO32BITRUNIDLE = 0x4000;
		
		/// <summary>
		/// Bits of uiEDSTriggerTransportMask: bit 31 marks the server direction, bits 24 to 27 the
		/// application types tested in EDSConnectionApplicationType, and bits 16 to 18 the
		/// supported production triggers. Bits 0 to 6 are the transport classes read by
		/// SupportedTransportClasses.
		/// </summary>
		public static uint SERVER = 0x80000000;   // from Vol2 Table 3-5.1 (summary)
		public static uint LISTEN_ONLY = 0x01000000;   // from Vol2 Table 3-5.1 (summary)
		public static uint INPUT_ONLY = 0x02000000;    // from Vol2 Table 3-5.1 (summary)
		public static uint EXCLUSIVEOWNER = 0x04000000;   // from Vol2 Table 3-5.1 (summary)
		public static uint REDUNDANTOWNER = 0x08000000;   // from Vol2 Table 3-5.1 (summary)
		public static uint TRIGGERCYCLIC = 0x00010000;   // from Vol2 Table 3-5.1 (summary)
		public static uint TRIGGERCOS = 0x00020000;   // from Vol2 Table 3-5.1 (summary)
		public static uint TRIGGERAPPLICATION = 0x00040000;   // from Vol2 Table 3-5.1 (summary)
		
		// internal fields
		private bool bGenericConnection;
		/// <summary>
		/// Not touched by parsing; only Clone copies it.
		/// </summary>
		public uint uiRPI=10;
		public ushort usConnectionNumber;
		public byte byTimeoutMultiplier;
		/// <summary>
		/// Packed O-&gt;T word: bits 0 to 8 hold the size including header bytes, bit 9 the
		/// transmission type, bits 10 and 11 the priority, bits 13 and 14 the connection type, and
		/// bit 15 the redundant owner flag.
		/// </summary>
		public ushort usOTConnectionParams;
		/// <summary>
		/// Same bit layout as usOTConnectionParams, for the T-&gt;O direction.
		/// </summary>
		public ushort usTOConnectionParams;
		public uint uiTransmissionInhibitScanner;
		public byte byTransmissionInhibitTarget;
		/// <summary>
		/// Bits 0 to 3 hold the transport class, bits 4 to 6 the production trigger and bit 7 the
		/// direction; the default 1 means class 1 with both other fields zero.
		/// </summary>
		public byte byTransportClass_Trigger = 1;
		/// <summary>
		/// Bits 1 to 3 hold the O-&gt;T real-time format and bits 4 to 6 the T-&gt;O format. The
		/// default 0x0400 sets only bit 10, so both format fields start at zero.
		/// </summary>
		public ushort usConnectionFlags = 0x0400;
		/// <summary>
		/// Config bytes for both configuration assemblies, uiConfigSize1 bytes for the first
		/// followed by uiConfigSize2 for the second. ParseConnectionLine reallocates it, and
		/// CloneOnlyEDSData fills it only while it is null.
		/// </summary>
		public byte[] byConfigData;
		/// <summary>
		/// Default config bytes with the same length as byConfigData, written by
		/// SetParameterDefault and copied into byConfigData at the end of parsing.
		/// </summary>
		public byte[] byDefData;
		/// <summary>
		/// First field of the EDS connection entry; the bit constants above split it into
		/// direction, application type, triggers and transport classes.
		/// </summary>
		public uint uiEDSTriggerTransportMask;
		/// <summary>
		/// Second field of the EDS entry: bits 0 to 3 are the fixed and variable size flags, bits 8
		/// to 14 the real-time formats, and bits 16 to 22 the null, multicast and point-to-point
		/// flags. Bits 24 to 27 and 28 to 31 hold the O-&gt;T and T-&gt;O priorities.
		/// </summary>
		public uint uiEDSConnectionParams;
		public string stConnectionName = string.Empty;
		public string stHelpString = string.Empty;
		/// <summary>
		/// Stored in milliseconds: parsing divides the microsecond value from the EDS entry by 1000
		/// with integer division.
		/// </summary>
		public uint uiOTRPI;
		// Valid flag for OTRPI (when OTRPI is not specified,
		// but instead the ScanRateParameter is specified), this is false
		public bool bOTRPIValid;
		/// <summary>
		/// Lower and upper bounds that the parsed RPI is clamped to; they change from 1 and MAXRPI
		/// only when the RPI field resolves to a tag.
		/// </summary>
		public uint uiMinOTRPI = 1;
		public uint uiMaxOTRPI = MAXRPI;
		public uint uiTORPI;
		// Valid flag for TORPI (when TORPI is not specified,
		// but instead the ScanRateParameter is specified), this is false
		public bool bTORPIValid;
		public uint uiMinTORPI = 1;
		public uint uiMaxTORPI = MAXRPI;
		/// <summary>
		/// Replaced by ParseConfigurationEPath and by field 14 of ParseConnectionLine, and compared
		/// by Equals.
		/// </summary>
		public EPath ConnectionPath;
		/// <summary>
		/// Raw text of the T-&gt;O format field, stored even when it could not be resolved to a
		/// size; EqualsFormat compares it.
		/// </summary>
		public string stTOFormat = string.Empty;
		public string stOTFormat = string.Empty;
		public bool IsGenericConnection 
		{ 
			get{ return bGenericConnection; } 
		}
		/// <summary>
		/// Parameter resolved from the OT size or format field; its stMinimum and stMaximum text
		/// bound the size in MinimumOTSize and MaximumOTSize.
		/// </summary>
		public CIPParameter OTParameter;
		public CIPParameter TOParameter;
		// Indicates whether current value of OTSize is valid
		public bool bOTSizeValid;
		// Used during import from EDS file to indicate whether OT size param
		//  has been parsed and set the size
		private bool bOTSizeParamValid;
		// Indicates whether current value of TOSize is valid
		public bool bTOSizeValid;
		// Used during import from EDS file to indicate whether TO size param
		//  has been parsed and set the size
		private bool bTOSizeParamValid;
		/// <summary>
		/// Size in bytes of the first configuration block; the second block's defaults start at
		/// this byte offset.
		/// </summary>
		public uint uiConfigSize1;
		/// <summary>
		/// Records whether field 8 resolved a size, so the instance field 9 cannot overwrite that
		/// size.
		/// </summary>
		private bool bConfig1SizeParamValid;
		public uint uiConfigSize2;
		private bool bConfig2SizeParamValid;
		/// <summary>
		/// Looked up by the text of field 8 or 9 and may remain null; its AssemblyParameters supply
		/// defaults during parsing.
		/// </summary>
		public CIPAssembly config1Assembly;
		public CIPAssembly config2Assembly;
		public CIPParameter config1Parameter;
		public CIPParameter config2Parameter;
		/// <summary>
		/// The stored 9 bits include a 2-byte header plus 4 more bytes under RUN_IDLE_32BIT, and
		/// this property hides them. For example, setting 10 under RUN_IDLE_32BIT stores 16, and
		/// the getter returns 16 - 2 - 4 = 10. A stored 0 is returned as 0 with no subtraction.
		/// </summary>
		public uint uiOTSize
		{
			get 
			{ 
				// 511 keeps bits 0 to 8, leaving out the transmission, priority, type and owner
				// bits above.
				uint uiOTSize = usOTConnectionParams & Convert.ToUInt32(511);
				if(uiOTSize > 0)
				{
					uiOTSize = uiOTSize - 2;
					RealTimeFormatType realtimeformat = OTRealTimeFormat;
					if(realtimeformat == RealTimeFormatType.RUN_IDLE_32BIT)
					{
						uiOTSize = uiOTSize - 4;
					}
				}
				return uiOTSize;
			}
			set 
			{ 
				if(value >= 0 && value <= uint.MaxValue)
				{
					uint uiSize = value;
					uiSize = uiSize + 2;
					RealTimeFormatType realtimeformat = OTRealTimeFormat;
					if(realtimeformat == RealTimeFormatType.RUN_IDLE_32BIT)
					{
						uiSize = uiSize + 4;
					}
					// Bits 9 to 15 are kept and the size is ORed in unmasked, so the sum must fit
					// in 9 bits (at most 511) to leave the upper fields unchanged.
					usOTConnectionParams = (ushort)((usOTConnectionParams & 0xFE00) | (uint)(uiSize));
				}
			}
		}

		/// <summary>
		/// Same header arithmetic as uiOTSize, using TORealTimeFormat and usTOConnectionParams.
		/// </summary>
		public uint uiTOSize
		{
			get 
			{ 
				uint uiTOSize = usTOConnectionParams & Convert.ToUInt32(511);
				if(uiTOSize > 0)
				{
					uiTOSize = uiTOSize - 2;
					RealTimeFormatType realtimeformat = TORealTimeFormat;
					if(realtimeformat == RealTimeFormatType.RUN_IDLE_32BIT)
					{
						uiTOSize = uiTOSize - 4;
					}
				}
				return uiTOSize;
			}
			set 
			{ 
				if(value >= 0 && value <= uint.MaxValue)
				{
					uint uiSize = value;
					uiSize = uiSize + 2;
					RealTimeFormatType realtimeformat = TORealTimeFormat;
					if(realtimeformat == RealTimeFormatType.RUN_IDLE_32BIT)
					{
						uiSize = uiSize + 4;
					}
					usTOConnectionParams = (ushort)((usTOConnectionParams & 0xFE00) | (uint)(uiSize));
				}
			}
		}
		/// <summary>
		/// Bits 10 and 11 of usOTConnectionParams; the setter clears both bits before writing the
		/// shifted enum value.
		/// </summary>
		public ConnectionPriority OTPriority
		{
			get 
			{ 
				return (ConnectionPriority)((usOTConnectionParams & 0x0C00) >> 10);
			}
			set 
			{ 
				usOTConnectionParams = (ushort)((usOTConnectionParams & ~0x0C00) | ((uint)value << 10));
			}
		}
		public ConnectionPriority TOPriority
		{
			get 
			{ 
				return (ConnectionPriority)((usTOConnectionParams & 0x0C00) >> 10);
			}
			set 
			{ 
				usTOConnectionParams = (ushort)((usTOConnectionParams & ~0x0C00) | ((uint)value << 10));
			}
		}
		/// <summary>
		/// Bit 15 of usOTConnectionParams. The getter shifts the bit down while the TO variant
		/// masks it in place, but both read the same bit.
		/// </summary>
		public bool OTRedundantOwner
		{
			get 
			{ 
				return (usOTConnectionParams >> 15 & 1) != 0;
			}
			set 
			{ 
				if(value == true)
				{
					usOTConnectionParams = usOTConnectionParams |= 0x8000;
				}
				else
				{
					usOTConnectionParams = usOTConnectionParams &= 0x7FFF;
				}
			}
		}
		public bool TORedundantOwner
		{
			get 
			{ 
				return (usTOConnectionParams & 0x8000) != 0;
			}
			set 
			{ 
				if(value == true)
				{
					usTOConnectionParams = usTOConnectionParams |= 0x8000;
				}
				else
				{
					usTOConnectionParams = usTOConnectionParams &= 0x7FFF;
				}
			}
		}
		/// <summary>
		/// Bits 13 and 14; bit 12 is not used by any property of this class.
		/// </summary>
		public ConnectionType OTConnectionType
		{
			get 
			{ 
				return (ConnectionType)((usOTConnectionParams & 0x6000) >> 13);
			}
			set 
			{ 
				usOTConnectionParams = (ushort)((usOTConnectionParams & ~0x6000) | ((uint)value << 13));
			}
		}
		public ConnectionType TOConnectionType
		{
			get 
			{ 
				return (ConnectionType)((usTOConnectionParams & 0x6000) >> 13);
			}
			set 
			{ 
				usTOConnectionParams = (ushort)((usTOConnectionParams & ~0x6000) | ((uint)value << 13));
			}
		}
		
		/// <summary>
		/// Bit 9, directly above the 9-bit size field, which is why the size getters mask with 511.
		/// </summary>
		public TransmissionType OTTransmissionType
		{
			get 
			{ 
				return (TransmissionType)((usOTConnectionParams & 0x0200) >> 9);
			}
			set 
			{ 
				usOTConnectionParams = (ushort)((usOTConnectionParams & ~0x0200) | ((uint)value << 9));
			}
		}
		public TransmissionType TOTransmissionType
		{
			get 
			{ 
				return (TransmissionType)((usTOConnectionParams & 0x0200) >> 9);
			}
			set 
			{ 
				usTOConnectionParams = (ushort)((usTOConnectionParams & ~0x0200) | ((uint)value << 9));
			}
		}
		
		/// <summary>
		/// Low nibble of byTransportClass_Trigger; the setter masks the value to four bits, so 17
		/// would be stored as 1.
		/// </summary>
		public byte TransportClass
		{
			get 
			{ 
				return (byte)(byTransportClass_Trigger & 0x0F);
			}
			set 
			{ 
				byTransportClass_Trigger = (byte)((uint)(byTransportClass_Trigger & 0xF0) | ((uint)value & 0x0F));
			}
		}
		/// <summary>
		/// Bits 4 to 6. The value is shifted without a mask, so only 0 to 7 fit the three-bit
		/// field.
		/// </summary>
		public TransmissionTriggerType ProductionTriggerType
		{
			get 
			{ 
				return (TransmissionTriggerType)((byTransportClass_Trigger & 0x70) >> 4);
			}
			set 
			{ 
				byTransportClass_Trigger = (byte)((byTransportClass_Trigger & ~0x70) | ((uint)value << 4));
			}
		}
		/// <summary>
		/// Bit 7 of byTransportClass_Trigger, which ParseConnectionLine copies from
		/// EDSConnectionDirection.
		/// </summary>
		public ConnectionDirection Direction
		{
			get 
			{ 
				return (ConnectionDirection)((byTransportClass_Trigger & 0x80) >> 7);
			}
			set 
			{ 
				byTransportClass_Trigger = (byte)((byTransportClass_Trigger & ~0x80) | ((uint)value << 7));
			}
		}

		/// <summary>
		/// Maps the EDS format bits to the enum. Unlisted patterns such as 0x0200 fall to
		/// RUN_IDLE_32BIT here, while the T-&gt;O variant falls to PURE_DATA.
		/// </summary>
		public RealTimeFormatType OTRealTimeFormatEDS
		{
			get 
			{
				switch(uiEDSConnectionParams & OTREALTIMEFORMATMASK)
				{
					case 0x0000:
						return RealTimeFormatType.PURE_DATA;
					case 0x0100:
						return RealTimeFormatType.IDLE_WITH_ZERO_LENGTH_PACKET;
					case 0x0300:
						return RealTimeFormatType.HEARTBEAT;
					case 0x0400:
						return RealTimeFormatType.RUN_IDLE_32BIT;
					default:
						return RealTimeFormatType.RUN_IDLE_32BIT;
				}
			}
		}
		public RealTimeFormatType TORealTimeFormatEDS
		{
			get 
			{
				switch(uiEDSConnectionParams & TOREALTIMEFORMATMASK)
				{
					case 0x0000:
						return RealTimeFormatType.PURE_DATA;
					case 0x1000:
						return RealTimeFormatType.IDLE_WITH_ZERO_LENGTH_PACKET;
					case 0x3000:
						return RealTimeFormatType.HEARTBEAT;
					case 0x4000:
						return RealTimeFormatType.RUN_IDLE_32BIT;
					default:
						return RealTimeFormatType.PURE_DATA;
				}
			}
		}
		
		/// <summary>
		/// Bits 1 to 3 of usConnectionFlags. The setter keeps the payload size: with size 10 stored
		/// as 12 under PURE_DATA, switching to RUN_IDLE_32BIT saves 10 and restores it, so 16 is
		/// stored.
		/// </summary>
		public RealTimeFormatType OTRealTimeFormat
		{
			get 
			{ 
				return (RealTimeFormatType)((usConnectionFlags & 0x000e) >> 1);
			}
			set 
			{ 
				// Must be read before the flags change, because the getter subtracts header bytes
				// according to the format in effect.
				uint size = uiOTSize; // save current size
				usConnectionFlags = (ushort)(usConnectionFlags & ~0x000e | Convert.ToUInt16((uint)value << 1));
				uiOTSize = size; // size not changed
			}
		}
		/// <summary>
		/// Bits 4 to 6 of usConnectionFlags, with the same size-preserving setter as
		/// OTRealTimeFormat.
		/// </summary>
		public RealTimeFormatType TORealTimeFormat
		{
			get 
			{ 
				return (RealTimeFormatType)((usConnectionFlags & 0x0070) >> 4);
			}
			set 
			{ 
				uint size = uiTOSize; // save current size
				usConnectionFlags = (ushort)(usConnectionFlags & ~0x0070 | Convert.ToUInt16((uint)value << 4));
				uiTOSize = size; // size not changed
			}
		}
		
		/// <summary>
		/// When several application bits are set, the getter resolves them in the order exclusive
		/// owner, input only, listen only, redundant owner; with none set it reports
		/// EXCLUSIVEOWNER.
		/// </summary>
		public ApplicationType EDSConnectionApplicationType
		{
			get 
			{ 
				if((uiEDSTriggerTransportMask & EXCLUSIVEOWNER)!=0)
				{
					return ApplicationType.EXCLUSIVEOWNER;
				}
				else if((uiEDSTriggerTransportMask & INPUT_ONLY)!=0)
				{
					return ApplicationType.INPUTONLY;
				}
				else if((uiEDSTriggerTransportMask & LISTEN_ONLY)!=0)
				{
					return ApplicationType.LISTENONLY;
				}
				else if((uiEDSTriggerTransportMask & REDUNDANTOWNER)!=0)
				{
					return ApplicationType.REDUNDANTOWNER;
				}
				else
				{
					return ApplicationType.EXCLUSIVEOWNER;
				}
			}
			set 
			{ 
				// All four application bits are cleared first, so exactly one remains set
				// afterwards. An enum value without a case leaves none set, which reads back as
				// EXCLUSIVEOWNER.
				uiEDSTriggerTransportMask = uiEDSTriggerTransportMask & ~(EXCLUSIVEOWNER | INPUT_ONLY | LISTEN_ONLY | REDUNDANTOWNER);
				switch(value)
				{
					case ApplicationType.EXCLUSIVEOWNER:
						uiEDSTriggerTransportMask = uiEDSTriggerTransportMask | EXCLUSIVEOWNER;
						break;
					case ApplicationType.INPUTONLY:
						uiEDSTriggerTransportMask = uiEDSTriggerTransportMask | INPUT_ONLY;
						break;
					case ApplicationType.LISTENONLY:
						uiEDSTriggerTransportMask = uiEDSTriggerTransportMask | LISTEN_ONLY;
						break;
					case ApplicationType.REDUNDANTOWNER:
						uiEDSTriggerTransportMask = uiEDSTriggerTransportMask | REDUNDANTOWNER;
						break;
				}
			}
		}
		/// <summary>
		/// Bit 16 of uiEDSTriggerTransportMask; the setter touches only that bit.
		/// </summary>
		public bool SupportsTriggerCyclic
		{
			get 
			{
				if((uiEDSTriggerTransportMask & TRIGGERCYCLIC) == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			set 
			{ 
				if(value == true)
				{
					uiEDSTriggerTransportMask = uiEDSTriggerTransportMask | TRIGGERCYCLIC;
				}
				else
				{
					uiEDSTriggerTransportMask = uiEDSTriggerTransportMask & ~TRIGGERCYCLIC;
				}
			}
		}
		public bool SupportsTriggerCoS
		{
			get 
			{
				if((uiEDSTriggerTransportMask & TRIGGERCOS) == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			set 
			{ 
				if(value == true)
				{
					uiEDSTriggerTransportMask = uiEDSTriggerTransportMask | TRIGGERCOS;
				}
				else
				{
					uiEDSTriggerTransportMask = uiEDSTriggerTransportMask & ~TRIGGERCOS;
				}
			}
		}
		public bool SupportsTriggerApplication
		{
			get 
			{
				if((uiEDSTriggerTransportMask & TRIGGERAPPLICATION) == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			set 
			{ 
				if(value == true)
				{
					uiEDSTriggerTransportMask = uiEDSTriggerTransportMask | TRIGGERAPPLICATION;
				}
				else
				{
					uiEDSTriggerTransportMask = uiEDSTriggerTransportMask & ~TRIGGERAPPLICATION;
				}
			}
		}
		/// <summary>
		/// Bits 0 to 6 map one-to-one to CLASS_0 to CLASS_6. The getter builds a new struct on each
		/// access. The setter rewrites all seven bits and leaves bits 7 and up alone, so assigning
		/// only CLASS_1 clears bits 0 and 2 to 6 and sets bit 1.
		/// </summary>
		public TransportClasses SupportedTransportClasses
		{
			get 
			{ 
				return new TransportClasses
				{
					CLASS_0 = ((uiEDSTriggerTransportMask & (1<<0)) == 0) ? false : true,
					CLASS_1 = ((uiEDSTriggerTransportMask & (1<<1)) == 0) ? false : true,
					CLASS_2 = ((uiEDSTriggerTransportMask & (1<<2)) == 0) ? false : true,
					CLASS_3 = ((uiEDSTriggerTransportMask & (1<<3)) == 0) ? false : true,
					CLASS_4 = ((uiEDSTriggerTransportMask & (1<<4)) == 0) ? false : true,
					CLASS_5 = ((uiEDSTriggerTransportMask & (1<<5)) == 0) ? false : true,
					CLASS_6 = ((uiEDSTriggerTransportMask & (1<<6)) == 0) ? false : true
				};
			}
			set 
			{ 
				uiEDSTriggerTransportMask = 
					(uint)((uiEDSTriggerTransportMask & ~(1<<0)) | (value.CLASS_0 == false ? 0 : (1<<0))); 
				uiEDSTriggerTransportMask = 
					(uint)((uiEDSTriggerTransportMask & ~(1<<1)) | (value.CLASS_1 == false ? 0 : (1<<1))); 
				uiEDSTriggerTransportMask = 
					(uint)((uiEDSTriggerTransportMask & ~(1<<2)) | (value.CLASS_2 == false ? 0 : (1<<2))); 
				uiEDSTriggerTransportMask = 
					(uint)((uiEDSTriggerTransportMask & ~(1<<3)) | (value.CLASS_3 == false ? 0 : (1<<3))); 
				uiEDSTriggerTransportMask = 
					(uint)((uiEDSTriggerTransportMask & ~(1<<4)) | (value.CLASS_4 == false ? 0 : (1<<4))); 
				uiEDSTriggerTransportMask = 
					(uint)((uiEDSTriggerTransportMask & ~(1<<5)) | (value.CLASS_5 == false ? 0 : (1<<5))); 
				uiEDSTriggerTransportMask = 
					(uint)((uiEDSTriggerTransportMask & ~(1<<6)) | (value.CLASS_6 == false ? 0 : (1<<6))); 
			}
		}
		/// <summary>
		/// Bit 31 set means SERVER. In the setter, every value other than CLIENT sets the bit.
		/// </summary>
		public ConnectionDirection EDSConnectionDirection
		{
			get 
			{ 
				if((uiEDSTriggerTransportMask & SERVER) != 0)
				{
					return ConnectionDirection.SERVER;
				}
				else
				{
					return ConnectionDirection.CLIENT;
				}
			}
			set 
			{
				if(value == ConnectionDirection.CLIENT)
				{
					uiEDSTriggerTransportMask = uiEDSTriggerTransportMask & ~SERVER;
				}
				else
				{
					uiEDSTriggerTransportMask = uiEDSTriggerTransportMask | SERVER;
				}
			}
		}
		/// <summary>
		/// Bit 0 of uiEDSConnectionParams; the three size flags that follow use bits 1, 2 and 3.
		/// </summary>
		public bool OTFixedSizeSupported
		{
			get 
			{
				if((uiEDSConnectionParams & OTFIXEDSIZE) == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			set 
			{ 
				if(value == true)
				{
					uiEDSConnectionParams = uiEDSConnectionParams | OTFIXEDSIZE;
				}
				else
				{
					uiEDSConnectionParams = uiEDSConnectionParams & ~OTFIXEDSIZE;
				}
			}
		}
		public bool OTVariableSizeSupported
		{
			get 
			{
				if((uiEDSConnectionParams & OTVARIABLESIZE) == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			set 
			{ 
				if(value == true)
				{
					uiEDSConnectionParams = uiEDSConnectionParams | OTVARIABLESIZE;
				}
				else
				{
					uiEDSConnectionParams = uiEDSConnectionParams & ~OTVARIABLESIZE;
				}
			}
		}
		public bool TOFixedSizeSupported
		{
			get 
			{
				if((uiEDSConnectionParams & TOFIXEDSIZE) == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			set 
			{ 
				if(value == true)
				{
					uiEDSConnectionParams = uiEDSConnectionParams | TOFIXEDSIZE;
				}
				else
				{
					uiEDSConnectionParams = uiEDSConnectionParams & ~TOFIXEDSIZE;
				}
			}
		}
		public bool TOVariableSizeSupported
		{
			get 
			{
				if((uiEDSConnectionParams & TOVARIABLESIZE) == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			set 
			{ 
				if(value == true)
				{
					uiEDSConnectionParams = uiEDSConnectionParams | TOVARIABLESIZE;
				}
				else
				{
					uiEDSConnectionParams = uiEDSConnectionParams & ~TOVARIABLESIZE;
				}
			}
		}
		public bool OTNullSupported
		{
			get 
			{
				if((uiEDSConnectionParams & OTNULLSUPPORTED) == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			set 
			{ 
				if(value == true)
				{
					uiEDSConnectionParams = uiEDSConnectionParams | OTNULLSUPPORTED;
				}
				else
				{
					uiEDSConnectionParams = uiEDSConnectionParams & ~OTNULLSUPPORTED;
				}
			}
		}
		public bool OTMulticastSupported
		{
			get 
			{
				if((uiEDSConnectionParams & OTMULTICASTSUPPORTED) == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			set 
			{ 
				if(value == true)
				{
					uiEDSConnectionParams = uiEDSConnectionParams | OTMULTICASTSUPPORTED;
				}
				else
				{
					uiEDSConnectionParams = uiEDSConnectionParams & ~OTMULTICASTSUPPORTED;
				}
			}
		}
		public bool OTPoint2PointSupported
		{
			get 
			{
				if((uiEDSConnectionParams & OTPOINT2POINTSUPPORTED) == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			set 
			{ 
				if(value == true)
				{
					uiEDSConnectionParams = uiEDSConnectionParams | OTPOINT2POINTSUPPORTED;
				}
				else
				{
					uiEDSConnectionParams = uiEDSConnectionParams & ~OTPOINT2POINTSUPPORTED;
				}
			}
		}
		public bool TONullSupported
		{
			get 
			{
				if((uiEDSConnectionParams & TONULLSUPPORTED) == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			set 
			{ 
				if(value == true)
				{
					uiEDSConnectionParams = uiEDSConnectionParams | TONULLSUPPORTED;
				}
				else
				{
					uiEDSConnectionParams = uiEDSConnectionParams & ~TONULLSUPPORTED;
				}
			}
		}
		public bool TOMulticastSupported
		{
			get 
			{
				if((uiEDSConnectionParams & TOMULTICASTSUPPORTED) == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			set 
			{ 
				if(value == true)
				{
					uiEDSConnectionParams = uiEDSConnectionParams | TOMULTICASTSUPPORTED;
				}
				else
				{
					uiEDSConnectionParams = uiEDSConnectionParams & ~TOMULTICASTSUPPORTED;
				}
			}
		}
		
		public bool TOPoint2PointSupported
		{
			get 
			{
				if((uiEDSConnectionParams & TOPOINT2POINTSUPPORTED) == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			set 
			{ 
				if(value == true)
				{
					uiEDSConnectionParams = uiEDSConnectionParams | TOPOINT2POINTSUPPORTED;
				}
				else
				{
					uiEDSConnectionParams = uiEDSConnectionParams & ~TOPOINT2POINTSUPPORTED;
				}
			}
		}
		
		/// <summary>
		/// Bits 24 to 27 are read as one flag per priority and tested in the order scheduled, high,
		/// low, urgent. For example, nibble 0x3 yields HIGH_PRIORITY. A zero nibble also yields
		/// SCHEDULED.
		/// </summary>
		public ConnectionPriority OTEDSPriority
		{
			get 
			{ 
				uint uiPriority = uiEDSConnectionParams >> 24;
				if((uiPriority & 0x04) != 0)
				{
					return ConnectionPriority.SCHEDULED;
				}
				else if((uiPriority & 0x02) != 0)
				{
					return ConnectionPriority.HIGH_PRIORITY;
				}
				else if((uiPriority & 0x01) != 0)
				{
					return ConnectionPriority.LOW_PRIORITY;
				}
				else if((uiPriority & 0x08) != 0)
				{
					return ConnectionPriority.URGENT;
				}
				else
				{
					return ConnectionPriority.SCHEDULED;
				}
			}
			set 
			{ 
				switch(value)
				{
					case ConnectionPriority.LOW_PRIORITY:
						// Each case clears the whole nibble and sets one bit; an enum value
						// without a case leaves the word unchanged.
						uiEDSConnectionParams = (uint)((uiEDSConnectionParams & ~0x0F000000) | (0x01 << 24));
						break;
					case ConnectionPriority.HIGH_PRIORITY:
						uiEDSConnectionParams = (uint)((uiEDSConnectionParams & ~0x0F000000) | (0x02 << 24));
						break;
					case ConnectionPriority.SCHEDULED:
						uiEDSConnectionParams = (uint)((uiEDSConnectionParams & ~0x0F000000) | (0x04 << 24));
						break;
					case ConnectionPriority.URGENT:
						uiEDSConnectionParams = (uint)((uiEDSConnectionParams & ~0x0F000000) | (0x08 << 24));
						break;
				}
			}
		}
		/// <summary>
		/// Same decoding as OTEDSPriority, applied to bits 28 to 31.
		/// </summary>
		public ConnectionPriority TOEDSPriority
		{
			get 
			{ 
				uint uiPriority = uiEDSConnectionParams >> 28;
				if((uiPriority & 0x04) != 0)
				{
					return ConnectionPriority.SCHEDULED;
				}
				else if((uiPriority & 0x02) != 0)
				{
					return ConnectionPriority.HIGH_PRIORITY;
				}
				else if((uiPriority & 0x01) != 0)
				{
					return ConnectionPriority.LOW_PRIORITY;
				}
				else if((uiPriority & 0x08) != 0)
				{
					return ConnectionPriority.URGENT;
				}
				else
				{
					return ConnectionPriority.SCHEDULED;
				}
			}
			set 
			{ 
				switch(value)
				{
					case ConnectionPriority.LOW_PRIORITY:
						uiEDSConnectionParams = (uint)((uiEDSConnectionParams & ~0xF0000000) | (0x01 << 28));
						break;
					case ConnectionPriority.HIGH_PRIORITY:
						uiEDSConnectionParams = (uint)((uiEDSConnectionParams & ~0xF0000000) | (0x02 << 28));
						break;
					case ConnectionPriority.SCHEDULED:
						uiEDSConnectionParams = (uint)((uiEDSConnectionParams & ~0xF0000000) | (0x04 << 28));
						break;
					case ConnectionPriority.URGENT:
						uiEDSConnectionParams = (uint)((uiEDSConnectionParams & ~0xF0000000) | (0x08 << 28));
						break;
				}
			}
		}
		/// <summary>
		/// Copy certain field from one origin to the current connection
		/// This method can be used to overwrite properties of existing connections during a reimport of 
		///  a changed EDS file
		/// </summary>
		/// <param name="original">EtherNetIP connection that contains the properties that should be assigned to the current one</param>
		public void CloneOnlyEDSData(EthernetIPConnection original)
		{
			// Without this guard the path copy below would install a fresh EPath and then clone
			// from original.ConnectionPath, which would already be that same empty object, so the
			// path would be lost.
			if(original == this)
			{
				return;
			}
			this.bGenericConnection = original.bGenericConnection;
			this.uiEDSTriggerTransportMask = original.uiEDSTriggerTransportMask;
			this.uiEDSConnectionParams = original.uiEDSConnectionParams;
			this.stConnectionName = original.stConnectionName;
			this.stHelpString = original.stHelpString;
			this.uiConfigSize1 = original.uiConfigSize1;
			this.uiConfigSize2 = original.uiConfigSize2;
			this.bOTRPIValid = original.bOTRPIValid;
			this.uiOTRPI = original.uiOTRPI;
			this.uiMinOTRPI = original.uiMinOTRPI;
			this.uiMaxOTRPI = original.uiMaxOTRPI;
			this.bOTSizeValid = original.bOTSizeValid;
			this.bTORPIValid = original.bTORPIValid;
			this.uiTORPI = original.uiTORPI;
			this.uiMinTORPI = original.uiMinTORPI;
			this.uiMaxTORPI = original.uiMaxTORPI;
			this.bTOSizeValid = original.bTOSizeValid;
			this.OTParameter = original.OTParameter;
			this.TOParameter = original.TOParameter;
			this.config1Assembly = original.config1Assembly;
			this.config1Parameter = original.config1Parameter;
			this.config2Assembly = original.config2Assembly;
			this.config2Parameter = original.config2Parameter;
			// If the source has no path, this instance keeps whatever path it already had.
			if(original.ConnectionPath != null)
			{
				// A new EPath instance receives the copy rather than taking the source's object.
				this.ConnectionPath = new EPath(EPath.EPathType.PADDED);
				this.ConnectionPath.Clone(original.ConnectionPath);
			}
			// Item 2984 - make sure format is not blank
			this.stOTFormat = original.stOTFormat;
			this.stTOFormat = original.stTOFormat;
			
			// byConfigData contains the user set value for the configuration,
			//  it is only taken from the original if no other config data has been set
			if(this.byConfigData == null)
			{	// assign configdata, Bug#2798 Loading of recent version import config data fails
			    // this is relevant if the user does not enter the config params dialog, GetConfigDataString not called
				this.byConfigData = original.byConfigData;
			}
			// Unlike byConfigData, the defaults are always replaced by the source's.
			this.byDefData = original.byDefData;
		}
		/// <summary>
		/// Copies the EDS-derived data first and then the runtime packed words. The flags word is
		/// copied before the sizes, so the size setters add header bytes for the copied formats.
		/// </summary>
		public void Clone(EthernetIPConnection original)
		{
			CloneOnlyEDSData(original);
			this.uiRPI = original.uiRPI;
			this.bGenericConnection = original.IsGenericConnection;
			
			this.uiTransmissionInhibitScanner = original.uiTransmissionInhibitScanner;
			this.byTransmissionInhibitTarget = original.byTransmissionInhibitTarget;
			this.byTransportClass_Trigger = original.byTransportClass_Trigger;
			this.byTimeoutMultiplier = original.byTimeoutMultiplier;
			this.usOTConnectionParams = original.usOTConnectionParams;
			this.usTOConnectionParams = original.usTOConnectionParams;
			this.usConnectionFlags = original.usConnectionFlags;
			//sizes stored in usTOConnectionParams, usOTConnectionParams (!) with
			// assumption that the realtime format is assigned already
			this.uiTOSize = original.uiTOSize;
			this.uiOTSize = original.uiOTSize;
		}
		
		/// <summary>
		/// Configures a connection that declares support for every option in the EDS words, with
		/// fixed-size, scheduled, class 1 client settings and zero payload sizes.
		/// </summary>
		public void GenericConnection()
		{
			this.bGenericConnection = true;
			this.stConnectionName = Strings.GenericConnection;

			// Formats are set before the sizes at the end, so those sizes are stored with the
			// right header bytes.
			this.OTRealTimeFormat = RealTimeFormatType.RUN_IDLE_32BIT;
			this.TORealTimeFormat = RealTimeFormatType.PURE_DATA;
			
			this.OTTransmissionType = TransmissionType.FIXED;
			this.TOTransmissionType = TransmissionType.FIXED;
			
			this.OTPriority = ConnectionPriority.SCHEDULED;
			this.OTEDSPriority = ConnectionPriority.SCHEDULED;
			this.TOPriority = ConnectionPriority.SCHEDULED;
			this.TOEDSPriority = ConnectionPriority.SCHEDULED;
			this.TransportClass = 1;

			// Only CLASS_1 is true, so this sets bit 1 and clears transport class bits 0 and 2 to
			// 6.
			this.SupportedTransportClasses = new TransportClasses { CLASS_1 = true };
			
			this.OTRedundantOwner = false;
			this.TORedundantOwner= false;
			
			this.Direction = ConnectionDirection.CLIENT;
			this.EDSConnectionDirection = ConnectionDirection.CLIENT;
			// Stores 0 + 2 + 4 = 6 in the O->T size bits under RUN_IDLE_32BIT and 0 + 2 = 2 for
			// T->O under PURE_DATA; both getters then return 0.
			this.uiOTSize = 0;
			this.uiTOSize = 0;
			
			this.SupportsTriggerApplication = true;
			this.SupportsTriggerCoS = true;
			this.SupportsTriggerCyclic = true;
			
			this.OTMulticastSupported = true;
			this.OTPoint2PointSupported = true;
			this.TOMulticastSupported = true;
			this.TOPoint2PointSupported = true;
			this.OTNullSupported = true;
			this.TONullSupported = true;
			this.OTVariableSizeSupported = true;
			this.OTFixedSizeSupported = true;
			this.TOVariableSizeSupported = true;
			this.TOFixedSizeSupported = true;
			this.bTOSizeValid = true;
			this.bOTSizeValid = true;
		}

		/// <summary>
		/// Overloads rather than overrides object.Equals, so collections that call object.Equals do
		/// not use it. This instance's ConnectionPath must be non-null, or the call throws.
		/// </summary>
		public bool Equals(EthernetIPConnection connectionToCheck)
		{
			// if the path equal it's the same connection
			return this.ConnectionPath.Equals(connectionToCheck.ConnectionPath);
		}
		
		/// <summary>
		/// Empty format strings never match. Two connections match when their non-empty O-&gt;T
		/// formats are equal or their non-empty T-&gt;O formats are equal, even if the other pair
		/// differs.
		/// </summary>
		public bool EqualsFormat(EthernetIPConnection connectionToCheck)
		{
			// Bug#2529 Importing EDS creates duplicate connection paths (EtherNet/IP)
			// return true for similar connections
			// checked that the OTFormat or TO Format is the same in each connection
			if(stOTFormat != String.Empty && connectionToCheck.stOTFormat != String.Empty && stOTFormat == connectionToCheck.stOTFormat)
			{
				return true;
			}
			if(stTOFormat != String.Empty && connectionToCheck.stTOFormat != String.Empty && stTOFormat == connectionToCheck.stTOFormat)
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Always replaces ConnectionPath with a new EPath and hands the line in its original case
		/// to SetEPath. On failure the previous path is already gone.
		/// </summary>
		public bool ParseConfigurationEPath(String stLine)
		{
			this.ConnectionPath = new EPath();
			String stLineLow = stLine.ToLowerInvariant();
			String[] stProps2 = stLineLow.Split(' ');
			if(!this.ConnectionPath.SetEPath(stLine, false))
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Reads the comma-separated fields by position: 0 and 1 the EDS words, 2 and 5 the RPIs,
		/// 3/4 and 6/7 the size and format pairs, 8/9 and 10/11 the config pairs, then name, help
		/// string and path. Fields after 14 are ignored. The result is false when the path fails or
		/// there are fewer than five fields.
		/// </summary>
		public bool ParseConnectionLine(String stLine, CIPEDSFile edsfile)
		{
			string[] stProps = CIPHelper.SplitLine(stLine);
			int nFieldNr = 0;
			uint size = 0;
			// caution: CIPParameter from helper and this one in connection must neveer be mixed up, when executing
			//  AddParamToAssembly with param set to ref config1Parameter
			this.byConfigData = null;
			NumberStyles style = NumberStyles.None;
			
			foreach(string stProp in stProps)
			{
				string stRawProp = stProp.Trim();
				// Only a lowercase "0x" prefix switches to hex parsing; any other text is parsed
				// as a decimal integer.
				if(stRawProp.StartsWith("0x"))
				{
					style = NumberStyles.HexNumber;
					stRawProp = stProp.Replace("0x", "");
				} 
				else 
				{
					style = NumberStyles.Integer;
				}
				
				switch(nFieldNr)
				{
					case 0: // TriggerTransportClassMask
						// On a parse failure TryParse sets the out value to 0, clearing every
						// trigger, class and application bit.
						uint.TryParse(stRawProp, style, null, out this.uiEDSTriggerTransportMask);
						break;
					case 1: // ConnectionParams
						uint.TryParse(stRawProp, style, null, out this.uiEDSConnectionParams);
						break;
					case 2: // OTRPIRate i.e. get a Tag
						CIPParameter tag = null;
						// TryParseValue may resolve the text through the EDS file, returning the
						// matching parameter in tag; its success sets bOTRPIValid.
						this.bOTRPIValid = edsfile.TryParseValue(stRawProp, style, ref this.uiOTRPI, ref tag, false);
						// convert usec to msec
						this.uiOTRPI = this.uiOTRPI/1000;
						// Example: a tag with minimum 1000 and maximum 100000 microseconds gives a
						// range of 1 to 100 ms, and an RPI of 500000 microseconds becomes 500 ms,
						// which is clamped down to 100.
						if(tag != null)
						{	// if it's an tag value not static like 5000
							// use the ranges from that tag considering units (usec)
							if(uint.TryParse(tag.stMinimum, out this.uiMinOTRPI))
							{
								// convert usec to msec
								this.uiMinOTRPI = this.uiMinOTRPI/1000;
							} 
							else 
							{
								// Fallback when the tag's minimum text is not a plain number.
								this.uiMinOTRPI = 1;
							}
							if(uint.TryParse(tag.stMaximum, out this.uiMaxOTRPI))
							{
								// convert usec to msec
								this.uiMaxOTRPI = this.uiMaxOTRPI/1000;
							} 
							else 
							{
								this.uiMaxOTRPI = MAXRPI;
							}
							// check range of actual values
							if(this.uiOTRPI > this.uiMaxOTRPI)
							{
								this.uiOTRPI = this.uiMaxOTRPI;
							}
							if(this.uiOTRPI < this.uiMinOTRPI)
							{
								this.uiOTRPI = this.uiMinOTRPI;
							}
						}
						break;
					case 3: // OTSize
					// The size and format fields share the same handling: either may resolve a
					// size and set bOTSizeValid, but only field 4 stores its text as the format.
					case 4: // OTFormat
						bool bOTSizeFound = edsfile.TryParseValue(stRawProp, style, ref size, ref this.OTParameter, false);
						if(bOTSizeFound)
						{
							this.bOTSizeValid |= bOTSizeFound;
							// Field 3 sets bOTSizeParamValid, so field 4 overwrites the size only
							// when field 3 did not resolve one. The flag is not reset on entry, so
							// it carries over when the same instance is parsed again.
							if(!this.bOTSizeParamValid)
							{	// set size only if not already set by a parameter with sizeparams
								// The setter adds header bytes for the O->T format currently in
								// usConnectionFlags; parsing does not change that format.
								this.uiOTSize = size;
							}
						}
						if(nFieldNr == 4)
						{	// assign format independent from success
							this.stOTFormat = stRawProp;
						}
						else
						{	// assign size valid flag only if not Format (OTSize or TOSize in EDS)
							this.bOTSizeParamValid = bOTSizeFound;
						}
						break;
					case 5: // TORPIRate i.e. get a Tag
						tag = null;
						// Same microsecond-to-millisecond conversion and tag-range clamping as the
						// O->T RPI in field 2.
						this.bTORPIValid = edsfile.TryParseValue(stRawProp, style, ref this.uiTORPI, ref tag, false);
						// convert usec to msec
						this.uiTORPI = this.uiTORPI/1000;
						if(tag != null)
						{	// if it's an tag value not static like 5000
							// use the ranges from that tag considering units (usec)
							if(uint.TryParse(tag.stMinimum, out this.uiMinTORPI))
							{
								// convert usec to msec
								this.uiMinTORPI = this.uiMinTORPI/1000;
							} 
							else 
							{
								this.uiMinTORPI = 1;
							}
							if(uint.TryParse(tag.stMaximum, out this.uiMaxTORPI))
							{
								// convert usec to msec
								this.uiMaxTORPI = this.uiMaxTORPI/1000;
							} 
							else 
							{
								this.uiMaxTORPI = MAXRPI;
							}
							if(this.uiTORPI > this.uiMaxTORPI)
							{
								this.uiTORPI = this.uiMaxTORPI;
							}
							if(this.uiTORPI < this.uiMinTORPI)
							{
								this.uiTORPI = this.uiMinTORPI;
							}
						}
						break;
					case 6: // TOSize
					case 7: // TOFormat
						// Same precedence between size field 6 and format field 7 as for fields 3
						// and 4.
						bool bTOSizeFound = edsfile.TryParseValue(stRawProp, style, ref size, ref this.TOParameter, false);
						if(bTOSizeFound)
						{
							this.bTOSizeValid |= bTOSizeFound;
							if(!this.bTOSizeParamValid)
							{	// set size only if not already set by a parameter with sizeparams
								this.uiTOSize = size;
							}
						}
						if(nFieldNr == 7)
						{	// assign format independent from success
							this.stTOFormat = stRawProp;
						}
						else
						{	// see above OTSize/OTFormat
							this.bTOSizeParamValid = bTOSizeFound;
						}
						break;
					case 8: // ConfigSize1, Config Assemly 1 or O0, 1
					case 9: // ConfigAssemblyInstance1
						// This overload resolves only a size; the assembly and parameter are
						// looked up separately below by the same text.
						bool bConfig1SizeFound = edsfile.TryParseValue(stRawProp, style, ref size, true);
						if(bConfig1SizeFound)
						{
							if(!this.bConfig1SizeParamValid)
							{ 	// set size only if not already set by a parameter with sizeparams
								this.uiConfigSize1 = size;
								// Provisional buffer. It is rebuilt at combined length after the
								// loop whenever any config size is non-zero.
								this.byConfigData = new byte[this.uiConfigSize1];
							}
							// loading parameters occurs after adding assemblies, 
							//  this is also suitable for parameters as sizepath
							if(stRawProp != String.Empty)
							{
								// Both lookups use the same text, so either, both or neither may
								// come back null.
								this.config1Assembly = edsfile.GetAssembly(stRawProp);
								this.config1Parameter = edsfile.GetParam(stRawProp);
							}
						}
						if(nFieldNr == 8)
						{
							// Only field 8 sets the latch, so a size found there wins over field
							// 9.
							this.bConfig1SizeParamValid = bConfig1SizeFound;
						}
						break;
					case 10: // ConfigSize2, Config Assembly 2 or O1, 1
					case 11: // ConfigInstance2
						bool bConfig2SizeFound = edsfile.TryParseValue(stRawProp, style, ref size, true);
						if(bConfig2SizeFound)
						{
							if(!this.bConfig2SizeParamValid)
							{ 	// set size only if not already set by a parameter with sizeparams
								this.uiConfigSize2 = size;
								// A non-null buffer means fields 8 or 9 allocated one, so room is
								// made for both blocks.
								if(this.byConfigData != null)
								{
									// not first assembly
									this.byConfigData = new byte[this.uiConfigSize1 + this.uiConfigSize2];
								}
								else
								{
									this.byConfigData = new byte[this.uiConfigSize2];
								}
							}
							// loading parameters occurs after adding assemblies, 
							//  this is also suitable for parameters as sizepath
							if(stRawProp != String.Empty)
							{
								this.config2Assembly = edsfile.GetAssembly(stRawProp);
								this.config2Parameter = edsfile.GetParam(stRawProp);
							}
						}
						if(nFieldNr == 10)
						{
							this.bConfig2SizeParamValid = bConfig2SizeFound;
						}
						break;
					case 12: // ConnectionName
						// Quotes are stripped from the untrimmed field text.
						this.stConnectionName = stProp.Replace("\"", "");
						break;
					case 13: // HelpStringReference
						this.stHelpString = stProp.Replace("\"", "");
						break;
					case 14: // ConnectionCircuitPath
						this.ConnectionPath = new EPath();
						// Placeholders are resolved against the EDS file before parsing. A failure
						// returns false with fields 0 to 13 already applied to this instance.
						string constraintPath = stProp.Replace("\"", "");
						
						if(!CIPHelper.ResolvePlaceholders(ref constraintPath, edsfile) || 
						   !this.ConnectionPath.SetEPath(constraintPath, false))
						{
							return false;
						}
						break;
				}
				nFieldNr++;
			}
			
			// check the number of fields found to return true
			if(stProps.Length > 4)
			{
				// determinate length of configuration	
				// decussion whether to allocate buffer always Item#2469
				// solved by Check of this.uiConfigSizePath != 0 instead of  this.byConfigData != null
				bool bSizeFound = false;
				// Reached only with at least five fields. Both buffers get the combined length;
				// for example, sizes 4 and 6 give 10-byte buffers with the second block starting
				// at byte 4.
				if(this.uiConfigSize1 > 0 || this.uiConfigSize2 > 0)
				{
					bSizeFound = true;
					this.byDefData = new byte[this.uiConfigSize1 + this.uiConfigSize2];
					this.byConfigData = new byte[this.uiConfigSize1 + this.uiConfigSize2];
				}
				
				// set default data from config parameter
				if(this.uiConfigSize1 > 0)
				{
					// The first block's defaults start at bit offset 0; a named config parameter
					// is applied before the assembly's own parameters.
					if(this.config1Parameter != null)
					{
						CIPParameter param = this.config1Parameter;
						this.SetParameterDefault(0, param);
					}
					if(this.config1Assembly != null)
					{
						// the parameters should be specified by config parameter but there are exceptions
						if(this.config1Assembly.AssemblyParameters.Count > 0)
						{
							foreach(CIPParameter param in this.config1Assembly.AssemblyParameters)
							{
								this.SetParameterDefault(0, param);
							}
						}
					}
				}
				
				// set default is only move the data, no compatibility problems
				if(this.uiConfigSize2 > 0)
				{
					if(this.config2Parameter != null)
					{
						CIPParameter param = this.config2Parameter;
						// The bit offset uiConfigSize1*8 becomes byte offset uiConfigSize1 inside
						// SetParameterDefault. With a first size of 4, this gives offset 32, so
						// writes start at byte 4.
						this.SetParameterDefault(this.uiConfigSize1*8, param);
					}
					if(this.config2Assembly != null)
					{
						if(this.config2Assembly.AssemblyParameters.Count > 0)
						{
							foreach(CIPParameter param in this.config2Assembly.AssemblyParameters)
							{
								this.SetParameterDefault(this.uiConfigSize1*8, param);
							}
						}
					}
					
				}
				// copy default data into configdata
				if(bSizeFound)
				{
					// Both arrays have the same length here, so the copy always fits.
					this.byDefData.CopyTo(this.byConfigData, 0);
				}

				// overwrite values from Vol.1 3-5.6.2.3 and 3-5.6.2.6
				// see also CIPEDSFile.GetConnection which does this already 
				//  for the standard connections
				// if priority is not specified it is Scheduled
				this.OTPriority = OTEDSPriority;
				this.TOPriority = TOEDSPriority;
				
				// Bit 7 of byTransportClass_Trigger follows bit 31 of the EDS mask.
				this.Direction = this.EDSConnectionDirection;
				// A redundant-owner application type sets bit 15 in both directions, and any other
				// type clears both.
				if(this.EDSConnectionApplicationType == ApplicationType.REDUNDANTOWNER)
				{
					this.OTRedundantOwner = true;
					this.TORedundantOwner = true;
				}
				else
				{
					this.OTRedundantOwner = false;
					this.TORedundantOwner = false;
				}
				
				// Class 1 is preferred, then class 0; when neither bit is declared the class falls
				// back to 1.
				if(this.SupportedTransportClasses.CLASS_1)
				{
					this.TransportClass = 1;
				}
				else if(this.SupportedTransportClasses.CLASS_0)
				{
					this.TransportClass = 0;
				} 
				else 
				{
					this.TransportClass = 1;
				}
				return true;
			} 
			else 
			{ // file corrupt
				return false;
			}
		}//ParseConnectionLine
		
		/// <summary>
		/// Writes the parameter's default into byDefData at byte uiBitOffset/8 + uiOffset/8. For
		/// example, bit offset 32 and uiOffset 16 give byte 6. Read-only parameters are skipped. A
		/// non-numeric default is written as 0 using the parameter's DataType. byDefData must
		/// already be allocated and long enough.
		/// </summary>
		private void SetParameterDefault(uint uiBitOffset, CIPParameter param)
		{
			if(!param.IsReadonly)
			{
				byte bdata = byDefData[uiBitOffset/8+(param.uiOffset/8)];
				long lDefault = 0;
				long.TryParse(param.stDefault, out lDefault);
				DataType dataType = param.DataType;
				PrmDataUtil.SetValue(byDefData, uiBitOffset/8+(param.uiOffset/8), dataType, lDefault);			
			}
		}//SetParameterDefault
		
		/// <summary>
		/// Starts from OTParameter's maximum and falls back to 511 when that is missing, zero,
		/// unparsable or above 511. It then subtracts 4 for RUN_IDLE_32BIT and 2 for class 1. For
		/// example, a maximum of 600 with both gives 511 - 4 - 2 = 505, and the size setter turns
		/// 505 back into 511.
		/// </summary>
		public uint MaximumOTSize
		{
			get
			{	// check the size constraints and adjust size
				uint uiMaxOTSize = 0;
				if(this.OTParameter != null)
				{
					uint.TryParse(this.OTParameter.stMaximum, out uiMaxOTSize);
				}
				// limitation for all transports
				if(uiMaxOTSize > 511 || uiMaxOTSize == 0)
				{
					uiMaxOTSize = 511;
				}
				// Bug#3707 and #3703, real time format and class 1 reduce maximum size
				RealTimeFormatType realTimeFormat = this.OTRealTimeFormat;
				if(realTimeFormat == RealTimeFormatType.RUN_IDLE_32BIT)
		        {
					uiMaxOTSize -= 4;
				}
				if(TransportClass == 1)
		        {
					uiMaxOTSize -= 2;
				}
				return uiMaxOTSize;
			}
			
		}
		
		/// <summary>
		/// Same limit calculation as MaximumOTSize, applied to TOParameter and the T-&gt;O
		/// real-time format.
		/// </summary>
		public uint MaximumTOSize
		{
			get
			{	// check the size constraints and adjust size
				uint uiMaxTOSize = 0;
				if(this.TOParameter != null)
				{
					uint.TryParse(this.TOParameter.stMaximum, out uiMaxTOSize);
				}
				// limitation for all transports
				if(uiMaxTOSize > 511 || uiMaxTOSize == 0)
				{
					uiMaxTOSize = 511;
				}
				// Bug#3707 and #3703, real time format and class 1 reduce maximum size
				RealTimeFormatType realTimeFormat = this.TORealTimeFormat;
				if(realTimeFormat == RealTimeFormatType.RUN_IDLE_32BIT)
		        {
					uiMaxTOSize -= 4;
				}
				if(TransportClass == 1)
		        {
					uiMaxTOSize -= 2;
				}
				return uiMaxTOSize;
			}
			
		}
		
		/// <summary>
		/// 0 when there is no TOParameter or its minimum text is not a number.
		/// </summary>
		public uint MinimumTOSize
		{
			get
			{
				uint uiMinTOSize = 0;
				if(this.TOParameter != null)
				{
					uint.TryParse(this.TOParameter.stMinimum, out uiMinTOSize);
				}
				return uiMinTOSize;
			}
		}
		
		/// <summary>
		/// 0 when there is no OTParameter or its minimum text is not a number.
		/// </summary>
		public uint MinimumOTSize
		{
			get
			{
				uint uiMinOTSize = 0;
				if(this.OTParameter != null)
				{
					uint.TryParse(this.OTParameter.stMinimum, out uiMinOTSize);
				}
				return uiMinOTSize;
			}
		}
	}
}
