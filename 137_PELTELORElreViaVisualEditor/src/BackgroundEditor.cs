/*
 * Modal dialog for choosing a visualization background: a bitmap id, a color, and whether each of
 * them is used. Initialize must run before the dialog is shown. It fills the text box, keeps the
 * color for OnLoad, sets the checkboxes, and, when the image-pool input-assistant factory can be
 * created, puts that editor's control in the form and hides the text box. After OK the caller
 * reads the four public properties. The checkboxes switch the color picker and the bitmap input on
 * and off. PropertyViewNodeDescription is a read-only holder of a value and its drawing options,
 * handed to the embedded editor.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualEditor
{
	/// <summary>
	/// Dlg for edit the bitmap of the background of the visual
	/// </summary>
	[AssociatedOnlineHelpTopic("core.VisualCommands.VisualCommands.chm::/Background.htm")]
	public partial class BackgroundEditor : Form
	{
		#region consts
		/// <summary>
		/// identifies the InputAssistant editor for the bitmaps id of the image pool
		/// </summary>
		public static readonly Guid InputAssistantImagePoolEditorFactory = new Guid("{223B7D5B-2032-4C55-B1FA-71D6345C523F}"); 
		#endregion

		/// <summary>
		/// ARGB color from Initialize, kept until OnLoad so it replaces the picker's designer
		/// default of Black.
		/// </summary>
		private int _color;
		/// <summary>
		/// Null when the editor factory could not be created; the plain text box is then the bitmap
		/// input.
		/// </summary>
		private IPropertyViewEditor _editorBitmapId;
		/// <summary>
		/// Kept because AcceptEdit must receive the same description that BeginEdit got.
		/// </summary>
		private IPropertyViewNodeDescription _nodeDesc;
		/// <summary>
		/// Control returned by BeginEdit, shown in the form in place of the text box.
		/// </summary>
		private Control _control;

		public BackgroundEditor()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public void Initialize( int nProjectHandle, Guid objectGuid, string stBitmapId, int color, bool bUseBgColor, bool bUseBgBitmap )
		{
			 
			textBoxBitmap.Text = stBitmapId;
			_color = color;
			_cbBitmap.Checked = bUseBgBitmap;
			_cbColor.Checked = bUseBgColor;
			// Copies the text box's font, bounds, colors and alignment so the editor control takes
			// the text box's place and look.
			IPropertyViewNodeDescription nodeDesc = new PropertyViewNodeDescription(stBitmapId, this.textBoxBitmap.Font, this.textBoxBitmap.Bounds, 
				this.textBoxBitmap.ForeColor, this.textBoxBitmap.BackColor, textBoxBitmap.TextAlign);
			// BackgroundBitmapId hands this description to AcceptEdit.
			_nodeDesc = nodeDesc;

			IPropertyViewEditorFactory editorFactory = Core.Components.ComponentManager.Singleton.CreateInstance(InputAssistantImagePoolEditorFactory) as IPropertyViewEditorFactory;
			if (editorFactory != null)
			{
				_editorBitmapId = editorFactory.CreatePropertyViewEditor(objectGuid);
				bool fSet = false;
				_control = _editorBitmapId.BeginEdit(nodeDesc, 0, '\0', ref fSet);

				this.Controls.Add(_control);
				// Only the editor control stays visible; the hidden text box still holds the
				// initial id.
				textBoxBitmap.Visible = false;
			}
			// Setting Checked above may already trigger UpdateControlStates, but before _control
			// exists; this call also covers the editor control.
			UpdateControlStates();
		}

		public string BackgroundBitmapId
		{
			get 
			{
				if (_editorBitmapId != null)
				{
					// Each read calls AcceptEdit again and converts its result with ToString;
					// without an editor the text box content is returned.
					return _editorBitmapId.AcceptEdit(_nodeDesc, _control).ToString();
				}
				return textBoxBitmap.Text;
			}
		}

		public int BackgroundColor
		{
			get 
			{ 
				// ToArgb packs alpha, red, green and blue into one int; for example, opaque red
				// gives 0xFFFF0000, which is -65536.
				return colorPicker.Color.ToArgb();
			}
		}

		public bool UseBackgroundColor
		{
			get
			{ 
				return _cbColor.Checked;
			}
		}

		public bool UseBackgroundBitmap
		{
			get
			{ return _cbBitmap.Checked;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			// Runs after base.OnLoad and overrides the designer's Black; FromArgb reverses ToArgb,
			// so -65536 becomes opaque red again.
			colorPicker.Color = Color.FromArgb(_color);
		}

		#region Dispose

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer container is disposed here; the base Form disposes the child
			// controls.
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

		private void _cbBitmap_CheckedChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}

		private void _cbColor_CheckedChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}

		/// <summary>
		/// The color picker follows the color checkbox, and both bitmap inputs (text box and editor
		/// control) follow the bitmap checkbox. With both boxes unchecked, all inputs are disabled.
		/// </summary>
		private void UpdateControlStates()
		{
			colorPicker.Enabled = UseBackgroundColor;
			textBoxBitmap.Enabled = UseBackgroundBitmap;
			if (_control != null)
			{
				_control.Enabled = UseBackgroundBitmap;
			}
		}
	}

	/// <summary>
	/// Implementation of a Node description for Input-Assistent
	/// </summary>
	internal class PropertyViewNodeDescription : IPropertyViewNodeDescription
	{
		/// <value>object containing the value of this node</value>
		private object _value;

		/// <value>drawing options for rendering</value>
		private System.Drawing.Rectangle _bounds = new System.Drawing.Rectangle(); 
		private System.Drawing.Font _font;
		private System.Drawing.Color _cBackColor = System.Drawing.Color.Black;
		private System.Drawing.Color _cForeColor = System.Drawing.Color.White;
		private HorizontalAlignment _alignment;


		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="obj"></param>
		public PropertyViewNodeDescription(object obj, System.Drawing.Font font, 
			System.Drawing.Rectangle bounds, 
			System.Drawing.Color cForeColor, 
			System.Drawing.Color cBackColor,
			HorizontalAlignment alignment)
		{
			// Stores the values exactly as given; none of them is validated or copied.
			_value = obj;
			_font = font;
			_bounds = bounds;
			_cBackColor = cBackColor;
			_cForeColor = cForeColor;
			_alignment = alignment;
		}

		/// <value>value of this node</value>
		public object Value
		{ 
			get{return _value;}
		}

		public Rectangle Bounds
		{
			get{return _bounds;}
		}

		public Font Font
		{ 
			get{return _font;}
		}

		public Color BackColor
		{ 
			get{return _cBackColor;}
		}
		public Color ForeColor
		{ 
			get{return _cForeColor;}
		}

		public HorizontalAlignment Alignment
		{
			get{return _alignment;}
		}
	}

}
