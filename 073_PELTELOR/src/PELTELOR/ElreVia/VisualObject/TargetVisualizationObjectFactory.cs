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
  [TypeGuid("{54C59D46-4440-4b31-95BF-CFA8CA9765C6}")]
  public class TargetVisualizationObjectFactory : PELTELOR.ElreVia.Core.Objects.IObjectFactory
  {
    private TargetVisualizationWizardPage _wizard = new TargetVisualizationWizardPage();
         
    /// <summary>
    /// Namespace of the object.
    /// </summary>
    public Guid Namespace
    {
      // Returns the empty GUID, while the created TargetVisualizationObject reports the visual
      // namespace.
      get
      {
        return System.Guid.Empty;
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
        return (String)SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "TargetVisualizationObjectName");
      }
    }

    /// <summary>
    /// Description of the object.
    /// </summary>
    public string Description
    {
      get
      {
        return (String)SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "TargetVisualizationObjectDescription");
      }
    }

    /// <summary>
    /// Small icon of the object.
    /// </summary>
    public System.Drawing.Icon SmallIcon
    {
      get
      {
        return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.VisualObject.Resources.TargetVisualizationSmall.ico");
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
    public System.Windows.Forms.Control WizardPage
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
        return "TargetVisualization";
      }
    }

    /// <summary>
    /// Create an instance of the interface object of type TargetVisualizationObject.
    /// </summary>
    public IObject Create()
    {
      return new TargetVisualizationObject();
    }

    /// <summary>
    /// Create with batch arguments not supported here.
    /// </summary>
    public IObject Create(string[] stBatchArguments)
    {
      return Create();
    }

    /// <summary>
    /// Called by the object manager after an object has been successfully created.
    /// </summary>
    public void ObjectCreated(int nProjectHandle, System.Guid guidObject)
    {
      // default initialization of the client settings
      IMetaObjectStub objectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObject);
      // Only stubs of TargetVisualizationObject or a derived type get defaults. Any other object
      // is left untouched.
      if (typeof(TargetVisualizationObject).IsAssignableFrom(objectStub.ObjectType))
      {
        // Target settings are read from the stub of the new object, before it is checked out.
        VisualizationTargetsettings targetSettings = new VisualizationTargetsettings(objectStub);
        IMetaObject metaObject = null;

        // Checked out for modification. Every value set below is written back in the finally
        // block.
        try {
          metaObject = SystemInstances.ObjectMgr.GetObjectToModify(objectStub.ProjectHandle, objectStub.ObjectGuid);
          TargetVisualizationViewSettings visuViewSettings = (TargetVisualizationViewSettings)((TargetVisualizationObject)metaObject.Object).ViewSettings;

          // Device defaults replace the field initializers of the view settings (no antialiasing,
          // 200 ms update rate).
          visuViewSettings.AntiAliasing = targetSettings.AntialiasingByDefault;
          visuViewSettings.UpdateRate = targetSettings.TargetvisuUpdaterateByDefault;
          
          // The parent stub is needed to find the start visualization for the new client.
          IMetaObjectStub parentObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectStub.ParentObjectGuid); // ImplVers oder POUManager
          String startVisu = Utilities.GetStartVisualization(parentObjectStub);
          visuViewSettings.StartVisu = startVisu;
          
          // Keyboard operation only when the target supports it. Otherwise mouse, which matches
          // the stored default.
          if (targetSettings.TargetvisuSupportsKeyboard)
          {
            visuViewSettings.ClientOperationType = eDefaultInputSetting.Keyboard;
          }
          else
          {
            visuViewSettings.ClientOperationType = eDefaultInputSetting.Mouse;
          }
        }
        catch (System.Exception)
        {
          // Vorsicht! Diese (leere) Exception ist gewollt.
        }
        finally {
          // Written back whenever the check-out succeeded, even if a later step threw. Values set
          // before the failure are kept.
          if (metaObject != null)
          {
            SystemInstances.ObjectMgr.SetObject(metaObject, true);
          }
        }
      }
    }

    public bool AcceptsParentObject(IObject parentObject)
    {
      // Same placement rule as TargetVisualizationObject.AcceptsParentObject.
      return TargetClientCommon.AcceptsParentObject(parentObject);
    }

    /// <summary>
    /// The object type of the new object factory.
    /// </summary>
    public Type ObjectType
    {
      get
      {
        return typeof(TargetVisualizationObject);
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
  }

  
}
