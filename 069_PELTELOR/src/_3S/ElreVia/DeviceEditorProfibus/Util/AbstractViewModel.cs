using PELTELOR.ElreVia.DeviceObject;
using System.ComponentModel;
using PELTELOR.ElreVia.DeviceEditor.Util;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Util
{
    public abstract class AbstractViewModel : IParameterDataModel, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string info)
        {
            // While EnableEvents is false, setters still store their values but listeners are not
            // told, so they must re-read after events are enabled again.
            if (PropertyChanged != null && EnableEvents)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region IParameterDataModel Members

        /// <summary>
        /// load the values from the config host handle
        /// </summary>
        /// <param name="con">config host handle </param>
        public abstract void LoadData(IConnector con);

        /// <summary>
        /// save the values to the config host handle
        /// </summary>
        /// <param name="con">config host handle </param>
        public abstract void SaveData(IConnector con);

        /// <summary>
        /// By default any parameter change causes a reload. Derived models narrow this.
        /// </summary>
        public virtual bool CheckReload(object sender, ParameterChangedEventArgs e)
        {
            return true;
        }

        /// <summary>
        /// if this is false, no events will get to upper levels, (Inherited from AbstractViewModel)
        /// </summary>
        public bool EnableEvents
        {
            get { return _bEnableEvents; }
            set { _bEnableEvents = value; }
        }

        private bool _bEnableEvents = true;
        #endregion

        protected AbstractViewModel()
        {

        }
    }
}
