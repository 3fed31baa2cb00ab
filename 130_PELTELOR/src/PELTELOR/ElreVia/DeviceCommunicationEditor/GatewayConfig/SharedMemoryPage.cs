/*
 * An edit page for one shared-memory driver. Assigning ShmDrv binds the name and forced-address
 * text boxes to that driver through shmDrvBindingSource, and the error provider reads validation
 * errors from the same source.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{

    public class SharedMemoryPage : UserControl
    {
        #region Fields

        ShmDrv _shmDrv;

        #endregion

        #region Properties

        internal ShmDrv ShmDrv
        {
            get { return _shmDrv; }
            // Setting the data source rebinds both text boxes to the new driver. Edits write back
            // to it on each property change.
            set 
            { 
                _shmDrv = value;
                this.shmDrvBindingSource.DataSource = _shmDrv;
                this.errorProvider.DataSource = this.shmDrvBindingSource;
            }
        }

        #endregion

        #region Constructors
        public SharedMemoryPage()
        {
            InitializeComponent();
        }

        #endregion

        #region Designer

        System.ComponentModel.IContainer components;
        System.Windows.Forms.BindingSource shmDrvBindingSource;
        System.Windows.Forms.TextBox nameTextBox;
        System.Windows.Forms.ErrorProvider errorProvider;
        System.Windows.Forms.TextBox forcedAddressTextBox;
        System.Windows.Forms.Label forcedAddressLabel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The binding source holds only the ShmDrv type until the ShmDrv setter assigns an
        /// instance.
        /// </summary>
        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.Label nameLabel;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SharedMemoryPage));
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.shmDrvBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.forcedAddressLabel = new System.Windows.Forms.Label();
            this.forcedAddressTextBox = new System.Windows.Forms.TextBox();
            nameLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.shmDrvBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // nameLabel
            // 
            resources.ApplyResources(nameLabel, "nameLabel");
            nameLabel.Name = "nameLabel";
            // 
            // nameTextBox
            // 
            this.nameTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.shmDrvBindingSource, "Name", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            resources.ApplyResources(this.nameTextBox, "nameTextBox");
            this.nameTextBox.Name = "nameTextBox";
            // 
            // shmDrvBindingSource
            // 
            this.shmDrvBindingSource.DataSource = typeof(ShmDrv);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // forcedAddressLabel
            // 
            resources.ApplyResources(this.forcedAddressLabel, "forcedAddressLabel");
            this.forcedAddressLabel.Name = "forcedAddressLabel";
            // 
            // forcedAddressTextBox
            // 
            this.forcedAddressTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.shmDrvBindingSource, "ForcedAddress", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            resources.ApplyResources(this.forcedAddressTextBox, "forcedAddressTextBox");
            this.forcedAddressTextBox.Name = "forcedAddressTextBox";
            // 
            // SharedMemoryPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.forcedAddressTextBox);
            this.Controls.Add(this.forcedAddressLabel);
            this.Controls.Add(nameLabel);
            this.Controls.Add(this.nameTextBox);
            this.Name = "SharedMemoryPage";
            ((System.ComponentModel.ISupportInitialize)(this.shmDrvBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
