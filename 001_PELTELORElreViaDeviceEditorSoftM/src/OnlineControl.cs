/*
 * A WinForms user control shows live values for one drive axis. When the app state watcher reports
 * a login, the control creates online watches on a fixed list of axis variables under the device's
 * instance path. Each change is routed into a four-row grid, the linear or rotary position
 * picture, and the state and error text boxes. Initialize must run before anything else, because
 * it stores the device context, builds the grid, subscribes to login and logout, and configures
 * the drive pictures from host parameters. The watch list m_ovrs is shared state: CreateWatches
 * fills it, ReleaseWatches releases and empties it, and SuspendWatches and ResumeWatches act on
 * whatever it holds.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using System.Collections.Generic;
using System.Drawing;

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
	internal class OnlineControl : UserControl
	{
		public delegate void AppStateEventHandler(object sender, EventArgs e);

		/// <summary>
		/// Null until Initialize; GetParameter and CreateWatches dereference it, so they must not
		/// run earlier.
		/// </summary>
		private ISMDeviceContext m_smc;
		/// <summary>
		/// Created in Initialize; its AfterLogin and AfterLogout events drive OnAfterLogin and
		/// OnAfterLogout.
		/// </summary>
		private AppStateWatcher m_appStateWatcher;
		private bool m_bLinear;
		private bool m_bRotary;
		/// <summary>
		/// Watches currently alive, one per variable that CreateWatches managed to register; empty
		/// while logged out.
		/// </summary>
		private List<IOnlineVarRef> m_ovrs;
		public event AppStateEventHandler AfterLogin;

		public OnlineControl()
		{
			InitializeComponent();
			m_smc = null;
			m_appStateWatcher = null;
			m_bLinear = false;
			m_bRotary = false;
			m_ovrs = new List<IOnlineVarRef>();
		}

		// call this after the parent control has set the UI to the current language
		public void Initialize(ISMDeviceContext smc)
		{
			m_smc = smc;

			// The grid must exist before any watch is created, because CreateWatches calls each
			// handler at once and SetTableEntry casts dgvMonitor.DataSource to a DataTable.
			InitializeMonitoringTable();

			m_appStateWatcher = new AppStateWatcher(smc);
			m_appStateWatcher.AfterLogin += new AppStateWatcher.AppStateEventHandler(OnAfterLogin);
			m_appStateWatcher.AfterLogout += new AppStateWatcher.AppStateEventHandler(OnAfterLogout);

			gbOnline.Visible = false;

			// GetParameter returns "" when there is no connector or no such parameter, so these
			// setters must tolerate an empty string.
			RotaryPeriod     = GetParameter(DeviceParameter.POSITIONPERIOD);
			LinearStartPos   = GetParameter(DeviceParameter.SWLIMITNEGATIVE);
			LinearEndPos     = GetParameter(DeviceParameter.SWLIMITPOSITIVE);
			// MOVEMENTTYPE "1" shows the linear picture and "0" the rotary one; any other value,
			// including "", hides both.
			ShowLinearDrive  =(GetParameter(DeviceParameter.MOVEMENTTYPE ) == "1");
			ShowRotaryDrive  =(GetParameter(DeviceParameter.MOVEMENTTYPE ) == "0");
			// Replays the login handler when already logged in, so the watches and the online
			// group appear without waiting for the next login event.
			if (m_appStateWatcher.IsLoggedIn())
				OnAfterLogin(this, EventArgs.Empty);

		}

		/// <summary>
		/// Reads the host parameter's value text through GetConnector(false); a missing connector
		/// or parameter yields "".
		/// </summary>
		private string GetParameter(long ParamID)
		{
			IConnector c = m_smc.GetConnector(false);
			if (c != null)
			{
				IParameter p = c.HostParameterSet.GetParameter(ParamID);
				if (p != null)
					return p.Value;
			}
			return "";
		}

		public bool ShowLinearDrive
		{
			set
			{
				m_bLinear = value;
				pbLinearDrive.Visible = m_bLinear;
			}
		}

		public bool ShowRotaryDrive
		{
			set
			{
				m_bRotary = value;
				pbRotaryDrive.Visible = m_bRotary;
			}
		}
		/// <summary>
		/// Acts only on the current list, so after logout, when the list is empty, it does nothing.
		/// </summary>
		public void SuspendWatches()
		{
			OCH.SuspendWatches(m_ovrs);
		}
		
		public void ResumeWatches()
		{
			OCH.ResumeWatches(m_ovrs);
		}

		private bool IsLoggedIn()
		{
			return m_appStateWatcher.IsLoggedIn();
		}

		private void OnAfterLogin(object sender, EventArgs e)
		{
			// Watches are created before the group is shown and before AfterLogin is raised, so
			// subscribers already see live watches.
			CreateWatches();

			gbOnline.Visible = true;

			if (this.AfterLogin != null)
				AfterLogin(this, EventArgs.Empty);
		}

		private void OnAfterLogout(object sender, EventArgs e)
		{
			gbOnline.Visible = false;
			// Releasing also clears the list, so a later login starts fresh.
			ReleaseWatches();
		}

		private void CreateWatches()
		{
			// Drops any earlier watches first, so a repeated login does not leave duplicate
			// subscriptions on the same variables.
			ReleaseWatches();

			// Each pair is a variable name relative to the drive instance plus the handler that
			// shows it; a new monitored value needs both an entry here and a handler.
			List<Tuple<string, OnlineVarRefEventHandler>> vars = new List<Tuple<string,OnlineVarRefEventHandler>>();
			vars.Add(new Tuple<string, OnlineVarRefEventHandler>("fSetPosition",      OnSetPosChanged));
			vars.Add(new Tuple<string, OnlineVarRefEventHandler>("fActPosition",      OnActPosChanged));
			vars.Add(new Tuple<string, OnlineVarRefEventHandler>("fSetVelocity",      OnSetVelChanged));
			vars.Add(new Tuple<string, OnlineVarRefEventHandler>("fActVelocity",      OnActVelChanged));
			vars.Add(new Tuple<string, OnlineVarRefEventHandler>("fSetAcceleration",  OnSetAccChanged));
			vars.Add(new Tuple<string, OnlineVarRefEventHandler>("fActAcceleration",  OnActAccChanged));
			vars.Add(new Tuple<string, OnlineVarRefEventHandler>("fSetTorque",        OnSetTorqueChanged));
			vars.Add(new Tuple<string, OnlineVarRefEventHandler>("fActTorque",        OnActTorqueChanged));
			vars.Add(new Tuple<string, OnlineVarRefEventHandler>("nAxisState",        OnAxisStateChanged));
			vars.Add(new Tuple<string, OnlineVarRefEventHandler>("wCommunicationState", OnComStateChanged));
			vars.Add(new Tuple<string, OnlineVarRefEventHandler>("bError",            OnErrorChanged));
			vars.Add(new Tuple<string, OnlineVarRefEventHandler>("dwErrorID",         OnErrorIDChanged));
			vars.Add(new Tuple<string, OnlineVarRefEventHandler>("fbeFBError[0].wID", OnFBErrorChanged));

			IDeviceObject dev = m_smc.GetDevice(false);
			// The names are prefixed with the device object's name, e.g. a device "Drive" gives
			// "Drive.fActPosition"; without a device, no watches are made.
			if (dev != null)
				m_ovrs.AddRange(OCH.CreateWatches(vars, m_smc, dev.MetaObject.Name));

			
		}

		private void ReleaseWatches()
		{
			OCH.ReleaseWatches(m_ovrs);
			m_ovrs.Clear();
		}

		/// <summary>
		/// Rows 0 to 3 are position, velocity, acceleration and torque; column 1 is the set value
		/// and column 2 the actual value. When the state is not ok, the cell keeps its old text and
		/// 0 is returned. Otherwise "F" formats with the culture's default digits, typically two,
		/// so 3.14159 becomes "3.14".
		/// </summary>
		private double SetTableEntry(int iRow, int iCol, IOnlineVarRef varRef)
		{
			if (varRef.State == VarRefState.ok)
			{
				// The watched value must be a boxed double; any other type throws here.
				double d                        = (double)varRef.Value;
				DataTable dt                    = (DataTable)dgvMonitor.DataSource;
				dt.Rows[iRow][iCol]             = d.ToString("F");
				return d;
			}
			return 0;
		}
		private void OnSetPosChanged(IOnlineVarRef varRef)
		{
			SetTableEntry(0, 1, varRef);
		}

		private void OnActPosChanged(IOnlineVarRef varRef)
		{
			double d = SetTableEntry(0, 2, varRef);

			// Both pictures follow the actual position, including the 0 returned when the watch
			// state is not ok.
			pbRotaryDrive.Position = d;
			pbLinearDrive.Position = d;
		}

		private void OnSetVelChanged(IOnlineVarRef varRef)
		{
			SetTableEntry(1, 1, varRef);
		}

		private void OnActVelChanged(IOnlineVarRef varRef)
		{
			SetTableEntry(1, 2, varRef);
		}

		private void OnSetAccChanged(IOnlineVarRef varRef)
		{
			SetTableEntry(2, 1, varRef);
		}

		private void OnActAccChanged(IOnlineVarRef varRef)
		{
			SetTableEntry(2, 2, varRef);
		}

		private void OnSetTorqueChanged(IOnlineVarRef varRef)
		{
			SetTableEntry(3, 1, varRef);
		}

		private void OnActTorqueChanged(IOnlineVarRef varRef)
		{
			SetTableEntry(3, 2, varRef);
		}

		private void OnAxisStateChanged(IOnlineVarRef varRef)
		{
			// StateFilter shows "<state>" instead of calling the translator when the watch is not
			// ok.
			tbAxisState.Text = OCH.StateFilter(OCH.TranslateAxisState)(varRef);
		}

		private void OnComStateChanged(IOnlineVarRef varRef)
		{
			tbCommunicationState.Text = OCH.StateFilter(OCH.TranslateCommunicationState)(varRef);
		}

		private void OnErrorChanged(IOnlineVarRef varRef)
		{
			// The error mark changes only on an ok state; an empty message clears the
			// ErrorProvider icon.
			if (varRef.State == VarRefState.ok)
				epAxisError.SetError(tbAxisError, (bool)varRef.Value ? "error" : "");
		}

		private void OnErrorIDChanged(IOnlineVarRef varRef)
		{
			tbAxisError.Text = OCH.StateFilter(OCH.VarRefValToStr)(varRef);
		}

		private void OnFBErrorChanged(IOnlineVarRef varRef)
		{
			tbFBError.Text = OCH.StateFilter(OCH.VarRefValToStr)(varRef);
		}

		/// <summary>
		/// Column and row order matter: the handlers address cells by index, so reordering here
		/// requires matching changes to their row and column numbers.
		/// </summary>
		private void InitializeMonitoringTable()
		{
			DataTable dt = new DataTable("monitor");
			DataColumn dc = new DataColumn(Strings.Variable, typeof(string));
			dt.Columns.Add(dc);
			dc = new DataColumn(Strings.SetValue, typeof(string));
			dt.Columns.Add(dc);
			dc = new DataColumn(Strings.ActValue, typeof(string));
			dt.Columns.Add(dc);

			DataRow dr = dt.NewRow();
			dr[0] = Strings.Position;
			dt.Rows.Add(dr);

			dr = dt.NewRow();
			dr[0] = Strings.Velocity;
			dt.Rows.Add(dr);

			dr = dt.NewRow();
			dr[0] = Strings.Acceleration;
			dt.Rows.Add(dr);

			dr = dt.NewRow();
			dr[0] = Strings.Torque;
			dt.Rows.Add(dr);

			dgvMonitor.DataSource = dt;
			// Columns exist only after DataSource is set, so the alignment must be applied
			// afterwards.
			dgvMonitor.Columns[1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
			dgvMonitor.Columns[2].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
		}
		public string RotaryPeriod
		{
			set 
			{
				bool bError = false;
				pbRotaryDrive.Period = General.CheckREALSetEP(null, null, value,true,false,false, out bError);
			}
		}

		public string LinearStartPos
		{
			set
			{
				// If the conversion or the double cast throws, the exception is swallowed and
				// StartPosition keeps its previous value (0 from the designer).
				IConverterFromIEC cnv = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
				TypeClass tc;
				object realValue;
				try
				{
					cnv.GetReal(value, out realValue, out tc);
					pbLinearDrive.StartPosition =(double) realValue;
				}
				catch { };
			}
		}
		public string LinearEndPos
		{
			set
			{
				// Same conversion as LinearStartPos; on failure, EndPosition stays unchanged.
				IConverterFromIEC cnv = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
				TypeClass tc;
				object realValue;
				try
				{
					cnv.GetReal(value, out realValue, out tc);
					pbLinearDrive.EndPosition =(double) realValue;
				}
				catch { };
			}
		}

		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				// Watches are released before the watcher and the child controls go away, so no
				// change handler touches disposed controls.
				ReleaseWatches();
				m_appStateWatcher.Dispose();

				if( components != null )
					components.Dispose();
			}

			base.Dispose( disposing );
		}

		#region Component Designer generated code

		IContainer components;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OnlineControl));
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
			this.gbOnline = new System.Windows.Forms.GroupBox();
			this.pbLinearDrive = new PELTELOR.ElreVia.DeviceEditorSoftMotion.LinearDrive();
			this.pbRotaryDrive = new PELTELOR.ElreVia.DeviceEditorSoftMotion.RotaryDrive();
			this.tbCommunicationState = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.gbErrors = new System.Windows.Forms.GroupBox();
			this.label9 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.tbFBError = new System.Windows.Forms.TextBox();
			this.tbAxisError = new System.Windows.Forms.TextBox();
			this.tbAxisState = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.dgvMonitor = new System.Windows.Forms.DataGridView();
			this.epAxisError = new System.Windows.Forms.ErrorProvider(this.components);
			this.gbOnline.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbLinearDrive)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pbRotaryDrive)).BeginInit();
			this.gbErrors.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgvMonitor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.epAxisError)).BeginInit();
			this.SuspendLayout();
			// 
			// gbOnline
			// 
			this.gbOnline.Controls.Add(this.pbLinearDrive);
			this.gbOnline.Controls.Add(this.pbRotaryDrive);
			this.gbOnline.Controls.Add(this.tbCommunicationState);
			this.gbOnline.Controls.Add(this.label10);
			this.gbOnline.Controls.Add(this.gbErrors);
			this.gbOnline.Controls.Add(this.tbAxisState);
			this.gbOnline.Controls.Add(this.label7);
			this.gbOnline.Controls.Add(this.dgvMonitor);
			resources.ApplyResources(this.gbOnline, "gbOnline");
			this.gbOnline.Name = "gbOnline";
			this.gbOnline.TabStop = false;
			// 
			// pbLinearDrive
			// 
			this.pbLinearDrive.EndPosition = 0D;
			resources.ApplyResources(this.pbLinearDrive, "pbLinearDrive");
			this.pbLinearDrive.Name = "pbLinearDrive";
			this.pbLinearDrive.Position = 0D;
			this.pbLinearDrive.StartPosition = 0D;
			this.pbLinearDrive.TabStop = false;
			// 
			// pbRotaryDrive
			// 
			resources.ApplyResources(this.pbRotaryDrive, "pbRotaryDrive");
			this.pbRotaryDrive.Name = "pbRotaryDrive";
			this.pbRotaryDrive.Period = 0D;
			this.pbRotaryDrive.Position = 0D;
			this.pbRotaryDrive.TabStop = false;
			// 
			// tbCommunicationState
			// 
			resources.ApplyResources(this.tbCommunicationState, "tbCommunicationState");
			this.tbCommunicationState.Name = "tbCommunicationState";
			this.tbCommunicationState.ReadOnly = true;
			// 
			// label10
			// 
			resources.ApplyResources(this.label10, "label10");
			this.label10.Name = "label10";
			// 
			// gbErrors
			// 
			this.gbErrors.Controls.Add(this.label9);
			this.gbErrors.Controls.Add(this.label8);
			this.gbErrors.Controls.Add(this.tbFBError);
			this.gbErrors.Controls.Add(this.tbAxisError);
			resources.ApplyResources(this.gbErrors, "gbErrors");
			this.gbErrors.Name = "gbErrors";
			this.gbErrors.TabStop = false;
			// 
			// label9
			// 
			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// tbFBError
			// 
			resources.ApplyResources(this.tbFBError, "tbFBError");
			this.tbFBError.Name = "tbFBError";
			this.tbFBError.ReadOnly = true;
			// 
			// tbAxisError
			// 
			resources.ApplyResources(this.tbAxisError, "tbAxisError");
			this.tbAxisError.Name = "tbAxisError";
			this.tbAxisError.ReadOnly = true;
			// 
			// tbAxisState
			// 
			resources.ApplyResources(this.tbAxisState, "tbAxisState");
			this.tbAxisState.Name = "tbAxisState";
			this.tbAxisState.ReadOnly = true;
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// dgvMonitor
			// 
			this.dgvMonitor.AllowUserToAddRows = false;
			this.dgvMonitor.AllowUserToDeleteRows = false;
			this.dgvMonitor.AllowUserToResizeColumns = false;
			this.dgvMonitor.AllowUserToResizeRows = false;
			dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
			dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			this.dgvMonitor.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
			this.dgvMonitor.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
			this.dgvMonitor.BackgroundColor = System.Drawing.SystemColors.Control;
			this.dgvMonitor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.dgvMonitor.CausesValidation = false;
			this.dgvMonitor.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
			this.dgvMonitor.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgvMonitor.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			resources.ApplyResources(this.dgvMonitor, "dgvMonitor");
			this.dgvMonitor.GridColor = System.Drawing.SystemColors.Window;
			this.dgvMonitor.MultiSelect = false;
			this.dgvMonitor.Name = "dgvMonitor";
			this.dgvMonitor.ReadOnly = true;
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
			dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.dgvMonitor.RowHeadersDefaultCellStyle = dataGridViewCellStyle2;
			this.dgvMonitor.RowHeadersVisible = false;
			dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Window;
			dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			this.dgvMonitor.RowsDefaultCellStyle = dataGridViewCellStyle3;
			this.dgvMonitor.RowTemplate.DefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;
			this.dgvMonitor.RowTemplate.DefaultCellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.dgvMonitor.RowTemplate.DefaultCellStyle.ForeColor = System.Drawing.SystemColors.WindowText;
			this.dgvMonitor.RowTemplate.DefaultCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			this.dgvMonitor.RowTemplate.DefaultCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			this.dgvMonitor.RowTemplate.Height = 18;
			this.dgvMonitor.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.dgvMonitor.TabStop = false;
			// 
			// epAxisError
			// 
			this.epAxisError.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.epAxisError.ContainerControl = this;
			// 
			// OnlineControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.gbOnline);
			this.Name = "OnlineControl";
			this.gbOnline.ResumeLayout(false);
			this.gbOnline.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbLinearDrive)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pbRotaryDrive)).EndInit();
			this.gbErrors.ResumeLayout(false);
			this.gbErrors.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgvMonitor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.epAxisError)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private GroupBox gbOnline;
		private LinearDrive pbLinearDrive;
		private RotaryDrive pbRotaryDrive;
		private Label label10;
		private GroupBox gbErrors;
		private Label label9;
		private Label label8;
		private TextBox tbFBError;
		private TextBox tbAxisError;
		private TextBox tbAxisState;
		private Label label7;
		private DataGridView dgvMonitor;
		private TextBox tbCommunicationState;
		private ErrorProvider epAxisError;

	}

	/// <summary>
	/// Stateless helpers for creating, writing, releasing and formatting online variable watches.
	/// </summary>
	internal static class OCH
	{
		// CreateWatches
		public static IList<IOnlineVarRef> CreateWatches(IEnumerable<Tuple<string, OnlineVarRefEventHandler>> vars, ISMDeviceContext smc, string stDriveInstPath)
		{
			// Returns an empty list when there is no device or no application GUID.
			List<IOnlineVarRef> ovrs = new List<IOnlineVarRef>();

			IDeviceObject dev = smc.GetDevice(false);

			if (dev != null)
			{
				// we need an app id to create the online values
				Guid gdApp = smc.GetAppGuid();
                
				// Guid.Empty means there is no application to resolve the variable paths against.
				if (gdApp != Guid.Empty)
				{
					ILanguageModelManager lmm = SystemInstances.LanguageModelMgr;
					IOnlineManager olmm = SystemInstances.OnlineMgr;

					foreach (var v in vars)
					{
						try
						{
							IVarRef volt = lmm.GetVarReference(gdApp, stDriveInstPath + "." + v.Item1);
							IOnlineVarRef ovr = olmm.CreateWatch(volt);
							// The handler is subscribed and then called once with the new watch,
							// so the UI shows the current state without waiting for a change.
							// Because Add runs before that call, a throwing handler still leaves
							// its watch in the list.
							ovr.Changed += v.Item2;
							ovrs.Add(ovr);
							v.Item2(ovr);
						}
						catch { }
					}
				}
			}
			return ovrs;
		}

		/// <summary>
		/// Creates a temporary watch, sets its PreparedValue and writes it through the online
		/// application. Returns true on success and false if any step throws.
		/// </summary>
		public static bool WriteValue(string stVar, Guid gdApp, string stDriveInstPath, object value)
		{
			try
			{
				// create var ref
				ILanguageModelManager lmm = SystemInstances.LanguageModelMgr;
				IOnlineManager olmm = SystemInstances.OnlineMgr;

				IVarRef volt = lmm.GetVarReference(gdApp, stDriveInstPath + "." + stVar);
				IOnlineVarRef ovr = olmm.CreateWatch(volt);
				try
				{
					ovr.PreparedValue = value;

					IOnlineApplication app = SystemInstances.OnlineMgr.GetApplication(gdApp);
					IOnlineVarRef []ovrs = new IOnlineVarRef[] { ovr };
					app.WriteVariables(ovrs);
				}
				finally
				{
					// The temporary watch is released even when the write throws.
					ovr.Release();
				}

				return true;

			}
			catch{}
			return false;
		}

		public static void ReleaseWatches(IEnumerable<IOnlineVarRef> ovrs)
		{
			foreach (IOnlineVarRef ovr in ovrs)
				ovr.Release();
		}

		public static void SuspendWatches(IEnumerable<IOnlineVarRef> ovrs)
		{
			foreach (IOnlineVarRef ovr in ovrs)
				ovr.SuspendMonitoring();
		}
		
		public static void ResumeWatches(IEnumerable<IOnlineVarRef> ovrs)
		{
			foreach (IOnlineVarRef ovr in ovrs)
				ovr.ResumeMonitoring();
		}

		public static string TranslateCommunicationState(IOnlineVarRef varRef)
		{
			// Values that are not ushort produce "".
			if (varRef.Value.GetType() != typeof(ushort))
				return "";

			StringBuilder sb = new StringBuilder();

			ushort u = (ushort)varRef.Value;

			// 0xFFFF is tested first because it would otherwise fall into the u >= 1000 bucket.
			if (u == 0xFFFF)
			{
				sb.Append(Strings.CommunicationState_FFFF);
			}
			else if ((u >= 0) && (u < 10))
			{
				sb.Append(Strings.CommunicationState_0_9);
			}
			else if ((u >= 10) && (u < 20))
			{
				sb.Append(Strings.CommunicationState_10_19);
			}
			else if ((u >= 20) && (u < 30))
			{
				sb.Append(Strings.CommunicationState_20_29);
			}
			else if ((u >= 80) && (u < 90))
			{
				sb.Append(Strings.CommunicationState_80_89);
			}
			else if ((u >= 90) && (u < 100))
			{
				sb.Append(Strings.CommunicationState_90);
			}
			else if (u == 100)
			{
				sb.Append(Strings.CommunicationState_100);
			}
			else if ((u >= 200) && (u <= 210))
			{
				sb.Append(Strings.CommunicationState_200_210);
			}
			else if (u >= 1000)
			{
				sb.Append(Strings.CommunicationState_1000);
			}
			else
			{
				sb.Append(Strings.CommunicationState_unknown);
			}

			// The raw code is appended to the text, e.g. 15 gives the 10–19 text plus " (15)", and
			// 50, which fits no range, gives the unknown text plus " (50)".
			sb.AppendFormat(" ({0})", u);

			return sb.ToString();

		}

		public static string TranslateAxisState(IOnlineVarRef varRef)
		{
			object val = varRef.Value;
			// Int16 values 0 to 7 map to names; string values pass through unchanged; any other
			// type gives "<invalid type>".
			if (val.GetType() != typeof(Int16))
			{
				if (val.GetType() == typeof(string))
					return (string)val;
				else
					return "<invalid type>";
			}
			switch ((Int16)val)
			{
				case 0: return "power off";
				case 1: return "errorstop";
				case 2: return "stopping";
				case 3: return "standstill";
				case 4: return "discrete motion";
				case 5: return "continuous motion";
				case 6: return "synchronized motion";
				case 7: return "homing";
				default: return "<invalid>";
			}
		}

		public static string VarRefValToStr(IOnlineVarRef varRef)
		{
			return varRef.Value.ToString();
		}

		/// <summary>
		/// Wraps a formatter so that it runs only on an ok state; any other state shows its enum
		/// name in angle brackets.
		/// </summary>
		public static Func<IOnlineVarRef, string> StateFilter(Func<IOnlineVarRef, string> h)
		{
			return varRef => varRef.State == VarRefState.ok ? 
				h(varRef) : string.Format("<{0}>", varRef.State);
		}
	}

}
