namespace PELTELOR.ElreVia.DeviceEditorModbusTCPSlave
{
  /// <summary>
  /// The system interface of ModbusTCPSlaveInitializer, which sizes the I/O arrays of Modbus TCP
  /// slave devices as they are added.
  /// </summary>
  public interface IModbusTCPSlaveInitializer
  {
  }
}
