namespace PELTELOR.ElreVia.DeviceEditorNetX
{
    /// <summary>
    /// The system interface of NetxInstances, the service that keeps the buffer of netX masters.
    /// </summary>
    public interface INetxIOMappping
    {
    }
}
