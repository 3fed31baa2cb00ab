/*
 * Base for view models whose subclasses load and save connector parameters; changes are reported
 * through PropertyChanged unless EnableEvents is false.
 */
using System.ComponentModel;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditor.Util
{
    public abstract class AbstractViewModel : IParameterDataModel, INotifyPropertyChanged
    {
        private bool _bEnableEvents = true;

        public abstract void LoadData(IConnector con);
        public abstract void SaveData(IConnector con);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Nothing is raised when no handler is attached or when EnableEvents is false.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null && EnableEvents)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// By default, every parameter change asks for a reload.
        /// </summary>
        public virtual bool CheckReload(object sender, ParameterChangedEventArgs e)
        {
            return true;
        }

        public bool EnableEvents
        {
            get { return _bEnableEvents; }
            set { _bEnableEvents = value; }
        }
    }
}
