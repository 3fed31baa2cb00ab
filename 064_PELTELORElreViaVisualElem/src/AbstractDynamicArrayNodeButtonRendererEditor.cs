using System;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Draws a centred button in a property view cell. Beginning the edit runs Execute at once, and
	/// AcceptEdit returns the node re-found in the caller's current description tree.
	/// </summary>
	abstract class AbstractDynamicArrayNodeButtonRendererEditor : IPropertyViewRenderer, IPropertyViewEditor3
	{
		/// <summary>
		/// Provides the positioning for the captions of ths for the add and remove buttons in 
		/// the description tree in the property view used by the visualization element.
		/// </summary>
		private static StringFormat _format;

		/// <summary>
		/// Icon that should be rendered as the buttons ones.
		/// </summary>
		private Icon _icon;

		/// <summary>
		/// Width in pixels for the button when drawn in the property view. 
		/// </summary>
		private int _iWidth;

		/// <summary>
		/// String to be drawn on the button (next to the icon if available.
		///</summary>
		private string _sLabel;

		/// <summary>
		/// Caller that will create the tree on changes.
		/// Since the changs can be large a redrawing won't do any more here.
		/// When no caller is available changes of the tree are not possible here.
		/// </summary>
		private GenericVisualElem _caller;

		private object _oldValue;


		#region Static constructor

		/// <summary>
		/// Prepares class creating format string for the button when rendering.
		/// </summary>
		static AbstractDynamicArrayNodeButtonRendererEditor()
		{
			// Used only to measure the label width; DrawString draws with default formatting.
			_format = new StringFormat(StringFormat.GenericTypographic);
			_format.Alignment = StringAlignment.Near;
			_format.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
			_format.LineAlignment = StringAlignment.Center;
			_format.Trimming = StringTrimming.EllipsisCharacter;
		}

		#endregion

		internal AbstractDynamicArrayNodeButtonRendererEditor(GenericVisualElem caller)
		{
			_caller = caller;
			// base values are fixed
			_iWidth = 100;
			// The abstract members run from this base constructor before the subclass constructor
			// body, so their implementations must not rely on subclass fields.
			_sLabel = Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), GetButtonTitleKey());
			_icon = GetIcon();
		}


		#region Abstract members

		/// <summary>
		/// Provides the name of the button at construction time.
		/// </summary>
		/// <remarks>
		/// Should be called only at creation time as the result is stored as a member,
		/// but I decided for better design and readability to have it as a method.
		/// 
		/// An alternative would be to provide the title as a delegate method.
		/// </remarks>
		/// <returns>String key provided by VisualElem/Resources/Strings.resx.</returns>
		protected abstract string GetButtonTitleKey();

		/// <summary>
		/// Provides the icon for the button at construction time.
		/// </summary>
		/// <remarks>
		/// Should be called only at creation time as the result is stored as a member,
		/// but I decided for better design and readability to have it as a method.
		/// 
		/// An alternative would be to provide the icon as a delegate method.
		/// </remarks>
		/// <returns>Icon as maintained by VisualElem/icons/icons.plugin.</returns>
		protected abstract Icon GetIcon();

		/// <summary>
		/// Executes the desired action.
		/// </summary>
		protected abstract void Execute();

		#endregion


		protected GenericVisualElem Caller
		{
			get
			{
				return _caller;
			}
		}

		/// <summary>
		/// As the node is disguised by this renderer and editor the appropriate node
		/// is retrieved from the current stack of the configuration tree.
		/// </summary>
		protected ITypeNode TypeNode
		{
			get
			{
				ITypeNode nRes = null;
				// Valid only after BeginEdit has stored the cell value. Returns null before that
				// or when the value is not an ITypeNode.
				if (_oldValue != null)
				{
					if (_oldValue is ITypeNode)
					{
						nRes = (ITypeNode)_oldValue;
					}
				}
				return nRes;
			}
		}

		protected void UpdatePropertyTree()
		{
			// as array children addition and deletion is always a huge update the 
			// property tree is created and sent anew.
			if (_caller != null)
			{
				// Without a caller the tree is not rebuilt and the view keeps showing the old
				// structure.
				_caller.CreatePropertyTree();
			}
		}

		#region IPropertyViewRenderer Members

		public void DrawCell(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, System.Drawing.Graphics g)
		{
			Rectangle rect = nodeDescription.Bounds;
			Pen border = new Pen(Color.Black);

			// The button is capped at the cell width and centred. For example, a cell 160 wide
			// gets a 100-wide button at offset 30.
			int iWidth = Math.Min(_iWidth, nodeDescription.Bounds.Width);

			// Draw the button showing the first characters in the node.
			Rectangle rectButton = new Rectangle();
			rectButton.Height = rect.Height - 2;
			rectButton.Width = iWidth;
			rectButton.X = rect.Left + (rect.Width - iWidth) / 2;
			rectButton.Y = rect.Top + 1;
			Rectangle rectIcon = new Rectangle();
			rectIcon.X = rectButton.X;
			rectIcon.Y = rectButton.Y;
			rectIcon.Height = rectButton.Height;

			ControlPaint.DrawButton(g, rectButton, ButtonState.Normal);

			// The label is centred by its measured width. For example, 41.6 truncates to 41, plus
			// 1 gives 42, and in a 100-wide button it starts 29 pixels in.
			int iRectWidth = (int)g.MeasureString(_sLabel, nodeDescription.Font, -1, _format).Width + 1;
			rectButton.X += (rectButton.Width - iRectWidth) / 2;
			SolidBrush brush = new SolidBrush(Color.Black);
			g.DrawString(_sLabel, nodeDescription.Font, brush, rectButton);
			brush.Dispose();
			border.Dispose();

			// Draw icon if given
			if (_icon != null)
			{
				// The icon sits at the button's left edge with its own width and the full button
				// height.
				rectIcon.Width = _icon.Width;
				g.DrawIcon(_icon, rectIcon);
			}

		}

		public Rectangle GetEditableArea(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, System.Drawing.Graphics g)
		{
			Rectangle rect = nodeDescription.Bounds;
			return rect;
		}

		public int GetPreferredWidth(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, System.Drawing.Graphics g)
		{
			return _iWidth;
		}

		public string GetStringRepresentation(IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
		{
			return _sLabel;
		}

		#endregion

		#region IPropertyViewEditor Members

		public Control BeginEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, char cImmediate, ref bool bEditComplete)
		{
			object oTmp = nodeDescription.Value;

			_oldValue = oTmp;
			// create embedding panel for button
			Panel p = new Panel();
			p.Bounds = nodeDescription.Bounds;
			p.GotFocus += new EventHandler(OnPanelGotFocus);
			Button btn = new Button();
			btn.FlatStyle = FlatStyle.Standard; // Needed in XP
			btn.Text = _sLabel;
			btn.Size = new System.Drawing.Size(_iWidth, p.Bounds.Height);
			btn.Location = new System.Drawing.Point(p.Bounds.Width / 2 - btn.Size.Width / 2, 0);
			btn.Font = nodeDescription.Font;


			if (_icon != null)
			{
				btn.Image = _icon.ToBitmap();
				btn.ImageAlign = ContentAlignment.TopLeft;
			}

			p.Tag = oTmp;
			btn.Tag = p;
			p.Controls.Add(btn);

			// Editing completes at once and Execute runs before the panel is returned, so the
			// click that starts editing performs the action.
			bEditComplete = true;
			Execute();
			return p;
		}



		public bool OneClickEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
		{
			return true;
		}

		// Force focus in child control if panel gets focus
		private void OnPanelGotFocus(object sender, EventArgs e)
		{
			// Controls[0] is the button added in BeginEdit.
			Button btn = ((Panel)sender).Controls[0] as Button;
			if (btn != null)
			{ btn.Focus(); }

		}

		public virtual object AcceptEdit(IPropertyViewNodeDescription nodeDescription, Control control)
		{
			// The action may have rebuilt the description tree, so the node is looked up again by
			// CRCIdNumber. The old value is returned when there is no caller or no match.
			ITypeNode tn = _oldValue as ITypeNode;
			if (tn != null && _caller != null)
			{
				// Synchtonisation is necessary as the node was changed using a other tree.
				FindNodeByIdVisitor visitor = new FindNodeByIdVisitor(tn.CRCIdNumber);
				_caller.DescriptionTree.Accept(visitor);

				if (visitor.ResultNode != null)
				{
					return visitor.ResultNode;
				}
			}

			return _oldValue;
		}

		#endregion

		class FindNodeByIdVisitor : ITypeNodeVisitor
		{
			long _id;
			ITypeNode _result = null;

			internal FindNodeByIdVisitor(long id)
			{
				_id = id;
			}

			#region ITypeNodeVisitor Members
			internal ITypeNode ResultNode
			{
				get
				{
					return _result;
				}
			}

			/// <summary>
			/// Depth-first pre-order search. Once a match is set, no further nodes are examined, so
			/// the first match wins.
			/// </summary>
			private void visitBase(ITypeNode node)
			{
				if (_result == null)
				{
					if (node.CRCIdNumber == _id)
					{
						_result = node;
						return;
					}

					int numChildren = node.ChildCount;

					for (int i = 0; i < numChildren; i++)
					{
						if (_result == null)
						{
							node.GetChild(i).Accept(this);
						}
					}
				}
			}

			public void visit(IStructuredTypeNode node)
			{
				this.visitBase(node);
			}

			public void visit(IArrayTypeNode node)
			{
				this.visitBase(node);
			}

			public void visit(IPointerTypeNode node)
			{
				this.visitBase(node);
			}

			public void visit(IBasicTypeNode node)
			{
				this.visitBase(node);
			}

			public void visit(IDynamicArrayNode node)
			{
				this.visitBase(node);
			}

			public void visit(IVisualizationNode node)
			{
				this.visitBase(node);
			}
			#endregion
		}

		public Control PerformButtonClick(IWin32Window owner, Control control)
		{
			Execute();
			return null;
		}

		public bool IsTextEditable(Control control)
		{
			return false;
		}

		public string ConvertToString(Control control)
		{
			return _sLabel;
		}

		public void ConvertFromString(string stText, Control control)
		{
		}

		public void SetPositionOffset(long lPositionOffset, Control control)
		{
		}

		public long GetPositionOffset(Control control)
		{
			// -1 means no position is available.
			return -1;	// no symbol information available
		}
	}
}
