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

        private IEditor _editor;

        public TaskRootWindow()
        {
            InitializeComponent();
		}

        /// <summary>
        /// SetEditor must be called first, or _editor is null.
        /// </summary>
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

        public bool GetSelection(out long lPosition)
        {
            lPosition = -1;
            return false;
        }
        #endregion

        public void SetEditor(TaskConfigEditor editor)
        {
            _editor = editor;
			// Requires the task configuration object to implement ITaskConfigObject2 and its
			// target task info to implement ITargetTaskInfo4. Otherwise a null reference reaches
			// Show and the call throws.
			this.Show((editor.GetTaskConfigObject(false) as ITaskConfigObject2).GetITargetTaskInfo() as ITargetTaskInfo4);
        }

        /// <summary>
        /// Builds one line per supported limit, each ending in CRLF, and replaces the whole label
        /// text. Each resource string takes its value as placeholder {0}.
        /// </summary>
        public void Show(ITargetTaskInfo4 tti)
        {
			string s = string.Empty;
			string m = string.Empty;
			m = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "MaxNumOfTasks"), tti.MaxNumOfTasks);
            s += m;
            s += "\r\n";
            // Minimum and maximum cycle times are listed only for targets that support interval
            // tasks.
            if (tti.SupportInterval)
			{
				m = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "MaxNumOfCyclicTasks"), tti.MaxIntervalTasks);
                s += m;
                s += "\r\n";

				uint dwCycleTimeMin = tti.CycleTimeMin;
				// A minimum cycle time of zero produces no line.
				if (dwCycleTimeMin != 0)
				{
					m = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "MinCycleTime"), dwCycleTimeMin);
                    s += m;
                    s += "\r\n";
				}

				dwCycleTimeMin = tti.CycleTimeMax;
				// A maximum cycle time equal to int.MaxValue produces no line. The uint value is
				// compared against that int sentinel.
				if (dwCycleTimeMin != int.MaxValue)
				{
					m = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "MaxCycleTime"), dwCycleTimeMin);
                    s += m;
                    s += "\r\n";
				}
			}
			if (tti.SupportFreewheeling)
			{
				m = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "MaxNumOfFreewheelingTasks"), tti.MaxFreeTasks);
                s += m;
                s += "\r\n";
			}
			if (tti.SupportEvent)
			{
				m = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "MaxNumOfEventTasks"), tti.MaxEventTasks);
                s += m;
                s += "\r\n";
			}
			if (tti.SupportExternal)
			{
				m = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "MaxNumOfExternalEventTasks"), tti.MaxExternalEvents);
                s += m;
                s += "\r\n";
			}

			if (tti.SupportStatus)
			{
				m = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "MaxNumOfStatusTasks"), tti.MaxStatusTasks);	
                s += m;
                s += "\r\n";
			}

			if (tti.SystemTick != string.Empty)
			{
				m = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "SystemTick"), tti.SystemTick);
                s += m;
                s += "\r\n";
			}

			if (tti.SupportExtendedWatchdog)
			{
				// Watchdog limits appear only when the target info also implements
				// ITargetTaskInfo7. Without it they are skipped even if extended watchdog is
				// supported.
				ITargetTaskInfo7 iTargetTaskInfo7 = tti as ITargetTaskInfo7;
				if (iTargetTaskInfo7 != null)
				{
					uint dwWDCycleTimeMax = iTargetTaskInfo7.WatchDogTimeMax;
					if (dwWDCycleTimeMax != int.MaxValue)
					{
						m = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "MaxWatchDogTime"), dwWDCycleTimeMax);
                        s += m;
                        s += "\r\n";
					}

					int dwSensMin = iTargetTaskInfo7.MaxWatchDogSensitivity;
					if (dwSensMin != int.MaxValue)
					{
						m = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "MaxWatchDogSensitivity"), dwSensMin);
                        s += m;
                        s += "\r\n";
					}
				}
			}
            _labelSettings.Text = s;
        }

    }
	public enum SortState
	{
		Unknown,
        Ascending,
        Descending
	}
    public enum VarType : byte
	{
		VT_TIME,
		VT_DWORD,
		VT_DINT,
		VT_STATE
	}
}
