/*
 * Declares what a device diagnosis generator works with: flag roles, device entries with nested
 * holders, generator settings holding template names and visualization dimensions, and two generic
 * delegates.
 */
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using System;
using System.Collections.Generic;

namespace ApplicationComposerDeviceDiagnosis
{
	/// <summary>
	/// Each role is a distinct bit, so roles combine with |; NotSupported is zero, the value when
	/// no bit is set.
	/// </summary>
	[Flags]
	public enum DiagFBType
	{
		NotSupported = 0,
		IDevice = 1,
		IBus = 1 << 1,
		IStack= 1 << 2,
	}

	public interface IDiagDevice
	{
		DiagFBType FBType { get; }
		IDeviceObject2 Device { get; }
		string FBInstance { get; }
		string FBName { get; }
		/// <summary>
		/// The only settable member, so the array number can be assigned after the entry is
		/// created.
		/// </summary>
		int FBArrayNumber { get; set; }
	}

	public interface IDiagDeviceHolder : IDiagDevice {
		IList<IDiagDevice> SubDevices { get; }
	}

	public interface IGenSettings : IGeneratorSettings2 {
		string BusTemp { get; }
		string DDGVisuTemp { get; }
		string ParentDeviceTemp { get; }
		string ChildDeviceTemp { get; }
		string PLCTemp { get; }
		string StackTemp { get; }
		string DetailsTemp { get; }
		int WidthVisu { get; }
		int HeightVisu { get; }
		int Spacing { get; }
	}

	public delegate void EventHandlerTT<T>(object sender, EventArgsT<T> e);
    public delegate void UndoDelegate<T>(T o);

}
