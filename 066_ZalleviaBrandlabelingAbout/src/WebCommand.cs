/*
 * Defines commands that open a web address. The abstract base takes its tooltip from Name and its
 * description from URL, is always enabled and is hidden only in context menus. Its batch execution
 * accepts no arguments and hands URL to the shell. The derived class supplies a resource-based
 * name and a fixed URL. Icons are looked up lazily and kept in static fields.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.PInvoke;
using PELTELOR.ElreVia.Core.Components;
using System.Drawing;

namespace Zallevia.Brandlabeling.About
{
  // ---- WebCommand --------------------------------------------------------------
  //
  //
  public abstract class WebCommand : IStandardCommand
  {
    public abstract string Name
    {
      get;
    }

    public string ToolTipText
    {
      get
      {
        return Name;
      }
    }

    /// <summary>
    /// This field is static, so one cached icon is shared by every WebCommand subclass.
    /// </summary>
    private static Icon s_smallIcon;

    protected abstract string URL
    {
      get;
    }

    private static Icon GetWebBrowserIcon(bool bLarge)
    {
      return null;
    }

    #region ICommand

    public Icon SmallIcon
    {
      get
      {
        return (s_smallIcon != null) ? s_smallIcon : (s_smallIcon = GetWebBrowserIcon(false));
      }
    }

    private static Icon s_largeIcon;

    public Icon LargeIcon
    {
      get
      {
        return (s_largeIcon != null) ? s_largeIcon : (s_largeIcon = GetWebBrowserIcon(true));
      }
    }


    public string Description
    {
      get
      {
        return URL;
      }
    }

    public bool Enabled
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Every web command reports this same fixed category id.
    /// </summary>
    public Guid Category
    {
      get
      {
        return new Guid("{AB91AD5B-A221-457b-B0A7-04DEC62342CB}");
      }
    }

    public string[] BatchCommand
    {
      get
      {
        return null;
      }
    }

    public string[] CreateBatchArguments()
    {
      return new string[0];
    }

    /// <summary>
    /// Hidden in context menus, visible everywhere else.
    /// </summary>
    public bool IsVisible(bool bContextMenu)
    {
      return !bContextMenu;
    }

    /// <summary>
    /// Throws on a null array and on any non-empty array, because the command takes no batch
    /// arguments.
    /// </summary>
    public void ExecuteBatch(string[] arguments)
    {
      if (arguments == null)
      {
        throw new System.ArgumentNullException("arguments");
      }
      if (arguments.Length > 0)
      {
        throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
      }

      // A null verb lets the shell use the default handler for the URL.
      // Show command 1 (SW_SHOWNORMAL) opens the handler's window normally.
      Shell32.ShellExecute(IntPtr.Zero, null, URL, null, null, 1);
    }

    public void AddedToUI()
    {
    }

    public void RemovedFromUI()
    {
    }

    #endregion
  }

  [TypeGuid("{D0F44879-E125-4F38-AF01-77B8A7C5E8C5}")]
  public class wwwZalleviaComCommand : WebCommand
  {
    #region Overrides

    public override string Name
    {
      get
      {
        // The display name is looked up in this assembly's resources through the engine's resource
        // manager, so it follows the resource strings rather than a literal.
        return SystemInstances.Engine.ResourceManager.GetString(typeof(Zallevia.Brandlabeling.About.Properties.Resources), "wwwZalleviaCom");
      }
    }
    protected override string URL
    {
      get
      {
        return "http://www.zallevia.example";
      }
    }

    #endregion
  }
}
