/*
 * Base for the gateway view models. Each NotifyPropertyChanged call marks the object as changed,
 * whether or not anyone subscribes, and this class never clears the flag.
 */
using System;
using System.ComponentModel;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
    public abstract class AbstractViewModel : INotifyPropertyChanged
    {
        private bool _bIsChanged = false;
        public bool IsChanged
        {
            get { return _bIsChanged; }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
            _bIsChanged = true;
        }
    }
}
