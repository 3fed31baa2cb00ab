// Part of the stand-in for the platform: a device's language model: the function block instances of its
// DriverInfo's (and its connectors') required libraries (FbInstance: fbname, basename where "$(DeviceName)" is the device's name)
// as global variables (IoConfig_Globals) of the application that the device's PLC runs, so that the code
// that calls them (a bus task's <device>.<method>) finds them. A device without such instances adds none.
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
            if (variables.Length == 0)
                return string.Empty;
            // The application of the device's PLC: the first below the topmost device.
            IMetaObjectStub top = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ObjectGuid);
            while (top.ParentObjectGuid != Guid.Empty)
                top = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, top.ParentObjectGuid);
            DeviceObject plc = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, top.ObjectGuid).Object as DeviceObject;
            Guid applicationGuid = plc == null ? Guid.Empty : plc.FindFirstApplication();
            if (applicationGuid == Guid.Empty)
                return string.Empty;
            return "<language-model application-id=\"" + applicationGuid + "\"><global-interface id=\"" + _metaObject.ObjectGuid
                + "\" name=\"IoConfig_Globals\"><interface>" + System.Security.SecurityElement.Escape("VAR_GLOBAL\r\n" + variables + "END_VAR\r\n")
                + "</interface></global-interface></language-model>";
        }
    }
}
