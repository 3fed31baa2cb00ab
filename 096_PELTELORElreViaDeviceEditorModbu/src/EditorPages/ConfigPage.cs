/*
 * Edits a Modbus serial slave's settings (unit ID, an optional timeout, and the input and output
 * assembly sizes) through spinners and a checkbox. They are bound through a BindingSource to one
 * ModbusSerialSlaveModel. The owning editor calls register once, which builds an update handler
 * that loads the model. It then reads spinner bounds from the connector's host parameter set in
 * ConfigureComponents and only then attaches the model to the binding source. Reload and Save pass
 * straight to that handler, and unregister disposes it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.Objects;



namespace PELTELOR.ElreVia.DeviceEditorModbusSerialSlave.EditorPages
{
    [AssociatedOnlineHelpTopicAttribute("core.DeviceEditorModbusTCPSlave.editor.chm::/ModbusTCP.htm")]
    public class ConfigPage : UserControl, IEditorPage, IEditorPageAppearance
    {
        /// <summary>
        /// Created in register; Reload and Save use it, so register has to run before either of
        /// them.
        /// </summary>
        Util.UpdateHandler updateHandler;
        ModbusSerialSlaveEditor editor;
        /// <summary>
        /// The single model instance shown by the binding source; the checkbox handler also writes
        /// to it directly.
        /// </summary>
        ModbusSerialSlaveModel configModel = new ModbusSerialSlaveModel();
        private System.ComponentModel.IContainer components;
        private BindingSource slaveModelBindingSource;
        private NumericUpDown unitIDNumericUpDown;
        private CheckBox enableTimeOut;
        private NumericUpDown timeOut;
        private NumericUpDown inputAssemblySize;
        private NumericUpDown outputAssemblySize;

        public ConfigPage()
        {
            // Required designer support

            InitializeComponent();

        }

        #region IEditorPage Members

        public string PageIdentifier
        {
            get
            {
                return "ModbusSerialSlaveConfigPage";
            }
        }

        public string PageName
        {
            get
            {
                return Strings.ConfigPageName;
            }
        }

        public Icon Icon
        {
            get { return null; }
        }

        public System.Windows.Forms.Control Control
        {
            get { return this; }
        }



        /// <summary>
        /// Order matters here. The model is loaded first, spinner bounds are set from the connector
        /// next, and only then is the model attached, so bound values meet the device's bounds
        /// rather than the designer's. BeginInit and EndInit hold the binding source's setup until
        /// the data source is in place.
        /// </summary>
        internal void register(ModbusSerialSlaveEditor modbusSerialSlaveEditor)
        {
            ((System.ComponentModel.ISupportInitialize)(this.slaveModelBindingSource)).BeginInit();

            editor = modbusSerialSlaveEditor;

            this.updateHandler = new Util.UpdateHandler(editor, configModel);
            this.updateHandler.Reload();

            IConnector connector = editor.ConnectorEditorFrame.GetConnector(editor.ConnectorId, false);
            ConfigureComponents(connector);

            this.slaveModelBindingSource.DataSource = this.configModel;

            ((System.ComponentModel.ISupportInitialize)(this.slaveModelBindingSource)).EndInit();
        }
        /// <summary>
        /// Called by the editor when this page is disposed.
        /// </summary>
        internal void unregister(ModbusSerialSlaveEditor modbusTCPSlaveEditor)
        {
            this.updateHandler.Dispose();
        }

        public void Reload()
        {
            updateHandler.Reload();
        }

        public void Save(bool bCommit)
        {
            updateHandler.Save(bCommit);
        }

        public void ConfigureComponents(IConnector con)
        {
            IParameterSet pset = (IParameterSet)con.HostParameterSet;

            // Ranges are read by parameter ID: 11 for the timeout, 12 for the input size and 13
            // for the output size. Where a range does not exist, the spinner keeps its designer
            // bounds.
            PELTELOR.ElreVia.DeviceEditorModbusSerialSlave.Util.ParameterSetAdapter ps = new PELTELOR.ElreVia.DeviceEditorModbusSerialSlave.Util.ParameterSetAdapter(pset as IParameterSet2);

            Util.RangeParameter<uint> tmout = ps.ReadRange<uint>(11L);
            if (tmout.Exists)
            {
                this.timeOut.DecimalPlaces = 0;
                // The timeout spinner shows integers and steps by 500.
                this.timeOut.Increment = (decimal)500.0;
                this.timeOut.Minimum = (decimal)tmout.Minimum;
                this.timeOut.Maximum = (decimal)tmout.Maximum;
            }

            // Ticking the box writes the spinner's current value to the model straight away, so
            // the shown timeout takes effect without touching the spinner. The spinner follows the
            // box at once: under Mono the binding source of a single model pushes no model change
            // to the controls, so the spinner's Enabled, bound to TimeoutEnabled, is not refreshed.
            this.enableTimeOut.CheckedChanged += delegate(object sender, System.EventArgs e)
            {
                if (this.enableTimeOut.Checked)
                {
                    this.configModel.UpdateTimeOut((uint)this.timeOut.Value);
                }
                this.timeOut.Enabled = this.enableTimeOut.Checked;
            };

            // Cap for both sizes: 1000, or 0x1000 (4096) when the connector's configuration
            // version is at least 0x03050100.
            ushort maxsize = 1000;

            if (ModbusSerialSlaveModel.GetConfigVersion(con) >= 0x03050100u)
            {
                maxsize = 0x1000;
            }

            Util.RangeParameter<ushort> insize = ps.ReadRange<ushort>(12L);
            if (insize.Exists)
            {
                // The device maximum is clipped to the cap and the minimum to that result, so
                // Minimum never exceeds Maximum. With cap 1000, device range 2000..5000 becomes
                // 1000..1000, and 1..5000 becomes 1..1000.
                ushort tmax = insize.Maximum <= maxsize ? insize.Maximum : maxsize;
                ushort tmin = insize.Minimum <= tmax ? insize.Minimum : tmax;
                this.inputAssemblySize.Minimum = (decimal)tmin;
                this.inputAssemblySize.Maximum = (decimal)tmax;
            }

            Util.RangeParameter<ushort> outsize = ps.ReadRange<ushort>(13L);
            if (outsize.Exists)
            {
                ushort tmax = outsize.Maximum <= maxsize ? outsize.Maximum : maxsize;
                ushort tmin = outsize.Minimum <= tmax ? outsize.Minimum : tmax;
                this.outputAssemblySize.Minimum = (decimal)tmin;
                this.outputAssemblySize.Maximum = (decimal)tmax;
            }
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.Label unitIDLabel;
            System.Windows.Forms.Label timeOutLabel;
            System.Windows.Forms.Label inputAssemblySizeLabel;
            System.Windows.Forms.Label outputAssemblySizeLabel;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigPage));
            this.unitIDNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.slaveModelBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.enableTimeOut = new System.Windows.Forms.CheckBox();
            this.timeOut = new System.Windows.Forms.NumericUpDown();
            this.inputAssemblySize = new System.Windows.Forms.NumericUpDown();
            this.outputAssemblySize = new System.Windows.Forms.NumericUpDown();
            unitIDLabel = new System.Windows.Forms.Label();
            timeOutLabel = new System.Windows.Forms.Label();
            inputAssemblySizeLabel = new System.Windows.Forms.Label();
            outputAssemblySizeLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.unitIDNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.slaveModelBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.timeOut)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.inputAssemblySize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.outputAssemblySize)).BeginInit();
            this.SuspendLayout();
            // 
            // unitIDLabel
            // 
            resources.ApplyResources(unitIDLabel, "unitIDLabel");
            unitIDLabel.Name = "unitIDLabel";
            // 
            // timeOutLabel
            // 
            resources.ApplyResources(timeOutLabel, "timeOutLabel");
            timeOutLabel.Name = "timeOutLabel";
            // 
            // inputAssemblySizeLabel
            // 
            resources.ApplyResources(inputAssemblySizeLabel, "inputAssemblySizeLabel");
            inputAssemblySizeLabel.Name = "inputAssemblySizeLabel";
            // 
            // outputAssemblySizeLabel
            // 
            resources.ApplyResources(outputAssemblySizeLabel, "outputAssemblySizeLabel");
            outputAssemblySizeLabel.Name = "outputAssemblySizeLabel";
            // 
            // unitIDNumericUpDown
            // 
            this.unitIDNumericUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.slaveModelBindingSource, "UnitID", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            resources.ApplyResources(this.unitIDNumericUpDown, "unitIDNumericUpDown");
            this.unitIDNumericUpDown.Maximum = new decimal(new int[] {
            247,
            0,
            0,
            0});
            this.unitIDNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.unitIDNumericUpDown.Name = "unitIDNumericUpDown";
            this.unitIDNumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // slaveModelBindingSource
            // 
            this.slaveModelBindingSource.DataSource = typeof(PELTELOR.ElreVia.DeviceEditorModbusSerialSlave.ModbusSerialSlaveModel);
            // 
            // enableTimeOut
            // 
            this.enableTimeOut.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.slaveModelBindingSource, "TimeOutSelected", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            resources.ApplyResources(this.enableTimeOut, "enableTimeOut");
            this.enableTimeOut.Name = "enableTimeOut";
            // 
            // timeOut
            // 
            this.timeOut.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.slaveModelBindingSource, "TimeOut", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.timeOut.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.slaveModelBindingSource, "TimeoutEnabled", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            resources.ApplyResources(this.timeOut, "timeOut");
            this.timeOut.Name = "timeOut";
            // 
            // inputAssemblySize
            // 
            this.inputAssemblySize.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.slaveModelBindingSource, "InputAssemblySize", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            resources.ApplyResources(this.inputAssemblySize, "inputAssemblySize");
            this.inputAssemblySize.Name = "inputAssemblySize";
            // 
            // outputAssemblySize
            // 
            this.outputAssemblySize.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.slaveModelBindingSource, "OutputAssemblySize", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            resources.ApplyResources(this.outputAssemblySize, "outputAssemblySize");
            this.outputAssemblySize.Name = "outputAssemblySize";
            // 
            // ConfigPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(outputAssemblySizeLabel);
            this.Controls.Add(this.outputAssemblySize);
            this.Controls.Add(inputAssemblySizeLabel);
            this.Controls.Add(this.inputAssemblySize);
            this.Controls.Add(timeOutLabel);
            this.Controls.Add(this.timeOut);
            this.Controls.Add(this.enableTimeOut);
            this.Controls.Add(unitIDLabel);
            this.Controls.Add(this.unitIDNumericUpDown);
            this.Name = "ConfigPage";
            ((System.ComponentModel.ISupportInitialize)(this.unitIDNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.slaveModelBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.timeOut)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.inputAssemblySize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.outputAssemblySize)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion


    }
}
