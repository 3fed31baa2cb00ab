using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualObject
{
  /// <summary>
  /// The factory of the HMITargetVisualizationClientObject
  /// </summary>
  [TypeGuid("{DDD3A0BA-9CE0-4d7f-AEAF-9ED787831D07}")]
  public class HMITargetVisualizationClientObjectFactory : IObjectFactory
  {
    /// <summary>
    /// One wizard page per factory. WizardPage and ObjectNameControl both come from this same
    /// instance.
    /// </summary>
    private HMITargetVisualizationClientWizardPage _wizard = new HMITargetVisualizationClientWizardPage();
    
    #region Implementation of IObjectFactory

    /// <summary>
    /// Namespace of the object.
    /// </summary>
    public Guid Namespace
    {
      // Same namespace as the created HMITargetVisualizationClientObject.
      get
      {
        // the namespace of the object
        return Guids.VisualNamespace;
      }
    }

    /// <summary>
    /// Name of the object.
    /// </summary>
    public string Name
    {
      get
      {
        // the name of the object, displayed in the object manager
        return Strings.HMITargetVisualizationClientObjectName;
      }
    }

    /// <summary>
    /// Description of the object.
    /// </summary>
    public string Description
    {
      get
      {
        // the description of the object
        return Strings.HMITargetVisualizationClientObjectDescription;
      }
    }

    /// <summary>
    /// Small icon of the object.
    /// </summary>
    public System.Drawing.Icon SmallIcon
    {
      get
      {
        // The resource name must match the embedded icon exactly. LargeIcon reuses this small
        // icon.
        return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType() ,"PELTELOR.ElreVia.VisualObject.Resources.HMITargetVisualizationSmall.ico");
      }
    }

    /// <summary>
    /// Large icon of the object.
    /// </summary>
    public System.Drawing.Icon LargeIcon
    {
      get
      {
        // the large icon of the object
        return SmallIcon;
      }
    }

    /// <summary>
    /// Wizard page to insert the object.
    /// </summary>
    public Control WizardPage
    {
      get
      {
        return _wizard;
      }
    }

    /// <summary>
    /// The control that defines the name of the object, displayed in the object manager.
    /// </summary>
    public Control ObjectNameControl
    {
      get
      {
        return _wizard.ObjectNameControl;
      }
    }

    /// <summary>
    /// Base name of the object, which should be unique if inserted.
    /// </summary>
    public string ObjectBaseName
    {
      get
      {
        // Starting name for new objects of this type.
        return "HMI_Target";
      }
    }

    /// <summary>
    /// Create an instance of the visualization client object of type NameOfVisualizationClientObject.
    /// </summary>
    public IObject Create()
    {
      return new HMITargetVisualizationClientObject();
    }

    /// <summary>
    /// Create with batch arguments not supported here.
    /// </summary>
    public IObject Create(string[] stBatchArguments)
    {
      // Batch arguments are ignored, so batch creation yields the same object as interactive
      // creation.
      return Create();
    }

    /// <summary>
    /// Called by the object manager after an object has been successfully created.
    /// </summary>
    public void ObjectCreated(int nProjectHandle, Guid guidObject)
    {
    }

    /// <summary>
    /// Called by ObjectManager to check whether the visu client accepts the type of an object.
    /// </summary>
    public bool AcceptsParentObject(IObject parentObject)
    {
      // Uses the object's own placement rule, so the factory offers insertion only where the
      // object accepts the parent.
      return HMITargetCommon.AcceptsParentObject(parentObject);
    }

    /// <summary>
    /// The object type of the new object factory.
    /// </summary>
    public Type ObjectType
    {
      get
      {
        return typeof(HMITargetVisualizationClientObject);
      }
    }

    /// <summary>
    /// If the object can contain embedded objects, returns a list of types that can be embedded.
    /// </summary>
    public Type[] EmbeddedObjectTypes
    {
      get
      {
        return null;
      }
    }
    #endregion
  }
}
