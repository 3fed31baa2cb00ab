/*
 * Draws an attached element instance cell: the value's text, shortened to fit, preceded by an icon
 * when the value is a string. For a string value, the renderer looks the instance up by name among
 * the items CollectItems returns for the owning object and interface. It draws that element's
 * icon, or a generic variable icon when no instance matches. The lookup runs on every paint, so
 * the icon follows the current element list of the object.
 */
using System;
using System.Text;

using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

using PropertyView = PELTELOR.ElreVia.PropertyView;

namespace PELTELOR.ElreVia.VisualElem.RendererEditor.AttachedElementInstance
{
  /// <summary>
  /// Keeps the project, owning object and interface needed to call CollectItems on each draw.
  /// </summary>
  internal sealed class AttachedElementInstanceRenderer : PropertyView.IPropertyViewRenderer
  {
    private Icon _iconAttachedFunctionBlockInstance = null;
    private int _nProjectHandle;
    private Guid _owningObjectGuid;
    private string _stInterfaceToImplement;

    internal AttachedElementInstanceRenderer(int nProjectHandle, Guid owningObjectGuid, string stInterfaceToImplement)
    {
      _iconAttachedFunctionBlockInstance = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.VisualElem.Resources.VarSmall.ico");
      _nProjectHandle = nProjectHandle;
      _owningObjectGuid = owningObjectGuid;
      _stInterfaceToImplement = stInterfaceToImplement;
    }

    #region IPropertyViewRenderer Members

    public void DrawCell(PropertyView.IPropertyViewNodeDescription nodeDescription, int nColumnIndex, System.Drawing.Graphics g)
    {
      if (nodeDescription.Value != null)
      {
        string stText = nodeDescription.Value.ToString();
        if (!string.IsNullOrEmpty(stText))
        {
          Rectangle rc = nodeDescription.Bounds;

          // Reads the visualization object and its element list each time the cell is drawn.
          AttachedElementInstanceInputAssistantItem[] allInstances = AttachedElementInstanceInputAssistantCategory.CollectItems(_nProjectHandle, _owningObjectGuid, _stInterfaceToImplement);
          Icon icon = null;
          //icon set to attached Function Block Instance Icon if a string representation for an attached element instance
          //is entered by the user via keyboard for which there is no entry in the input assistant...
          string stAttachedInstance = nodeDescription.Value as string;
          if (stAttachedInstance != null)
          {
            bool bFound = false;
            if (allInstances != null)
            {
              int i = 0;
              while (i < allInstances.Length && !bFound)
              {
                // The comparison is exact and case-sensitive, whereas CollectItems matches type
                // names ignoring case. So 'inst1' does not match an item named 'Inst1' and gets
                // the generic icon.
                bFound = allInstances[i].Name.Equals(stAttachedInstance);
                if (bFound)
                {
                  icon = allInstances[i].Icon;
                }
                else
                {
                  i++;
                }
              }
            }

            if (!bFound)
            {
              icon = _iconAttachedFunctionBlockInstance;
            }
          }

          //icon is not null if Value is not of type AttachedElementInstance i.e. plain string...
          if (icon != null)
          {
            // The icon is drawn 1 pixel in from the corner; the text rectangle then moves right by
            // the icon width plus 2 and narrows by the same amount.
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
    /// Returns the plain ToString of the value, with no validity message, unlike the application
    /// renderer.
    /// </summary>
    public string GetStringRepresentation(PropertyView.IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
    {
      if (nodeDescription.Value == null)
        return string.Empty;
      return nodeDescription.Value.ToString();
    }
    #endregion

    #region Text related helper methods
    /// <summary>
    /// Shortens text the same way as ApplicationRenderer: '...' is appended and characters are
    /// removed from the end of the original text until the measured width fits, down to '...'
    /// alone.
    /// </summary>
    internal string GetTruncatedText(string stText, int iColWidth, Font font)
    {
      int iWidth = System.Windows.Forms.TextRenderer.MeasureText(stText, font).Width;

      if (iWidth > iColWidth)
      {
        StringBuilder sb = new StringBuilder();
        sb.Append(stText)
          .Append("...");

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
  /// Builds one renderer per factory and returns it for every guid.
  /// </summary>
  internal sealed class AttachedElementInstanceRendererFactory : PropertyView.IPropertyViewRendererFactory
  {
    private AttachedElementInstanceRenderer _renderer = null;

    //> ctor
    internal AttachedElementInstanceRendererFactory(int nProjectHandle, Guid owningObjectGuid, string stInterfaceToImplement)
    {
      _renderer = new AttachedElementInstanceRenderer(nProjectHandle, owningObjectGuid, stInterfaceToImplement);
    }

    #region PropertyView.IPropertyViewRendererFactory Members

    public PropertyView.IPropertyViewRenderer CreatePropertyViewRenderer(Guid guid)
    {
      return _renderer;
    }

    #endregion
  }
}
