using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.PropertyView
{
	/// <summary>
	/// Contains all the Gradient editor controls and methodes
	/// </summary>
	[PELTELOR.ElreVia.Core.OnlineHelp.AssociatedOnlineHelpTopic("core_Visualization.chm::/Gradient_editor.htm")]
	public class GradientEditorDialog : System.Windows.Forms.Form
	{

		/// <summary>
		/// Constructor
		/// </summary>
        public GradientEditorDialog(GradientView gradient)
        {
            _gradient = gradient;
            retGradient = gradient;

            InitializeComponent();

            if( _gradient.NamedColors != null )
            {
                this.GradientWnd_col1.NamedColors = _gradient.NamedColors;
            }
            if (_gradient.NamedColors != null)
            {
                this.GradientWnd_col2.NamedColors = _gradient.NamedColors;
            }
            this.GradientWnd_col1.Color = Utilities.GetColorOrNamedColor(_gradient.Color_1);
            this.GradientWnd_col2.Color = Utilities.GetColorOrNamedColor(_gradient.Color_2);
            if(_gradient.NamedColors != null )
            {
                if( _gradient.Color_1.NamedColor != null )
                {
                    this.GradientWnd_col1.SelectedNamedColor = _gradient.Color_1.NamedColor;
                }
                if (_gradient.Color_2.NamedColor != null)
                {
                    this.GradientWnd_col2.SelectedNamedColor = _gradient.Color_2.NamedColor;
                }
            }
            this._color_1.Color = _gradient.Color_1.Color;
            this._color_2.Color = _gradient.Color_2.Color;
            this._color_bright.Color = _gradient.Color_Brightness.Color;

            this.gradientControl1.SetSize(this.gradientControl1.Size);
            this.gradientControl1.UpdateGradientData(_gradient);

            this.GradientWnd_Type.Text = _gradient.GradientType.ToString();
            this.GradientWnd_Angle.Value = _gradient.Angle;
            pCenter = _gradient.Center;
            this.GradientWnd_CenterX.Value = _gradient.Center.X;
            this.GradientWnd_CenterY.Value = _gradient.Center.Y;

            if (_gradient.UseTwoColors == UseTwoColor.TwoColors)
            {
                this.bUseTwoColors.Checked = true;
            }
            else
            {
                this.bUseOneColor.Checked = true;
            }
            this.GradientWnd_ColBright.Value = _gradient.Brightness;

            bInit = false;
        }
		#region Windows Form-Designer generated code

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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GradientEditorDialog));
            this.cancel_button = new System.Windows.Forms.Button();
            this.ok_button = new System.Windows.Forms.Button();
            this.GradientWnd_Type = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label_Color2 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.GradientWnd_col1 = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this.GradientWnd_col2 = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this.GradientWnd_Angle = new System.Windows.Forms.NumericUpDown();
            this.GradientWnd_CenterX = new System.Windows.Forms.NumericUpDown();
            this.GradientWnd_CenterY = new System.Windows.Forms.NumericUpDown();
            this.GradientWnd_ExpertSettings = new System.Windows.Forms.GroupBox();
            this.label11 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.bUseOneColor = new System.Windows.Forms.RadioButton();
            this.bUseTwoColors = new System.Windows.Forms.RadioButton();
            this.GradientWnd_ColBright = new System.Windows.Forms.NumericUpDown();
            this.label_Brightness = new System.Windows.Forms.Label();
            this.GradientWnd_standardsettings = new System.Windows.Forms.GroupBox();
            this.GradientWnd_Std_axial = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.GradientWnd_Col_Button2 = new System.Windows.Forms.Button();
            this.GradientWnd_Col_Button1 = new System.Windows.Forms.Button();
            this.label8 = new System.Windows.Forms.Label();
            this.GradientWnd_Std_radial = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.GradientWnd_Std_linear = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.gradientControl1 = new GradientControl();
            this.colorDialog1 = new System.Windows.Forms.ColorDialog();
            ((System.ComponentModel.ISupportInitialize)(this.GradientWnd_Angle)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.GradientWnd_CenterX)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.GradientWnd_CenterY)).BeginInit();
            this.GradientWnd_ExpertSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GradientWnd_ColBright)).BeginInit();
            this.GradientWnd_standardsettings.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cancel_button
            // 
            this.cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.cancel_button, "cancel_button");
            this.cancel_button.Name = "cancel_button";
            this.cancel_button.UseVisualStyleBackColor = true;
            // 
            // ok_button
            // 
            this.ok_button.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.ok_button, "ok_button");
            this.ok_button.Name = "ok_button";
            this.ok_button.UseVisualStyleBackColor = true;
            // 
            // GradientWnd_Type
            // 
            this.GradientWnd_Type.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.GradientWnd_Type.FormattingEnabled = true;
            this.GradientWnd_Type.Items.AddRange(new object[] {
                resources.GetString("GradientWnd_Type.Items"),
                resources.GetString("GradientWnd_Type.Items1"),
                resources.GetString("GradientWnd_Type.Items2")});
            resources.ApplyResources(this.GradientWnd_Type, "GradientWnd_Type");
            this.GradientWnd_Type.Name = "GradientWnd_Type";
            this.GradientWnd_Type.SelectedIndexChanged += new System.EventHandler(this.GradientWnd_Type_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label_Color2
            // 
            resources.ApplyResources(this.label_Color2, "label_Color2");
            this.label_Color2.Name = "label_Color2";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // GradientWnd_col1
            // 
            this.GradientWnd_col1.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this.GradientWnd_col1, "GradientWnd_col1");
            this.GradientWnd_col1.Name = "GradientWnd_col1";
            this.GradientWnd_col1.SelectedNamedColor = null;
            this.GradientWnd_col1.SelectedColorChanged += new System.EventHandler(this.GradientWnd_col1_SelectedColorChanged);
            // 
            // GradientWnd_col2
            // 
            this.GradientWnd_col2.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this.GradientWnd_col2, "GradientWnd_col2");
            this.GradientWnd_col2.Name = "GradientWnd_col2";
            this.GradientWnd_col2.SelectedNamedColor = null;
            this.GradientWnd_col2.SelectedColorChanged += new System.EventHandler(this.GradientWnd_col2_SelectedColorChanged);
            // 
            // GradientWnd_Angle
            // 
            resources.ApplyResources(this.GradientWnd_Angle, "GradientWnd_Angle");
            this.GradientWnd_Angle.Maximum = new decimal(new int[] { 360, 0, 0, 0 });
            this.GradientWnd_Angle.Name = "GradientWnd_Angle";
            this.GradientWnd_Angle.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.GradientWnd_Angle.ValueChanged += new System.EventHandler(this.GradientWnd_Angle_ValueChanged);
            // 
            // GradientWnd_CenterX
            // 
            resources.ApplyResources(this.GradientWnd_CenterX, "GradientWnd_CenterX");
            this.GradientWnd_CenterX.Name = "GradientWnd_CenterX";
            this.GradientWnd_CenterX.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.GradientWnd_CenterX.ValueChanged += new System.EventHandler(this.GradientWnd_CenterX_ValueChanged);
            // 
            // GradientWnd_CenterY
            // 
            resources.ApplyResources(this.GradientWnd_CenterY, "GradientWnd_CenterY");
            this.GradientWnd_CenterY.Name = "GradientWnd_CenterY";
            this.GradientWnd_CenterY.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.GradientWnd_CenterY.ValueChanged += new System.EventHandler(this.GradientWnd_CenterY_ValueChanged);
            // 
            // GradientWnd_ExpertSettings
            // 
            this.GradientWnd_ExpertSettings.Controls.Add(this.label11);
            this.GradientWnd_ExpertSettings.Controls.Add(this.label10);
            this.GradientWnd_ExpertSettings.Controls.Add(this.label9);
            this.GradientWnd_ExpertSettings.Controls.Add(this.bUseOneColor);
            this.GradientWnd_ExpertSettings.Controls.Add(this.bUseTwoColors);
            this.GradientWnd_ExpertSettings.Controls.Add(this.GradientWnd_CenterY);
            this.GradientWnd_ExpertSettings.Controls.Add(this.GradientWnd_CenterX);
            this.GradientWnd_ExpertSettings.Controls.Add(this.label2);
            this.GradientWnd_ExpertSettings.Controls.Add(this.GradientWnd_Angle);
            this.GradientWnd_ExpertSettings.Controls.Add(this.label5);
            this.GradientWnd_ExpertSettings.Controls.Add(this.label6);
            resources.ApplyResources(this.GradientWnd_ExpertSettings, "GradientWnd_ExpertSettings");
            this.GradientWnd_ExpertSettings.Name = "GradientWnd_ExpertSettings";
            this.GradientWnd_ExpertSettings.TabStop = false;
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // bUseOneColor
            // 
            resources.ApplyResources(this.bUseOneColor, "bUseOneColor");
            this.bUseOneColor.Name = "bUseOneColor";
            this.bUseOneColor.TabStop = true;
            this.bUseOneColor.UseVisualStyleBackColor = true;
            this.bUseOneColor.CheckedChanged += new System.EventHandler(this.bUseColors_CheckedChanged);
            // 
            // bUseTwoColors
            // 
            resources.ApplyResources(this.bUseTwoColors, "bUseTwoColors");
            this.bUseTwoColors.Name = "bUseTwoColors";
            this.bUseTwoColors.TabStop = true;
            this.bUseTwoColors.UseVisualStyleBackColor = true;
            this.bUseTwoColors.CheckedChanged += new System.EventHandler(this.bUseColors_CheckedChanged);
            // 
            // GradientWnd_ColBright
            // 
            resources.ApplyResources(this.GradientWnd_ColBright, "GradientWnd_ColBright");
            this.GradientWnd_ColBright.Name = "GradientWnd_ColBright";
            this.GradientWnd_ColBright.ValueChanged += new System.EventHandler(this.GradientWnd_ColBright_ValueMemberChanged);
            // 
            // label_Brightness
            // 
            resources.ApplyResources(this.label_Brightness, "label_Brightness");
            this.label_Brightness.Name = "label_Brightness";
            // 
            // GradientWnd_standardsettings
            // 
            this.GradientWnd_standardsettings.Controls.Add(this.GradientWnd_Std_axial);
            this.GradientWnd_standardsettings.Controls.Add(this.label4);
            this.GradientWnd_standardsettings.Controls.Add(this.GradientWnd_ColBright);
            this.GradientWnd_standardsettings.Controls.Add(this.GradientWnd_Type);
            this.GradientWnd_standardsettings.Controls.Add(this.label1);
            this.GradientWnd_standardsettings.Controls.Add(this.GradientWnd_Col_Button2);
            this.GradientWnd_standardsettings.Controls.Add(this.label_Brightness);
            this.GradientWnd_standardsettings.Controls.Add(this.GradientWnd_Col_Button1);
            this.GradientWnd_standardsettings.Controls.Add(this.label8);
            this.GradientWnd_standardsettings.Controls.Add(this.GradientWnd_col2);
            this.GradientWnd_standardsettings.Controls.Add(this.GradientWnd_col1);
            this.GradientWnd_standardsettings.Controls.Add(this.GradientWnd_Std_radial);
            this.GradientWnd_standardsettings.Controls.Add(this.label_Color2);
            this.GradientWnd_standardsettings.Controls.Add(this.label7);
            this.GradientWnd_standardsettings.Controls.Add(this.label3);
            this.GradientWnd_standardsettings.Controls.Add(this.GradientWnd_Std_linear);
            resources.ApplyResources(this.GradientWnd_standardsettings, "GradientWnd_standardsettings");
            this.GradientWnd_standardsettings.Name = "GradientWnd_standardsettings";
            this.GradientWnd_standardsettings.TabStop = false;
            // 
            // GradientWnd_Std_axial
            // 
            this.GradientWnd_Std_axial.DisplayMember = "0";
            this.GradientWnd_Std_axial.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.GradientWnd_Std_axial.FormattingEnabled = true;
            this.GradientWnd_Std_axial.Items.AddRange(new object[] {
                resources.GetString("GradientWnd_Std_axial.Items"),
                resources.GetString("GradientWnd_Std_axial.Items1"),
                resources.GetString("GradientWnd_Std_axial.Items2"),
                resources.GetString("GradientWnd_Std_axial.Items3")});
            resources.ApplyResources(this.GradientWnd_Std_axial, "GradientWnd_Std_axial");
            this.GradientWnd_Std_axial.Name = "GradientWnd_Std_axial";
            this.GradientWnd_Std_axial.ValueMember = "0";
            this.GradientWnd_Std_axial.SelectedIndexChanged += new System.EventHandler(this.GradientWnd_Std_axial_SelectedIndexChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // GradientWnd_Col_Button2
            // 
            resources.ApplyResources(this.GradientWnd_Col_Button2, "GradientWnd_Col_Button2");
            this.GradientWnd_Col_Button2.Name = "GradientWnd_Col_Button2";
            this.GradientWnd_Col_Button2.UseVisualStyleBackColor = true;
            this.GradientWnd_Col_Button2.Click += new System.EventHandler(this.GradientWnd_Col_Button2_Click);
            // 
            // GradientWnd_Col_Button1
            // 
            resources.ApplyResources(this.GradientWnd_Col_Button1, "GradientWnd_Col_Button1");
            this.GradientWnd_Col_Button1.Name = "GradientWnd_Col_Button1";
            this.GradientWnd_Col_Button1.UseVisualStyleBackColor = true;
            this.GradientWnd_Col_Button1.Click += new System.EventHandler(this.GradientWnd_Col_Button1_Click);
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // GradientWnd_Std_radial
            // 
            this.GradientWnd_Std_radial.DisplayMember = "0";
            this.GradientWnd_Std_radial.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.GradientWnd_Std_radial.FormattingEnabled = true;
            this.GradientWnd_Std_radial.Items.AddRange(new object[] {
                resources.GetString("GradientWnd_Std_radial.Items"),
                resources.GetString("GradientWnd_Std_radial.Items1"),
                resources.GetString("GradientWnd_Std_radial.Items2"),
                resources.GetString("GradientWnd_Std_radial.Items3"),
                resources.GetString("GradientWnd_Std_radial.Items4")});
            resources.ApplyResources(this.GradientWnd_Std_radial, "GradientWnd_Std_radial");
            this.GradientWnd_Std_radial.Name = "GradientWnd_Std_radial";
            this.GradientWnd_Std_radial.ValueMember = "0";
            this.GradientWnd_Std_radial.SelectedIndexChanged += new System.EventHandler(this.GradientWnd_Std_radial_ValueMemberChanged);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // GradientWnd_Std_linear
            // 
            this.GradientWnd_Std_linear.DisplayMember = "0";
            this.GradientWnd_Std_linear.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.GradientWnd_Std_linear.FormattingEnabled = true;
            this.GradientWnd_Std_linear.Items.AddRange(new object[] {
                resources.GetString("GradientWnd_Std_linear.Items"),
                resources.GetString("GradientWnd_Std_linear.Items1"),
                resources.GetString("GradientWnd_Std_linear.Items2"),
                resources.GetString("GradientWnd_Std_linear.Items3"),
                resources.GetString("GradientWnd_Std_linear.Items4"),
                resources.GetString("GradientWnd_Std_linear.Items5"),
                resources.GetString("GradientWnd_Std_linear.Items6"),
                resources.GetString("GradientWnd_Std_linear.Items7")});
            resources.ApplyResources(this.GradientWnd_Std_linear, "GradientWnd_Std_linear");
            this.GradientWnd_Std_linear.Name = "GradientWnd_Std_linear";
            this.GradientWnd_Std_linear.ValueMember = "0";
            this.GradientWnd_Std_linear.SelectedIndexChanged += new System.EventHandler(this.GradientWnd_Std_linear_ValueMemberChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.gradientControl1);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // gradientControl1
            // 
            resources.ApplyResources(this.gradientControl1, "gradientControl1");
            this.gradientControl1.Name = "gradientControl1";
            this.gradientControl1.TabStop = false;
            // 
            // GradientEditorDialog
            // 
            this.AcceptButton = this.ok_button;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.CancelButton = this.cancel_button;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.ok_button);
            this.Controls.Add(this.cancel_button);
            this.Controls.Add(this.GradientWnd_ExpertSettings);
            this.Controls.Add(this.GradientWnd_standardsettings);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GradientEditorDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.GradientWnd_Angle)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.GradientWnd_CenterX)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.GradientWnd_CenterY)).EndInit();
            this.GradientWnd_ExpertSettings.ResumeLayout(false);
            this.GradientWnd_ExpertSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GradientWnd_ColBright)).EndInit();
            this.GradientWnd_standardsettings.ResumeLayout(false);
            this.GradientWnd_standardsettings.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

		#endregion

        #region attributes
            private GradientView _gradient;
            private GradientView retGradient;

            private bool bInit = true;

    		private System.Windows.Forms.Button ok_button;
    		private System.Windows.Forms.Button cancel_button;

            private ColorOrNamedColor _color_1 = new ColorOrNamedColor(Color.White);
            private object[] namedColor1 = new object[3];
            private ColorOrNamedColor _color_2 = new ColorOrNamedColor(Color.White);
            private object[] namedColor2 = new object[3];
            private ColorOrNamedColor _color_bright = new ColorOrNamedColor(Color.White);
            private object[] namedColorBr = new object[3];

            private Point pCenter;
            #endregion


        #region mycode // defines

		private GradientView _Preview;
            private System.Windows.Forms.ComboBox GradientWnd_Type;
            private System.Windows.Forms.Label label1;
            private System.Windows.Forms.Label label2;
            private System.Windows.Forms.Label label3;
            private System.Windows.Forms.Label label_Color2;
            private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
            private PELTELOR.ElreVia.Controls.Controls.ColorPicker GradientWnd_col1;
            private PELTELOR.ElreVia.Controls.Controls.ColorPicker GradientWnd_col2;
            private System.Windows.Forms.NumericUpDown GradientWnd_Angle;
		private System.Windows.Forms.NumericUpDown GradientWnd_CenterX;
		private System.Windows.Forms.NumericUpDown GradientWnd_CenterY;
            private System.Windows.Forms.GroupBox GradientWnd_ExpertSettings;
            private System.Windows.Forms.GroupBox GradientWnd_standardsettings;
		private System.Windows.Forms.ComboBox GradientWnd_Std_radial;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ComboBox GradientWnd_Std_linear;
		private System.Windows.Forms.Label label8;
            private System.Windows.Forms.GroupBox groupBox1;
            private System.Windows.Forms.Button GradientWnd_Col_Button1;
            private System.Windows.Forms.ColorDialog colorDialog1;
            private System.Windows.Forms.Button GradientWnd_Col_Button2;
            private System.Windows.Forms.NumericUpDown GradientWnd_ColBright;
		private System.Windows.Forms.Label label_Brightness;
		private System.Windows.Forms.RadioButton bUseOneColor;
		private System.Windows.Forms.RadioButton bUseTwoColors;
            private System.Windows.Forms.ComboBox GradientWnd_Std_axial;
            private System.Windows.Forms.Label label4;

            /// <summary>
            /// Required designer variable.
            /// </summary>
            private System.ComponentModel.IContainer components;
		private GradientControl gradientControl1;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label10;
            private System.Windows.Forms.Label label9;

        #endregion

        #region functions
            #region private

                #region UIEvent handler

                    #region calcbright
            private void bUseColors_CheckedChanged(object sender, System.EventArgs e)
            {
                if (this.bUseTwoColors.Checked)
                {
                    this.label_Brightness.Visible = false;
                    this.GradientWnd_ColBright.Visible = false;
                    this.label_Color2.Visible = true;
                    this.GradientWnd_col2.Visible = true;
                    this.GradientWnd_Col_Button2.Visible = true;
                    this._gradient.Color_2.Color = GradientWnd_col2.Color;
                    this._gradient.UseTwoColors = UseTwoColor.TwoColors;

                }
                else if (this.bUseOneColor.Checked)
                {
                    this.label_Brightness.Visible = true;
                    this.GradientWnd_ColBright.Visible = true;
                    this.label_Color2.Visible = false;
                    this.GradientWnd_col2.Visible = false;
                    this.GradientWnd_Col_Button2.Visible = false;
                    this._gradient.UseTwoColors = UseTwoColor.OneColor;
                    this.CalculateBrightness();


                }
                this.UpdatePreview();
            }


            private void GradientWnd_ColBright_ValueMemberChanged(object sender, System.EventArgs e)
            {
                this.CalculateBrightness();
                this.UpdatePreview();
            }
            private void CalculateBrightness()
            {
                System.Drawing.Color preCol;
                decimal newColValue;
                int R, G, B;

                preCol = new Color();
                if (this.GradientWnd_ColBright.Value == 0) { preCol = Color.Black; }
                else if (this.GradientWnd_ColBright.Value == 100) { preCol = Color.White; }
                else if (this.GradientWnd_ColBright.Value == 50) { preCol = this.GradientWnd_col1.Color; }
                else
                {
                    preCol = this.GradientWnd_col1.Color;
                    if ((this.GradientWnd_ColBright.Value >= 1) && (this.GradientWnd_ColBright.Value < 50))
                    {	// dunkel
                        newColValue = preCol.R * this.GradientWnd_ColBright.Value / 50;
                        R = (int)newColValue;
                        newColValue = preCol.G * this.GradientWnd_ColBright.Value / 50;
                        G = (int)newColValue;
                        newColValue = preCol.B * this.GradientWnd_ColBright.Value / 50;
                        B = (int)newColValue;
                        preCol = Color.FromArgb(255, R, G, B);
                    }
                    else if ((this.GradientWnd_ColBright.Value > 50) && (this.GradientWnd_ColBright.Value < 100))
                    {
                        newColValue = preCol.R + ((255 - preCol.R) * (this.GradientWnd_ColBright.Value - 50) / 50);
                        R = (int)newColValue;
                        newColValue = preCol.G + ((255 - preCol.G) * (this.GradientWnd_ColBright.Value - 50) / 50);
                        G = (int)newColValue;
                        newColValue = preCol.B + ((255 - preCol.B) * (this.GradientWnd_ColBright.Value - 50) / 50);
                        B = (int)newColValue;
                        preCol = Color.FromArgb(255, R, G, B);
                    }
                }
                this._color_bright.Color = preCol;
            }

                    #endregion

                    #region Colors
            private void GradientWnd_col1_SelectedColorChanged(object sender, System.EventArgs e)
            {
                if (!bInit)
                {
                    _color_1.Color = GradientWnd_col1.Color;
                    if (NamedColorHelper.IsNamedColor(GradientWnd_col1.SelectedNamedColor))
                    {
                        _color_1.NamedColor = GradientWnd_col1.SelectedNamedColor;
                    }
                    if (this.bUseOneColor.Checked) { this.CalculateBrightness(); }
                }
                UpdatePreview();
            }
            private void GradientWnd_col2_SelectedColorChanged(object sender, System.EventArgs e)
            {
                if (!bInit)
                {
                    _color_2.Color = GradientWnd_col2.Color;
                    if (NamedColorHelper.IsNamedColor(GradientWnd_col2.SelectedNamedColor))
                    {
                        _color_2.NamedColor = GradientWnd_col2.SelectedNamedColor;
                    }
                }
                UpdatePreview();
            }
                    #endregion

            private void GradientWnd_Std_axial_SelectedIndexChanged(object sender, System.EventArgs e)
            {
                if (GradientWnd_Std_axial.SelectedIndex.Equals(0)) { this.GradientWnd_Angle.Value = _gradient.Angle = 90; }
                else if (GradientWnd_Std_axial.SelectedIndex.Equals(1)) { this.GradientWnd_Angle.Value = _gradient.Angle = 0; }
                else if (GradientWnd_Std_axial.SelectedIndex.Equals(2)) { this.GradientWnd_Angle.Value = _gradient.Angle = 45; }
                else if (GradientWnd_Std_axial.SelectedIndex.Equals(3)) { this.GradientWnd_Angle.Value = _gradient.Angle = 135; }
                this.UpdatePreview();

            }
            private void GradientWnd_Std_linear_ValueMemberChanged(object sender, System.EventArgs e)
            {
                if (GradientWnd_Std_linear.SelectedIndex.Equals(0)) { GradientWnd_Angle.Value = _gradient.Angle = 90; }
                else if (GradientWnd_Std_linear.SelectedIndex.Equals(1)) { GradientWnd_Angle.Value = _gradient.Angle = 0; }
                else if (GradientWnd_Std_linear.SelectedIndex.Equals(2)) { GradientWnd_Angle.Value = _gradient.Angle = 45; }
                else if (GradientWnd_Std_linear.SelectedIndex.Equals(3)) { GradientWnd_Angle.Value = _gradient.Angle = 135; }
                else if (GradientWnd_Std_linear.SelectedIndex.Equals(4)) { GradientWnd_Angle.Value = _gradient.Angle = 270; }
                else if (GradientWnd_Std_linear.SelectedIndex.Equals(5)) { GradientWnd_Angle.Value = _gradient.Angle = 180; }
                else if (GradientWnd_Std_linear.SelectedIndex.Equals(6)) { GradientWnd_Angle.Value = _gradient.Angle = 315; }
                else if (GradientWnd_Std_linear.SelectedIndex.Equals(7)) { GradientWnd_Angle.Value = _gradient.Angle = 225; }
                this.UpdatePreview();
            }
            private void GradientWnd_Std_radial_ValueMemberChanged(object sender, System.EventArgs e)
            {

                if (GradientWnd_Std_radial.SelectedIndex.Equals(0)) //50/50
                {
                    this.pCenter.X = 50;
                    this.pCenter.Y = 50;
                    this.GradientWnd_CenterX.Value = 50;
                    this.GradientWnd_CenterY.Value = 50;
                    _gradient.Center = pCenter;
                }
                else if (GradientWnd_Std_radial.SelectedIndex.Equals(1))	//0/0
                {
                    this.pCenter.X = 0;
                    this.pCenter.Y = 0;
                    this.GradientWnd_CenterX.Value = 0;
                    this.GradientWnd_CenterY.Value = 0;
                    _gradient.Center = pCenter;
                }
                else if (GradientWnd_Std_radial.SelectedIndex.Equals(2))//100/0
                {
                    this.pCenter.X = 100;
                    this.pCenter.Y = 0;
                    this.GradientWnd_CenterX.Value = 100;
                    this.GradientWnd_CenterY.Value = 0;
                    _gradient.Center = pCenter;
                }
                else if (GradientWnd_Std_radial.SelectedIndex.Equals(3))//0/100
                {
                    this.pCenter.X = 0;
                    this.pCenter.Y = 100;
                    this.GradientWnd_CenterX.Value = 0;
                    this.GradientWnd_CenterY.Value = 100;
                    _gradient.Center = pCenter;
                }
                else if (GradientWnd_Std_radial.SelectedIndex.Equals(4))//100/100
                {
                    this.pCenter.X = 100;
                    this.pCenter.Y = 100;
                    this.GradientWnd_CenterX.Value = 100;
                    this.GradientWnd_CenterY.Value = 100;
                    _gradient.Center = pCenter;
                }
                this.UpdatePreview();
            }
            private void GradientWnd_CenterY_ValueChanged(object sender, System.EventArgs e)
            {
                if (!bInit)
                {
                    this.pCenter.Y = (int)this.GradientWnd_CenterY.Value;
                    _gradient.Center = pCenter;

                }
                if ((this.GradientWnd_CenterX.Value == 50) && (this.GradientWnd_CenterY.Value == 50))
                { this.GradientWnd_Std_radial.SelectedIndex = 0; } //50/50
                else if ((this.GradientWnd_CenterX.Value == 0) && (this.GradientWnd_CenterY.Value == 0))
                { this.GradientWnd_Std_radial.SelectedIndex = 1; }	//0/0
                else if ((this.GradientWnd_CenterX.Value == 100) && (this.GradientWnd_CenterY.Value == 0))
                { this.GradientWnd_Std_radial.SelectedIndex = 2; }//100/0
                else if ((this.GradientWnd_CenterX.Value == 0) && (this.GradientWnd_CenterY.Value == 100))
                { this.GradientWnd_Std_radial.SelectedIndex = 3; }//0/100
                else if ((this.GradientWnd_CenterX.Value == 100) && (this.GradientWnd_CenterY.Value == 100))
                { this.GradientWnd_Std_radial.SelectedIndex = 4; }//100/100
                else { this.GradientWnd_Std_radial.SelectedIndex = -1; }
                this.UpdatePreview();
            }
            private void GradientWnd_CenterX_ValueChanged(object sender, System.EventArgs e)
            {
                if (!bInit)
                {
                    this.pCenter.X = (int)this.GradientWnd_CenterX.Value;
                    _gradient.Center = pCenter;
                }

                if ((this.GradientWnd_CenterX.Value == 50) && (this.GradientWnd_CenterY.Value == 50))
                { this.GradientWnd_Std_radial.SelectedIndex = 0; } //50/50
                else if ((this.GradientWnd_CenterX.Value == 0) && (this.GradientWnd_CenterY.Value == 0))
                { this.GradientWnd_Std_radial.SelectedIndex = 1; }	//0/0
                else if ((this.GradientWnd_CenterX.Value == 100) && (this.GradientWnd_CenterY.Value == 0))
                { this.GradientWnd_Std_radial.SelectedIndex = 2; }//100/0
                else if ((this.GradientWnd_CenterX.Value == 0) && (this.GradientWnd_CenterY.Value == 100))
                { this.GradientWnd_Std_radial.SelectedIndex = 3; }//0/100
                else if ((this.GradientWnd_CenterX.Value == 100) && (this.GradientWnd_CenterY.Value == 100))
                { this.GradientWnd_Std_radial.SelectedIndex = 4; }//100/100
                else { this.GradientWnd_Std_radial.SelectedIndex = -1; }

                this.UpdatePreview();
            }
            private void GradientWnd_Angle_ValueChanged(object sender, System.EventArgs e)
            {
                this._gradient.Angle = (int)this.GradientWnd_Angle.Value;
                if (bInit == true)
                {
                    if (_gradient.Angle.Equals(90))
                    { GradientWnd_Std_linear.SelectedIndex = 0; GradientWnd_Std_axial.SelectedIndex = 0; }
                    else if (_gradient.Angle.Equals(0))
                    { GradientWnd_Std_linear.SelectedIndex = 1; GradientWnd_Std_axial.SelectedIndex = 1; }
                    else if (_gradient.Angle.Equals(45))
                    { GradientWnd_Std_linear.SelectedIndex = 2; GradientWnd_Std_axial.SelectedIndex = 2; }
                    else if (_gradient.Angle.Equals(135))
                    { GradientWnd_Std_linear.SelectedIndex = 3; GradientWnd_Std_axial.SelectedIndex = 3; }
                    else if (_gradient.Angle.Equals(270))
                    { GradientWnd_Std_linear.SelectedIndex = 4; }
                    else if (_gradient.Angle.Equals(180))
                    { GradientWnd_Std_linear.SelectedIndex = 5; }
                    else if (_gradient.Angle.Equals(315))
                    { GradientWnd_Std_linear.SelectedIndex = 6; }
                    else if (_gradient.Angle.Equals(225))
                    { GradientWnd_Std_linear.SelectedIndex = 7; }
                    else
                    { GradientWnd_Std_linear.SelectedIndex = -1; GradientWnd_Std_axial.SelectedIndex = -1; }
                }
                else
                {
                    if (GradientWnd_Type.SelectedIndex.Equals(0))
                    {
                        if (_gradient.Angle.Equals(90))
                        { GradientWnd_Std_linear.SelectedIndex = 0; }
                        else if (_gradient.Angle.Equals(0))
                        { GradientWnd_Std_linear.SelectedIndex = 1; }
                        else if (_gradient.Angle.Equals(45))
                        { GradientWnd_Std_linear.SelectedIndex = 2; }
                        else if (_gradient.Angle.Equals(135))
                        { GradientWnd_Std_linear.SelectedIndex = 3; }
                        else if (_gradient.Angle.Equals(270))
                        { GradientWnd_Std_linear.SelectedIndex = 4; }
                        else if (_gradient.Angle.Equals(180))
                        { GradientWnd_Std_linear.SelectedIndex = 5; }
                        else if (_gradient.Angle.Equals(315))
                        { GradientWnd_Std_linear.SelectedIndex = 6; }
                        else if (_gradient.Angle.Equals(225))
                        { GradientWnd_Std_linear.SelectedIndex = 7; }
                        else
                        { GradientWnd_Std_linear.SelectedIndex = -1; }
                    }
                    else if (GradientWnd_Type.SelectedIndex.Equals(2))
                    {
                        if (_gradient.Angle.Equals(90))
                        { GradientWnd_Std_axial.SelectedIndex = 0; }
                        else if (_gradient.Angle.Equals(0))
                        { GradientWnd_Std_axial.SelectedIndex = 1; }
                        else if (_gradient.Angle.Equals(45))
                        { GradientWnd_Std_axial.SelectedIndex = 2; }
                        else if (_gradient.Angle.Equals(135))
                        { GradientWnd_Std_axial.SelectedIndex = 3; }
                        else
                        { GradientWnd_Std_axial.SelectedIndex = -1; }
                    }
                }
                this.UpdatePreview();
            }
            private void GradientWnd_Type_SelectedIndexChanged(object sender, System.EventArgs e)
            {
                // aktuellen Gradient-Typ eintragen
                if (this.GradientWnd_Type.SelectedIndex.Equals(0))
                {
                    _gradient.GradientType = PELTELOR.ElreVia.PropertyView.GradientLookType.Linear;

                    this.GradientWnd_Std_linear.Enabled = true;
                    this.GradientWnd_Angle.Enabled = true;
                    this.GradientWnd_CenterX.Enabled = false;
                    this.GradientWnd_CenterY.Enabled = false;
                    this.GradientWnd_Std_radial.Enabled = false;
                    this.GradientWnd_Std_axial.Enabled = false;
                }
                else if (this.GradientWnd_Type.SelectedIndex.Equals(1))
                {
                    _gradient.GradientType = PELTELOR.ElreVia.PropertyView.GradientLookType.Radial;

                    this.GradientWnd_Std_linear.Enabled = false;
                    this.GradientWnd_Angle.Enabled = false;
                    this.GradientWnd_CenterX.Enabled = true;
                    this.GradientWnd_CenterY.Enabled = true;
                    this.GradientWnd_Std_radial.Enabled = true;
                    this.GradientWnd_Std_axial.Enabled = false;

                }
                else if (this.GradientWnd_Type.SelectedIndex.Equals(2))
                {
                    _gradient.GradientType = PELTELOR.ElreVia.PropertyView.GradientLookType.Axial;

                    this.GradientWnd_Std_linear.Enabled = false;
                    this.GradientWnd_Angle.Enabled = true;
                    this.GradientWnd_CenterX.Enabled = false;
                    this.GradientWnd_CenterY.Enabled = false;
                    this.GradientWnd_Std_radial.Enabled = false;
                    this.GradientWnd_Std_axial.Enabled = true;
                }
                this.UpdatePreview();
            }
            void ChangeSelection()
            {
                this._gradient.Color_1.Color = GradientWnd_col1.Color;
                this._gradient.Color_1.NamedColor = this.GradientWnd_col1.SelectedNamedColor;
                this._gradient.Color_2.NamedColor = this.GradientWnd_col2.SelectedNamedColor;
                
                if (GradientWnd_Type.SelectedIndex.Equals(0)) { _gradient.GradientType = PELTELOR.ElreVia.PropertyView.GradientLookType.Linear; }
                else if (GradientWnd_Type.SelectedIndex.Equals(1)) { _gradient.GradientType = PELTELOR.ElreVia.PropertyView.GradientLookType.Radial; }
                else if (GradientWnd_Type.SelectedIndex.Equals(2)) { _gradient.GradientType = PELTELOR.ElreVia.PropertyView.GradientLookType.Axial; }

                _gradient.Angle = (int)GradientWnd_Angle.Value;
                pCenter.X = (int)this.GradientWnd_CenterX.Value;
                pCenter.Y = (int)this.GradientWnd_CenterY.Value;
                _gradient.Center = pCenter;
                if (bUseTwoColors.Checked) _gradient.UseTwoColors = UseTwoColor.TwoColors; else _gradient.UseTwoColors = UseTwoColor.OneColor;
                _gradient.Brightness = (int)GradientWnd_ColBright.Value;

                _gradient.Color_Brightness.Color = this._color_bright.Color;

                retGradient = this._gradient;
            }
                    #endregion

            #endregion

            #region public

            public GradientView Gradient
            {
                get
                {
                    ChangeSelection();
                    return retGradient;
                }
                set
                {
                    retGradient = (GradientView)value.Clone();
                }
            }
            #endregion

            #region protected
            #endregion
        #endregion

        private void UpdatePreview()
        {
            if (!bInit)
            {
                _Preview = this._gradient;
                _Preview.Color_1 = this._color_1;
                _Preview.Color_2 = this._color_2;
                _Preview.Color_Brightness = this._color_bright;
                this.gradientControl1.UpdateGradientData(_Preview);
                this.gradientControl1.PaintGradient();
            }
        }

        private void GradientWnd_Col_Button1_Click(object sender, System.EventArgs e)
            {
                if (this.colorDialog1.ShowDialog(this.GradientWnd_Col_Button1) == DialogResult.OK)
                {
                    this.GradientWnd_col1.Color = this.colorDialog1.Color;
                    this._color_1.Color = GradientWnd_col1.Color;
                    this._color_1.NamedColor = null;
                    if (this.bUseOneColor.Checked) { this.CalculateBrightness(); }
                }
                this.UpdatePreview();
            }
            private void GradientWnd_Col_Button2_Click(object sender, System.EventArgs e)
            {
                {
                    if (this.colorDialog1.ShowDialog(this.GradientWnd_Col_Button2) == DialogResult.OK)
                    {
                        this.GradientWnd_col2.Color = this.colorDialog1.Color;
                        this._color_2.Color = GradientWnd_col2.Color;
                        this._color_2.NamedColor = null;
                    }

                }
                this.UpdatePreview();
            }
    }
}
