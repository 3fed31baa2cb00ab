/*
 * Lists, for the input assistant, the instances of visual elements placed in a visualization
 * object whose element type implements a given interface. CollectItems builds a case-insensitive
 * map from IEC type name to element description. It then walks the object's element list and makes
 * one item per element whose type name is in the map, named by the instance name. CollectItems is
 * static, and the attached-instance renderer also calls it to pick each cell's icon.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using PELTELOR.ElreVia.InputAssistant;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECTextEditor;

using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisualElem.RendererEditor.AttachedElementInstance
{
  /// <summary>
  /// Unlike the application item, Name and QualifiedName are both the bare instance name, with no
  /// guid attached.
  /// </summary>
  internal sealed class AttachedElementInstanceInputAssistantItem : IInputAssistantItem
  {
    private VisualElementDescription _visualElementDescription;
    private string _stInstanceName = string.Empty;

    #region CTor
    internal AttachedElementInstanceInputAssistantItem(string stInstanceName, VisualElementDescription visualElementDescription)
    {
      _stInstanceName = stInstanceName;
      _visualElementDescription = visualElementDescription;
    }
    #endregion

    #region IInputAssistantItem Members

    public string Comment
    {
      get { return string.Empty; }
    }

    /// <summary>
    /// Keeps the first item for a given instance name and skips later duplicates.
    /// </summary>
    public void AddIntelliSenseItems(string stAccessPath, Dictionary<string, IInputAssistantItem> items)
    {
      if (!items.ContainsKey(Name))
        items[Name] = this;
    }

    public bool Selectable
    {
      get { return true; }
    }

    public string HtmlDocumentation
    {
      get
      {
        // The element description's display name is the format argument for the resource text,
        // which is wrapped in the HTML.
        return string.Format("<html><body><font face='Tahoma, Arial' size='-1'>" + Strings.AttachedVisuElementHtmlDocu_Text + "</font></body></html>", _visualElementDescription.DisplayName);
      }
    }

    public IInputAssistantItem[] GetItems()
    {
      return null;
    }
    #endregion

    #region IInputAssistantDescription Members

    public string Name
    {
      get { return _stInstanceName; }
    }

    public string Type
    {
      get { return null; }
    }

    public Icon Icon
    {
      get { return _visualElementDescription.Icon; }
    }

    public string QualifiedName
    {
      get { return _stInstanceName; }
    }
    #endregion
  }
  
	public class AttachedElementInstanceInputAssistantCategory : IInputAssistantCategory
	{
		private string m_stName = VisualElem.Strings.VisuElementInstances;
		private string _stInterfaceToImplement;

		/// <summary>
		/// The interface name is fixed per category, and only elements whose type implements it are
		/// offered.
		/// </summary>
		internal AttachedElementInstanceInputAssistantCategory(string stInterfaceToImplement)
		{
			_stInterfaceToImplement = stInterfaceToImplement;
		}

    #region IInputAssistantCategory Members

    public IInputAssistantItem[] GetItems(bool bStructuredView, int nProjectHandle, Guid objectGuid)
    {
      return CollectItems(nProjectHandle, objectGuid, _stInterfaceToImplement);
    }

    public string Name
    {
      get { return m_stName; }
      set { m_stName = value; }
    }

    public bool IsEmpty(int nProjectHandle, Guid objectGuid)
    {
      IInputAssistantItem[] items = GetItems(false, nProjectHandle, objectGuid);
      return items == null || items.Length == 0;
    }

    public bool Sorted
    {
      get { return false; }
    }

    public bool EnableStructuredView
    {
      get { return false; }
    }
    #endregion

    #region Internal member for sharing code in AttachedElementInstance RendererEditor...
    /// <summary>
    /// An empty object guid gives an empty array. A missing object, or one that is not an
    /// IVisualObject, also gives an empty array. Items follow the order of the element list.
    /// </summary>
    internal static AttachedElementInstanceInputAssistantItem[] CollectItems(int nRequestingProjHandle, Guid gdRequestingObj, string stInterfaceToImplement)
    {
      AttachedElementInstanceInputAssistantItem[] aret = null;
      Guid guidEmpty = Guid.Empty;

      //if we have no Object Guid we cannot identify the project the requesting object belongs to 
      if (guidEmpty.Equals(gdRequestingObj))
      {
        aret = new AttachedElementInstanceInputAssistantItem[0];
      }
      else
      {
        Core.Objects.IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nRequestingProjHandle, gdRequestingObj);

        //Get all attached visu elements (function blocks) which implement the interface needed for this visu element...
        ICollection<VisualElementDescription> attachedVisuElements = VisualElementDescription.GetVisualElementsImplementingInterface(stInterfaceToImplement);
        Dictionary<string, VisualElementDescription> dict = new Dictionary<string, VisualElementDescription>(StringComparer.OrdinalIgnoreCase);
        foreach (VisualElementDescription ved in attachedVisuElements)
        {
          // Add throws if two descriptions share an IEC type name, with case ignored.
          dict.Add(ved.IECTypeName, ved);
        }

        //get the attached visu elements from the visu object (selected by the user) - no external dependencies...
        List<AttachedElementInstanceInputAssistantItem> allInstances = new List<AttachedElementInstanceInputAssistantItem>();
        if (mo != null && mo.Object is IVisualObject)
        {
          IVisualObject visuObj = (IVisualObject)mo.Object;
          IVisualElemList elemList = visuObj.VisualElemList;

          foreach (IVisualElem element in elemList)
          {
            VisualElementDescription ved = null;
            // Type names are matched ignoring case, so an element of type 'fb_x' matches a
            // description named 'FB_X'.
            if (dict.TryGetValue(element.TypeName, out ved))
            {
              allInstances.Add(new AttachedElementInstanceInputAssistantItem(element.InstanceName, ved));
            }
          }
        }

        aret = new AttachedElementInstanceInputAssistantItem[allInstances.Count];
        allInstances.CopyTo(aret);
      }

      return aret;
    }
    #endregion
  }

}
