/*
 * When the driver loads, it makes five types available to scripts under fixed names: DeviceID,
 * AccessRight, ChannelType, DiagType and ConnectorRole. Each type is first prepared by the
 * executor's engine before it is published.
 */
using System.Linq;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;

using LinqExt = PELTELOR.ElreVia.Utilities.Enumerable;

namespace PELTELOR.ElreVia.ScriptDriverDeviceObject
{
	[TypeGuid( "{9E06837B-9BA7-4554-9125-AF696EABDB05}" )]
	public class ScriptDriverDeviceObject : IScriptDriver
	{
		#region IScriptDriver Members

		public void OnDriverLoad( IScriptExecutor executor )
		{
			// The script name "DeviceID" differs in casing from the type DeviceId, so scripts must
			// use the registered spelling.
			executor.ProvideObjectForScript( "DeviceID", executor.Engine.PrepareType( typeof( DeviceId ) ) );
			executor.ProvideObjectForScript( "AccessRight", executor.Engine.PrepareType( typeof( AccessRight ) ) );
			executor.ProvideObjectForScript( "ChannelType", executor.Engine.PrepareType( typeof( ChannelType ) ) );
			executor.ProvideObjectForScript( "DiagType", executor.Engine.PrepareType( typeof( DiagType ) ) );
            executor.ProvideObjectForScript( "ConnectorRole", executor.Engine.PrepareType(typeof(ConnectorRole)));
		}

        #endregion
    }

}
