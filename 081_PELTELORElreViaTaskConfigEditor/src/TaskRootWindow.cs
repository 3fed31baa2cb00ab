/*
 * A WinForms user control that shows the target's task limits as read-only text in one label.
 * SetEditor must run first: it stores the editor, which GetObjectToRead and GetObjectToModify then
 * delegate to, and it passes the target task info to Show. Show builds one line per supported
 * capability from localized format strings and writes them all to the label. Save does nothing,
 * and Select and GetSelection report that nothing is selected.
 */
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.TaskConfigEditor
{
    public partial class TaskRootWindow : UserControl
    {
        #region Ehichtla

        /// <summary>
        /// Set only by SetEditor, so the read and modify accessors depend on that call having
        /// happened first.
        /// </summary>
        private IEditor _editor;

        public TaskRootWindow()
        {
            InitializeComponent();
		}

        public IMetaObject GetObjectToRead()
        {
            return _editor.GetObjectToRead();
        }

        public IMetaObject GetObjectToModify()
        {
            return _editor.GetObjectToModify();
        }

        public void Save(bool bCommit)
        {
        }

        public bool Select(long lPosition)
		{
			return false;
		}

        /// <summary>
        /// Reports no selection, with the position set to -1 and a false result.
        /// </summary>
        public bool GetSelection(out long lPosition)
        {
            lPosition = -1;
            return false;
        }
        #endregion

        public void SetEditor(TaskConfigEditor editor)
        {
            _editor = editor;
			// Takes the task configuration object (argument false), gets its target task info as
			// ITargetTaskInfo4 and renders it at once, so the label matches the editor as soon as
			// it is attached.
			this.Show((editor.GetTaskConfigObject(false) as ITaskConfigObject2).GetITargetTaskInfo() as ITargetTaskInfo4);
        }

        public void Show(ITargetTaskInfo4 tti)
        {
			string settingsText = string.Empty;
			string line = string.Empty;
			// Each entry is a resource format string filled with one value and ended by CRLF, so
			// the label shows one setting per line in the order built here.
			line = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "MaxNumOfTasks"), tti.MaxNumOfTasks);
            settingsText += line;
            settingsText += "\r\n";
            if (tti.SupportInterval)
			{
				line = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "MaxNumOfCyclicTasks"), tti.MaxIntervalTasks);
                settingsText += line;
                settingsText += "\r\n";

				uint dwCycleTime = tti.CycleTimeMin;
				// A minimum cycle time of 0 produces no line.
				if (dwCycleTime != 0)
				{
					line = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "MinCycleTime"), dwCycleTime);
                    settingsText += line;
                    settingsText += "\r\n";
				}

				dwCycleTime = tti.CycleTimeMax;
				// A maximum equal to int.MaxValue (2147483647) produces no line; the uint is
				// compared after both operands widen to long.
				if (dwCycleTime != int.MaxValue)
				{
					line = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "MaxCycleTime"), dwCycleTime);
                    settingsText += line;
                    settingsText += "\r\n";
				}
			}
			if (tti.SupportFreewheeling)
			{
				line = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "MaxNumOfFreewheelingTasks"), tti.MaxFreeTasks);
                settingsText += line;
                settingsText += "\r\n";
			}
			if (tti.SupportEvent)
			{
				line = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "MaxNumOfEventTasks"), tti.MaxEventTasks);
                settingsText += line;
                settingsText += "\r\n";
			}
			if (tti.SupportExternal)
			{
				line = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "MaxNumOfExternalEventTasks"), tti.MaxExternalEvents);
                settingsText += line;
                settingsText += "\r\n";
			}

			if (tti.SupportStatus)
			{
				line = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "MaxNumOfStatusTasks"), tti.MaxStatusTasks);	
                settingsText += line;
                settingsText += "\r\n";
			}

			// A system tick line appears only when the target reports a non-empty value.
			if (tti.SystemTick != string.Empty)
			{
				line = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "SystemTick"), tti.SystemTick);
                settingsText += line;
                settingsText += "\r\n";
			}

			if (tti.SupportExtendedWatchdog)
			{
				// The watchdog limits are read only from ITargetTaskInfo7, so a target that sets
				// SupportExtendedWatchdog without that interface adds no watchdog lines.
				ITargetTaskInfo7 iTargetTaskInfo7 = tti as ITargetTaskInfo7;
				if (iTargetTaskInfo7 != null)
				{
					uint dwWDCycleTimeMax = iTargetTaskInfo7.WatchDogTimeMax;
					if (dwWDCycleTimeMax != int.MaxValue)
					{
						line = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "MaxWatchDogTime"), dwWDCycleTimeMax);
                        settingsText += line;
                        settingsText += "\r\n";
					}

					int nSensitivityMax = iTargetTaskInfo7.MaxWatchDogSensitivity;
					if (nSensitivityMax != int.MaxValue)
					{
						line = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "MaxWatchDogSensitivity"), nSensitivityMax);
                        settingsText += line;
                        settingsText += "\r\n";
					}
				}
			}
            // Replaces the label text entirely, so calling Show again discards earlier output.
            _labelSettings.Text = settingsText;
        }

    }
	public enum SortState
	{
		Unknown,
        Ascending,
        Descending
	}
    /// <summary>
    /// Stored in a byte, with members numbered 0 to 3 in declaration order.
    /// </summary>
    public enum VarType : byte
	{
		VT_TIME,
		VT_DWORD,
		VT_DINT,
		VT_STATE
	}
}
