using System.ComponentModel;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditor.Util
{
    /// <summary>
    /// Extends INotifyPropertyChanged, so implementations can report their property changes to data
    /// binding.
    /// </summary>
    public interface IParameterDataModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Loads data from connector
        /// </summary>
        void LoadData(IConnector con);

        /// <summary>
        /// Saves data to connector
        /// </summary>
        void SaveData(IConnector con);

        /// <summary>
        /// Checks if this specific paramater should retriger LoadData on ParameterChanged
        /// </summary>
        bool CheckReload(object sender, ParameterChangedEventArgs e);
    }
}
