using System;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualEditor;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// The class OpenEditControlCommand represents the command that opens an editcontrol in the targetvisualisation for onlinechange.
	/// If a user changes a value and confirms it, it is transferred to the PLC and the visualisation jumps back to the old view oder switches to another view.
	/// This command necessary for all commands, where a user can change the visualisation datapoint.
	/// See the documentation to the commandtype with the same name for TAG representation.
	/// </summary>
	/// <seealso cref="PELTELOR.ElreVia.Online.VisualPaintTypes3+CommandTypes+OpenEditControl"/>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{A9996BFB-1A6F-4C3D-AC03-2F332E5BA995}")]
	public class OpenEditControlCommand : CommandBase
	{
		/// <summary>
		/// Set in Execute and read later by the key handler and FinishInput. It stays null until
		/// Execute runs with an IOnlineEditorRenderer.
		/// </summary>
		private IOnlineEditorRenderer _Renderer;

		#region internal variables
		private Point _ptMouse = new Point();
		private Rectangle _rElement = new Rectangle(); 
		private Font _Font;
		private ushort _usAlignment;
		private string _stInitialVal;
		#endregion

		#region constructors
		/// <summary>
		/// create new openeditcontrolcommand for comfortable EditBox with password also
		/// </summary>
		public OpenEditControlCommand()
		{
		}
		public OpenEditControlCommand(ReadHelper rh)
		{
			this._ptMouse.X = rh.ReadShort();
			this._ptMouse.Y = rh.ReadShort();
            int left = rh.ReadShort();
            int top = rh.ReadShort();
            int right = rh.ReadShort();
            int bottom = rh.ReadShort();
			this._rElement = Rectangle.FromLTRB(left, top, right, bottom);

			uint uFlags = rh.ReadDWord();
			ushort size = rh.ReadWord();
			ushort len = rh.ReadWord();
			string fontName = rh.ReadString(len, System.Text.Encoding.Default);
			// No GraphicsUnit is given, so the size is in points, unlike SetFontCommand, which
			// uses pixels.
			this._Font = new System.Drawing.Font(fontName, (float)size, FontCommandHelper.GetFontFlags(uFlags));
			this._usAlignment = rh.ReadWord();
			ushort ulen = rh.ReadWord();
			this._stInitialVal = rh.ReadString(ulen, System.Text.Encoding.Default);
		}
		#endregion constructors

		public override void Execute (Graphics g, IVisualEditorRenderer rend)
		{
			if (rend is IOnlineEditorRenderer)
			{
				this._Renderer = (IOnlineEditorRenderer)rend;
				
				// Only one input box can exist at a time. While one is open, this command does
				// nothing.
				if (this._Renderer.InputControl == null)
				{
					TextBox ctlEdit = new TextBox();
					ctlEdit.Font = this._Font;
					ctlEdit.TextAlign = FontCommandHelper.GetTextAlignment(this._usAlignment);
					
					//Compute Vertical Position
					int height = (int) this._Font.GetHeight(g);					
					// The box is inset 3 pixels on the left and right. For example, an element 100
					// wide gives a box 94 wide at Left+3.
					ctlEdit.Location = new System.Drawing.Point(this._rElement.Left + 3, GetYPos(this._rElement.Top, height));

					ctlEdit.Size = new System.Drawing.Size(this._rElement.Size.Width - 6, height);
					ctlEdit.KeyPress += new KeyPressEventHandler(this.OnKeyPressed);
					// The Tag lets EditBoxResponseCommand find this command and close the box.
					ctlEdit.Tag = this;
					ctlEdit.Text = this._stInitialVal;
					ctlEdit.PasswordChar = this.PasswordChar;
					this._Renderer.InputControl = ctlEdit;
				}
			}
		}

        public override string ToString()
		{
			return String.Format("OpenEditControlCommand:\n\tPtMouse: {0}\n\tRect: {1}", this._ptMouse, this._rElement); 
		}

		protected virtual char PasswordChar 
		{ 
			get { return '\0'; } 
		}

		#region flags
		enum ResultFlags : uint
		{
			/// <summary>
			/// OpenEdit Result is Commit (enter) and not escape (abort)
			/// </summary>
			Commit = 0x1,
			/// <summary>
			/// OpenEdit Result is escape (abort)
			/// </summary>
			Escape = 0x02
		}
		#endregion flags

		#region controlling
		/// <summary>
		/// handel keypressevents indicating finishing input
		/// </summary>
		private void OnKeyPressed(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (this.IsFinishInputKey(e.KeyChar) && this._Renderer != null && sender is System.Windows.Forms.TextBox)
			{
				bool isReturn = this.IsReturn(e.KeyChar);

				if (isReturn)
				{
					TextBox ctl = (System.Windows.Forms.TextBox) sender;
					
					// One extra byte holds the terminating zero. For example, "12" becomes 3 bytes
					// in a single-byte code page.
					int iCount = System.Text.Encoding.Default.GetByteCount(ctl.Text) + 1;
					byte[] bytes = new byte[iCount];

					System.Text.Encoding.Default.GetBytes(ctl.Text, 0, ctl.Text.Length, bytes, 0);
					bytes[iCount - 1] = 0;
					// Return sends the text with result 1 (ResultFlags.Commit) and leaves the box
					// open until an EditBoxResponseCommand closes it. Escape sends 2
					// (ResultFlags.Escape) and closes the box at once.
					this._Renderer.PostEvent(512, 1, 0, Rectangle.Empty, bytes);
					// der 1. Parameter hier ist die Position, und ist in diesem Fall nicht von Bedeutung
				}
				else
				{
					this._Renderer.PostEvent(512, 2, 0, Rectangle.Empty, null);
					this.FinishInput();
				}
				// Marking the key handled keeps the TextBox from processing the Return or Escape
				// character itself.
				e.Handled = true;
			}
		}
		/// <summary>
		/// called to end the inputmodus and restore the display of the visu
		/// </summary>
		internal void FinishInput()
		{
			// Requires an open InputControl. Setting it to null last lets the next
			// OpenEditControlCommand create a new box.
			this._Renderer.InputControl.KeyPress -= new KeyPressEventHandler(this.OnKeyPressed);
			this._Renderer.InputControl.Hide();
			this._Renderer.InputControl.Dispose();
			this._Renderer.InputControl = null;
		}
		private bool IsFinishInputKey(char c)
		{
			return this.IsEscape(c) || this.IsReturn(c);
		}
		private bool IsReturn(char c)
		{
			return c == '\r';
		}
		private bool IsEscape(char c)
		{
			return c == (char) 27;
		}
		#endregion controlling
		#region helping
		private int GetYPos(int iYOffset, int iHeight)
		{
			// Bit 8 places the box 3 pixels above the element's bottom and takes precedence over
			// bit 4, which centers it. Otherwise the box sits 3 pixels below the top. For example,
			// with Top 50, element height 40 and box height 16, the results are 71, 62 and 53.
			if ((this._usAlignment & 8) != 0)
			{
				return iYOffset + this._rElement.Height - iHeight - 3;
			
			} 
			else if ((this._usAlignment & 4) != 0)
			{
				return iYOffset + (this._rElement.Height - iHeight) / 2;

			} 
			else
			{
				return iYOffset + 3;
			}
		}
		#endregion helping
	}
} // namespace
