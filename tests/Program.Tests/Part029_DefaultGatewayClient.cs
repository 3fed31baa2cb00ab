/*
 * Exercises the online manager's gateway client through its single driver and the connections it
 * makes. Client starts the platform and creates the client by its component Guid. Each test takes
 * the first driver, builds parameters with CreateParams and creates a connection. Every Begin call
 * is finished at once by its End call, so each step completes before the next assertion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Online.GwClient;
using PELTELOR.ElreVia.DefaultGatewayClient;
using PELTELOR.ElreVia.OnlineManager;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 029, the gateway client {4bd7c207-…} of the online manager, over the stand-in GWClient library
    /// (stubs/native/GWClient.c): its driver with the parameters and defaults the library gives, the
    /// connection to a gateway on this machine and the resolution of the stand-in device's address.
    /// </summary>
    public class Part029_DefaultGatewayClient
    {
        /// <summary>
        /// Client uses this Guid to create the gateway client component.
        /// </summary>
        private static readonly Guid GUID_CLIENT = new Guid("{4bd7c207-e9d3-4f66-9361-898dceeec2b7}");

        private static IGatewayClient Client()
        {
            Platform.Start();
            return (IGatewayClient)ComponentManager.Singleton.CreateInstance(GUID_CLIENT);
        }

        [Fact]
        public void OnlineManagerListsTheDriverWithTheLibrarysParameterAndDefault()
        {
            Platform.Start();
            // Exactly one driver is listed, and looking it up by its Guid returns the same
            // instance.
            GatewayDriver driver = Assert.IsType<GatewayDriver>(Assert.Single(((OnlineManager)SystemInstances.OnlineMgr).GetGatewayDrivers()));
            Assert.Same(driver, SystemInstances.OnlineMgr.GetGatewayDriver(driver.DriverGuid));

            IGatewayParamDescription address = Assert.Single(driver.GetParameterDescriptions());
            // The only parameter has id 0, the name Address, the ANSI string type and the default
            // localhost. CreateParams puts that default at index 0.
            Assert.Equal(new object[] { 0L, "Address", ParamType.ParamAnsiStringSz, "localhost" }, new object[] { address.Id, address.Name, address.ParamType, address.Default });
            Assert.Equal("localhost", driver.CreateParams()[0]);
            // Each dot-separated part is padded to four upper-case hex digits: "12" becomes "0012"
            // and "a34" becomes "0A34".
            Assert.Equal("0012.0A34", driver.CreateDeviceAddress("12.a34").ToString());
        }

        [Fact]
        public void GatewayOnThisMachineConnectsAndFindsTheStandInDeviceAtItsAddressOnly()
        {
            IGatewayClient client = Client();
            GatewayDriver driver = (GatewayDriver)client.GetGatewayDrivers()[0];
            IGatewayConnection2 connection = (IGatewayConnection2)client.CreateConnection(driver, driver.CreateParams());
            // Connects with no callback or state, waiting through EndConnect.
            connection.EndConnect(connection.BeginConnect(null, null));
            Assert.True(connection.IsConnected);

            List<string> found = new List<string>();
            EnumDevicesCallback callback = (device, result) => found.Add(device.Address + " " + device.Name);
            // Resolving 00 01 reports the device once, and resolving 00 02 reports nothing.
            // Enumerating reports the device once more, so found holds the same entry twice:
            // address 0001 with this machine's host name.
            connection.EndResolveAddress(connection.BeginResolveAddress(2, new byte[] { 0x00, 0x01 }, callback, null, null));
            connection.EndResolveAddress(connection.BeginResolveAddress(2, new byte[] { 0x00, 0x02 }, callback, null, null));
            connection.EndEnumDevices(connection.BeginEnumDevices(callback, null, null));
            string stDevice = "0001 " + System.Net.Dns.GetHostName();
            Assert.Equal(new[] { stDevice, stDevice }, found.ToArray());

            connection.EndDisconnect(connection.BeginDisconnect(null, null));
            Assert.False(connection.IsConnected);
            // After the disconnect, BeginEnumDevices itself throws, before any End call.
            Assert.Throws<GWNotConnectedException>(() => connection.BeginEnumDevices(callback, null, null));
        }

        [Fact]
        public void GatewayThatIsNotThisMachineHasNoRoute()
        {
            IGatewayClient client = Client();
            GatewayDriver driver = (GatewayDriver)client.GetGatewayDrivers()[0];
            IGatewayParams parameters = driver.CreateParams();
            // The .invalid top-level domain is reserved and never resolves. EndConnect throws the
            // no-route message, and the connection stays disconnected.
            parameters[0] = "gateway.invalid";
            IGatewayConnection connection = client.CreateConnection(driver, parameters);

            OnlineManagerException error = Assert.Throws<OnlineManagerException>(() => connection.EndConnect(connection.BeginConnect(null, null)));
            Assert.Equal("There is no route to the gateway.", error.Message);
            Assert.False(connection.IsConnected);
        }

        [Fact]
        public void ParameterWithoutValueIsRefusedNamingIt()
        {
            IGatewayClient client = Client();
            GatewayDriver driver = (GatewayDriver)client.GetGatewayDrivers()[0];
            IGatewayParams parameters = driver.CreateParams();
            // Index 0 gets a null value. The exception names the parameter Address with its id 0
            // and reports InvalidArgument. The lambda covers a throw from either CreateConnection
            // or BeginConnect.
            parameters[0] = null;

            GWConnectParamsException error = Assert.Throws<GWConnectParamsException>(() => client.CreateConnection(driver, parameters).BeginConnect(null, null));
            Assert.Equal("The parameter 'Address' (0) has no value.", error.Message);
            Assert.Equal(GWConnectParamsException.Type.InvalidArgument, error.ErrorType);
        }
    }
}
