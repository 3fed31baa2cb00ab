using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditor.Util
{
  /// <summary>
  /// Abstract superclass for IConnectorEditor. This class takes care 
  /// of most IConnectorEditor functionality by delegating it to inner 
  /// editor pages. All this AbstractDeviceEditor class has to do is 
  /// know about the inner editor pages it contains, to delegate a LOT 
  /// of actions to. 
  /// </summary>
  public abstract class AbstractDeviceEditor : IConnectorEditor, IBaseDeviceEditor
  {
    #region private fields
    private HideParameterDelegate _ParameterDelegate = null;
    private int _ConnectorId;
    private IConnectorEditorFrame _ParentFrame = null;
    #endregion

    #region non-public methods
    /// <summary>
    /// Only subclasses construct this; the frame and connector ID are set afterwards through the
    /// properties.
    /// </summary>
    protected AbstractDeviceEditor()
    {
    }
    #endregion

    #region overridden methods
    /// <summary>
    /// Subclasses must override to do stuff for parameter change events 
    /// received from the parent editor frame. This method is the callback 
    /// registered to the editor frame.
    /// </summary>
    /// <param name="sender">
    /// Sender of the parameter changed event. Typically, this is an
    /// ParameterSet or whatever contains an parameter set.
    /// </param>
    /// <param name="e">
    /// Data object describing the parameter change.
    /// </param>
    protected abstract void OnParameterChanged(object sender, ParameterChangedEventArgs e);

    /// <summary>
    /// Abstract method to be implemented in sub classes that define
    /// if the generic editor page should be hidden
    /// </summary>
    public abstract bool HideGenericEditor { get; }

    /// <summary>
    /// Defines the relevant editor pages for the individual subclasses
    /// </summary>
    public abstract IEditorPage[] Pages { get; }

    /// <summary>
    /// Abstract method to be implemented in subclasses that are used 
    /// to initialize property pages
    /// </summary>
    public abstract void Reload();

    /// <summary>
    /// Abstract method to be implemented in subclasses that are used 
    /// to save property pages to the given deviceobject
    /// </summary>
    public abstract void Save(bool bCommit);

    #endregion

    #region implemented interface methods and properties
    /// <summary>
    /// Set or get the filter used to hide and "readonly-set" 
    /// parameters from the user.
    /// </summary>
    public HideParameterDelegate ParameterDelegate
    {
      set { _ParameterDelegate = value; }
      get { return _ParameterDelegate; }
    }
    /// <summary>
    /// 以下のメソッドはexportでセットされたgetter, setter以外のメソッドの場合に、
    /// IDeviceEditor.GetParameterFilter()の戻り値としてコールされる。
    /// null，あるいはexportでセットされたgetter, setter以外のメソッドを返却するように定義する
    /// </summary>
    public HideParameterDelegate GetParameterFilter()
    {
      return null;
    }

    /// <summary>
    /// (Generic code) Gets/sets the ConnectorID for which to view/edit 
    /// parameter values.
    /// </summary>
    public int ConnectorId
    {
      get { return _ConnectorId; }
      set { _ConnectorId = value; }
    }

    /// <summary>
    /// Set or get reference to the parent editor frame. Typically, the 
    /// editor frame is the editor itself. This property is set by the 
    /// environment when the editor is created.
    /// </summary>
    public IConnectorEditorFrame ConnectorEditorFrame
    {
      // Detaches from the previous frame before attaching to the new one, so a frame never holds
      // two handlers from this editor.
      set
      {
        if (null != _ParentFrame)
        {
          // A new delegate with the same target and method compares equal, so this removes the
          // handler added earlier.
          _ParentFrame.ParameterChanged -= new ParameterChangedEventHandler(OnParameterChanged);
        }
        // A null value only detaches; _ParentFrame still refers to the previous frame.
        if (null == value)
          return;

        _ParentFrame = value;
        _ParentFrame.ParameterChanged += new ParameterChangedEventHandler(OnParameterChanged);
      }
      get { return _ParentFrame; }
    }
    #endregion
  }
}
