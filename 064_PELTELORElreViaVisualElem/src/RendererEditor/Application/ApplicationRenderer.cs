/*
 * Draws an application reference cell in the property view as an icon followed by the name,
 * shortened with '...' to fit the cell. At construction the renderer resolves the full name of the
 * application that owns the edited object. It shows that name when the cell's value text is empty.
 * A value that is not a NameGuidObject, or one with an empty guid, gets the problem icon unless
 * the owning application's name was substituted.
 */
using System;
using System.Text;

using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

using PropertyView = PELTELOR.ElreVia.PropertyView;
using ObjectManagerUtilities = PELTELOR.ElreVia.ObjectManagerUtilities;
using ApplicationObj = PELTELOR.ElreVia.ApplicationObject;

namespace PELTELOR.ElreVia.VisualElem.RendererEditor.Application
{
  internal sealed class ApplicationRenderer : PropertyView.IPropertyViewRenderer
  {
    private Icon _iconDefault = null;
    private Icon _iconProblem = null;
    private string _stMyFullyQualifiedApplication = null;

    /// <summary>
    /// An InvalidObjectGuidException from the owner lookup is swallowed. The owning application
    /// name then stays null, so a value with empty text draws nothing.
    /// </summary>
    internal ApplicationRenderer(int nProjectHandle, Guid owningObjectGuid)
    {
      ObjectManagerUtilities.IObjectManagerUtilities3 iOmu = ComponentManager.Singleton.CreateInstance(ApplicationInputAssistantCategory.OBJECT_MANAGER_UTILITIES) as ObjectManagerUtilities.IObjectManagerUtilities3;
      Core.Objects.IMetaObjectStub mosMyApplication = null;
      try
      {
        mosMyApplication = iOmu.FindOwningObject(nProjectHandle, owningObjectGuid, typeof(ApplicationObj::IApplicationObject));
      }
      catch (Core.Objects.InvalidObjectGuidException)
      {
      }

      if (mosMyApplication != null)
      {
        _stMyFullyQualifiedApplication = iOmu.GetFullApplicationName(mosMyApplication);
      }

      _iconDefault = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.VisualElem.Resources.ApplicationSmall.ico");
      _iconProblem = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.VisualElem.Resources.Problem.ico");
    }

    #region IPropertyViewRenderer Members

    public void DrawCell(PropertyView.IPropertyViewNodeDescription nodeDescription, int nColumnIndex, System.Drawing.Graphics g)
    {
      if (nodeDescription.Value != null)
      {
        string stText = nodeDescription.Value.ToString();
        bool bReplaced = false;
        
        // bReplaced is true only when a non-empty owner name was substituted, and it keeps the
        // problem icon off in that case.
        if (string.IsNullOrEmpty(stText))
        {
          stText = _stMyFullyQualifiedApplication;
          bReplaced = !string.IsNullOrEmpty(_stMyFullyQualifiedApplication);
        }

        if (!string.IsNullOrEmpty(stText))
        {
          Rectangle rc = nodeDescription.Bounds;

          Icon icon = _iconDefault;
          NameGuidObject ngoObject = nodeDescription.Value as NameGuidObject;
          if (ngoObject == null)
          {
            icon = _iconProblem;
          }
          else
          {
            Guid guidEmpty = Guid.Empty;
            if (guidEmpty.Equals(ngoObject.Guid)  && !bReplaced)
            {
              icon = _iconProblem;
            }
          }

          // The icon sits 1 pixel in from the cell corner and the text starts 2 pixels after it.
          // For a cell at x 10 and width 150 with a 16-pixel icon, the text starts at x 28 with
          // width 132.
          if (icon != null)
          {
            Rectangle rect = nodeDescription.Bounds;
            rect.X += 1;
            rect.Y += 1;
            rect.Width = icon.Width;
            rect.Height = icon.Height;
            g.DrawIcon(icon, rect);

            rc.X += icon.Width + 2;
            rc.Y += 2;
            rc.Width -= (icon.Width + 2);
          }
          stText = GetTruncatedText(stText, rc.Width, nodeDescription.Font);
          using (SolidBrush brush = new SolidBrush(nodeDescription.ForeColor))
          {
            g.DrawString(stText, nodeDescription.Font, brush, rc);
          }
        }
      }
    }

    public System.Drawing.Rectangle GetEditableArea(PropertyView.IPropertyViewNodeDescription nodeDescription, int nColumnIndex, System.Drawing.Graphics g)
    {
      return nodeDescription.Bounds;
    }

    public int GetPreferredWidth(PropertyView.IPropertyViewNodeDescription nodeDescription, int nColumnIndex, System.Drawing.Graphics g)
    {
      return nodeDescription.Bounds.Width;
    }

    /// <summary>
    /// An empty guid with non-empty text yields the formatted invalid-application message instead
    /// of the plain text.
    /// </summary>
    public string GetStringRepresentation(PropertyView.IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
    {
      if (nodeDescription.Value == null)
        return string.Empty;
    
      string stText = nodeDescription.Value.ToString();

    NameGuidObject ngoObject = nodeDescription.Value as NameGuidObject;
    if (ngoObject != null)
    {
      Guid guidEmpty = Guid.Empty;
      if (guidEmpty.Equals(ngoObject.Guid) && !string.IsNullOrEmpty(stText))
      {
        return string.Format(VisualElem.Strings.NoValidApplication_Error, stText);
      }
    }

      return stText;
    }
    #endregion

    #region Text related helper methods
    /// <summary>
    /// Appends '...' and then deletes characters of the original text from its end, remeasuring
    /// each time, until the result fits. For 'MyApp' two characters too wide, this gives 'MyAp...'
    /// and then 'MyA...'. If nothing fits, the result is '...' alone. Text that already fits is
    /// returned without an ellipsis.
    /// </summary>
    internal string GetTruncatedText(string stText, int iColWidth, Font font)
    {
      int iWidth = System.Windows.Forms.TextRenderer.MeasureText(stText, font).Width;

      if (iWidth > iColWidth)
      {
        StringBuilder sb = new StringBuilder();
        sb.Append(stText)
          .Append("...");

        // i starts at the last character of the original text, so each removal at i keeps the
        // '...' at the end.
        for (int i = stText.Length - 1; iWidth > iColWidth && i >= 0; i--)
        {
          sb.Remove(i, 1);
          stText = sb.ToString();
          iWidth = System.Windows.Forms.TextRenderer.MeasureText(stText, font).Width;
        }
      }

      return stText;
    }
    #endregion
  }

  /// <summary>
  /// Holds one renderer built at construction and returns it for every guid, so the owner's name is
  /// looked up only once per factory.
  /// </summary>
  internal sealed class ApplicationRendererFactory : PropertyView.IPropertyViewRendererFactory
  {
    private ApplicationRenderer _renderer = null;

    //> ctor
    internal ApplicationRendererFactory(int nProjectHandle, Guid owningObjectGuid)
    {
      _renderer = new ApplicationRenderer(nProjectHandle, owningObjectGuid);
    }

    #region PropertyView.IPropertyViewRendererFactory Members

    public PropertyView.IPropertyViewRenderer CreatePropertyViewRenderer(Guid guid)
    {
      return _renderer;
    }

    #endregion
  }
}
