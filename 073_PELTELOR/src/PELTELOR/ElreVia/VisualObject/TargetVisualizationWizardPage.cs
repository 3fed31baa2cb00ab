/*
 * Insert wizard page for a target visualization; its name field and validation come from the
 * shared base page.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.VisualObject
{
  [AssociatedOnlineHelpTopic("core.visualTargetclienteditor.editor.chm::/core_visualtargetclienteditor_editor_home.htm")]
  public class TargetVisualizationWizardPage : VisualizationClientWizardPageBase
  {
    public TargetVisualizationWizardPage()
    {
    }
  }
}
