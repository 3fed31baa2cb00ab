/*
 * A form page where the user enters the name of a POU for a task to call, plus a comment. Its
 * input assistant button opens a lookup service with one category. That category offers only
 * PROGRAM POUs and uses a callback to hide signatures that carry the hide-from-task-configuration
 * attribute. The chosen name is written into the name box. CurrentTask must be set before the
 * button is used, because its project handle and object guid are passed to the service.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.TaskConfig;
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.InputAssistant;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.TaskObject
{
	[AssociatedOnlineHelpTopic("core.taskconfigeditor.editor.chm::/Task_Editor.htm")]
	public class TaskCallObjectWizardPage : UserControl
	{
		public TaskCallObjectWizardPage()
		{
			InitializeComponent();
		}

		public Control NameControl
		{
			get
			{
				return _tbName;
			}
		}

		/// <summary>
		/// Disposes the designer's component container only when disposing is true, then lets the
		/// base class release the control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vom Windows Form-Designer generierter Code

		/// <summary> 
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components;
        private Button _InputAssistantButton;
        private Label label1;
        private TextBox _tbName;
        private ErrorProvider _errorProvider;
        /// <summary>
        /// Assigned from outside through CurrentTask; the input assistant handler reads its
        /// MetaObject for the project handle and object guid.
        /// </summary>
        private ITaskObject _currentTask;
        private Label _lbComment;
        private TextBox _tbComment;

		/// <summary> 
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskCallObjectWizardPage));
            this.label1 = new System.Windows.Forms.Label();
            this._tbName = new System.Windows.Forms.TextBox();
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this._tbComment = new System.Windows.Forms.TextBox();
            this._InputAssistantButton = new System.Windows.Forms.Button();
            this._lbComment = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _tbName
            // 
            this._errorProvider.SetIconPadding(this._tbName, ((int)(resources.GetObject("_tbName.IconPadding"))));
            resources.ApplyResources(this._tbName, "_tbName");
            this._tbName.Name = "_tbName";
            // 
            // _errorProvider
            // 
            this._errorProvider.ContainerControl = this;
            // 
            // _tbComment
            // 
            this._errorProvider.SetIconPadding(this._tbComment, ((int)(resources.GetObject("_tbComment.IconPadding"))));
            resources.ApplyResources(this._tbComment, "_tbComment");
            this._tbComment.Name = "_tbComment";
            // 
            // _InputAssistantButton
            // 
            resources.ApplyResources(this._InputAssistantButton, "_InputAssistantButton");
            this._InputAssistantButton.Name = "_InputAssistantButton";
            this._InputAssistantButton.Click += new System.EventHandler(this.OnInputAssistantButtonClick);
            // 
            // _lbComment
            // 
            resources.ApplyResources(this._lbComment, "_lbComment");
            this._lbComment.Name = "_lbComment";
            this._lbComment.UseMnemonic = false;
            // 
            // TaskCallObjectWizardPage
            // 
            this.Controls.Add(this._lbComment);
            this.Controls.Add(this._tbComment);
            this.Controls.Add(this._InputAssistantButton);
            this.Controls.Add(this._tbName);
            this.Controls.Add(this.label1);
            this.Name = "TaskCallObjectWizardPage";
            resources.ApplyResources(this, "$this");
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        public ITaskObject CurrentTask
        {
            get { return _currentTask; }
            set { _currentTask = value; }
        }

        /// <summary>
        /// The getter trims whitespace, so a box holding "  note " reads back as "note"; the setter
        /// stores the text as given.
        /// </summary>
        public string Comment
        {
            get { return _tbComment.Text.Trim(); }
            set { _tbComment.Text = value; }
        }

        /// <summary>
        /// Component type ids passed to ComponentManager to create the lookup service and the POU
        /// category.
        /// </summary>
        static readonly Guid GUID_INPUTASSISTANTSERVICE = new Guid("{D2F02EDB-8505-46aa-A9FA-C12B12910F74}");
        static readonly Guid GUID_CATEGORY_POUS = new Guid("{D21A3FC9-711A-4446-BC4F-AFDB13D4D084}");

        private void OnInputAssistantButtonClick(object sender, EventArgs e)
        {
            IInputAssistantService service = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(GUID_INPUTASSISTANTSERVICE);
            // Checked only in debug builds; in release a null service fails at the Invoke call
            // below.
            Debug.Assert(service != null);

            IInputAssistantCategory[] categories = new IInputAssistantCategory[1];

            IPOUsInputAssistantCategory cat1 = (IPOUsInputAssistantCategory)ComponentManager.Singleton.CreateInstance(GUID_CATEGORY_POUS);
            // The category name comes from the resource table; argument mode is switched off and
            // the callback filters each offered signature.
            cat1.Name = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "ProgramInputAssistantCategory");
            cat1.POUTypes = s_InputAssistantOperators;
            cat1.SetFlag(CategoryFlags.CATFLAG_ARGUMENTMODE, false);
            cat1.CallbackSignature = new AcceptSignatureEventHandler(InputHelpCallback);
            categories[0] = cat1;

            string sRet = service.Invoke(categories, null, null, null, null, null, CurrentTask.MetaObject.ProjectHandle, CurrentTask.MetaObject.ObjectGuid, this);
			// Null or empty means nothing was chosen, so the name box keeps its current text.
			if (sRet == null || sRet == string.Empty)
                return;

            _tbName.Text = sRet;
        }

        /// <summary>
        /// The assistant offers only PROGRAM POUs.
        /// </summary>
        static Operator[] s_InputAssistantOperators = new Operator[] { Operator.PROGRAM };
        /// <summary>
        /// Returns false to hide a signature that carries the hide-from-task-configuration
        /// attribute and true for every other signature.
        /// </summary>
        static bool InputHelpCallback(IPreCompileContext pcc, ISignature signature, ISignature signParent, ISignature signCurrent)
        {
            if (signature.HasAttribute(CompileAttributes.ATTRIBUTE_HIDE_FROM_TASK_CONFIGURATION))
                return false;
            return true;
        }
	}
}
