/*
 * Turns a native gateway driver's description into a managed driver object and translates between
 * managed and native parameter sets. The constructor reads the driver's array of native parameter
 * definitions into descriptions, taking the connection timeout from one of them. CreateParams
 * builds a managed parameter set from those descriptions' defaults. BuildParamsList later copies
 * the user's values into unmanaged memory in the native PARAMLIST layout. The file also holds a
 * lazily created "Online" message category and a message type carrying only text and severity.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;

using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Online.GwClient;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.PInvoke;

namespace PELTELOR.ElreVia.DefaultGatewayClient
{
	//
	// The Driver/Factory class.
	//
	public class GatewayDriver:
        IGatewayDriver2
	{
		/// <summary>
		/// Filled once by the constructor, in the order of the native definition list; later
		/// methods read it but do not change it.
		/// </summary>
		private IGatewayParamDescription2[]                 _paramsDescription;
		private Guid                                        _guidDriver;
		private String                                      _stName;
		private UInt32                                      _uiDriverId;
		private int                                         _nMinPingInterval;
        /// <summary>
        /// Stays -1 unless a "ConnectTimeSeconds" definition is present, so
        /// ConnectionTimeoutSeconds can return -1.
        /// </summary>
        private int                                         _nTimeout;            
            
        #region IGatewayDriver Members

        /// <summary>
        /// Returns the internal array itself, typed as the base interface.
        /// </summary>
        public IGatewayParamDescription[] GetParameterDescriptions()
        {
            return this._paramsDescription;
        }

        public Guid DriverGuid
        {
            get { return _guidDriver; }
        }

        public IDeviceAddress CreateDeviceAddress()
        {
            return new DeviceAddress();
        }

        public IDeviceAddress CreateDeviceAddress(String stAddress)
        {
            return new DeviceAddress(stAddress);
        }

        public IGatewayParams CreateParams()
        {
            // Each parameter starts with its description's default, so a default of null later
            // reaches the missing-value check in BuildParamsList.
            IGatewayParams parameters = SystemInstances.OnlineMgr.CreateGatewayParams();

            foreach( IGatewayParamDescription curParamDescription in _paramsDescription)
            {
                parameters[curParamDescription.Id] = curParamDescription.Default;
            }
            return parameters;
        }

        public String Name
        {
            get { return _stName; }
        }

        public int MinPingInterval
        {
            get
            {
                return _nMinPingInterval;
            }
        }

        public int ConnectionTimeoutSeconds
        {
            get
            {
                return _nTimeout;
            }
        }

        #endregion

        /// <summary>
        /// Copies the native definitions into managed descriptions; a count of 0 gives an empty
        /// description array.
        /// </summary>
        internal GatewayDriver(uint hDriver, GUID guid, String stName, PARAMDEFLIST paramDefs, int nMinPingInterval) 
        {
            this._guidDriver = GUIDConverter.ToGuid(guid);
            this._uiDriverId = hDriver;
            this._stName = stName;
            this._nMinPingInterval = nMinPingInterval;
            this._nTimeout = -1;

			_paramsDescription = new IGatewayParamDescription2[paramDefs.nNumParams];
			for( int nIndex = 0; nIndex < paramDefs.nNumParams; nIndex++)
			{
				// The address is base + size × index. For example, with a 24-byte struct, index 2
				// starts 48 bytes in. ToInt64 keeps addresses that do not fit in 32 bits.
				IntPtr                          pParamDefinition =
					new IntPtr(paramDefs.pParams.ToInt64() + Marshal.SizeOf(typeof(PARAMETERDEFINITION)) * nIndex);
				PARAMETERDEFINITION             paramDef = new PARAMETERDEFINITION();
				// The struct is copied out of native memory, so the descriptions do not depend on
				// the native list afterwards.
				paramDef = (PARAMETERDEFINITION)Marshal.PtrToStructure(pParamDefinition, typeof(PARAMETERDEFINITION));
				_paramsDescription[nIndex] = new GatewayParamDescription(ref paramDef);
                _paramsDescription[nIndex].ReadOnly = false;

                // Special handling in ElreVia framework - read connection timeout from driver.
                if( paramDef.name == "ConnectTimeSeconds")
                {
                    // The timeout is read as a 32-bit integer from the definition's default-value
                    // pointer, and the parameter is made read-only.
                    _nTimeout = Marshal.ReadInt32(paramDef.pDefaultValue);
                    _paramsDescription[nIndex].ReadOnly = true;
                }
			}
        }

        // Internal methods
        internal void BuildParamsList(IGatewayParams parameters, 
									  ref PARAMLIST paramList)
		{
			paramList.nNumParams = 0;
			// The array has room for every description, but nNumParams counts only the entries
			// actually filled.
			paramList.paramsList = new PARAMETER[_paramsDescription.Length];
			int nParamIndex = 0;
			foreach( IGatewayParamDescription2 curParamDescription in _paramsDescription)
			{
				// A missing value throws, except for a parameter named "Timeout", which is skipped
				// without using a slot.
				if( parameters[curParamDescription.Id] == null)
				{
                    // Skip timeout...
                    if (curParamDescription.Name != "Timeout")
                    {
                        // The message includes the parameter's name and id.
                        throw new GWConnectParamsException(
                            String.Format(Strings.ErrParameterValueMissing, curParamDescription.Name, curParamDescription.Id),
                            GWConnectParamsException.Type.InvalidArgument);
                    }
				}
				else
				{
					// Filled slots stay packed: with descriptions A, Timeout (null), B, A goes to
					// index 0 and B to index 1, nNumParams becomes 2, and the array length stays
					// 3.
					paramList.paramsList[nParamIndex] = new PARAMETER();
					paramList.paramsList[nParamIndex].dwParamId = (UInt32) curParamDescription.Id;
					// convert ParamType to DWORD!!!
					paramList.paramsList[nParamIndex].dwType     = (UInt32)curParamDescription.ParamType; 
					// Each case unboxes to the exact managed type, so a value of another boxed
					// type throws InvalidCastException. Each case writes into newly allocated
					// unmanaged memory, none of which this method frees.
					switch( curParamDescription.ParamType)
					{
						case ParamType.ParamInteger:    
							paramList.paramsList[nParamIndex].pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)));
							Marshal.WriteInt32(paramList.paramsList[nParamIndex].pValue, (Int32)parameters[curParamDescription.Id]);
							break;

						case ParamType.ParamDWord:      
							paramList.paramsList[nParamIndex].pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(UInt32)));
							// Unsigned values are written with their bit pattern unchanged: UInt32
							// 0xFFFFFFFF is written as Int32 -1, which is the same four bytes.
							Marshal.WriteInt32(paramList.paramsList[nParamIndex].pValue, (Int32)(UInt32)parameters[curParamDescription.Id]);
							break;

						case ParamType.ParamShort:      
							paramList.paramsList[nParamIndex].pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int16)));
							Marshal.WriteInt16(paramList.paramsList[nParamIndex].pValue, (Int16)parameters[curParamDescription.Id]);
							break;

						case ParamType.ParamUnsignedShort:
							paramList.paramsList[nParamIndex].pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(UInt16)));
							Marshal.WriteInt16(paramList.paramsList[nParamIndex].pValue, (Int16)(UInt16)parameters[curParamDescription.Id]);
							break;

						case ParamType.ParamChar:       
							paramList.paramsList[nParamIndex].pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Byte)));
							Marshal.WriteByte(paramList.paramsList[nParamIndex].pValue, (byte)parameters[curParamDescription.Id]);
							break;

						case ParamType.ParamSignedChar: 
							paramList.paramsList[nParamIndex].pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Byte)));
							// An SByte of -1 becomes byte 255, again keeping the bit pattern.
							Marshal.WriteByte(paramList.paramsList[nParamIndex].pValue, (byte)(SByte)parameters[curParamDescription.Id]);
							break;

						case ParamType.ParamBool:
							paramList.paramsList[nParamIndex].pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)));
							// A boolean is written as a 4-byte integer, 1 for true and 0 for
							// false.
							int intValue = ((Boolean)parameters[curParamDescription.Id])?1:0;
							Marshal.WriteInt32(paramList.paramsList[nParamIndex].pValue, intValue);
							break;

						case ParamType.ParamAnsiStringSz:        //ANSI-String terminated by 0
							// The ANSI and Unicode cases allocate a copy of the string with its
							// zero terminator.
							paramList.paramsList[nParamIndex].pValue = Marshal.StringToHGlobalAnsi((String)parameters[curParamDescription.Id]);
							break;

						case ParamType.ParamUnicodeStringSz:    //UNICODE-String terminated by 0
							paramList.paramsList[nParamIndex].pValue = Marshal.StringToHGlobalUni((String)parameters[curParamDescription.Id]);
							break;
						
						// Any other type stops the whole build with an Unknown-type exception.
						default :
							throw new GWConnectParamsException(String.Format(Strings.ErrParameterTypeUnknown, curParamDescription.Id, (int)curParamDescription.ParamType),
								GWConnectParamsException.Type.Unknown);
					}
					paramList.nNumParams++;
					nParamIndex++;
				}
			}

        }

        internal uint Id
        {
            get { return _uiDriverId; }
        }
    }

    [TypeGuid("{84841b51-ac83-4269-b219-0c147abec8b6}")]
    internal class OnlineMessageCategory : IMessageCategory
    {
        static OnlineMessageCategory _instance = null;
        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        internal static OnlineMessageCategory Singleton
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new OnlineMessageCategory();
                }
                return _instance;
            }
        }

        #region Members of IMessageCategory

        public string Text
        {
            get { return "Online"; }
        }

        public Icon Icon
        {
            get { return null; }
        }

        #endregion
    }

    /// <summary>
    /// A message with no source location: its handle and position members return -1, the object
    /// GUID is empty and the length is 0.
    /// </summary>
    internal class OnlineMessage : IMessage
    {
        Severity _severity;
        string _stText;

        public OnlineMessage(string stText, Severity severity)
        {
            _stText = stText;
            _severity = severity;
        }

        #region Members of IMessage

        public int ProjectHandle
        {
            get { return -1; }
        }

        public Guid ObjectGuid
        {
            get { return Guid.Empty; }
        }

        public long Position
        {
            get { return -1; }
        }

        public short PositionOffset
        {
            get { return -1; }
        }

        public short Length
        {
            get { return 0; }
        }

        public string Text
        {
            get { return _stText; }
        }

        public Severity Severity
        {
            get { return _severity; }
        }

        #endregion

    }
}
