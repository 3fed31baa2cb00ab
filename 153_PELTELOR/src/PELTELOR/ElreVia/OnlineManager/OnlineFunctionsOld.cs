using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;

using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.Core.LanguageModel;


namespace PELTELOR.ElreVia.OnlineManager
{
	/// <summary>
	/// Static helper functions for the Online Manager
	/// </summary>
	internal static class MonH
	{
		/// <summary>
		/// Holds the TargetProps for each device object guid. An entry stays until that device logs
		/// out.
		/// </summary>
		private static System.Collections.Generic.IDictionary<Guid, TargetProps> s_targetProps;
		static MonH()
		{
			// The handler is registered when MonH is first used. Dropping the entry on logout
			// makes the next DetermineTargetProps query the code generator and runtime again.
			SystemInstances.OnlineMgr.AfterDeviceLogout += new AfterDeviceLogoutEventHandler(AfterDeviceLogout);
			s_targetProps = new Dictionary<Guid, TargetProps>();
		}

		public static void AfterDeviceLogout(object sender, Core.Online.OnlineEventArgs e)
		{
			s_targetProps.Remove(e.GuidObject);
		}

		/// <summary>
		/// A device without IOnlineDevice10 yields Guid.Empty, which turns off caching in
		/// DetermineTargetProps.
		/// </summary>
		private static Guid GetDeviceGuid(IOnlineDevice onlDev)
		{
			IOnlineDevice10 od = onlDev as IOnlineDevice10;
			if (od == null) return Guid.Empty;

			return od.DeviceObjectGuid;
		}

		/// <summary>
		/// TargetProps is a value type, so a caller changing a returned copy leaves the cached
		/// entry untouched.
		/// </summary>
		public struct TargetProps
		{
			public TargetByteOrder targetByteOrder;
			public int nPointerSizeBytes;
			public bool bByteSupport;
			public Version vRuntimeIdentification;
		}

		/// <summary>
		/// Gives the byte order encoded as LanguageModel.ByteOrder enumeration
		/// </summary>
		/// <param name="boTarget">target byte order</param>
		/// <returns>LanguageModel.ByteOrder</returns>
		public static ByteOrder TargetByteOrderToByteOrder(TargetByteOrder boTarget)
		{
			switch (boTarget)
			{
				// Unknown values and native order are treated as little-endian.
				default:
				case TargetByteOrder.NativeByteOrder:
				case TargetByteOrder.LittleEndian:
					return ByteOrder.LittleEndian;
				case TargetByteOrder.MotorolaBitOrder:
					return ByteOrder.BigEndian;
			}
		}
		
		/// <summary>
		/// Determines the relevant characteristics of the target
		/// </summary>
		/// <param name="onlDev">Current online device</param>
		/// <returns>target properties</returns>
		public static TargetProps DetermineTargetProps(IOnlineDevice onlDev)
		{
			Guid deviceGuid = GetDeviceGuid(onlDev);
			TargetProps tp;
			// Properties are cached only for a non-empty guid. Without a guid, the defaults below
			// are rebuilt on every call.
			if (deviceGuid != Guid.Empty && s_targetProps.TryGetValue(deviceGuid, out tp))
				return tp;

			// The defaults are little-endian, 4-byte pointers, byte access and runtime 1.0.0.0.
			// They stay in place when there is no ICodegenerator3 or when a query throws.
			tp.targetByteOrder = TargetByteOrder.LittleEndian;
			tp.nPointerSizeBytes = 4;
			tp.bByteSupport = true;
			tp.vRuntimeIdentification = new Version(1, 0, 0, 0);
			
			if (deviceGuid != Guid.Empty)
			{
				// Any exception is swallowed. Fields set before the throw keep their values, and
				// that result is cached like a complete one.
				try
				{
					ICodegenerator3 cg = TMH.CreateCodegenerator(deviceGuid, false) as ICodegenerator3;
					if (cg != null)
					{
						if (cg.GetProperty(CodegeneratorProperties.Cg64Bit))
							tp.nPointerSizeBytes = 8;
						if (cg.GetProperty(CodegeneratorProperties.CgShortMemoryAlignment))
							tp.bByteSupport = false;
						if (cg.MotorolaByteOrder)
							tp.targetByteOrder = TargetByteOrder.MotorolaBitOrder;
					}
					tp.vRuntimeIdentification = TMH.GetRuntimeIdentification(deviceGuid);
				}
				catch { }
				
				s_targetProps.Add(deviceGuid, tp);
			}

			return tp;
		}
		
		/// <summary>
		/// Returns the size of the value in terms of bytes
		/// </summary>
		/// <param name="ai"></param>
		/// <param name="bByteSupport"></param>
		/// <returns></returns>
		public static int GetByteSize(IAddressInfo ai, bool bByteSupport)
		{
			// this is a workaround for the case where only bit access is supported
			if (ai.Size == 0)
			{
				// Size 0 means bit-only access. Such a value is read as 2 bytes when the target
				// lacks byte support (short memory alignment), otherwise as 1 byte.
				if (!bByteSupport)
					return 2;

				return 1;
			}

			return ai.Size;
		}

