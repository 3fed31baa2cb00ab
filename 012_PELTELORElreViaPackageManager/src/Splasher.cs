using System.Windows.Forms;
using System.Threading;

namespace PELTELOR.ElreVia.PackageManager {
  /// <summary>
  /// Runs SplashForm on its own STA background thread and message loop. That keeps the splash
  /// responsive while the main thread is busy, and it never keeps the process alive.
  /// </summary>
  internal class Splasher {

    // THE FORM!
    static SplashForm _form;

    // SPLASH THREAD
    static Thread _thread;

    // SIGNALLED ONCE THE FORM'S HANDLE EXISTS
    static readonly ManualResetEvent _ready = new ManualResetEvent(false);

    // PUBLIC METHODS ////////////////////////////////////////////////////
    public static void Show() {

      // make sure it's only launched once.
      if (_thread != null)
        return;
      // Further calls do nothing until Close clears _thread.
      _thread = new Thread(new ThreadStart(Splasher.ThreadProc));
      _thread.IsBackground = true;
      _thread.SetApartmentState(ApartmentState.STA);
      _ready.Reset();
      _thread.Start();

    }  // Show()

    public static void Close() {

      // make sure it does stuff only once
      if (_thread == null)
        return;
      _ready.WaitOne();

      try {
        // Close runs on the splash thread once the form's handle exists. Failures are ignored.
        _form.Invoke(new MethodInvoker(_form.Close));
      }
      catch {
      }
      _form = null;
      _thread = null;

    }  // Close()

    public static void SetStatusInfo(int nCompletedJobs, int nTotalJobs) {

      // Calls made before ThreadProc assigns _form are dropped.
      if (_form != null) {
        _form.SetStatusInfo(nCompletedJobs, nTotalJobs);
      }

    }

    // THREAD PROC
    private static void ThreadProc() {

      SplashForm form = new SplashForm();
      form.HandleCreated += delegate { _form = form; _ready.Set(); };
      Application.Run(form);

    }  // ThreadProc()

  }
}
