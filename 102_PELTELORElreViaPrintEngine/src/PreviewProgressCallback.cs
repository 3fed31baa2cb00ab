/*
 * Relays progress reports from a long job to an OurPrintPreviewDialog and keeps the window
 * responsive by pumping messages while the job runs. Starting a task and calling Finish always
 * pump messages, while item progress and the Aborting check pump at most once every 200 ms.
 * Aborting reports the dialog's Canceled flag after pumping, so a pending cancel click is handled
 * first.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.PrintEngine
{
  internal class PreviewProgressCallback : IProgressCallback
  {
    #region Construction

    public PreviewProgressCallback(OurPrintPreviewDialog dialog)
    {
      _dialog = dialog;
    }

    #endregion
    #region IProgressCallback Members

    public bool Abortable
    {
      get
      {
        return _bAbortable;
      }
      set
      {
        _bAbortable = value;
      }
    }

    public void NextTask(string stTask, int nItemsTotal,
      string stItemsUnit)
    {
      _dialog.NextTask(stTask, nItemsTotal, stItemsUnit);
      PumpMessages(true);
    }

    public void TaskProgress(string stItem)
    {
      TaskProgress(stItem, 1);
    }

    public void TaskProgress(string stItem, int nItemsCompletedIncrement)
    {
      _dialog.TaskProgress(stItem, nItemsCompletedIncrement);
      PumpMessages(false);
    }

    public void Finish()
    {
      PumpMessages(true);
      _bFinished = true;
    }

    public bool Aborting
    {
      get
      {
        PumpMessages(false);
        return _dialog.Canceled;
      }
    }

    public bool Finished
    {
      get
      {
        return _bFinished;
      }
    }

   #endregion
    #region Implementation

    private void PumpMessages(bool bForce)
    {
      if (!bForce)
      {
        //throttle down pumping messages 
        const int nIntervalMs = 200;
        // Ticks are 100 ns, so 200 ms is 200 × 10,000 = 2,000,000 ticks.
        if (DateTime.Now.Ticks - _nLastPumpMessagesTick <= nIntervalMs * 10000L)
          return;
      }
      Application.DoEvents();
      _nLastPumpMessagesTick = DateTime.Now.Ticks;
    }

    #endregion
    #region Members

    private OurPrintPreviewDialog _dialog;
    /// <summary>
    /// Only stored and returned, and it starts as true.
    /// </summary>
    private bool _bAbortable = true;
    private bool _bFinished;
    private long _nLastPumpMessagesTick;

    #endregion
  }
}
