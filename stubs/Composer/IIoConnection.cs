// Part of the stand-in for the platform: the I/O mappings of a module instance of the application
// composer and the kinds of their connections.
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Composer
{
    public enum EIoConnectionType
    {
        Void,
        Channel,
        Expression,
        Direct
    }

    public interface IIoConnection
    {
        EIoConnectionType ConnectionType { get; }
        string Display();
        string Serialize();
    }

    public interface IIoVoidConnection : IIoConnection
    {
    }

    public interface IIoChannel : IIoConnection
    {
        string DevicePath { get; }
        int? ConnectorId { get; }
        uint ParamId { get; }
        string SubElemIdPath { get; }
        string VisibleElemPath { get; }
    }

    public interface IIoExpression : IIoConnection
    {
    }

    public interface IIoDirectConnection : IIoConnection
    {
        string OtherInstancePath { get; }
        string OtherIoId { get; }
    }

    public interface IIoMapping
    {
        string DeclId { get; }
        IIoConnection Connection { get; }
    }
}
