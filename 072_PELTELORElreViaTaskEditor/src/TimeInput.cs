/*
 * A time entry control that pairs a text box with an ms/µs unit box. A user edit to either raises
 * TimeChangedEvent, and a handler may cancel it to roll the value back. CheckTime then validates
 * the text against Min, Max, Modulo and an optional system tick through the editor's task checker,
 * and shows the result on the error provider. Without an Editor no check runs.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.TaskEditor
{
	public partial class IECTimeInput : UserControl
	{
		public delegate void TimeChangedHandler(Control sender, IECTimeChangedEventArgs e);

		public event TimeChangedHandler TimeChangedEvent;


		private TaskEditor _editor = null;

		public TaskEditor Editor
		{
			set
			{
				_editor = value;
			}
		}

		protected bool _bSupportMicroseconds = false;
		private bool _bWatchDog = false;

		protected string _stUnit = "";
		/// <summary>
		/// Last accepted text, compared with the box to detect real edits and restored on cancel.
		/// </summary>
		protected string _stTime = "";

		private uint _uiMin = 0;
		private uint _uiMax = uint.MaxValue;
		private uint _uiModulo = 0;
		/// <summary>
		/// Zero skips the system tick check.
		/// </summary>
		private uint _uiSystemTickUs;

		public uint Min
		{
			get 
			{ 
				return _uiMin; 
			}
			set 
			{ 
				_uiMin = value; 
			}
		}

		public uint Max
		{
			get 
			{ 
				return _uiMax; 
			}
			set 
			{ 
				_uiMax = value; 
			}
		}

		public uint Modulo
		{
			get 
			{ 
				return _uiModulo; 
			}
			set 
			{ 
				_uiModulo = value; 
			}
		}

		public uint SystemTickUs
		{
			get { return _uiSystemTickUs; }
			set { _uiSystemTickUs = value; }
		}

		public IECTimeInput()
		{
			InitializeComponent();

			// SelectUnit falls back to index 0, so "ms" is chosen when the requested unit is not
			// listed.
			_cbUnit.Items.Add("ms");
			_cbUnit.Items.Add("µs");
		}

		public bool WatchDog
		{
			get { return _bWatchDog; }
			set { _bWatchDog = value; }
		}

		public bool SupportMicroseconds
		{
			get
			{
				return _bSupportMicroseconds;
			}
			set
			{
				_bSupportMicroseconds = value;
				UpdateCBUnit();
			}
		}

		public string Unit
		{
			get
			{
				return _stUnit;
			}
			set
			{
				_stUnit = value;
				UpdateCBUnit();
			}
		}

		public string Time
		{
			get
			{
				return _tbTime.Text;
			}
			// _stTime is set first, so the TextChanged this causes sees no difference and raises
			// no event.
			set
			{
				_stTime = value;
				_tbTime.Text = value;
			}
		}

		public TextBox textBox
		{
			get
			{
				return _tbTime;
			}
		}

		public ComboBox comboBox
		{
			get
			{
				return _cbUnit;
			}
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged (e);
			// Rechecks so that disabling the control clears its error icon.
			CheckTime();
		}

		private void SelectUnit(string stUnit)
		{
			bool bFound = false;

			foreach (object item in _cbUnit.Items)
			{
				if (item.Equals(stUnit))
				{
					_cbUnit.SelectedItem = item;
					bFound = true;
					break;
				}
			}
			if (!bFound)
			{
				_cbUnit.SelectedIndex = 0;
			}
		}

		private void UpdateCBUnit()
		{
			string stTime;
			stTime = _tbTime.Text;
			// "10" or empty text keeps a selectable unit, while text that starts with any
			// non-digit clears the unit and disables the box.
			if (stTime.Length == 0 || char.IsDigit(stTime[0]))
			{
				SelectUnit(_stUnit);
				if (SupportMicroseconds)
				{
					_cbUnit.Enabled = true;
				}
				else
				{
					_cbUnit.Enabled = false;
				}
			}
			else
			{
				_stUnit = "";
				_cbUnit.Text = "";
				_cbUnit.Enabled = false;
			}
			CheckTime();
		}

		private void CheckTime()
		{
			string stError;
			stError = "";
			if (_editor == null)
			{
				// Returns before the error provider is touched, so any earlier error stays shown.
				return;
			}
			if (!this.Enabled)
			{
				stError = "";
			}
			else
			{
				// Any exception from the checks is swallowed, leaving stError empty, so no error
				// is shown.
				try
				{
					ITaskConfigObject taskConfig = _editor.GetTaskConfigObjectToRead();
					if (taskConfig != null)
					{
						ITaskChecker3 checker = taskConfig.Checker as ITaskChecker3;
						if (checker.CheckInterval(Time.Trim(), Unit.Trim(), _uiMin, _uiMax, _uiModulo) == false)
						{
							if (_bWatchDog)
								stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrInvalidWatchDog");
							else
								stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrInvalidInterval");
						}
						else
						{
							// stError is always empty here, so only a nonzero tick decides.
							if (_uiSystemTickUs != 0 && stError == String.Empty)
							{
								if (checker.CheckSystemTick(Time.Trim(), Unit.Trim(), _uiSystemTickUs) == false)
								{
									ITargetTaskInfo4 taskInfo = _editor.TargetTaskInfo as ITargetTaskInfo4;
									stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrSystemTick");
									stError = string.Format(stError, taskInfo.SystemTick);
								}
							}
							else
							{
								stError = "";
							}
						}
					}
				}
				catch
				{
				}
			}
			errorProvider1.SetError(_tbTime, stError);
			errorProvider1.SetIconAlignment(_tbTime, ErrorIconAlignment.MiddleRight);
			// A negative half icon width puts the icon over the box's right edge, e.g. 16 px gives
			// -8.
			errorProvider1.SetIconPadding(_tbTime, -(errorProvider1.Icon.Size.Width >> 1));
		}

		private void OnTbTimeTextChanged(object sender, System.EventArgs e)
		{
			IECTimeChangedEventArgs eventargs = new IECTimeChangedEventArgs();
			string stOldTime = "";
			
			if (!_stTime.Equals(_tbTime.Text))
			{
				stOldTime = _stTime;
				_stTime = _tbTime.Text;
				if (TimeChangedEvent != null)
				{
					TimeChangedEvent(this, eventargs);
				}
				// Restoring the text fires TextChanged again, but _stTime already matches, so no
				// second event follows.
				if (eventargs.Cancel)
				{
					_stTime = stOldTime;
					_tbTime.Text = stOldTime;
				}
				UpdateCBUnit();
			}
		}

		private void OnCbUnitSelectionChanged(object sender, System.EventArgs e)
		{
			string stOldUnit;

			IECTimeChangedEventArgs eventargs = new IECTimeChangedEventArgs();

			if (_cbUnit.Text == null)
				return;

			// TextChanged and SelectedIndexChanged both land here, and comparing with _stUnit
			// stops duplicate events for one change.
			if (!_cbUnit.Text.Equals(_stUnit) )
			{
				stOldUnit = _stUnit;
				_stUnit = _cbUnit.Text;
				if (this.TimeChangedEvent != null)
					TimeChangedEvent(this, eventargs);

				if (eventargs.Cancel)
				{
					_stUnit = stOldUnit;
					SelectUnit(stOldUnit);
				}
				else
				{
					CheckTime();
				}
			}
		}
	}

	/// <summary>
	/// A handler sets Cancel to reject the change.
	/// </summary>
	public class IECTimeChangedEventArgs
	{
		private bool _bCancel = false;

		public bool Cancel
		{
			get
			{
				return _bCancel;
			}
			set
			{
				_bCancel = value;
			}
		}
	}
}
