using System.ComponentModel;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorModbusSerialSlave.Util
{
    /// <summary>
    /// LoadData fills the model from the connector, and SaveData writes it back.
    /// </summary>
    public interface IParameterDataModel : INotifyPropertyChanged
    {
        void LoadData(IConnector con);
        void SaveData(IConnector con);

        //this function will be called by DeviceDialog to decide if Controls need to be reloaded.
        //return true if anything relevant has changed
        bool CheckReload(object sender, ParameterChangedEventArgs e);
    }
}
