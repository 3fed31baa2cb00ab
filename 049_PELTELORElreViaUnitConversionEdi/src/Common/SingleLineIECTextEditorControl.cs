using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.UnitConversionEditor.Common
{
	/// <summary>
	/// An expression field of the editor: the single-line IEC text editor (created by its TypeGuid
	/// when InitializeIntellisense runs, in place of the placeholder text box) and a "..." button
	/// that opens the input assistant. Text set before InitializeIntellisense is dropped.
	/// </summary>
	public class SingleLineIECTextEditorControl : UserControl
	{
		private const int BUTTON_WIDTH = 23;
		private const int BUTTON_SPACE = 2;
		private static readonly Guid SINGLE_LINE_IEC_TEXT_EDITOR = new Guid("{CAA263F7-7301-49c4-8777-36D1300AFBB5}");
		private static readonly Guid INPUT_ASSISTANT_SERVICE = new Guid("{D2F02EDB-8505-46aa-A9FA-C12B12910F74}");

		private ISingleLineIECTextEditor _iecTextEditor;
		private int _iProjectHandle = -1;
		private Guid _applObjectGuid;
		private TextBox _tbIecTextEditorPlaceholder;
		private Button _btLaunchInputAssistant;

		public SingleLineIECTextEditorControl()
		{
			_tbIecTextEditorPlaceholder = new TextBox();
			_btLaunchInputAssistant = new Button();
			SuspendLayout();
			_tbIecTextEditorPlaceholder.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			_btLaunchInputAssistant.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			_btLaunchInputAssistant.Text = "...";
			_btLaunchInputAssistant.Click += new EventHandler(OnButtonClick);
			Size = new Size(200, _tbIecTextEditorPlaceholder.PreferredHeight);
			_tbIecTextEditorPlaceholder.Bounds = new Rectangle(0, 0, Width - BUTTON_WIDTH - BUTTON_SPACE, _tbIecTextEditorPlaceholder.PreferredHeight);
			_btLaunchInputAssistant.Bounds = new Rectangle(Width - BUTTON_WIDTH, 0, BUTTON_WIDTH, _tbIecTextEditorPlaceholder.PreferredHeight);
			Controls.Add(_tbIecTextEditorPlaceholder);
			Controls.Add(_btLaunchInputAssistant);
			ResumeLayout(false);
		}

		/// <summary>
		/// Takes effect only on the first call: creates the editor with the categories of its input
		/// assistant and IntelliSense. bShowInputAssistantButton hides the "..." button when false;
		/// stText is the editor's first text.
		/// </summary>
		internal void InitializeIntellisense(int iProjectHandle, Guid applObjectGuid, IInputAssistantCategory[] inputAssistantCategories, IInputAssistantCategory[] intelliSenseCategories, bool bShowInputAssistantButton, string stText)
		{
			if (_iecTextEditor != null)
				return;
			_iecTextEditor = (ISingleLineIECTextEditor)ComponentManager.Singleton.CreateInstance(SINGLE_LINE_IEC_TEXT_EDITOR);
			_iecTextEditor.InputAssistantCategories = inputAssistantCategories;
			if (_iecTextEditor is ISingleLineIECTextEditor6)
				((ISingleLineIECTextEditor6)_iecTextEditor).AcceptsTab = false;
			_iecTextEditor.Bounds = _tbIecTextEditorPlaceholder.Bounds;
			_iecTextEditor.Font = _tbIecTextEditorPlaceholder.Font;
			_iecTextEditor.Control.Anchor = _tbIecTextEditorPlaceholder.Anchor;
			_iecTextEditor.Text = stText ?? string.Empty;
			_iecTextEditor.Control.TabIndex = 0;
			_btLaunchInputAssistant.TabIndex = 1;
			_btLaunchInputAssistant.Visible = bShowInputAssistantButton;
			Controls.Add(_iecTextEditor.Control);
			Controls.Remove(_tbIecTextEditorPlaceholder);
			_iProjectHandle = iProjectHandle;
			_applObjectGuid = applObjectGuid;
		}

		/// <summary>
		/// Only editors that tell their text changes (ISingleLineIECTextEditor3) call the handler.
		/// </summary>
		internal void AttachEventHandler(EventHandler eventHandler)
		{
			ISingleLineIECTextEditor3 iecEditor3 = _iecTextEditor as ISingleLineIECTextEditor3;
			if (iecEditor3 != null)
				iecEditor3.TextChanged += eventHandler;
		}

		public override string Text
		{
			get { return _iecTextEditor == null ? string.Empty : _iecTextEditor.Text; }
			set
			{
				if (_iecTextEditor != null)
					_iecTextEditor.Text = value ?? string.Empty;
			}
		}

		internal void SetCursorToEnd()
		{
			if (_iecTextEditor != null)
				_iecTextEditor.Select(_iecTextEditor.Text.Length, 0);
		}

		/// <summary>
		/// The input assistant opens with a loaded primary project; its result replaces the text.
		/// </summary>
		private void OnButtonClick(object sender, EventArgs e)
		{
			if (_iecTextEditor == null || _iProjectHandle < 0 || SystemInstances.Engine.Projects.PrimaryProject == null)
				return;
			IInputAssistantService inputAssistantService = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(INPUT_ASSISTANT_SERVICE);
			string stText = inputAssistantService.Invoke(_iecTextEditor.InputAssistantCategories, null, null, null, null, null, _iProjectHandle, _applObjectGuid, (IWin32Window)sender);
			if (stText != null)
			{
				Text = stText;
				SetCursorToEnd();
			}
			_iecTextEditor.Control.Focus();
		}
	}
}
