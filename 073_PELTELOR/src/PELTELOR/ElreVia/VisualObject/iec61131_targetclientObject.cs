using System;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualObject
{
  /// <summary>
  /// Represents a target visualization client in the IDE. 
  /// The client is based on HTML/XML and displayed with the Visu .NET export ist control in the AXIS or project properties view.
  /// </summary>
  [StorageVersion("3.3.0.0")]
  [TypeGuid("{BC63F5FA-D286-4786-994E-7B27E4F97BD5}")]
  public class TargetVisualizationObject : GenericObject2, ITargetVisualizationObject, ILanguageModelProviderWithDependencies, IVisualizationClientObject2
  {
    /// <summary>The positions of the object's messages (the enum was missing from the source; 1 is the start
    /// visualization's position, as in the visual manager).</summary>
    private enum ePosition : long
    {
      StartVisu = 1
    }
    /// <summary>
    /// Every new object starts with its own default view settings. The factory may overwrite them
    /// with device defaults afterwards.
    /// </summary>
    public TargetVisualizationObject()
    {
      _viewSettings = new TargetVisualizationViewSettings();
    }

    public ITargetVisualizationViewSettings ViewSettings {get{return _viewSettings;}}

    protected IMetaObject _metaObject;

    /// <summary>
    /// Duplicated deeply, so a copied client gets its own settings instead of sharing this
    /// instance.
    /// </summary>
    [DefaultDuplication(DuplicationMethod.Deep)]
    [DefaultSerialization("ViewSettings")]
    [StorageVersion("3.3.0.0")]
    protected ITargetVisualizationViewSettings _viewSettings;

    /// <summary>
    /// Initializes the IDE object with a meta object that is associated to the IDE object.
    /// Not publicaly usable.
    /// </summary>
    public IMetaObject MetaObject
    {
      get
      {
        return _metaObject;
      }
      set
      {
        _metaObject = value;
      }
    }

    /// <summary>
    /// Uniqueid generator of the object or null if the object doesn't need a unique id
    /// e.g. pous don't need it because they can only have unique names.
    /// </summary>
    public IUniqueIdGenerator UniqueIdGenerator
    {
      get
      {
        return null;
      }
    }

    /// <summary>
    /// Visualization client namespace.
    /// </summary>
    public Guid Namespace
    {
      get
      {
        return NamespaceGuid;
      }
    }

    /// <summary>
    /// The visual client namespace only as static variable.
    /// </summary>
    public static Guid NamespaceGuid
    {
      // Static so the namespace can be read without an instance.
      get { return Guids.VisualNamespace; }
    }

    /// <summary>
    /// The type guid of the IDE object. It's used to instanciate the object.
    /// </summary>
    public static Guid TypeGuid
    {
      get
      {
        // the type guid of the IDE object. It's used to instanciate the object
        return ((TypeGuidAttribute)typeof(TargetVisualizationObject).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
      }
    }

    /// <summary>
    /// A list of descriptors for embedded objects, e.g. items of category, or a list of languages Belonging to another object.
    /// </summary>
    /// <remarks>
    /// Must return null if this is no embedded object.
    /// </remarks>
    public IEmbeddedObject[] EmbeddedObjects
    {
      get
      {
        return null;
      }
    }

    /// <summary>
    /// Returns true if the object may be renamed.
    /// </summary>
    public bool CanRename
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Called by the object manager after an existing object has been renamed.
    /// The IDE is initialized with the new name.
    /// Only important for embedded objects, like languages. They need sometimes to update data
    /// according to their new name.
    /// </summary>
    public void HandleRenamed()
    {
    }

    /// <summary>
    /// Returns the name of the position. Is used by the online environment for status and diagnose
    /// to create a spezific text for a position.
    /// </summary>
    /// <param name="nPosition">Represents the search pattern.</param>
    /// <returns>Returns the position.</returns>
    public string GetPositionText(long nPosition)
    {
      // Ignores the position and returns the object name. Requires MetaObject to be assigned.
      return _metaObject.Name;
    }

    /// <summary>
    /// Used in callback to get a string from a position.
    /// </summary>
    /// <param name="nPosition">Represents the search pattern.</param>
    /// <param name="nLength">Represents the max length of the search result.</param>
    /// <param name="bWord">Represents whether the search result should consider complete words.</param>
    /// <returns>The current content string.</returns>
    public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
    {
	  // Only the StartVisu position yields text: the pattern filled with the configured start
	  // visualization name. Example: StartVisu "Main" puts "Main" into the message. Every other
	  // position returns an empty string.
	  if (nPosition == (long)ePosition.StartVisu)
	  {
        return String.Format(Strings.StartVisuNotExistingPattern, _viewSettings.StartVisu);
	  }
      return string.Empty;
    }

    /// <summary>
    /// Returns true if the position text "stName" is valid for this object.
    /// </summary>
    /// <param name="stName">The name to check.</param>
    /// <returns>True if position text is valid, otherwise false.</returns>
    public bool CheckName(string stName)
    {
      return true;
    }

    /// <summary>
    /// Called by ObjectManager to check whether the VC client object accepts the type 
    /// of an object that shall be inserted below it.
    /// </summary>
    public bool AcceptsChildObject(System.Type childObjectType)
    {
      return TargetClientCommon.AcceptsChildObject(childObjectType);
    }

    /// <summary>
    /// Called by ObjectManager to check whether the VC client object accepts a parent object. 
    /// </summary>
    public bool AcceptsParentObject(IObject parentObject)
    {
        return TargetClientCommon.AcceptsParentObject(parentObject);
    }

    /// <summary>
    /// Called by ObjectManager when checking is triggered by development.
    /// </summary>
    public int CheckRelationships(IObject parentObject, IObject[] childObjects)
    {
      return TargetClientCommon.CheckRelationships(parentObject, childObjects);
    }

    /// <summary>
    /// List of guids of objects related to this object in a way that if this objects change
    /// the IFileCreator.CreateCon
    /// </summary>
    public Guid[] ObjectsToUpdate
    {
      get
      {
        // Requires MetaObject. The parent visual manager is the object to update when this client
        // changes.
        Debug.Assert(_metaObject!=null);
        return new Guid[] { _metaObject.ParentObjectGuid }; // parent visu manager
      }
    }


	public string GetLanguageModel()
	{
		return string.Empty;
	}
	
	public bool RequiresDownloadedVisualization
	{
		get
		{
			return true;
		}
	}

	public ICommonVisualizationClientViewSettings CommonViewSettings
	{
		// The 'as' cast gives null if the settings object does not implement
		// ICommonVisualizationClientViewSettings.
		get{return _viewSettings as ICommonVisualizationClientViewSettings;}
	}
  }
  
  /// <summary>
  /// Placement rules shared by TargetVisualizationObject and its factory.
  /// </summary>
  internal abstract class TargetClientCommon
  {
    public static bool AcceptsChildObject(Type childObjectType)
    {
      return true;
    }

    /// <summary>
    /// Called by ObjectManager to check whether the VC client object accepts a parent object. 
    /// </summary>
    public static bool AcceptsParentObject(IObject parentObject)
    {
        // Short-circuits left to right, so settings are read only for visual-manager parents. The
        // count limit allows at most one target visualization per manager. The parent must also
        // pass the interface check by full type name.
        return  parentObject != null && parentObject is IVisualManagerObject && SupportsTargetVisu((IVisualManagerObject)parentObject) 
          && SupportsVisualizationInPlc((IVisualManagerObject)parentObject) && GetTargetVisualizationCount(parentObject) < 1
          && (ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IVisualManagerObject).FullName));
    }


    /// <summary>
    /// Called by ObjectManager when checking is triggered by development.
    /// </summary>
    public static int CheckRelationships(IObject parentObject, IObject[] childObjects)
    {
      // No count limit here, unlike AcceptsParentObject. 0 means valid, -1 invalid.
      if (parentObject != null && parentObject is IVisualManagerObject && SupportsTargetVisu((IVisualManagerObject)parentObject) && SupportsVisualizationInPlc((IVisualManagerObject)parentObject))
      {
        if (!ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IVisualManagerObject).FullName))
        {
          return -1;
        }
        return 0;
      }
      return -1;
    }

    
    

    /// <summary>
    /// Without settings, insertion by default counts as enabled.
    /// </summary>
    public static bool InsertByDefault(IVisualManagerObject parent)
    {
      VisualizationTargetsettings settings = GetTargetsettingsHelper(parent);
      if(settings == null)
        return true;

      return settings.TargetVisualizationInsertByDefault;
    }

    public static bool SupportsTargetVisu(IVisualManagerObject parent)
    {
      VisualizationTargetsettings settings = GetTargetsettingsHelper(parent);
      // Without settings, target visualization counts as supported. The HMI client rule defaults
      // the other way.
      if (settings == null)
        return true;

      return settings.SupportsTargetVisualization;
    }

    public static bool SupportsVisualizationInPlc(IVisualManagerObject parent)
    {
      VisualizationTargetsettings settings = GetTargetsettingsHelper(parent);
      if(settings == null)
        return true;

      return settings.SupportsVisualizationInPlc;
    }

    private static VisualizationTargetsettings GetTargetsettingsHelper(IVisualManagerObject parent)
    {
      if(parent == null || ((IObject)parent).MetaObject == null)
        return null;
      // Parent ist IVisualManagerObject. SubObjects koennen also nur VisualManagerObjects sein.
      return new VisualizationTargetsettings(((IObject)parent).MetaObject);
    }
  

    /// <summary>
    /// Requires a parent with a meta object. Counts sub-objects whose type implements
    /// ITargetVisualizationObject, matched by interface name. Example: one target client plus one
    /// HMI client returns 1.
    /// </summary>
    public static int GetTargetVisualizationCount(IObject parentObject)
    {
      Debug.Assert(parentObject != null);
      Debug.Assert(parentObject.MetaObject != null);

      Guid[] subObjectGuids = parentObject.MetaObject.SubObjectGuids;
      
      int nCount = 0;
      // A parent without sub-objects returns 0.
      if(subObjectGuids != null)
      {
        IMetaObjectStub metaHelper;
        foreach(Guid guid in subObjectGuids)
        {
          metaHelper = SystemInstances.ObjectMgr.GetMetaObjectStub(parentObject.MetaObject.ProjectHandle, guid);
          Debug.Assert(metaHelper != null);
          if(ReflectionHelper.CheckImplementsInterface(metaHelper.ObjectType, typeof(ITargetVisualizationObject).FullName))
          {
            nCount++;
          }
        }
      }
      return nCount;
    }

  }
}
