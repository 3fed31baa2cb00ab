/*
 * Base view model for gateway block drivers. Setting Name raises PropertyChanged and also tells
 * the owning GatewayController about the update. CheckError hands name validation to that same
 * controller.
 */
using System;
using System.ComponentModel;


namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
    public abstract class AbstractDriver : AbstractViewModel, ICmpBlkDrv, INotifyPropertyChanged, ICheckError
    {
        private String _stName = string.Empty;

        private GatewayController manager = null;

        public GatewayController DriverManager
        {
            get { return manager; }
            set { manager = value; }
        }

        public string Name
        {
            get { return _stName; }
            set
            {
                _stName = value;
                NotifyPropertyChanged("Name");
                // Without a controller, the name change only raises PropertyChanged.
                if (manager != null)
                {
                    manager.NotifyUpdate(this);
                }
            }
        }

        /// <summary>
        /// Reports an error when the controller rejects the name. DriverManager must be set before
        /// this is called.
        /// </summary>
        public virtual bool CheckError(out string message)
        {
            return !DriverManager.CheckDriverName(this, out message);
        }
    }
}
