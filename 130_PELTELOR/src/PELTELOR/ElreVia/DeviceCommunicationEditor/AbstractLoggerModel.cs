/*
 * Base model for a log viewer shown as a tree table. The constructor adds four columns (severity,
 * timestamp, description, component) and sets which severity slots start visible. Subclasses
 * supply the entries, the tree rebuild, clearing and component selection. The view subscribes to
 * the events declared here, and the On* methods raise them. The _showSeverity and _severityCounter
 * arrays are shared with subclasses, and SetVisibility changes the first and rebuilds through
 * UpdateTree. Timer, StartLogger and StopLogger are empty by default, so a subclass overrides them
 * only when it polls or connects to a log source.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    internal abstract class AbstractLoggerModel : AbstractTreeTableModel
    {
        public event RemoveCategoryItems RemoveItems;

        public event LoggerNamesUpdatedHandler LoggerNamesUpdated;

        public event ComponentHandler ComponentInfoAdded;

        public event ComponentHandler ComponentInfoChanged;

        public event EventHandler BeginUpdateTreeNodes;

        public event EventHandler EndUpdateTreeNodes;

        public event EventHandler SeverityCounterChanged;

        public event EventHandler Disconnected;


        public event EventHandler EnableTimer;

        public event EventHandler LoggerConnectionStarted;

        public event EventHandler LoggerConnectionStopped;

        protected DeviceCommunicationEditor _comEditor;

        /// <summary>
        /// Both arrays have one slot per LogSeverity value, and the subclass decides which slot an
        /// entry lands in. _showSeverity says whether rows of that slot are added to the tree.
        /// _severityCounter holds how many entries matched the component filter at the last
        /// rebuild, whether shown or hidden.
        /// </summary>
        protected bool[] _showSeverity = new bool[Enum.GetValues(typeof(LogSeverity)).Length];
        protected int[] _severityCounter = new int[Enum.GetValues(typeof(LogSeverity)).Length];

        public AbstractLoggerModel(DeviceCommunicationEditor comEditor)
        {
            _comEditor = comEditor;

            UnderlyingModel.AddColumn(Strings.LoggerColumn_Severity, System.Windows.Forms.HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString,
                IconTextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.LoggerColumn_Timestamp, System.Windows.Forms.HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString,
                TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.LoggerColumn_Description, System.Windows.Forms.HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString,
                TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.LoggerColumn_Component, System.Windows.Forms.HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString,
                TextBoxTreeTableViewEditor.TextBox, false);

            //init the visibility of severities
            for (int i = 0; i < _showSeverity.Length; i++)
            {
                // Slots 0 to 3 start visible and any higher slot starts hidden; for example
                // ElreViaLoggerModel maps Debug to slot 5, so debug entries are counted but not
                // shown until SetVisibility turns that slot on.
                if (i < 4)
                    _showSeverity[i] = true;
                else
                    _showSeverity[i] = false;
            }
        }

        /// <summary>
        /// Public entry point for exporting the log; the subclass builds the actual LoggerEntries.
        /// </summary>
        public LoggerEntries GetLoggerEntries()
        {
            return GetLoggerEntriesImpl();
        }

        protected abstract LoggerEntries GetLoggerEntriesImpl();

        public void OnConnectionStarted(object sender, EventArgs e)
        {
            if (LoggerConnectionStarted != null)
                LoggerConnectionStarted(sender, e);
        }

        public void OnConnectionStopped(object sender, EventArgs e)
        {
            if (LoggerConnectionStopped != null)
                LoggerConnectionStopped(sender, e);
        }

        public void OnTimerEnable()
        {
            if (EnableTimer != null)
                EnableTimer(this, new EventArgs());
        }

        public void OnRemoveItems()
        {
            if (RemoveItems != null)
                RemoveItems(this, new EventArgs());
        }

        public void OnEndUpdateTreeNodes()
        {
            if (EndUpdateTreeNodes != null)
                EndUpdateTreeNodes(this, new EventArgs());
        }

        public void OnLoggerNamesUpdateHandler(LoggerUpdatedEventArgs args)
        {
            if (LoggerNamesUpdated != null)
            {
                LoggerNamesUpdated(this, args);
            }
        }

        public void OnComponentInfoChanged(ComponentEventArgs args)
        {
            if (ComponentInfoChanged != null)
            {
                ComponentInfoChanged(this, args);
            }
        }

        public abstract void UpdateTree();

        public void OnBeginUpdateTreeNodes()
        {
            if (BeginUpdateTreeNodes != null)
                BeginUpdateTreeNodes(this, new EventArgs());
        }

        public void OnSeverityCounterChanged()
        {
            if (SeverityCounterChanged != null)
                SeverityCounterChanged(this, new EventArgs());
        }

        public void OnDisconnected()
        {
            if (Disconnected != null)
                Disconnected(this, new EventArgs());
        }

        private void RaiseSeverityCounterChanged()
        {
            if (SeverityCounterChanged != null)
                SeverityCounterChanged(this, new EventArgs());
        }

        /// <summary>
        /// The slot is chosen by the integer value of severity. The tree is rebuilt only when the
        /// flag really changes, so repeating the same setting costs nothing.
        /// </summary>
        public void SetVisibility(LogSeverity severity, bool bVisible)
        {
            if (_showSeverity[(int)severity] != bVisible)
            {
                _showSeverity[(int)severity] = bVisible;
                UpdateTree();
            }
        }

        private void RaiseEndUpdateTreeNodes()
        {
            if (EndUpdateTreeNodes != null)
                EndUpdateTreeNodes(this, new EventArgs());
        }

        private void RaiseBeginUpdateTreeNodes()
        {
            if (BeginUpdateTreeNodes != null)
                BeginUpdateTreeNodes(this, new EventArgs());
        }

        /// <summary>
        /// A throwing subscriber is reported through Debug.Fail and then swallowed. This lets a
        /// caller that announces many components in a loop, such as SetCurrentLogEntries, keep
        /// going.
        /// </summary>
        protected void RaiseComponentInfoAdded(ComponentEventArgs componentEventArgs)
        {
            try
            {
                if (ComponentInfoAdded != null)
                {
                    ComponentInfoAdded(this, componentEventArgs);
                }
            }
            catch (Exception ex)
            {

                System.Diagnostics.Debug.Fail("Unexpected exception in RaiseComponentInfoAdded", ex.ToString());
            }
        }

        /// <summary>
        /// Delegates to the subclass, which decides whether clearing also disconnects from the log
        /// source.
        /// </summary>
        public void Clear()
        {
            ClearModelImpl();
        }

        public abstract void ClearModelImpl();

        /// <summary>
        /// Called periodically by the owner once EnableTimer has been raised; the default does
        /// nothing.
        /// </summary>
        public virtual void Timer()
        {

        }

        /// <summary>
        /// Returns the count stored at the last rebuild, using the same slot numbering as
        /// SetVisibility, so it does not change between rebuilds.
        /// </summary>
        public int GetMessageCount(LogSeverity severity)
        {
            return _severityCounter[(int)severity];
        }

        public abstract void SetComponent(AbstractCategory component);

        public virtual void StopLogger()
        {
        }

        public virtual void StartLogger()
        {
        }
    }
}
