using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 140, IO-Link: joined at the program's start (its plug service is a system instance; its
    /// IODD converter and its connector editor factory are created by their TypeGuids).
    /// </summary>
    public class Part140_IOLink
    {
        public Part140_IOLink()
        {
            Platform.Start();
        }

        [Fact]
        public void StartCreatesThePlugServiceAndTheConverterAndEditorFactory()
        {
            Assert.NotNull(SystemInstances.Get("PELTELOR.ElreVia.DeviceEditorIOLink.I_IOLinkDevicePlugService"));
            Assert.IsAssignableFrom<IDeviceDescriptionConverter>(
                ComponentManager.Singleton.CreateInstance(new Guid("{59A66A7A-BB9D-404A-A587-63B66DBEC605}")));
            Assert.IsAssignableFrom<IConnectorEditorFactory>(
                ComponentManager.Singleton.CreateInstance(new Guid("{74BBAEF2-A46C-4F2F-8460-C4F312037E6D}")));
        }
    }
}
