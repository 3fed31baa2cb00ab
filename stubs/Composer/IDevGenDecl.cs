// Part of the stand-in for the platform: the declaration of the application composer's device
// generator extension ("dvg": the devices, I/Os, instance references and parameters it generates).
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Composer
{
    public interface IDevGenDecl : IExtensionDecl
    {
        IList<IGenDevDeviceDecl> GeneratedDevices { get; }
        IList<IGenDevIODecl> GeneratedIOs { get; }
        IList<IGenDevInstRefDecl> GeneratedInstRefs { get; }
        IDictionary<string, IList<IGenDevParameterDecl>> GeneratedParameters { get; }
    }

    public interface IGenDevDeviceDecl
    {
        string DeviceID { get; }
        string ParentDeviceID { get; }
    }

    public enum WildcardTypes
    {
        Device,
        Module
    }

    public interface IGenDevWildcardDecl : IGenDevDeviceDecl
    {
        WildcardTypes WildcardType { get; }
        string Description { get; }
    }

    public interface IGenDevFlexiWildcardDecl : IGenDevWildcardDecl
    {
        int MaxDevices { get; }
    }

    public interface IGenDevIODecl
    {
        string IOID { get; }
        string ParentID { get; }
    }

    public interface IGenDevIODemandDecl : IGenDevIODecl
    {
        string Desc { get; }
        IList<string> Properties { get; }
    }

    public interface IGenDevInstRefDecl
    {
        string InstRefID { get; }
        string ParentID { get; }
    }

    public interface IGenDevInstRefDemandDecl : IGenDevInstRefDecl
    {
        string Desc { get; }
        IList<string> Properties { get; }
    }

    public interface IGenDevParameterDecl
    {
        string ID { get; }
        uint ParameterID { get; }
        int? ConnectorID { get; }
        string ElemPath { get; }
    }

    public interface IGenDevAddParameterDecl : IGenDevParameterDecl
    {
        string ParameterName { get; }
        string ParameterType { get; }
    }

    public interface IGenDevSetParameterDecl : IGenDevParameterDecl
    {
        string Value { get; }
    }
}