		/// <summary>
		/// Translates a monitoring error code to a variable monitoring state
		/// </summary>
		/// <param name="err">Monitoring error</param>
		/// <returns>variable monitoring state</returns>
		public static VarRefState TranslateMonitoringError(MonitoringErrorCode err)
		{
			// NoBP and NoApp map to differently named states. Any code not listed becomes Unknown.
			switch (err)
			{
				case MonitoringErrorCode.OK:
					return VarRefState.Valid;
				case MonitoringErrorCode.InvalidArea:
					return VarRefState.InvalidArea;
				case MonitoringErrorCode.UnsupportedDataType:
					return VarRefState.UnsupportedDataType;
				case MonitoringErrorCode.NoBP:
					return VarRefState.InvalidIP;
				case MonitoringErrorCode.InvalidPointer:
					return VarRefState.InvalidPointer;
				case MonitoringErrorCode.NestingDepth:
					return VarRefState.NestingDepth;
				case MonitoringErrorCode.ConsistencyError:
					return VarRefState.ConsistencyError;
				case MonitoringErrorCode.BufferSizeExceeded:
					return VarRefState.BufferSizeExceeded;
				case MonitoringErrorCode.InvalidIndex:
					return VarRefState.InvalidIndex;
				case MonitoringErrorCode.UnsupportedOperator:
					return VarRefState.UnsupportedOperator;
				case MonitoringErrorCode.OperationDenied:
					return VarRefState.OperationDenied;
				case MonitoringErrorCode.Exception:
					return VarRefState.Exception;
				case MonitoringErrorCode.StackOverflow:
					return VarRefState.StackOverflow;
				case MonitoringErrorCode.StackUnderflow:
					return VarRefState.StackUnderflow;
				case MonitoringErrorCode.IoParam:
					return VarRefState.IoParam;
				case MonitoringErrorCode.DivisionByZero:
					return VarRefState.DivisionByZero;
				case MonitoringErrorCode.InvalidBranchOffset:
					return VarRefState.InvalidBranchOffset;
				case MonitoringErrorCode.NoApp:
					return VarRefState.InvalidVarList;
				case MonitoringErrorCode.WrongFunction:
					return VarRefState.WrongFunction;
				default:
					return VarRefState.Unknown;
			}
		}

		/// <summary>
		/// Returns wether to use new monitoring protocol from ELREVIA V3 Runtime Version 3.2.4.0 
		/// </summary>
		/// <param name="onlDev">Online device</param>
		/// <returns>true iff Version 3 monitoring protocol should be used</returns>
		public static bool UseCmpMonitor2(IOnlineDevice onlDev)
		{
			// The protocol is picked by the ValuesOnDemand property. A device without
			// IOnlineDevice5 always gets the old protocol.
			IOnlineDevice5 od5 = onlDev as IOnlineDevice5;
			return od5 != null && od5.HasProperty(TargetProperties.ValuesOnDemand);
		}

		/// <summary>
		/// Creates a monitoring service writer (either the new or the old approach)
		/// </summary>
		/// <param name="onlDev">Online device</param>
		/// <returns>new monitoring service writer</returns>
		public static IMonitoringServiceWriter CreateMonitoringServiceWriter(IOnlineDevice onlDev)
		{
			TargetProps tp = DetermineTargetProps(onlDev);

			// The old writer takes only byte support. Pointer size, runtime version and byte order
			// matter to the new writer alone.
			if (UseCmpMonitor2(onlDev))
				return new MonitoringServiceWriterNew(onlDev, tp.bByteSupport, tp.nPointerSizeBytes, tp.vRuntimeIdentification, tp.targetByteOrder);
			else
				return new MonitoringServiceWriterOld(onlDev, tp.bByteSupport);
		}

		/// <summary>
		/// Creates a monitoring service reader (either the new or the old approach)
		/// </summary>
		/// <param name="onlDev">Online device</param>
		/// <param name="expressions">List of monitoring expressions</param>
		/// <returns>new monitoring service reader</returns>
		public static IMonitoringServiceReader CreateMonitoringServiceReader(IOnlineDevice onlDev, IList<IMonitoringExpression> expressions)
		{
			TargetProps tp = DetermineTargetProps(onlDev);
            Func<ushort, IAddressInfo> fnGetVarRef = (ushort usVarId) =>
            {
				// Var ids are 1-based: id 1 is expressions[0]. The ushort is widened to int, so id
				// 0 gives -1 and returns null rather than wrapping.
				int index = usVarId - 1;

				if (index < 0 || index >= expressions.Count)
					return null;

				IAddressInfo localAi = expressions[index].VarRef.AddressInfo;

				return localAi;
			};

			if (UseCmpMonitor2(onlDev))
				return new MonitoringServiceReaderNew(fnGetVarRef, tp.bByteSupport);
			else
				return new MonitoringServiceReaderOld(fnGetVarRef, tp.bByteSupport, tp.targetByteOrder);
		}

