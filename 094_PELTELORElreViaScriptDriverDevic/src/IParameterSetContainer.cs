/*
 * Describes an owner of a parameter set: it reads the current set, names the script object of the
 * owning device, and runs an action against a writeable copy of the set.
 */
using System;
using System.Linq;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Device;

using LinqExt = PELTELOR.ElreVia.Utilities.Enumerable;

namespace PELTELOR.ElreVia.ScriptDriverDeviceObject
{
	/// <summary>
	/// Container of a parameter set
	/// </summary>
	internal interface IParameterSetContainer
	{
		IParameterSet ParameterSet { get; }
		IExtendedObject<IScriptObject> get_device_object();
		void PerformWithWriteableCopy( Action<IParameterSet> action );
	}
}
