// Part of the stand-in for the platform: the add-data extensions of the PLCopenXML import and export
// (vendor data of part 002's services: data entries, their readers and providers).
using System;
using System.Xml;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DUTObject;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.InterfaceObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>How a reader treats a data entry that it does not know.</summary>
    public enum HandleUnknown
    {
        Preserve,
        Discard,
        Implementation
    }

    /// <summary>One addData/data entry: its name, its handling and its content.</summary>
    public interface IData
    {
        string Name { get; }
        HandleUnknown HandleUnknown { get; }
        XmlDocument Content { get; }
    }

    /// <summary>A plug-in that reads vendor data back into the imported objects.</summary>
    public interface IPLCopenXMLAddDataReader
    {
        void ReadAddDataContentHeader(IData[] data, int nProjectHandle, IPLCopenXMLImportReporter reporter);
        void ReadAddDataProject(IData[] data, int nProjectHandle, IPLCopenXMLImportReporter reporter);
        void ReadAddDataAccessor(IData[] data, ref IPropertyAccessorObject accessor, IPLCopenXMLImportReporter reporter);
        void ReadAddDataAction(IData[] data, ref IActionObject action, IPLCopenXMLImportReporter reporter);
        void ReadAddDataConfiguration(IData[] data, ref IDeviceObject device, IPLCopenXMLImportReporter reporter);
        void ReadAddDataDataType(IData[] data, ref IDUTObject dut, IPLCopenXMLImportReporter reporter);
        void ReadAddDataGlobalVars(IData[] data, ref IGVLObject gvl, IPLCopenXMLImportReporter reporter);
        void ReadAddDataInterface(IData[] data, ref IInterfaceObject itf, IPLCopenXMLImportReporter reporter);
        void ReadAddDataInterface(IData[] data, ref string stInterface, IPLCopenXMLImportReporter reporter);
        void ReadAddDataLibraries(IData[] data, ref ILibManObject libMan, IPLCopenXMLImportReporter reporter);
        void ReadAddDataPOUMethod(IData[] data, ref IPOUMethodObject method, IPLCopenXMLImportReporter reporter);
        void ReadAddDataInterfaceMethod(IData[] data, ref IInterfaceMethodObject method, IPLCopenXMLImportReporter reporter);
        void ReadAddDataPOU(IData[] data, ref IPOUObject pou, IPLCopenXMLImportReporter reporter);
        void ReadAddDataProperty(IData[] data, ref IPropertyObject property, IPLCopenXMLImportReporter reporter);
        void ReadAddDataInterfaceProperty(IData[] data, ref IInterfacePropertyObject property, IPLCopenXMLImportReporter reporter);
        void ReadAddDataResource(IData[] data, ref IApplicationObject application, IPLCopenXMLImportReporter reporter);
        void ReadAddDataTask(IData[] data, ref ITaskObject task, IPLCopenXMLImportReporter reporter);
        void ReadAddDataTransition(IData[] data, ref ITransitionObject transition, IPLCopenXMLImportReporter reporter);
        void ReadAddDataUnion(IData[] data, ref IDUTObject union, IPLCopenXMLImportReporter reporter);
        void ReadAddDataDerived(IData[] data, ref string stTypeName, IPLCopenXMLImportReporter reporter);
        void ReadAddDataVarList(IData[] data, string stElementName, ref string stVarList, IPLCopenXMLImportReporter reporter);
        void ReadAddDataVariable(IData[] data, string stElementName, ref string stVariable, IPLCopenXMLImportReporter reporter);
        void ReadAddDataPOUInstance(IData[] data, ref IPouObject pouInstance, IPLCopenXMLImportReporter reporter);
        void ReadAddDataBody(IData[] data, ref IImplementationObject implementation, IPLCopenXMLImportReporter reporter);
        void ReadAddDataObjectFBDBody(IData[] data, INWLItem item, IPLCopenXMLImportReporter reporter);
        void ReadAddDataObjectLDBody(IData[] data, INWLItem item, IPLCopenXMLImportReporter reporter);
        void ReadAddDataObjectSFCBody(IData[] data, ISFCItem item, IPLCopenXMLImportReporter reporter);
        void ReadAddDataObjectCFCBody(IData[] data, object item, IPLCopenXMLImportReporter reporter);
    }

    /// <summary>A plug-in that adds vendor data to the exported objects.</summary>
    public interface IPLCopenXMLAddDataProvider
    {
        IData[] GetAddDataContentHeader(int nProjectHandle, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataProject(int nProjectHandle, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataAccessor(IPropertyAccessorObject accessor, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataAction(IActionObject action, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataConfiguration(IDeviceObject device, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataDataType(IDUTObject dut, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataInterface(IInterfaceObject itf, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataInterface(int nProjectHandle, Guid objectGuid, object varDeclObject, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataLibraries(ILibManObject libMan, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataPOUMethod(IPOUMethodObject method, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataInterfaceMethod(IInterfaceMethodObject method, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataPOU(IPOUObject pou, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataProperty(IPropertyObject property, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataInterfaceProperty(IInterfacePropertyObject property, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataResource(IApplicationObject application, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataTask(ITaskObject task, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataTransition(ITransitionObject transition, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataUnion(IDUTObject union, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataGlobalVars(IGVLObject gvl, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataVarList(object scope, int nProjectHandle, Guid objectGuid, object[] variables, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataVariable(int nProjectHandle, Guid objectGuid, object variable, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataDerived(int nProjectHandle, Guid objectGuid, object type, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataBody(int nProjectHandle, Guid objectGuid, IImplementationObject implementation, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataPOUInstance(int nProjectHandle, Guid objectGuid, IPouObject pouInstance, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataObjectFBDBody(string stElement, int nProjectHandle, Guid objectGuid, object item, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataObjectLDBody(string stElement, int nProjectHandle, Guid objectGuid, object item, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataObjectSFCBody(string stElement, int nProjectHandle, Guid objectGuid, object item, IPLCopenXMLExportReporter reporter);
        IData[] GetAddDataObjectCFCBody(string stElement, int nProjectHandle, Guid objectGuid, object item, IPLCopenXMLExportReporter reporter);
    }

    /// <summary>An object of a plug-in that exports and imports itself (the Object element).</summary>
    public interface ICustomPLCopenXMLObject : IObject
    {
        bool RequiresParentObject { get; }
        void Export(XmlWriter writer, IPLCopenXMLExportReporter reporter, ref string stName, ref Guid typeGuid, ref Guid factoryGuid);
        void Import(int nProjectHandle, Guid parentObjectGuid, XmlElement dataElement, IPLCopenXMLImportReporter reporter);
    }
}
