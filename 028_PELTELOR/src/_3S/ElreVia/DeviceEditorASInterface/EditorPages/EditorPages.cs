/*
 * Holds the A/S-interface master configuration page, its embedded master status page, and a
 * drop-down popup that hosts a user control. On the config page, user edits flow from the checkbox
 * and spinner handlers into a MasterConfigModel. Each model PropertyChanged runs ApplyModel, which
 * pushes values back into the controls. The status page shows its flag buttons only while a
 * WatchpointMonitor reports that monitoring is active. register must run before Reload, Save or
 * unregister, because it creates the model and update handler they use.
 */
using System;

using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceScan;
using PELTELOR.ElreVia.DeviceEditorASInterface.Util;
using WatchpointMonitor = PELTELOR.ElreVia.DeviceEditor.Util.WatchpointMonitor;

namespace PELTELOR.ElreVia.DeviceEditorASInterface.EditorPages
{
	[AssociatedOnlineHelpTopicAttribute("core.DeviceEditorASInterface.Editor.chm::/ASi_Master_Configuration.htm")]
	public partial class MasterConfigPage : UserControl, IEditorPage, IEditorPageAppearance
	{
		public MasterConfigPage()
		{
			InitializeComponent();
		}

		MasterConfigModel configModel;
		UpdateHandler updateHandler;

		public void register(IConnectorEditor editor)
		{
            IConnector connector = editor.ConnectorEditorFrame.GetConnector(editor.ConnectorId, false);
			configModel = new MasterConfigModel();
			updateHandler = new UpdateHandler(editor, configModel);
			// Subscribed before updateHandler.Reload so that the loaded values reach the controls.
			configModel.PropertyChanged += delegate { ApplyModel(configModel); };
			updateHandler.Reload();

			statusPage.register(editor);			

			moduleNumberNumericUpDown.Minimum = configModel.MasterNrMin;
			moduleNumberNumericUpDown.Maximum = configModel.MasterNrMax;
		}

		/// <summary>
		/// Each control is written only when it differs from the model, so a model update does not
		/// re-enter the model through the control change handlers.
		/// </summary>
		private void ApplyModel(MasterConfigModel configModel)
		{
			if (EnableAutoAddressingCheckBox.Checked != configModel.EnableAutoAddressing)
			{
				EnableAutoAddressingCheckBox.Checked = configModel.EnableAutoAddressing;
			}

			if (moduleNumberPanel.Visible != configModel.ModuleNumberExists)
			{
				moduleNumberPanel.Visible = configModel.ModuleNumberExists;
			}

			TryApplyValue(moduleNumberNumericUpDown, configModel.ModuleNumber);
		}

		/// <summary>
		/// An in-range value is applied and the error is cleared with an empty string. Otherwise
		/// the spinner keeps its old value and shows an error naming MasterNrMin..MasterNrMax. For
		/// example, with a range of 1 to 10, a value of 12 leaves the spinner unchanged and flags
		/// it.
		/// </summary>
		private void TryApplyValue(NumericUpDown numericUpDown, byte value)
		{
			if (numericUpDown.Value != configModel.ModuleNumber)
			{
				if (value >= numericUpDown.Minimum && value <= numericUpDown.Maximum)
				{
					numericUpDown.Value = value;
					errorProvider.SetError(numericUpDown, string.Empty);
				}
				else
				{
					string err = string.Format(Res.ErrorValueNotInRange, configModel.MasterNrMin, configModel.MasterNrMax);
					errorProvider.SetError(numericUpDown, err);
				}
			}
		}

		public void unregister()
		{
			updateHandler.Dispose();
			statusPage.unregister();
		}

		public Icon Icon
		{
			get { return null; }
		}

		public string PageName
		{
			get { return Strings.ASiMasterConfigPageName; }
		}

		public void Reload()
		{
			updateHandler.Reload();
		}

		public void Save(bool bCommit)
		{
			updateHandler.Save(bCommit);
		}

		private void EnableAutoAddressingCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			configModel.EnableAutoAddressing = EnableAutoAddressingCheckBox.Checked;
		}

		private void moduleNumberNumericUpDown_ValueChanged(object sender, EventArgs e)
		{
			// The byte cast relies on the spinner range staying within 0..255.
			configModel.ModuleNumber = (byte)moduleNumberNumericUpDown.Value;
		}

		public Control Control
		{
			get { return this; }
		}

		public string PageIdentifier
		{
			get { return "ASiMasterConfigPage"; }
		}
	}

	public partial class MasterStatusPage : UserControl
	{
		MasterStatusModel statusModel;

		WatchpointMonitor watchpointMonitor;

		public MasterStatusPage()
		{
			InitializeComponent();

			// The page starts hidden and becomes visible only once monitoring starts.
			EnableFlagControls(false);
		}

		/// <summary>
		/// The binding source, which the designer typed to MasterStatusModel, is pointed at the
		/// live model. The monitor is started last, once its handlers and the binding are in place.
		/// </summary>
		public void register(IConnectorEditor editor)
		{
			IConnector connector = editor.ConnectorEditorFrame.GetConnector(editor.ConnectorId, false);

			statusModel = new MasterStatusModel();
			statusModel.Editor = editor;

			this.Paint += delegate
			{
				bool isMonitored = statusModel.ConfigOK;
			};
			
			IDeviceObject iDevice = connector.GetDeviceObject();
			watchpointMonitor = new WatchpointMonitor(iDevice.MetaObject.ProjectHandle, iDevice.MetaObject.ObjectGuid);			
			// Watch points exist only between StartMonitoring and StopMonitoring, and the flag
			// display is shown or hidden with them.
			watchpointMonitor.StartMonitoring += delegate(object sender, EventArgs e)
			{
				statusModel.createWatchPoints();
				EnableFlagControls(true);
			};
			watchpointMonitor.StopMonitoring += delegate(object sender, EventArgs e)
			{
				statusModel.removeWatchPoints();
				EnableFlagControls(false);
			};

			masterStatusModelBindingSource.DataSource = statusModel;
			watchpointMonitor.Start();
		}

		private void EnableFlagControls(bool enabled)
		{
			// Guards against monitor events that arrive after the page has been disposed.
			if (!this.IsDisposed)
				this.Visible = enabled;
		}

		public void unregister()
		{
			// The null check allows unregister without a prior register.
			if (watchpointMonitor != null)
				watchpointMonitor.Stop();
		}
	}

	class PopupWindow : ToolStripDropDown
	{
		UserControl content;
		ToolStripControlHost host;

		public PopupWindow(UserControl content)
		{
			if (content == null)
				throw new ArgumentNullException("content");

			this.content = content;
			this.AutoSize = true;
			this.DoubleBuffered = true;
			this.ResizeRedraw = true;
			this.host = new ToolStripControlHost(content);
			this.Padding = this.Margin = this.host.Padding = this.host.Margin = Padding.Empty;
			// The content's own MinimumSize is read before the next line overwrites it.
			this.MinimumSize = content.MinimumSize;
			content.MinimumSize = content.Size;
			// The content's current size becomes its minimum, and the popup may grow by one pixel
			// at most; content of 200x100 gives a popup maximum of 201x101.
			this.MaximumSize = new Size(content.Size.Width + 1, content.Size.Height + 1);

			content.Location = new Point(0, 0);
			Items.Add(this.host);
		}
	}

}
