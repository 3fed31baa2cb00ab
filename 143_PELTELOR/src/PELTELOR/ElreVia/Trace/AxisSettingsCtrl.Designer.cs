namespace PELTELOR.ElreVia.Trace
{
	partial class AxisSettingsCtrl
	{
		/// <summary>Required designer variable.</summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>Clean up any resources being used.</summary>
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

		/// <summary>Required method for Designer support.</summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AxisSettingsCtrl));
			this.m_gpMode = new System.Windows.Forms.GroupBox();
			this.m_rbAuto = new System.Windows.Forms.RadioButton();
			this.m_rbFixed = new System.Windows.Forms.RadioButton();
			this.m_rbFixedLength = new System.Windows.Forms.RadioButton();
			this.m_btFont = new System.Windows.Forms.Button();
			this.m_tbMax = new System.Windows.Forms.TextBox();
			this.m_tbMin = new System.Windows.Forms.TextBox();
			this.m_tbDesc = new System.Windows.Forms.TextBox();
			this.m_tbLength = new System.Windows.Forms.TextBox();
			this.m_lbMax = new System.Windows.Forms.Label();
			this.m_lbMin = new System.Windows.Forms.Label();
			this.m_colorPickerGrid = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
			this.m_cbGrid = new System.Windows.Forms.CheckBox();
			this.m_cbDesc = new System.Windows.Forms.CheckBox();
			this.m_lbLength = new System.Windows.Forms.Label();
			this.m_errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.m_tbTickMarkDistance = new System.Windows.Forms.TextBox();
			this.m_tbTickMarkSubdivisions = new System.Windows.Forms.TextBox();
			this.m_gpTickMarks = new System.Windows.Forms.GroupBox();
			this.m_lbTickMarkSubdivisions = new System.Windows.Forms.Label();
			this.m_lbTickMarkDistance = new System.Windows.Forms.Label();
			this.m_cbFixedSpacing = new System.Windows.Forms.CheckBox();
			this.m_gpMode.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).BeginInit();
			this.m_gpTickMarks.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_gpMode
			// 
			resources.ApplyResources(this.m_gpMode, "m_gpMode");
			this.m_gpMode.Controls.Add(this.m_rbAuto);
			this.m_gpMode.Controls.Add(this.m_rbFixed);
			this.m_gpMode.Controls.Add(this.m_rbFixedLength);
			this.m_gpMode.Name = "m_gpMode";
			this.m_gpMode.TabStop = false;
			// 
			// m_rbAuto
			// 
			resources.ApplyResources(this.m_rbAuto, "m_rbAuto");
			this.m_errorProvider.SetIconAlignment(this.m_rbAuto, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_rbAuto.IconAlignment"))));
			this.m_rbAuto.Name = "m_rbAuto";
			this.m_rbAuto.TabStop = true;
			this.m_rbAuto.UseVisualStyleBackColor = true;
			this.m_rbAuto.CheckedChanged += new System.EventHandler(this.m_rbAuto_CheckedChanged);
			// 
			// m_rbFixed
			// 
			resources.ApplyResources(this.m_rbFixed, "m_rbFixed");
			this.m_errorProvider.SetIconAlignment(this.m_rbFixed, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_rbFixed.IconAlignment"))));
			this.m_rbFixed.Name = "m_rbFixed";
			this.m_rbFixed.TabStop = true;
			this.m_rbFixed.UseVisualStyleBackColor = true;
			this.m_rbFixed.CheckedChanged += new System.EventHandler(this.m_rbFixed_CheckedChanged);
			// 
			// m_rbFixedLength
			// 
			resources.ApplyResources(this.m_rbFixedLength, "m_rbFixedLength");
			this.m_errorProvider.SetIconAlignment(this.m_rbFixedLength, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_rbFixedLength.IconAlignment"))));
			this.m_rbFixedLength.Name = "m_rbFixedLength";
			this.m_rbFixedLength.TabStop = true;
			this.m_rbFixedLength.UseVisualStyleBackColor = true;
			this.m_rbFixedLength.CheckedChanged += new System.EventHandler(this.m_rbFixedLength_CheckedChanged);
			// 
			// m_btFont
			// 
			resources.ApplyResources(this.m_btFont, "m_btFont");
			this.m_btFont.Name = "m_btFont";
			this.m_btFont.Click += new System.EventHandler(this.m_btFont_Click);
			// 
			// m_tbMax
			// 
			resources.ApplyResources(this.m_tbMax, "m_tbMax");
			this.m_errorProvider.SetIconAlignment(this.m_tbMax, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_tbMax.IconAlignment"))));
			this.m_tbMax.Name = "m_tbMax";
			this.m_tbMax.TextChanged += new System.EventHandler(this.m_tbMax_TextChanged);
			// 
			// m_tbMin
			// 
			resources.ApplyResources(this.m_tbMin, "m_tbMin");
			this.m_errorProvider.SetIconAlignment(this.m_tbMin, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_tbMin.IconAlignment"))));
			this.m_tbMin.Name = "m_tbMin";
			this.m_tbMin.TextChanged += new System.EventHandler(this.m_tbMin_TextChanged);
			// 
			// m_tbDesc
			// 
			resources.ApplyResources(this.m_tbDesc, "m_tbDesc");
			this.m_errorProvider.SetIconAlignment(this.m_tbDesc, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_tbDesc.IconAlignment"))));
			this.m_tbDesc.Name = "m_tbDesc";
			this.m_tbDesc.TextChanged += new System.EventHandler(this.m_tbDesc_TextChanged);
			// 
			// m_tbLength
			// 
			resources.ApplyResources(this.m_tbLength, "m_tbLength");
			this.m_errorProvider.SetIconAlignment(this.m_tbLength, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_tbLength.IconAlignment"))));
			this.m_tbLength.Name = "m_tbLength";
			this.m_tbLength.TextChanged += new System.EventHandler(this.m_tbLength_TextChanged);
			// 
			// m_lbMax
			// 
			resources.ApplyResources(this.m_lbMax, "m_lbMax");
			this.m_lbMax.Name = "m_lbMax";
			// 
			// m_lbMin
			// 
			resources.ApplyResources(this.m_lbMin, "m_lbMin");
			this.m_lbMin.Name = "m_lbMin";
			// 
			// m_colorPickerGrid
			// 
			resources.ApplyResources(this.m_colorPickerGrid, "m_colorPickerGrid");
			this.m_colorPickerGrid.Color = System.Drawing.Color.Black;
			this.m_errorProvider.SetIconAlignment(this.m_colorPickerGrid, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_colorPickerGrid.IconAlignment"))));
			this.m_colorPickerGrid.Name = "m_colorPickerGrid";
			this.m_colorPickerGrid.SelectedNamedColor = null;
			this.m_colorPickerGrid.SelectedColorChanged += new System.EventHandler(this.m_colorPickerGrid_SelectedColorChanged);
			// 
			// m_cbGrid
			// 
			resources.ApplyResources(this.m_cbGrid, "m_cbGrid");
			this.m_cbGrid.Name = "m_cbGrid";
			this.m_cbGrid.CheckedChanged += new System.EventHandler(this.m_cbGrid_CheckedChanged);
			// 
			// m_cbDesc
			// 
			resources.ApplyResources(this.m_cbDesc, "m_cbDesc");
			this.m_cbDesc.Name = "m_cbDesc";
			this.m_cbDesc.CheckedChanged += new System.EventHandler(this.m_cbDesc_CheckedChanged);
			// 
			// m_lbLength
			// 
			resources.ApplyResources(this.m_lbLength, "m_lbLength");
			this.m_lbLength.Name = "m_lbLength";
			// 
			// m_errorProvider
			// 
			this.m_errorProvider.ContainerControl = this;
			// 
			// m_tbTickMarkDistance
			// 
			resources.ApplyResources(this.m_tbTickMarkDistance, "m_tbTickMarkDistance");
			this.m_errorProvider.SetIconAlignment(this.m_tbTickMarkDistance, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_tbTickMarkDistance.IconAlignment"))));
			this.m_tbTickMarkDistance.Name = "m_tbTickMarkDistance";
			this.m_tbTickMarkDistance.TextChanged += new System.EventHandler(this.m_tbTickMarkDistance_TextChanged);
			// 
			// m_tbTickMarkSubdivisions
			// 
			resources.ApplyResources(this.m_tbTickMarkSubdivisions, "m_tbTickMarkSubdivisions");
			this.m_errorProvider.SetIconAlignment(this.m_tbTickMarkSubdivisions, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_tbTickMarkSubdivisions.IconAlignment"))));
			this.m_tbTickMarkSubdivisions.Name = "m_tbTickMarkSubdivisions";
			this.m_tbTickMarkSubdivisions.TextChanged += new System.EventHandler(this.m_tbTickMarkSubdivisions_TextChanged);
			// 
			// m_gpTickMarks
			// 
			resources.ApplyResources(this.m_gpTickMarks, "m_gpTickMarks");
			this.m_gpTickMarks.Controls.Add(this.m_tbTickMarkSubdivisions);
			this.m_gpTickMarks.Controls.Add(this.m_tbTickMarkDistance);
			this.m_gpTickMarks.Controls.Add(this.m_lbTickMarkSubdivisions);
			this.m_gpTickMarks.Controls.Add(this.m_lbTickMarkDistance);
			this.m_gpTickMarks.Controls.Add(this.m_cbFixedSpacing);
			this.m_gpTickMarks.Name = "m_gpTickMarks";
			this.m_gpTickMarks.TabStop = false;
			// 
			// m_lbTickMarkSubdivisions
			// 
			resources.ApplyResources(this.m_lbTickMarkSubdivisions, "m_lbTickMarkSubdivisions");
			this.m_lbTickMarkSubdivisions.Name = "m_lbTickMarkSubdivisions";
			// 
			// m_lbTickMarkDistance
			// 
			resources.ApplyResources(this.m_lbTickMarkDistance, "m_lbTickMarkDistance");
			this.m_lbTickMarkDistance.Name = "m_lbTickMarkDistance";
			// 
			// m_cbFixedSpacing
			// 
			resources.ApplyResources(this.m_cbFixedSpacing, "m_cbFixedSpacing");
			this.m_cbFixedSpacing.Name = "m_cbFixedSpacing";
			this.m_cbFixedSpacing.UseVisualStyleBackColor = true;
			this.m_cbFixedSpacing.CheckedChanged += new System.EventHandler(this.m_cbFixedSpacing_CheckedChanged);
			// 
			// AxisSettingsCtrl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_gpTickMarks);
			this.Controls.Add(this.m_gpMode);
			this.Controls.Add(this.m_btFont);
			this.Controls.Add(this.m_tbMax);
			this.Controls.Add(this.m_tbMin);
			this.Controls.Add(this.m_tbDesc);
			this.Controls.Add(this.m_tbLength);
			this.Controls.Add(this.m_lbMax);
			this.Controls.Add(this.m_lbMin);
			this.Controls.Add(this.m_colorPickerGrid);
			this.Controls.Add(this.m_cbGrid);
			this.Controls.Add(this.m_cbDesc);
			this.Controls.Add(this.m_lbLength);
			this.Name = "AxisSettingsCtrl";
			this.m_gpMode.ResumeLayout(false);
			this.m_gpMode.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
			this.m_gpTickMarks.ResumeLayout(false);
			this.m_gpTickMarks.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.GroupBox m_gpMode;
		private System.Windows.Forms.RadioButton m_rbAuto;
		private System.Windows.Forms.RadioButton m_rbFixed;
		private System.Windows.Forms.RadioButton m_rbFixedLength;
		private System.Windows.Forms.Button m_btFont;
		private System.Windows.Forms.TextBox m_tbMax;
		private System.Windows.Forms.TextBox m_tbMin;
		private System.Windows.Forms.TextBox m_tbDesc;
		private System.Windows.Forms.TextBox m_tbLength;
		private System.Windows.Forms.Label m_lbMax;
		private System.Windows.Forms.Label m_lbMin;
		private PELTELOR.ElreVia.Controls.Controls.ColorPicker m_colorPickerGrid;
		private System.Windows.Forms.CheckBox m_cbGrid;
		private System.Windows.Forms.CheckBox m_cbDesc;
		private System.Windows.Forms.Label m_lbLength;
		private System.Windows.Forms.ErrorProvider m_errorProvider;
		private System.Windows.Forms.GroupBox m_gpTickMarks;
		private System.Windows.Forms.TextBox m_tbTickMarkSubdivisions;
		private System.Windows.Forms.TextBox m_tbTickMarkDistance;
		private System.Windows.Forms.Label m_lbTickMarkSubdivisions;
		private System.Windows.Forms.Label m_lbTickMarkDistance;
		private System.Windows.Forms.CheckBox m_cbFixedSpacing;
	}
}
