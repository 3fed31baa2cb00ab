/*
 * Sends status messages either to a progress file, as one prefixed record per line, or to the
 * console, but never to both. Each public method builds a one-letter record code, sometimes
 * followed by semicolon-separated fields, and passes it to the private Write. Write appends to the
 * file when a path was given and otherwise prints the console text. Component, item and
 * post-install-action progress is emitted only when verbose is set.
 */
using System;
using System.IO;
using System.Threading;
using PELTELOR.ElreVia.PackageManagement;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PackageManagerCLI
{
  internal class Output
  {
    /// <summary>
    /// When this is null, Write prints to the console instead of appending to a file.
    /// </summary>
    private String _progressFile;

    internal Boolean Verbose { get; private set; }

    internal Output(String progressFile, Boolean verbose)
    {
      _progressFile = progressFile;
      Verbose = verbose;
    }

    internal void WriteInfo()
    {
      WriteInfo(String.Empty);
    }

    internal void WriteInfo(String text)
    {
      Write("I", text, text);
    }

    internal void WriteProgress(String text)
    {
      Write("P", text, text);
    }

    internal void WriteError(String text)
    {
      Write("E", text, text);
    }

    internal void FlagRestart()
    {
      // The console text is null, so the restart flag reaches only progress-file readers and
      // prints nothing in console mode.
      Write("R", String.Empty, null);
    }

    internal void FlagOptionProtection()
    {
      Write("O", String.Empty, null);
    }

    internal void WriteLogItemException(LogItemExceptionEventArgs e)
    {
      // All of the record content goes into the prefix, because the message has CR and LF escaped
      // and so cannot break the one-line record.
      String progressFilePrefix = String.Format(
        "X{0};{1};{2}",
        e.Item.GetKindText(),
        e.Item.GetDataText(),
        EscapeHelper.Escape(e.Exception.Message, '\r', '\n'));
      String itemText = String.Format("{0}: {1}", e.Item.GetKindText(), e.Item.GetDataText());
      String consoleText = String.Format(
        Properties.Resources.LogItemException,
        itemText,
        e.Exception.Message);
      Write(progressFilePrefix, String.Empty, consoleText);
    }

    internal void WritePostInstallActionProgress(PostInstallActionProgressEventArgs e)
    {
      if (Verbose == true)
      {
        // Field order after 'A' is current component, finished and total components, current
        // action, finished and total actions.
        String progressFilePrefix = String.Format(
          "A{0};{1};{2};{3};{4};{5}",
          e.CurrentComponent,
          e.FinishedComponents,
          e.TotalComponents,
          e.CurrentAction,
          e.FinishedActions,
          e.TotalActions);
        String consoleText = "    " + e.CurrentAction;
        Write(progressFilePrefix, String.Empty, consoleText);
      }
    }

    internal void WriteItemProgress(ItemProgressEventArgs e)
    {
      if (Verbose == true)
      {
        String progressFilePrefix = String.Format(
          "M{0};{1};{2};{3}",
          e.CurrentComponent,
          e.CurrentItem,
          e.FinishedItems,
          e.TotalItems);
        String consoleText = "    " + e.CurrentItem;
        Write(progressFilePrefix, String.Empty, consoleText);
      }
    }

    internal void WriteComponentProgress(ComponentProgressEventArgs e)
    {
      if (Verbose == true)
      {
        String progressFilePrefix = String.Format(
          "C{0};{1};{2}",
          e.CurrentComponent,
          e.FinishedComponents,
          e.TotalComponents);
        Write(progressFilePrefix, String.Empty, e.CurrentComponent);
      }
    }

    /// <summary>
    /// Only progressFileText has CR and LF turned into spaces; the prefix is written exactly as
    /// built by the caller.
    /// </summary>
    private void Write(String progressFilePrefix, String progressFileText, String consoleText)
    {
      if (_progressFile != null)
      {
        String progressString = String.Format(
          "{0}{1}{2}",
          progressFilePrefix,
          progressFileText.Replace('\r', ' ').Replace('\n', ' '),
          Environment.NewLine);
        // A failed append is retried up to 100 times, 100 ms apart, which is roughly ten seconds,
        // for example while another process holds the file. After the last failure the line is
        // dropped without an error.
        for (int i = 0; i < 100; i++)
        {
          try
          {
            File.AppendAllText(_progressFile, progressString);
          }
          catch
          {
            Thread.Sleep(100);
            continue;
          }
          break;
        }
      }
      else if (consoleText != null)
      {
        Console.Out.WriteLine(consoleText);
      }
    }
  }
}
