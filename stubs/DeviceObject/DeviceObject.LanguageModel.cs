// Part of the stand-in for the platform: a device's language model: the function block instances of its
// DriverInfo's (and its connectors') required libraries (FbInstance: fbname, basename where "$(DeviceName)" is the device's name)
// and the variables created for its channels (name AT %I/%Q address : type) as global variables (IoConfig_Globals) of
// the application that the device's PLC runs, so that the code that calls them (a bus task's <device>.<method>) or reads
// them finds them. A device without such instances or variables adds none.
using System;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public partial class DeviceObject : ILanguageModelProvider
    {
        public string GetLanguageModel()
        {
            if (_metaObject == null)
                return string.Empty;
            StringBuilder variables = new StringBuilder();
            foreach (IDriverInfo driverInfo in new[] { DriverInfo }.Concat(Connectors.OfType<DeviceConnector>().Select(c => c.DriverInfo)))
                foreach (IRequiredLib lib in driverInfo.RequiredLibs)
                    foreach (IFbInstance instance in lib.FbInstances)
                        variables.AppendFormat("{0} : {1};\r\n", instance.Instance.Variable.Replace("$(DeviceName)", _metaObject.Name), instance.FbName);
            // The application of the device's PLC: the first below the topmost device.
            IMetaObjectStub top = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ObjectGuid);
            while (top.ParentObjectGuid != Guid.Empty)
                top = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, top.ParentObjectGuid);
            DeviceObject plc = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, top.ObjectGuid).Object as DeviceObject;
            // The variables created for its channels, at their addresses in the I/O image (as the build's task mappings place them).
            foreach (Tuple<IIoProvider, IParameter, int> channel in plc == null ? new Tuple<IIoProvider, IParameter, int>[0] : LanguageModelManager.IoChannels(plc).Where(c => c.Item1.GetMetaObject().ObjectGuid == _metaObject.ObjectGuid))
                foreach (IVariableMapping mapping in channel.Item2.IoMapping.VariableMappings.Cast<IVariableMapping>().Where(m => m.CreateVariable))
                {
                    int nBits = (int)channel.Item2.GetBitSize();
                    string stType = channel.Item2.GetTypeString();
                    variables.AppendFormat("{0} AT %{1}{2} : {3};\r\n", mapping.Variable, channel.Item2.ChannelType == ChannelType.Input ? "I" : "Q", nBits == 1 ? "X" + channel.Item3 / 8 + "." + channel.Item3 % 8
                        : nBits <= 8 ? "B" + channel.Item3 / 8 : nBits <= 16 ? "W" + channel.Item3 / 16 : "D" + channel.Item3 / 32, stType.Substring(stType.IndexOf(':') + 1));
                }
            if (variables.Length == 0)
                return string.Empty;
            Guid applicationGuid = plc == null ? Guid.Empty : plc.FindFirstApplication();
            if (applicationGuid == Guid.Empty)
                return string.Empty;
            return "<language-model application-id=\"" + applicationGuid + "\"><global-interface id=\"" + _metaObject.ObjectGuid
                + "\" name=\"IoConfig_Globals\"><interface>" + System.Security.SecurityElement.Escape("VAR_GLOBAL\r\n" + variables + "END_VAR\r\n")
                + "</interface></global-interface></language-model>";
        }
    }
}
