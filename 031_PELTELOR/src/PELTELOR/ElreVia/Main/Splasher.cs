/*
 * Shows the splash screen on its own background STA thread with a separate message loop, so it
 * keeps painting while the main thread creates system instances. Show starts the thread only if
 * none exists, and SetStatusInfo forwards progress once the form exists. Close waits on the ready
 * event, marshals Close onto the splash thread and clears the shared static fields so Show can
 * start again.
 */
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Main
{
    class Splasher
    {
        /// <summary>
        /// Set from the splash thread in HandleCreated and read from the caller's thread; it is
        /// null until the handle exists and again after Close.
        /// </summary>
        static SplashForm _form;
        static Thread _thread;
        // Set once the form's handle exists.
        static readonly ManualResetEvent _ready = new ManualResetEvent(false);

        public static void Show()
        {
            if (_thread != null)
            {
                return;
            }

            _thread = new Thread(new ThreadStart(ThreadProc));
            _thread.IsBackground = true;
            _thread.SetApartmentState(ApartmentState.STA);
            _ready.Reset();
            _thread.Start();
        }

        public static void Close()
        {
            if (_thread != null)
            {
                // Blocks until the form's handle exists, because Invoke needs one; any exception
                // from Invoke is ignored.
                _ready.WaitOne();
                try
                {
                    _form.Invoke(new MethodInvoker(_form.Close));
                }
                catch { }
                _form = null;
                _thread = null;
            }
        }

        public static void SetStatusInfo(string stProfile, string stCurrentJob, int nCompletedJobs, int nTotalJobs)
        {
            if (_form == null)
            {
                return;
            }
            _form.SetStatusInfo(stProfile, stCurrentJob, nCompletedJobs, nTotalJobs);
        }

        static void ThreadProc()
        {
            SplashForm form = new SplashForm();
            // Assigning _form only here means SetStatusInfo and Close never see a form without a
            // handle.
            form.HandleCreated += delegate { _form = form; _ready.Set(); };
            Application.Run(form);
        }
    }
}
