/*
 * Registers the CAM editor with the host. It creates CAMEditor views and accepts any object type
 * assignable to ICAMObject, whatever the embedded types. It supplies icons and a localized name
 * and description through the resource manager.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.CAMObject;
using System.Reflection;
using PELTELOR.ElreVia.CAMEditor;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.CAMEditor
{
 [TypeGuid("{75EB7CCB-3892-405d-8F22-5AC2B2CE24B6}")]
 public class CAMEditorFactory : IModelessEditorViewFactory, IEditorViewFactory
 {
  public IEditorView Create()
  {
   return new CAMEditor();
  }

  public bool AcceptsObjectType(Type objectItfType, Type[] embeddedObjectItfTypes)
  {
   return typeof(ICAMObject).IsAssignableFrom(objectItfType);
  }

  public Icon LargeIcon
  {
   get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.CAMEditor.Resources.CAMObjectLarge.ico"); }
  }

  public Icon SmallIcon
  {
   get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.CAMEditor.Resources.CAMObjectSmall.ico"); }
  }

  public string Description
  {
   get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CamEditorFactory_Description"); }
  }

  public string Name
  {
   get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CamEditorFactory_Name"); }
  }

  public static Guid TypeGuid
  {
   // Read from this class's own TypeGuid attribute, so it matches the GUID declared on the class.
   get { return ((TypeGuidAttribute)(typeof(CAMEditorFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0])).Guid; }
  }
 }
}
