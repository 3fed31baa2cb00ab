/*
 * Base for connector-backed view models. Subclasses load and save parameter data through a
 * connector and raise PropertyChanged by property name. By default, any parameter change requests
 * a reload.
 */
using PELTELOR.ElreVia.DeviceObject;
using System.ComponentModel;
using PELTELOR.ElreVia.DeviceEditor.Util;

namespace PELTELOR.ElreVia.DeviceEditorProfibusSlave.Util
{
    public abstract class AbstractViewModel : IParameterDataModel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string info)
        {
            // Skipped when nothing is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public virtual bool CheckReload(object sender, ParameterChangedEventArgs e)
        {
            return true;
        }

        public abstract void LoadData(IConnector con);
        public abstract void SaveData(IConnector con);
    }
}
