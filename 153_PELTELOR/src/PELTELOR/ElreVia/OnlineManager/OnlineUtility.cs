/*
 * Gives the online manager shared helpers: it fetches the online manager and device repository
 * from the system instances, turns ERROR codes into exceptions, and works out the programming
 * system version. ThrowResultException returns on Ok and throws for every other code.
 * GetProgrammingSystemVersion keeps its result in two static fields, so only the first call does
 * work. It prefers an OEM customization value and otherwise packs the executing assembly's version
 * into one uint.
 */
using System;
using System.Reflection;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.OnlineManager
{
	internal class OnlineUtility
	{
		private static readonly Guid GUID_ONLINEMANAGER = new Guid("{06F73429-A723-4f3c-9B49-1B8CE52A0486}");

		internal static PELTELOR.ElreVia.OnlineManager.OnlineManager OnlineManager
		{
			// The explicit cast throws InvalidCastException if the registered online manager is of
			// another type.
			get { return (PELTELOR.ElreVia.OnlineManager.OnlineManager)PELTELOR.ElreVia.Core.SystemInstances.OnlineMgr; }
		}

		internal static PELTELOR.ElreVia.DeviceObject.IDeviceRepository DeviceRepository
		{
			// The instance is looked up by the interface's full type name.
			get { return (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(PELTELOR.ElreVia.DeviceObject.IDeviceRepository).FullName); }
		}

		internal static void ThrowResultException(ERROR errResult)
		{
			switch (errResult)
			{
				// Ok is the only code that returns without throwing.
				case ERROR.Ok: return;
				case ERROR.NetFailed: throw new PELTELOR.ElreVia.Core.Online.OnlineManagerException(Strings.ErrNetFailed);
				case ERROR.NetMsgSize: throw new PELTELOR.ElreVia.Core.Online.OnlineManagerException(Strings.ErrNetMsgSize);
				case ERROR.NetNoRoute: throw new PELTELOR.ElreVia.Core.Online.OnlineManagerException(Strings.ErrNetNoRoute);
				case ERROR.NetNotConnected: throw new PELTELOR.ElreVia.Core.Online.OnlineManagerException(Strings.ErrNetNotConnected);
				case ERROR.NetPkgInvalid: throw new PELTELOR.ElreVia.Core.Online.OnlineManagerException(Strings.ErrNetInvalidPkg);
				case ERROR.NetTimeout: throw new PELTELOR.ElreVia.Core.Online.OnlineManagerException(Strings.ErrNetTimeout);
				case ERROR.NetProtocolid: throw new PELTELOR.ElreVia.Core.Online.OnlineManagerException(Strings.ErrNetProtocolID);
				case ERROR.AppNotCreated: throw new PELTELOR.ElreVia.Core.Online.AppInvalidException(Strings.AppInvalidException, "");
				// The flag is true for an unknown command group and false, below, for an unknown
				// command.
				case ERROR.L7UnknownCmdGrp: throw new PELTELOR.ElreVia.Core.Online.UnknownCommandException(Strings.L7UnknownCmdException, true);
				case ERROR.L7UnknownCmd: throw new PELTELOR.ElreVia.Core.Online.UnknownCommandException(Strings.L7UnknownCmdException, false);
				case ERROR.AppBPConditionTooComplex: throw new PELTELOR.ElreVia.Core.Online.OnlineManagerException(Strings.BreakpointConditionTooComplex);
				case ERROR.AppBPBreakpointNotSet: throw new PELTELOR.ElreVia.Core.Online.OnlineManagerException(Strings.BreakpointNotSet);
				default:
					// Codes without a case of their own are reported by name and value if ERROR
					// defines them, and by number alone otherwise.
					if (System.Enum.IsDefined(typeof(ERROR), (int)errResult))
						throw new PELTELOR.ElreVia.Core.Online.OnlineManagerException(string.Format(Strings.CommunicationErrorByName, System.Enum.GetName(typeof(ERROR), errResult), errResult));
					else
						throw new PELTELOR.ElreVia.Core.Online.OnlineManagerException(string.Format(Strings.CommunicationErrorByNumber, (int)errResult));
			}
		}

		/// <summary>
		/// Returned unchanged if the assembly version cannot be read.
		/// </summary>
		private static uint _uiVersion = 50331905u;
		private static bool _bVersionInitialised = false;

		internal static uint GetProgrammingSystemVersion()
		{
			if (!_bVersionInitialised)
			{
				// hole lokal gespeicherte Version
				if (PELTELOR.ElreVia.Core.SystemInstances.Engine is IEngine3 && ((IEngine3)PELTELOR.ElreVia.Core.SystemInstances.Engine).OEMCustomization.HasValue("OnlineManager", "ProgrammingSystemVersion"))
				{
					object value = ((IEngine3)PELTELOR.ElreVia.Core.SystemInstances.Engine).OEMCustomization.GetValue("OnlineManager", "ProgrammingSystemVersion");
					// Only a boxed uint is used; a value of any other type, such as an int, falls
					// through to the assembly version.
					if (value != null && typeof(uint).IsAssignableFrom(value.GetType()))
					{
						_uiVersion = (uint)value;
						_bVersionInitialised = true;
						return _uiVersion;
					}
				}

				// hole die Version der ausführenden Assembly
				try
				{
					Version systemVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

					byte major = (byte)systemVersion.Major;
					byte minor = (byte)systemVersion.Minor;
					byte build = (byte)systemVersion.Build;
					byte revis = (byte)systemVersion.Revision;

					_uiVersion = (((uint)major << 24) | ((uint)minor << 16) | ((uint)build << 8) | ((uint)revis));
				}
				catch { }


				// Set even when reading the version failed, so later calls return the cached value
				// without trying again.
				_bVersionInitialised = true;
			}

			return _uiVersion;
		}
	}

}
