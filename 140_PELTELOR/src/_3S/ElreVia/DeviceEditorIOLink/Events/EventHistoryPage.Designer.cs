namespace PELTELOR.ElreVia.DeviceEditorIOLink.Events
{
    partial class EventHistoryPage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EventHistoryPage));
            this.eventHistoryTime = new System.Windows.Forms.ColumnHeader();
            this.eventHistoryType = new System.Windows.Forms.ColumnHeader();
            this.eventHistoryMode = new System.Windows.Forms.ColumnHeader();
            this.eventHistoryMessage = new System.Windows.Forms.ColumnHeader();
            this.eventHistory = new System.Windows.Forms.ListView();
            this.eventHistoryDescription = new System.Windows.Forms.ColumnHeader();
            this.refreshTimer = new System.Windows.Forms.Timer(this.components);
            this.btnClear = new System.Windows.Forms.Button();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // eventHistoryTime
            // 
            resources.ApplyResources(this.eventHistoryTime, "eventHistoryTime");
            // 
            // eventHistoryType
            // 
            resources.ApplyResources(this.eventHistoryType, "eventHistoryType");
            // 
            // eventHistoryMode
            // 
            resources.ApplyResources(this.eventHistoryMode, "eventHistoryMode");
            // 
            // eventHistoryMessage
            // 
            resources.ApplyResources(this.eventHistoryMessage, "eventHistoryMessage");
            // 
            // eventHistory
            // 
            resources.ApplyResources(this.eventHistory, "eventHistory");
            this.eventHistory.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.eventHistoryTime,
            this.eventHistoryType,
            this.eventHistoryMode,
            this.eventHistoryMessage,
            this.eventHistoryDescription});
            this.eventHistory.FullRowSelect = true;
            this.eventHistory.Name = "eventHistory";
            this.eventHistory.UseCompatibleStateImageBehavior = false;
            this.eventHistory.View = System.Windows.Forms.View.Details;
            // 
            // eventHistoryDescription
            // 
            resources.ApplyResources(this.eventHistoryDescription, "eventHistoryDescription");
            // 
            // refreshTimer
            // 
            this.refreshTimer.Interval = 738;
            // 
            // btnClear
            // 
            this.btnClear.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.btnClear.FlatAppearance.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.btnClear.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(185)))), ((int)(((byte)(255)))));
            this.btnClear.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(185)))), ((int)(((byte)(255)))));
            resources.ApplyResources(this.btnClear, "btnClear");
            this.btnClear.Name = "btnClear";
            this.btnClear.UseVisualStyleBackColor = false;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.btnRefresh.FlatAppearance.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.btnRefresh.FlatAppearance.MouseDownBackColor = System.Drawing.Color.LightGreen;
            this.btnRefresh.FlatAppearance.MouseOverBackColor = System.Drawing.Color.LightGreen;
            resources.ApplyResources(this.btnRefresh, "btnRefresh");
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.UseVisualStyleBackColor = false;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // EventHistoryPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.btnClear);
            this.Controls.Add(this.eventHistory);
            this.Name = "EventHistoryPage";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ColumnHeader eventHistoryTime;
        private System.Windows.Forms.ColumnHeader eventHistoryType;
        private System.Windows.Forms.ColumnHeader eventHistoryMode;
        private System.Windows.Forms.ColumnHeader eventHistoryMessage;
        private System.Windows.Forms.ListView eventHistory;
        public System.Windows.Forms.Button btnClear;
        public System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.ColumnHeader eventHistoryDescription;
        public System.Windows.Forms.Timer refreshTimer;
    }
}
