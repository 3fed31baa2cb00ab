namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
  public abstract class AbstractCategory
  {
    /// <summary>Name of the component.</summary>
    protected string _stName;

    /// <summary>Gets or sets the name of the component.</summary>
    public abstract string Name
    {
      get;
      set;
    }

    /// <summary>Determines whether the name of the component is valid.</summary>
    public bool IsNameValid
    {
      get
      {
        // This checks the field, not Name, because a subclass Name getter may return a fallback
        // while the field is still null.
        return _stName != null;
      }
    }

    /// <summary>Returns the name of the component.</summary>
    public override string ToString()
    {
      return Name;
    }
  }
}
