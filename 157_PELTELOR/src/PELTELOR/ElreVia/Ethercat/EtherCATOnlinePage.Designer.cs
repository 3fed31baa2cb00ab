namespace PELTELOR.ElreVia.Ethercat
{
	partial class EtherCATOnlinePage
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox _grpStateMachine;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox _tbRequestedState;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox _tbCurrentState;
		private System.Windows.Forms.Button _btSaveOp;
		private System.Windows.Forms.Button _btBootstrap;
		private System.Windows.Forms.Button _btOp;
		private System.Windows.Forms.Button _btPreOp;
		private System.Windows.Forms.Button _btInit;
		private System.Windows.Forms.GroupBox _grpFoE;
		private System.Windows.Forms.Button _btUpload;
		private System.Windows.Forms.Button _btDownload;
		private System.Windows.Forms.GroupBox _grpEeprom;
		private System.Windows.Forms.Button _btReadEeprom;
		private System.Windows.Forms.Button _btWriteEeprom;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.ProgressBar _progress;
		private System.Windows.Forms.Button _btWriteEEpromXML;

		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EtherCATOnlinePage));
			this._grpStateMachine = new System.Windows.Forms.GroupBox();
			this.label2 = new System.Windows.Forms.Label();
			this._tbRequestedState = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this._tbCurrentState = new System.Windows.Forms.TextBox();
			this._btSaveOp = new System.Windows.Forms.Button();
			this._btBootstrap = new System.Windows.Forms.Button();
			this._btOp = new System.Windows.Forms.Button();
			this._btPreOp = new System.Windows.Forms.Button();
			this._btInit = new System.Windows.Forms.Button();
			this._grpFoE = new System.Windows.Forms.GroupBox();
			this._btUpload = new System.Windows.Forms.Button();
			this._btDownload = new System.Windows.Forms.Button();
			this._grpEeprom = new System.Windows.Forms.GroupBox();
			this._btReadEeprom = new System.Windows.Forms.Button();
			this._btWriteEeprom = new System.Windows.Forms.Button();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this._progress = new System.Windows.Forms.ProgressBar();	
			this._btWriteEEpromXML = new System.Windows.Forms.Button();
			this._grpStateMachine.SuspendLayout();
			this._grpFoE.SuspendLayout();
			this._grpEeprom.SuspendLayout();
			this.SuspendLayout();
			// 
			// _grpStateMachine
			// 
			resources.ApplyResources(this._grpStateMachine, "_grpStateMachine");
			this._grpStateMachine.Controls.Add(this.label2);
			this._grpStateMachine.Controls.Add(this._tbRequestedState);
			this._grpStateMachine.Controls.Add(this.label1);
			this._grpStateMachine.Controls.Add(this._tbCurrentState);
			this._grpStateMachine.Controls.Add(this._btSaveOp);
			this._grpStateMachine.Controls.Add(this._btBootstrap);
			this._grpStateMachine.Controls.Add(this._btOp);
			this._grpStateMachine.Controls.Add(this._btPreOp);
			this._grpStateMachine.Controls.Add(this._btInit);
			this._grpStateMachine.Name = "_grpStateMachine";
			this._grpStateMachine.TabStop = false;
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// _tbRequestedState
			// 
			resources.ApplyResources(this._tbRequestedState, "_tbRequestedState");
			this._tbRequestedState.Name = "_tbRequestedState";
			this._tbRequestedState.ReadOnly = true;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// _tbCurrentState
			// 
			resources.ApplyResources(this._tbCurrentState, "_tbCurrentState");
			this._tbCurrentState.Name = "_tbCurrentState";
			this._tbCurrentState.ReadOnly = true;
			// 
			// _btSaveOp
			// 
			resources.ApplyResources(this._btSaveOp, "_btSaveOp");
			this._btSaveOp.Name = "_btSaveOp";
			this._btSaveOp.UseVisualStyleBackColor = true;
			this._btSaveOp.Click += new System.EventHandler(this._btSaveOp_Click);
			// 
			// _btBootstrap
			// 
			resources.ApplyResources(this._btBootstrap, "_btBootstrap");
			this._btBootstrap.Name = "_btBootstrap";
			this._btBootstrap.UseVisualStyleBackColor = true;
			this._btBootstrap.Click += new System.EventHandler(this._btBootstrap_Click);
			// 
			// _btOp
			// 
			resources.ApplyResources(this._btOp, "_btOp");
			this._btOp.Name = "_btOp";
			this._btOp.UseVisualStyleBackColor = true;
			this._btOp.Click += new System.EventHandler(this._btOp_Click);
			// 
			// _btPreOp
			// 
			resources.ApplyResources(this._btPreOp, "_btPreOp");
			this._btPreOp.Name = "_btPreOp";
			this._btPreOp.UseVisualStyleBackColor = true;
			this._btPreOp.Click += new System.EventHandler(this._btPreOp_Click);
			// 
			// _btInit
			// 
			resources.ApplyResources(this._btInit, "_btInit");
			this._btInit.Name = "_btInit";
			this._btInit.UseVisualStyleBackColor = true;
			this._btInit.Click += new System.EventHandler(this._btInit_Click);
			// 
			// _grpFoE
			// 
			resources.ApplyResources(this._grpFoE, "_grpFoE");
			this._grpFoE.Controls.Add(this._btUpload);
			this._grpFoE.Controls.Add(this._btDownload);
			this._grpFoE.Name = "_grpFoE";
			this._grpFoE.TabStop = false;
			// 
			// _btUpload
			// 
			resources.ApplyResources(this._btUpload, "_btUpload");
			this._btUpload.Name = "_btUpload";
			this._btUpload.UseVisualStyleBackColor = true;
			this._btUpload.Click += new System.EventHandler(this._btUpload_Click);
			// 
			// _btDownload
			// 
			resources.ApplyResources(this._btDownload, "_btDownload");
			this._btDownload.Name = "_btDownload";
			this._btDownload.UseVisualStyleBackColor = true;
			this._btDownload.Click += new System.EventHandler(this._btDownload_Click);
			// 
			// _grpEeprom
			// 
			resources.ApplyResources(this._grpEeprom, "_grpEeprom");
			this._grpEeprom.Controls.Add(this._btWriteEEpromXML);
			this._grpEeprom.Controls.Add(this._btReadEeprom);
			this._grpEeprom.Controls.Add(this._btWriteEeprom);
			this._grpEeprom.Name = "_grpEeprom";
			this._grpEeprom.TabStop = false;
			// 
			// _btReadEeprom
			// 
			resources.ApplyResources(this._btReadEeprom, "_btReadEeprom");
			this._btReadEeprom.Name = "_btReadEeprom";
			this._btReadEeprom.UseVisualStyleBackColor = true;
			this._btReadEeprom.Click += new System.EventHandler(this._btReadEeprom_Click);
			// 
			// _btWriteEeprom
			// 
			resources.ApplyResources(this._btWriteEeprom, "_btWriteEeprom");
			this._btWriteEeprom.Name = "_btWriteEeprom";
			this._btWriteEeprom.UseVisualStyleBackColor = true;
			this._btWriteEeprom.Click += new System.EventHandler(this._btWriteEeprom_Click);
			// 
			// _progress
			// 
			resources.ApplyResources(this._progress, "_progress");
			this._progress.Name = "_progress";
			// 
			// _btWriteEEpromXML
			// 
			resources.ApplyResources(this._btWriteEEpromXML, "_btWriteEEpromXML");
			this._btWriteEEpromXML.Name = "_btWriteEEpromXML";
			this._btWriteEEpromXML.UseVisualStyleBackColor = true;
			this._btWriteEEpromXML.Click += new System.EventHandler(this._btWriteEEpromXML_Click);
			// 
			// EtherCATOnlinePage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._progress);
			this.Controls.Add(this._grpEeprom);
			this.Controls.Add(this._grpFoE);
			this.Controls.Add(this._grpStateMachine);
			this.Name = "EtherCATOnlinePage";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.EtherCATOnlinePage_Paint);
			this._grpStateMachine.ResumeLayout(false);
			this._grpStateMachine.PerformLayout();
			this._grpFoE.ResumeLayout(false);
			this._grpEeprom.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
		#region IDisposable Members

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
	}
}
