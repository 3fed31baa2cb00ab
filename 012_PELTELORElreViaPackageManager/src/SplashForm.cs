/*
 * Splash window whose progress bar range and position may be set from any thread; each update is
 * re-invoked on the form's own thread before the control is touched.
 */
using System.Windows.Forms;

namespace PELTELOR.ElreVia.PackageManager {
  public partial class SplashForm : Form {

    int _nCompletedJobs;
    int _nTotalJobs;

    public SplashForm() {
      InitializeComponent();
    }

    public void SetStatusInfo(int nCompletedJobs, int nTotalJobs) {
      _nCompletedJobs = nCompletedJobs;
      _nTotalJobs = nTotalJobs;
      PropertiesChanged();
    }

    private void PropertiesChanged() {
      if (InvokeRequired) {
        Invoke(new MethodInvoker(PropertiesChanged));
        return;
      }

      _progressBar.Minimum = 0;
      _progressBar.Maximum = _nTotalJobs;

      _progressBar.Value = _nCompletedJobs;
    }
  }
}
