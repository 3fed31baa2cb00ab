using System.Windows.Forms;

namespace  PELTELOR.ElreVia.VisualObject
{
  /// <summary>
  /// UI-Class for NewTargetVisuClient.
  /// </summary>
  public class HMITargetVisualizationClientWizardPage : VisualizationClientWizardPageBase
  {
    public HMITargetVisualizationClientWizardPage()
    {
    }
  }
  
}
