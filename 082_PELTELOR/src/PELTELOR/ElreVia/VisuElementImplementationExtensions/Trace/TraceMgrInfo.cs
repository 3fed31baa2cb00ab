/*
 * Resolves one trace expression into the address data a trace manager needs: an address-kind flag
 * plus area, offset, size, bit offset, type class and parameter or property identifiers. The
 * constructor does all the work. It either reads a parameter description through the parameter
 * helper or asks the language model manager for a variable reference and unpacks its address info.
 * A failed parameter lookup is reported to the visualization message manager and leaves the fields
 * at their defaults. The ITraceMgrInfo properties then expose the results and let callers
 * overwrite them.
 */
using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.Core.Project;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.PlotLib;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.VisuElementImplementationExtensions.PluginAccess;
using PELTELOR.ElreVia.Core.Server.VisuServer.Interfaces;
using PELTELOR.ElreVia.VisuInterfaceExtensions;
using PELTELOR.ElreVia.ObjectManagerUtilities;


namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace
{
	/// <summary>
	/// Every field is filled once in the constructor, and any field that no branch touches keeps
	/// its default value (zero, INPUT or UNKNOWN).
	/// </summary>
	internal sealed class TraceMgrInfo : ITraceMgrInfo
	{
		string _stVariable;
		IVarRef _varRef;
		IAbsoluteAddressInfo _absoluteAddressInfo;
		IBitAddressInfo _bitAddressInfo;
		IPropertyAddressInfo _propertyAddressInfo;

		/// <summary>
		/// Starts as INPUT; only a successfully resolved parameter switches it to PARAMETER, and
		/// only a property address switches it to PROPERTY.
		/// </summary>
		AddressFlags _addressFlags = AddressFlags.INPUT;
		uint _uiOffset;
		ushort _usArea;
		uint _uiSize;
		/// <summary>
		/// _uiParameterId and _uiModuleType are set only on the parameter path; _uiInstance is also
		/// set from the property's OffsetInstance.
		/// </summary>
		uint _uiParameterId;
		uint _uiModuleType;
		uint _uiInstance;
		/// <summary>
		/// Holds -1 for property addresses and when the absolute address reports 0xff; a variable
		/// with no address info leaves it at 0.
		/// </summary>
		int _nBitOffset;
		/// <summary>
		/// Set only from a property address, from its AreaProperty.
		/// </summary>
		uint _uiAddress;

		TypeClass _typeClass = TypeClass.UNKNOWN;

		internal TraceMgrInfo(string stVariable, Guid gdOnlineApplication, IComplexElementCallInitializeParameters initParams, IVisualElem visualElem)
		{
			if (ComponentManagerAccess.ParamHelper.IsParamLoc(stVariable))
			{
				// The stored name is the visible form, while the lookup below still uses the raw
				// string passed in.
				_stVariable = ComponentManagerAccess.ParamHelper.VisibleName(stVariable, false);
	
				string stParamError = null;
				IParamInfo paramInfo = ComponentManagerAccess.ParamHelper.GetParamInfo(stVariable);
				// Only EPS_OK copies the parameter data; every other state except EPS_PARSE builds
				// a formatted error naming the element instance and the raw expression.
				switch(paramInfo.State)
				{
					case EParamState.EPS_OK:
						_addressFlags = AddressFlags.PARAMETER;
						_uiParameterId = paramInfo.ParameterId;
						_uiModuleType = paramInfo.ModuleType;
						_uiInstance = paramInfo.Instance;
						_uiOffset = paramInfo.Offset;
						_uiSize = paramInfo.Size;
						_typeClass = paramInfo.Clazz;
						_nBitOffset = paramInfo.BitOffset;
	
						break;
					case EParamState.EPS_NOTFOUND:
						stParamError = string.Format(StringsVisuElementImplementationExtensions.TraceParameterNotFound_Error, visualElem.InstanceName, stVariable);
						break;
					// No message is built here, so after the assertion, which fires only in debug
					// builds, construction ends with default fields and no reported error.
					case EParamState.EPS_PARSE:
						Debug.Assert(false);
						break;
					case EParamState.EPS_FORMAT:
						stParamError = string.Format(StringsVisuElementImplementationExtensions.TraceInvalidParameter_Error, visualElem.InstanceName, stVariable);
						break;
					case EParamState.EPS_UNITTYPE:
						stParamError = string.Format(StringsVisuElementImplementationExtensions.TraceInvalidParameterType_Error, visualElem.InstanceName, stVariable);
						break;
					default:
						stParamError = string.Format(StringsVisuElementImplementationExtensions.TraceInvalidParameter2_Error, visualElem.InstanceName, stVariable);
						break;
				}
	
				// Returning here leaves the address fields at their defaults, so readers see an
				// INPUT entry with zero offset and size.
				if (!string.IsNullOrEmpty(stParamError))
				{
					initParams.VisuMessageManager.AddError(stParamError, initParams.SourcePosition);
					return;
				}
			}
			else
			{
				_stVariable = stVariable;
				_addressFlags = AddressFlags.INPUT;
	
				// A null or empty expression skips resolution and keeps all defaults.
				if (!string.IsNullOrEmpty(stVariable))
				{
					// When the manager implements ILanguageModelManager9, its three-argument
					// overload is used; otherwise the basic overload is used.
					ILanguageModelManager9 lmm9 = SystemInstances.LanguageModelMgr as ILanguageModelManager9;
					if (lmm9 == null)
					{
						_varRef = SystemInstances.LanguageModelMgr.GetVarReference(gdOnlineApplication, stVariable);
					}
					else
					{
						_varRef = lmm9.GetVarReference(gdOnlineApplication, stVariable, true);
					}
					// An unresolvable name leaves INPUT flags and zeros, and no error message is
					// added.
					if (_varRef == null)
					{
						return;
					}
					// The address info is tested against all three kinds, and more than one cast
					// can succeed; the blocks below are ordered so that absolute data is written
					// last.
					_absoluteAddressInfo = _varRef.AddressInfo as IAbsoluteAddressInfo;
					_bitAddressInfo = _varRef.AddressInfo as IBitAddressInfo;
					_propertyAddressInfo = _varRef.AddressInfo as IPropertyAddressInfo;
	
					// For a bit address, area, offset and size come from its base address, while
					// the bit offset comes from the bit address itself further down.
					if (_bitAddressInfo != null)
					{
						_absoluteAddressInfo = (_bitAddressInfo.Base as IAbsoluteAddressInfo);
					}
					if (_propertyAddressInfo != null)
					{
						_addressFlags = AddressFlags.PROPERTY;
						_usArea = (ushort)_propertyAddressInfo.AreaInstance;
						_uiInstance = (uint)_propertyAddressInfo.OffsetInstance;
						_uiAddress =  (uint)_propertyAddressInfo.AreaProperty;	
						_uiOffset = (uint)_propertyAddressInfo.OffsetGet;						
						// Size is narrowed to ushort before it is widened again, so only the low
						// 16 bits are kept: a size of 0x12345 is stored as 0x2345.
						_uiSize = (ushort)_propertyAddressInfo.Size;
						_nBitOffset = -1;
					}
					// Runs after the property block, so an address that is both property and
					// absolute has its area, offset and size overwritten here, while the PROPERTY
					// flag and instance remain.
					if (_absoluteAddressInfo != null)
					{
						_usArea = (ushort)_absoluteAddressInfo.Area;
						_uiOffset = (uint)_absoluteAddressInfo.Offset;
						_uiSize = (ushort)_absoluteAddressInfo.Size;
					}
					// The type class is taken from the watch expression only if it is still
					// UNKNOWN and every link in the chain is non-null.
					if (_varRef != null && _varRef.WatchExpression != null && _varRef.WatchExpression.Type != null && _typeClass == TypeClass.UNKNOWN)
					{
						_typeClass = _varRef.WatchExpression.Type.Class;
					}
	
					// A bit address takes precedence over the absolute address's own bit offset,
					// and returning here skips that check.
					if (_bitAddressInfo != null)
					{
						_nBitOffset = _bitAddressInfo.BitOffset;
						return;
					}
	
					if (_absoluteAddressInfo != null)
					{
						byte bitOffset = _absoluteAddressInfo.BitOffset;
						// 0xff is stored as -1, the same value the property path uses; any other
						// byte, e.g. 3, is stored unchanged.
						if (0xff == bitOffset)
						{
							_nBitOffset = -1;
							return;
						}
						_nBitOffset = bitOffset;
	
						return;
					}
				}
			}
		}
	
		#region ITraceMgrInfo Members
		/// <summary>
		/// Each property below reads and writes its field directly; setting one replaces the
		/// resolved value, and nothing is recomputed.
		/// </summary>
		public AddressFlags afAddressFlags
		{
			get
			{
				return _addressFlags;
			}
			set
			{
				_addressFlags = value;
			}
		}

		public uint uiOffset
		{
			get
			{
				return _uiOffset;
			}
			set
			{
				_uiOffset = value;
			}
		}

		public ushort usArea
		{
			get
			{
				return _usArea;
			}
			set
			{
				_usArea = value;
			}
		}
		public uint uiAddress
		{
			get
			{
				return _uiAddress;
			}
			set
			{
				_uiAddress = value;
			}
		}
		public TypeClass tcTypeClass
		{
			get
			{
				return _typeClass;
			}
			set
			{
				_typeClass = value;
			}
		}
		public uint uiSize
		{
			get
			{
				return _uiSize;
			}
			set
			{
				_uiSize = value;
			}
		}

		public int nBitOffset
		{
			get
			{
				return _nBitOffset;
			}
			set
			{
				_nBitOffset = value;
			}
		}

		public uint uiParameterId
		{
			get
			{
				return _uiParameterId;
			}
			set
			{
				_uiParameterId = value;
			}
		}

		public uint uiModuleType
		{
			get
			{
				return _uiModuleType;
			}
			set
			{
				_uiModuleType = value;
			}
		}

		public uint uiInstance
		{
			get
			{
				return _uiInstance;
			}
			set
			{
				_uiInstance = value;
			}
		}

		#endregion
	}
}
