namespace PELTELOR.ElreVia.LibManEditor
{
    partial class LibManPropertiesDiffViewer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.TextBox _rightNamespaceTextBox;

        private System.Windows.Forms.TextBox _leftNamespaceTextBox;
        private System.Windows.Forms.TextBox _leftDefaultResolutionTextBox;
        private System.Windows.Forms.TextBox _rightDefaultResolutionTextBox;
        private System.Windows.Forms.TextBox _leftLabelTextBox;
        private System.Windows.Forms.TextBox _rightLabelTextBox;
        private System.Windows.Forms.CheckBox _leftPublishSymbolsInContainerCheckBox;
        private System.Windows.Forms.CheckBox _rightPublishSymbolsInContainerCheckBox;
        private System.Windows.Forms.CheckBox _leftHideWhenReferencedAsDependencyCheckBox;
        private System.Windows.Forms.CheckBox _rightHideWhenReferencedAsDependencyCheckBox;
        private System.Windows.Forms.CheckBox _leftSystemLibraryCheckBox;
        private System.Windows.Forms.CheckBox _rightSystemLibraryCheckBox;
        private System.Windows.Forms.TextBox _leftParameterValuesTextBox;
        private System.Windows.Forms.TextBox _rightParameterValuesTextBox;
        private System.Windows.Forms.Button _closeButton;
        private System.Windows.Forms.CheckBox _rightQualifiedAccessOnlyCheckBox;
        private System.Windows.Forms.CheckBox _leftQualifiedAccessOnlyCheckBox;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.Label label1;
            System.Windows.Forms.Label label2;
            System.Windows.Forms.Label label3;
            System.Windows.Forms.Label label4;
            System.Windows.Forms.Label label5;
            System.Windows.Forms.Label label6;
            System.Windows.Forms.Label label7;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LibManPropertiesDiffViewer));
            this._rightNamespaceTextBox = new System.Windows.Forms.TextBox();
            this._leftNamespaceTextBox = new System.Windows.Forms.TextBox();
            this._leftDefaultResolutionTextBox = new System.Windows.Forms.TextBox();
            this._rightDefaultResolutionTextBox = new System.Windows.Forms.TextBox();
            this._leftLabelTextBox = new System.Windows.Forms.TextBox();
            this._rightLabelTextBox = new System.Windows.Forms.TextBox();
            this._leftPublishSymbolsInContainerCheckBox = new System.Windows.Forms.CheckBox();
            this._rightPublishSymbolsInContainerCheckBox = new System.Windows.Forms.CheckBox();
            this._leftHideWhenReferencedAsDependencyCheckBox = new System.Windows.Forms.CheckBox();
            this._rightHideWhenReferencedAsDependencyCheckBox = new System.Windows.Forms.CheckBox();
            this._leftSystemLibraryCheckBox = new System.Windows.Forms.CheckBox();
            this._rightSystemLibraryCheckBox = new System.Windows.Forms.CheckBox();
            this._leftParameterValuesTextBox = new System.Windows.Forms.TextBox();
            this._rightParameterValuesTextBox = new System.Windows.Forms.TextBox();
            this._closeButton = new System.Windows.Forms.Button();
            this._rightQualifiedAccessOnlyCheckBox = new System.Windows.Forms.CheckBox();
            this._leftQualifiedAccessOnlyCheckBox = new System.Windows.Forms.CheckBox();
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            label4 = new System.Windows.Forms.Label();
            label5 = new System.Windows.Forms.Label();
            label6 = new System.Windows.Forms.Label();
            label7 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(label5, "label5");
            label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(label6, "label6");
            label6.Name = "label6";
            // 
            // _rightNamespaceTextBox
            // 
            resources.ApplyResources(this._rightNamespaceTextBox, "_rightNamespaceTextBox");
            this._rightNamespaceTextBox.Name = "_rightNamespaceTextBox";
            this._rightNamespaceTextBox.ReadOnly = true;
            // 
            // _leftNamespaceTextBox
            // 
            resources.ApplyResources(this._leftNamespaceTextBox, "_leftNamespaceTextBox");
            this._leftNamespaceTextBox.Name = "_leftNamespaceTextBox";
            this._leftNamespaceTextBox.ReadOnly = true;
            // 
            // _leftDefaultResolutionTextBox
            // 
            resources.ApplyResources(this._leftDefaultResolutionTextBox, "_leftDefaultResolutionTextBox");
            this._leftDefaultResolutionTextBox.Name = "_leftDefaultResolutionTextBox";
            this._leftDefaultResolutionTextBox.ReadOnly = true;
            // 
            // _rightDefaultResolutionTextBox
            // 
            resources.ApplyResources(this._rightDefaultResolutionTextBox, "_rightDefaultResolutionTextBox");
            this._rightDefaultResolutionTextBox.Name = "_rightDefaultResolutionTextBox";
            this._rightDefaultResolutionTextBox.ReadOnly = true;
            // 
            // _leftLabelTextBox
            // 
            this._leftLabelTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this._leftLabelTextBox, "_leftLabelTextBox");
            this._leftLabelTextBox.Name = "_leftLabelTextBox";
            this._leftLabelTextBox.ReadOnly = true;
            // 
            // _rightLabelTextBox
            // 
            this._rightLabelTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this._rightLabelTextBox, "_rightLabelTextBox");
            this._rightLabelTextBox.Name = "_rightLabelTextBox";
            this._rightLabelTextBox.ReadOnly = true;
            // 
            // _leftPublishSymbolsInContainerCheckBox
            // 
            resources.ApplyResources(this._leftPublishSymbolsInContainerCheckBox, "_leftPublishSymbolsInContainerCheckBox");
            this._leftPublishSymbolsInContainerCheckBox.Name = "_leftPublishSymbolsInContainerCheckBox";
            this._leftPublishSymbolsInContainerCheckBox.UseVisualStyleBackColor = true;
            // 
            // _rightPublishSymbolsInContainerCheckBox
            // 
            resources.ApplyResources(this._rightPublishSymbolsInContainerCheckBox, "_rightPublishSymbolsInContainerCheckBox");
            this._rightPublishSymbolsInContainerCheckBox.Name = "_rightPublishSymbolsInContainerCheckBox";
            this._rightPublishSymbolsInContainerCheckBox.UseVisualStyleBackColor = true;
            // 
            // _leftHideWhenReferencedAsDependencyCheckBox
            // 
            resources.ApplyResources(this._leftHideWhenReferencedAsDependencyCheckBox, "_leftHideWhenReferencedAsDependencyCheckBox");
            this._leftHideWhenReferencedAsDependencyCheckBox.Name = "_leftHideWhenReferencedAsDependencyCheckBox";
            this._leftHideWhenReferencedAsDependencyCheckBox.UseVisualStyleBackColor = true;
            // 
            // _rightHideWhenReferencedAsDependencyCheckBox
            // 
            resources.ApplyResources(this._rightHideWhenReferencedAsDependencyCheckBox, "_rightHideWhenReferencedAsDependencyCheckBox");
            this._rightHideWhenReferencedAsDependencyCheckBox.Name = "_rightHideWhenReferencedAsDependencyCheckBox";
            this._rightHideWhenReferencedAsDependencyCheckBox.UseVisualStyleBackColor = true;
            // 
            // _leftSystemLibraryCheckBox
            // 
            resources.ApplyResources(this._leftSystemLibraryCheckBox, "_leftSystemLibraryCheckBox");
            this._leftSystemLibraryCheckBox.Name = "_leftSystemLibraryCheckBox";
            this._leftSystemLibraryCheckBox.UseVisualStyleBackColor = true;
            // 
            // _rightSystemLibraryCheckBox
            // 
            resources.ApplyResources(this._rightSystemLibraryCheckBox, "_rightSystemLibraryCheckBox");
            this._rightSystemLibraryCheckBox.Name = "_rightSystemLibraryCheckBox";
            this._rightSystemLibraryCheckBox.UseVisualStyleBackColor = true;
            // 
            // _leftParameterValuesTextBox
            // 
            resources.ApplyResources(this._leftParameterValuesTextBox, "_leftParameterValuesTextBox");
            this._leftParameterValuesTextBox.Name = "_leftParameterValuesTextBox";
            this._leftParameterValuesTextBox.ReadOnly = true;
            // 
            // _rightParameterValuesTextBox
            // 
            resources.ApplyResources(this._rightParameterValuesTextBox, "_rightParameterValuesTextBox");
            this._rightParameterValuesTextBox.Name = "_rightParameterValuesTextBox";
            this._rightParameterValuesTextBox.ReadOnly = true;
            // 
            // _closeButton
            // 
            this._closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this._closeButton, "_closeButton");
            this._closeButton.Name = "_closeButton";
            this._closeButton.UseVisualStyleBackColor = true;
            // 
            // _rightQualifiedAccessOnlyCheckBox
            // 
            resources.ApplyResources(this._rightQualifiedAccessOnlyCheckBox, "_rightQualifiedAccessOnlyCheckBox");
            this._rightQualifiedAccessOnlyCheckBox.Name = "_rightQualifiedAccessOnlyCheckBox";
            this._rightQualifiedAccessOnlyCheckBox.UseVisualStyleBackColor = true;
            // 
            // _leftQualifiedAccessOnlyCheckBox
            // 
            resources.ApplyResources(this._leftQualifiedAccessOnlyCheckBox, "_leftQualifiedAccessOnlyCheckBox");
            this._leftQualifiedAccessOnlyCheckBox.Name = "_leftQualifiedAccessOnlyCheckBox";
            this._leftQualifiedAccessOnlyCheckBox.UseVisualStyleBackColor = true;
            // 
            // label7
            // 
            resources.ApplyResources(label7, "label7");
            label7.Name = "label7";
            // 
            // LibManPropertiesDiffViewer
            // 
            this.AcceptButton = this._closeButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._closeButton;
            this.Controls.Add(this._rightQualifiedAccessOnlyCheckBox);
            this.Controls.Add(this._leftQualifiedAccessOnlyCheckBox);
            this.Controls.Add(label7);
            this.Controls.Add(this._closeButton);
            this.Controls.Add(this._rightParameterValuesTextBox);
            this.Controls.Add(this._leftParameterValuesTextBox);
            this.Controls.Add(this._rightSystemLibraryCheckBox);
            this.Controls.Add(this._leftSystemLibraryCheckBox);
            this.Controls.Add(this._rightHideWhenReferencedAsDependencyCheckBox);
            this.Controls.Add(this._leftHideWhenReferencedAsDependencyCheckBox);
            this.Controls.Add(this._rightPublishSymbolsInContainerCheckBox);
            this.Controls.Add(this._leftPublishSymbolsInContainerCheckBox);
            this.Controls.Add(this._rightLabelTextBox);
            this.Controls.Add(this._leftLabelTextBox);
            this.Controls.Add(this._rightDefaultResolutionTextBox);
            this.Controls.Add(this._leftDefaultResolutionTextBox);
            this.Controls.Add(this._leftNamespaceTextBox);
            this.Controls.Add(this._rightNamespaceTextBox);
            this.Controls.Add(label6);
            this.Controls.Add(label5);
            this.Controls.Add(label4);
            this.Controls.Add(label3);
            this.Controls.Add(label2);
            this.Controls.Add(label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LibManPropertiesDiffViewer";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
