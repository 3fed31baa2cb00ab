using System;
using System.IO;
using System.Linq;
using System.Xml;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.NVLObject;
using PELTELOR.ElreVia.VarDeclObject;
using Xunit;

namespace Program.Tests
{
    // Part 104 NVLObject: the network variable list that receives a sender GVL of another application,
    // and the feature setting that offers it.
    public class Part104_NVLObject : IDisposable
    {
        static readonly Guid AddDevice = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");

        readonly TaskProject _p = new TaskProject();

        public void Dispose()
        {
            _p.Dispose();
        }

        /// <summary>A PLC of a variant of the test PLC whose target offers the network variable protocol
        /// UDP; its Application.</summary>
        public static Guid AddNetVarPlc(TaskProject p, string stName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlc.devdesc.xml"));
            doc.SelectSingleNode("//DeviceIdentification/Id").InnerText = "1000 0104";
            XmlDocumentFragment fragment = doc.CreateDocumentFragment();
            fragment.InnerXml = "<section name='networkvariables'><section name='protocols'>" +
                "<setting name='numofprotocols' type='integer'>1</setting>" +
                "<section name='protocol1'><setting name='protocolname' type='string'>UDP</setting></section>" +
                "</section></section>";
            doc.SelectSingleNode("//TargetSettings").AppendChild(fragment);
            string stFile = Path.Combine(Path.GetDirectoryName(p.Project.Path), "NetVarPlc.devdesc.xml");
            doc.Save(stFile);
            ((IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName)).ImportDevice(stFile, null);
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(AddDevice,
                p.Project.Handle.ToString(), Guid.Empty.ToString(), "-1", "4096", "1000 0104", "1.0.0.0", stName);
            return p.Child(p.Child(SystemInstances.ObjectMgr.GetAllObjects(p.Project.Handle, stName).Single(), "Plc Logic"), "Application");
        }

        [Fact]
        public void NvlPickingASenderGvlOfAnotherApplicationDeclaresTheSameVariables()
        {
            Guid gvl = _p.Add(Part109_GVLObject.SenderGvlFactory, _p.Application, "GVL_Send");
            Part109_GVLObject.SetText(_p.Project, gvl, "VAR_GLOBAL\r\n\tg_rValue : REAL;\r\n\tg_nState : INT;\r\nEND_VAR");
            Guid app2 = AddNetVarPlc(_p, "PLC2");

            // As the factory makes it; the sender is then picked as the wizard's choice is applied.
            NVLObject created = (NVLObject)ComponentManager.Singleton.CreateInstance(NVLObject.TypeGuid);
            ((ITextVarDeclObject)created.Interface).TextDocument.Text = "VAR_GLOBAL\r\nEND_VAR";
            Guid nvl = SystemInstances.ObjectMgr.AddObject(_p.Project.Handle, app2, Guid.NewGuid(), created, "NVL", -1);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, nvl);
            ((INVLObject3)mo.Object).SenderGVLGuid = gvl;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            string stText = ((ITextVarDeclObject)_p.Read<NVLObject>(nvl).Interface).TextDocument.Text;
            Assert.Contains("g_rValue : REAL;", stText);
            Assert.Contains("g_nState : INT;", stText);
            Assert.Contains("GVL_Send", _p.Read<INVLObject3>(nvl).SenderGVLName);
        }

        [Fact]
        public void FeatureSettingOfTheNvlIsOffUntilSet()
        {
            FeatureSettingsManager settings = (FeatureSettingsManager)SystemInstances.Get(typeof(IFeatureSettingsManager).FullName);
            Assert.False(settings.GetFeatureSettingValue("create-object", "network-variable-list", true));
            Assert.True(settings.GetFeatureSettingValue("create-object", "not-provided", true));

            Guid app = AddNetVarPlc(_p, "PLC2");
            Assert.DoesNotContain("Network Variable List (Receiver)...", _p.AddObjectEntries(app));

            Assert.True(settings.SetFeatureSettingValue("create-object", "network-variable-list", true));
            try
            {
                Assert.True(settings.GetFeatureSettingValue("create-object", "network-variable-list", false));
                Assert.Contains("Network Variable List (Receiver)...", _p.AddObjectEntries(app));
            }
            finally
            {
                settings.SetFeatureSettingValue("create-object", "network-variable-list", false);
            }
        }
    }
}
