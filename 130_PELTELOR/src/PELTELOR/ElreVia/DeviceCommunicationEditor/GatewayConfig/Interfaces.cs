using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Controls;
using TD.SandBar;
using System.ComponentModel;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
    internal interface IDetailsProvider
    {
        void ShowDetails(NodeDetailsPage view);
    }

	/// <summary>
	/// menuContext is the RouterPage the returned menu is built for.
	/// </summary>
	internal interface IRouterPageContextMenuProvider
	{
		MenuBarItem CreateContextMenu(RouterPage menuContext);
	}

    public interface IConfigValidator
    {
        /// <summary>
        /// Being an out parameter, message must be assigned on every return path of an
        /// implementation.
        /// </summary>
        bool CheckDriverName(ICmpBlkDrv driver, out string message);
    }

    public interface ICheckError
    {
		bool CheckError(out string message);
    }

    /// <summary>
    /// Name is read-only here, while ICmpBlkDrv.Name can be set.
    /// </summary>
    internal interface IBlockDriverNode
    {
        string Name { get; }

        ICmpBlkDrv Driver { get; }
    }

    public interface ICmpBlkDrv : INotifyPropertyChanged, ICheckError
    {
        string Name { get; set; }

        /// <summary>
        /// Settable, so a driver can be attached to a GatewayController after it is created.
        /// </summary>
        GatewayController DriverManager { get; set; }
    }

    public interface IBlockDriverReference : INotifyPropertyChanged
    {
        string Name { get; }

        ICmpBlkDrv Driver { get; set; }

        /// <summary>
        /// Has the (sender, args) shape, so it can be attached directly as a handler for driver
        /// events.
        /// </summary>
        void DriverChanged(object sender, DriverEventArgs args);
    }

	public interface IGatewayConfigInterface
	{
		/// <summary>
		/// Name of this Gateway Device Type, to be displayed in UI. This
		/// needs not to be unique, i.e. it may be "Serial Port" or
		/// something like that. However, it must never be empty or null.
		/// </summary>
		string HumanReadableName { get; }

		/// <summary>
		/// Interface number of this Gateway Device Type. This number must
		/// be unique, and should be used in all files, so as to identify
		/// this Gateway Device Type. Also, Gateway accepts network
		/// device blocks with this driver type.
		/// </summary>
		GatewayConfigInterfaceType InterfaceType { get; }

		/// <summary>
		/// Returns a list of all configuration strings which this Gateway
		/// Device Plugin accepts (so as to be used in Target Description
		/// compiles). This functions should return the available settings.
		/// 
		/// Take care that all elements in this list have a unique
		/// configString element. If two entries in this list share the same
		/// configString, this may be undefined behaviour, and crash
		/// the application.
		/// </summary>
		List<GatewayDefaultConfigSetting> InterfaceSettingsAvailable { get; }

		/// <summary>
		/// Returns a list of all configuration strings plus values which are
		/// set as online configuration. This functions should return the
		/// settings that are currently set in the hardware configuration.
		/// 
		/// This string must accept a string which is typically retrieved via
		/// gateway.GetDeviceProperty(...) or GatewayStringProperty(...).
		/// </summary>
		List<GatewayOnlineConfigSetting> InterfaceSettingsOnline { get; }

		/// <summary>
		/// This functions must add a GatewayOnlineConfigSetting to the list
		/// running configuration (Online) of the com driver (AssociatedInterface == GatewayConfigDeviceType.NONE)
		/// or of an instance of a com-driver (identified by the value of the config parameter "Instance" given in "stConfigString" and "Value").
		/// 
		/// In stConfigString, there is a comma separated list of the key=value related to the access string on the
		/// online gateway interface. The function must add the parameter to this list only if that parameter is set in the com-driver. 
		/// </summary>
		/// <param name="AssociatedInterface">
		/// The interface associated with the config interface or NONE if the parameters should be added to the online parameter-list of
		/// the communication driver.
		/// In that case, no instance needs to be specified in the online parameter list.
		/// For all other devices, an "Instance" parameter with a value greater 0 has to be specified.
		/// </param>
		/// <param name="stConfigString">A comma separated list of the access string with all key=value pairs with their current online values.</param>
		/// <param name="Value">The current online device property value of that driver.</param>
		void AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType AssociatedInterface, string stConfigString, string Value);

		Guid AssociatedDriverGuid { get; }

		/// <summary>
		/// Uploads a set of parameters to the online configuration.
		/// </summary>
		/// <param name="data">A ConfigNodeData containing the specific set of settings
		/// represent by this Driver.</param>
		void UpdateSetting(ConfigNodeData data);
	}
}
