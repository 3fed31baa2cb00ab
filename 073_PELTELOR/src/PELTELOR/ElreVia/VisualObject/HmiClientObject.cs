using System;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject
{
  /// <summary>
  /// Base class for VC client side visualization.
  /// </summary>
  public abstract class HMIVisualizationClientBase : GenericObject2, IVisualizationClientObject
  {
    /// <summary>
    /// Visualization client namespace.
    /// </summary>
    public abstract System.Guid Namespace { get; }

    /// <summary>
    /// Called by ObjectManager to check whether the VC client object accepts the type 
    /// of an object that shall be inserted below it.
    /// </summary>
    public abstract bool AcceptsChildObject(System.Type childObjectType);

    /// <summary>
    /// Called by ObjectManager to check whether the VC client object accepts a parent object. 
    /// </summary>
    public abstract bool AcceptsParentObject(IObject parentObject);

    /// <summary>
    /// Called by ObjectManager when checking is triggered by development.
    /// </summary>
    public abstract int CheckRelationships(IObject parentObject, IObject[] childObjects);
    /// <summary>
    /// Returns true if this visualization client needs visualization of a downloaded program.
    /// </summary>
    public abstract bool RequiresDownloadedVisualization { get; }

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
    protected IMetaObject _metaObject;

    /// <summary>
    /// Uniqueid generator of the object or null if the object doesn't need a unique id
    /// e.g. pous don't need it because they can only have unique names.
    /// </summary>
    public virtual IUniqueIdGenerator UniqueIdGenerator
    {
      get
      {
        return null;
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
    public virtual bool CanRename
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
    public virtual string GetPositionText(long nPosition)
    {
      // Ignores the position and returns the object name. Requires MetaObject to be assigned
      // first.
      return _metaObject.Name;
    }

    /// <summary>
    /// Used in callback to get a string from a position.
    /// </summary>
    /// <param name="nPosition">Represents the search pattern.</param>
    /// <param name="nLength">Represents the max length of the search result.</param>
    /// <param name="bWord">Represents whether the search result should consider complete words.</param>
    /// <returns>The current content string.</returns>
    public virtual string GetContentString(ref long nPosition, ref int nLength, bool bWord)
    {
      return string.Empty;
    }

    /// <summary>
    /// Returns true if the position text "stName" is valid for this object.
    /// </summary>
    /// <param name="stName">The name to check.</param>
    /// <returns>True if position text is valid, otherwise false.</returns>
    public virtual bool CheckName(string stName)
    {
      return true;
    }
  }

  /// <summary>
  /// Represents a target visualization HMI client on the PLC.
  /// </summary>
  [StorageVersion("3.4.2.0")]
  [TypeGuid("{F19271E9-7B8D-4ffa-8F0B-5CBABB38BCD3}")]
  public class HMITargetVisualizationClientObject : HMIVisualizationClientBase, ILanguageModelProviderWithDependencies
  {
    #region Implementation of abstract class members

    /// <summary>
    /// Visualization client namespace.
    /// </summary>
    public override Guid  Namespace
    {
      get
      {
        // The namespace of the client on the PLC. Instances with the same namespace 
        // are mutually exclusive on one PLC.
        return Guids.VisualNamespace;
      }
    }

    /// <summary>
    /// The type guid of the IDE object. It's used to instanciate the object.
    /// </summary>
    public static Guid TypeGuid
    {
      // Read from this class's own TypeGuid attribute so the value always matches it. Indexing [0]
      // throws if the attribute is removed.
      get
      {
        // the type guid of the IDE object. It's used to instanciate the object
        return ((TypeGuidAttribute)typeof(HMITargetVisualizationClientObject).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
      }
    }

    /// <summary>
    /// Called by ObjectManager to check whether the VC client object accepts the type 
    /// of an object that shall be inserted below it.
    /// </summary>
    public override bool AcceptsChildObject(System.Type childObjectType)
    {
      return HMITargetCommon.AcceptsChildObject(childObjectType);
    }

    /// <summary>
    /// Called by ObjectManager to check whether the VC client object accepts a parent object. 
    /// </summary>
    public override bool AcceptsParentObject(IObject parentObject)
    {
        return HMITargetCommon.AcceptsParentObject(parentObject);
    }

    /// <summary>
    /// Called by ObjectManager when checking is triggered by development.
    /// </summary>
    public override int CheckRelationships(IObject parentObject, IObject[] childObjects)
    {
      return HMITargetCommon.CheckRelationships(parentObject, childObjects);
    }

    /// <summary>
    /// List of guids of objects related to this object in a way that if this objects change
    /// the IFileCreator.CreateCon
    /// </summary>
    public Guid[] ObjectsToUpdate
    {
      get
      {
        // Requires MetaObject to be assigned. The parent visual manager is the object to update
        // when this client changes.
        Debug.Assert(_metaObject != null);
        return new Guid[] { _metaObject.ParentObjectGuid }; // parent visu manager
      }
    }


	public string GetLanguageModel()
	{
		// This client contributes no language model, so the result is always empty.
		return string.Empty;
	}
	
	public override bool RequiresDownloadedVisualization
	{
		get
		{
			return true;
		}
	}
	#endregion
	
  }
  
  /// <summary>
  /// Shared by the HMI client object and its factory, so both apply the same placement rules.
  /// </summary>
  internal static class HMITargetCommon
  {

    public static bool AcceptsChildObject(System.Type childObjectType)
    {
      return true;
    }

    /// <summary>
    /// Called by ObjectManager to check whether the VC client object accepts a parent object. 
    /// </summary>
    public static bool AcceptsParentObject(IObject parentObject)
    {
      // Accepts only a visual manager whose target settings allow both PLC visualization and the
      // HMI client, and only while it has no HMI client yet. So at most one HMI client exists per
      // manager.
      if(parentObject != null && parentObject is IVisualManagerObject && SupportsVisualizationInPlc((IVisualManagerObject)parentObject) &&
        SupportsHMIClient((IVisualManagerObject)parentObject) && GetHMIVisualizationCount(parentObject)<1)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Called by ObjectManager when checking is triggered by development.
    /// </summary>
    public static int CheckRelationships(IObject parentObject, IObject[] childObjects)
    {
      // Same settings checks as AcceptsParentObject but without the count limit. 0 means the
      // relation is valid, -1 that it is not.
      if(parentObject != null && parentObject is IVisualManagerObject && SupportsVisualizationInPlc((IVisualManagerObject)parentObject)
        && SupportsHMIClient((IVisualManagerObject)parentObject))
      {
        return 0;
      }
      return -1;
    }


    public static bool SupportsVisualizationInPlc(IVisualManagerObject parent)
    {
      VisualizationTargetsettings settings = GetTargetsettingsHelper(parent);
      // Without settings (no parent or no meta object), PLC visualization counts as supported.
      if(settings == null)
        return true;

      return settings.SupportsVisualizationInPlc;
    }

    public static bool SupportsHMIClient(IVisualManagerObject parent)
    {
      VisualizationTargetsettings settings = GetTargetsettingsHelper(parent);
      // Without settings the HMI client counts as unsupported. So a parent without a meta object
      // never accepts an HMI client.
      if(settings == null)
        return false;

      return settings.SupportsHMIClientVisualization;
    }

    private static VisualizationTargetsettings GetTargetsettingsHelper(IVisualManagerObject parent)
    {
      // Null tells the caller to apply its own default, which differs per check.
      if(parent == null || ((IObject)parent).MetaObject == null)
        return null;
      // Parent ist IVisualManagerObject. SubObjects koennen also nur VisualManagerObjects sein.
      return new VisualizationTargetsettings(((IObject)parent).MetaObject);
    }
  

    /// <summary>
    /// Requires a parent with a meta object. Counts sub-objects of
    /// HMITargetVisualizationClientObject or a derived type. Example: a manager with one HMI client
    /// and two other children returns 1, so a second HMI client is refused.
    /// </summary>
    public static int GetHMIVisualizationCount(IObject parentObject)
    {
      Debug.Assert(parentObject != null);
      Debug.Assert(parentObject.MetaObject != null);

      Guid[] subObjectGuids = parentObject.MetaObject.SubObjectGuids;
      
      int nCount = 0;
      IMetaObjectStub metaHelper;
      foreach(Guid guid in subObjectGuids)
      {
        // Each sub-object stub is looked up in the parent's project.
        metaHelper = SystemInstances.ObjectMgr.GetMetaObjectStub(parentObject.MetaObject.ProjectHandle, guid);
        Debug.Assert(metaHelper != null);

        if(typeof(HMITargetVisualizationClientObject).IsAssignableFrom(metaHelper.ObjectType))
        {
          nCount++;
        }
      }
      return nCount;
    }

  }
}
