using System;
using PELTELOR.ElreVia.DeviceObject;
using System.ComponentModel;

namespace PELTELOR.ElreVia.DeviceEditor.Util
{
  /// <summary>
  /// Abstract superclass for IParameterDataModel. This class implements
  /// the generic code in terms of firing the PropertyChangedEvents and 
  /// to keep track of a list of editors registered to the IParameterDataModel. 
  /// All this AbstractViewModel class has to do is know how to load and save 
  /// an IParameterSet from/to an IConnector. 
  /// </summary>
  public abstract class AbstractViewModel : IParameterDataModel, INotifyPropertyChanged
  {
    /// <summary>
    /// Subclasses must override to do stuff for parameter change events 
    /// received from the parent editor frame.
    /// </summary>
    /// <param name="sender">
    /// Sender of the parameter changed event. Typically, this is an
    /// ParameterSet or whatever contains an parameter set.
    /// </param>
    /// <param name="e">
    /// Data object describing the parameter change.
    /// </param>
    public virtual bool CheckReload(object sender, ParameterChangedEventArgs e)
    {
      // The default accepts every change; subclasses override to filter.
      return true;
    }

    /// <summary>
    /// Abstract method to be implemented in sub classes that are used 
    /// to load their data model from/to the hardware configurator
    /// </summary>
    /// <param name="con">connector to load from/save to</param>
    public abstract void LoadData(IConnector con);
    /// <summary>
    /// Counterpart of LoadData, writing the model back into the connector.
    /// </summary>
    public abstract void SaveData(IConnector con);

    public event PropertyChangedEventHandler PropertyChanged;

    protected void NotifyPropertyChanged(String info)
    {
      // The event is null while nothing is subscribed, and raising it then would throw.
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(info));
      }
    }
  }
}