		/// <summary>
		/// Throws for a null ai before any device lookup. The size and the byte code use the same
		/// cached target properties.
		/// </summary>
		public static IList<byte> CreateMonitoring2ReadByteCode(IOnlineDevice onlDev, IAddressInfo ai, out uint uiByteSize, out string stErrorMsg)
		{
			if (ai == null)
				throw new ArgumentNullException("ai");

			TargetProps tp = DetermineTargetProps(onlDev);
			uiByteSize = (uint)MonitoringServiceWriterNew.GetAddressInfoByteSize(ai, tp.bByteSupport);
			return MonitoringServiceWriterNew.CreateReadByteCode(ai, tp.bByteSupport, tp.nPointerSizeBytes, tp.vRuntimeIdentification, tp.targetByteOrder, out stErrorMsg);
		}
	}

	/// <summary>
	/// Wraps an expression string where an IExpression is required
	/// </summary>
	internal class RetainWatchExpression : IExpression, IExprement
	{
		String m_stExpression = string.Empty;

		internal RetainWatchExpression(String stExpression)
		{
			m_stExpression = stExpression;
		}

		#region IExpression Members

		/// <summary>
		/// Only the wrapped text carries meaning. Every other member returns null, -1 or false, or
		/// does nothing.
		/// </summary>
		public ICompiledType Type { get { return null; } }

		public int ScratchOffset { get { return -1; } }

		public bool IsStatement { get { return false; } }

		public bool IsLiteral { get { return false; } }

		public ILiteralValue Literal(IScope scope) { return null; }

		public IDataLocation DataLocation(IScope scope) { return null; }

		public ISourcePosition Position { get { return null; } }

		public IBreakpoint SetBreakpoint(int nOffset, byte bySize) { return null; }

		public IBreakpoint Breakpoint { get { return null; } }

		public IExpression Condition { get { return null; } }

		public ICodeGeneratorAttributes CGAttributes { get { return null; } set { } }

		public void AddError(string stError) { }

		public void AddWarning(string stWarning) { }
        #endregion

        #region IExprement Members

		public void AcceptVisitor(PELTELOR.ElreVia.Core.LanguageModel.IExprVisitor visitor) {}

		#endregion

		public override string ToString()
		{
			return m_stExpression;
		}

    }
	/// <summary>
	/// Workaround class to implicitely setup a target message (allow also an absolute adress)
	/// </summary>
	internal class ImplicitVarRef : IVarRef
	{
		RetainWatchExpression m_ExpressionWrapper;
		IAddressInfo m_addrInfo;

		// wrapper to use retain support

		Guid m_guidApp = Guid.Empty;

		internal ImplicitVarRef(Guid guidApplication, String stExpression, IAddressInfo addr)
		{
			m_guidApp = guidApplication;
			m_ExpressionWrapper = new RetainWatchExpression(stExpression);// no expression available, so wrap strings --> Retain implementation needs an interface of type IExpression instead of IWatchExpression
			m_addrInfo = addr;
		}

		#region IVarRef Members

		public Guid ApplicationGuid
		{
			get { return m_guidApp; }
		}

		public IExpression WatchExpression
		{
			get { return m_ExpressionWrapper; }
		}

		public bool GetFlag(VarRefFlag vrflag)
		{
			return false;
		}

		public ISourcePosition Position
		{
			get { return null; }
		}

		public IAddressInfo AddressInfo
		{
			get {return m_addrInfo; }
		}

		public object ConstantValue
		{
			get { return null; }
		}

		#endregion
	}
	/// <summary>
	/// This class is used to implicitely monitor tags, that are not contained in the Monitoring List
	/// </summary>
	class ImplicitMonitoringExpression: IMonitoringExpression
	{
		private object m_preparedValue;
		private IVarRef m_varRef;
		private byte[] m_preparedRawValue = new byte[0];

		/// <summary>
		/// Initializes a new ImplicitMonitoringExpression
		/// </summary>
		/// <param name="varRef">corresponding variable reference</param>
		internal ImplicitMonitoringExpression(IVarRef varRef)
		{
			m_varRef = varRef;
		}

		#region IMonitoringExpression Members

		public DateTime Timestamp
		{
			get { return DateTime.Now; }
		}

		public VarRefState State
		{
			// The state always reads Valid and the setter discards its value. Forced and RawValue
			// behave the same way.
			get { return VarRefState.Valid; }
			set
			{
			}
		}

		public bool Forced
		{
			get { return false; }
			set { }
		}

		public bool MonitoringSuspended
		{
			get { return true; }
		}

		public object PreparedValue
		{
			get { return m_preparedValue;  }
			set { m_preparedValue = value; }
		}

        public byte[] PreparedRawValue
        {
            get { return m_preparedRawValue; }
            set { m_preparedRawValue = value; }
        }

		public byte[] RawValue
		{
			// A fresh empty array is returned on every read.
			get { return new byte[0]; }
			set { }
		}

		public IVarRef VarRef
		{
			get { return m_varRef; }
		}

		#endregion
    }
}
