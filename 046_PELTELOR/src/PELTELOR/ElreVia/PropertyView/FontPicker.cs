namespace PELTELOR.ElreVia.PropertyView {
	using PELTELOR;
	using PELTELOR.ElreVia;
	using PELTELOR.ElreVia.Core.Components;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using PELTELOR.ElreVia.VisualElem;
	using WeakMulticastDelegate = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate;

	[TypeGuid("{887ECE94-B3FC-4613-9E00-0C08A6977325}")]
	public class FontPicker : UserControl, IFontPicker {

		/// <summary>
		/// Shared by all pickers and copied from GenericTypographic so edits here leave the global
		/// instance untouched. Text is vertically centred in each item.
		/// </summary>
		private static readonly StringFormat STRING_FORMAT;

		static FontPicker() {
			STRING_FORMAT = new StringFormat(StringFormat.GenericTypographic);
			STRING_FORMAT.Alignment = StringAlignment.Near;
			STRING_FORMAT.LineAlignment = StringAlignment.Center;
		}

		/// <summary>
		/// Creates a <c>FontPicker</c> instance initially holding no font items.
		/// </summary>
		/// <remarks>An explicit font for this FontPicker has to be set later on. </remarks>
		public FontPicker() {
			this.InitializeComponent();
			IEnumerable<IFontItem> items = null;
			// The typed null selects the private IFontItem overload.
			this.Initialize(items);
		}
		public FontPicker(IEnumerable<INamedFontDescription> availableFonts) {
			this.InitializeComponent();
			this.Initialize(availableFonts);
		}

		private void Initialize(IEnumerable<IFontItem> availableFonts) {
			this._comboBox.Items.Clear();
			if (availableFonts != null) {
				foreach (IFontItem itm in availableFonts) {
					this._comboBox.Items.Add(itm);
				}
				// The first item, if any, is selected after filling.
				if (this._comboBox.Items.Count > 0)
					this._comboBox.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Initializes the list of available font values.
		/// </summary>
		/// <param name="availableFonts">A list of standard font names or <c>null</c>.</param>
		/// <remarks>If <paramref name="availableFonts"/> is <c>null</c>, no
		/// standard fonts are available and all font selections are explicit.</remarks>
		public void Initialize(IEnumerable<INamedFontDescription> availableFonts) {
			// Null, like an empty sequence, leaves the list empty without selecting
			// anything.
			if (availableFonts == null) {
				IEnumerable<IFontItem> items = null;
				this.Initialize(items);
				return;
			}
			List<IFontItem> fonts = new List<IFontItem>();
			foreach (INamedFontDescription fontDesc in availableFonts) {
				fonts.Add(new NamedFontItem(fontDesc));
			}

			this.Initialize(fonts);
		}

		#region Font selection via interface

		/// <summary>
		/// Gets or sets the currently explicitly selected font, or <c>null</c>.
		/// </summary>
		/// <remarks>If there is no font description for the specified font, an
		/// explicit entry is added. A later change of the font selection resets
		/// this explicit entry.</remarks>
		public IFontDescription ExplicitFontSelection {
			get {
				// Named items derive from FontItemBase too, so this also returns the description
				// of a selected named font.
				FontItemBase fontItem = this._comboBox.SelectedItem as FontItemBase;
				if (fontItem != null) {
					return fontItem.FontDescription;
				}
				else {
					return null;
				}
			}
			set {
				// Clearing only deselects; explicit items added earlier stay in the list.
				if (value == null) {
					this._comboBox.SelectedItem = null;
					return;
				}
				foreach (IFontItem fontItem in this._comboBox.Items) {
					ExplicitFontItem efi = fontItem as ExplicitFontItem;
					if (efi != null) {
						IFontDescription fd = efi.FontDescription;
						// Only explicit items are compared, by Name, Size and Style; a named item
						// with the same font is not reused. An unmatched value appends a new item.
						if (fd.Name == value.Name &&
							fd.Size == value.Size &&
							fd.Style == value.Style) {
							this._comboBox.SelectedItem = fontItem;
							return;
						}
					}
				}

				IFontItem fitem = new ExplicitFontItem(value);
				this._comboBox.Items.Add(fitem);
				this._comboBox.SelectedItem = fitem;
			}
		}

		/// <summary>
		/// Gets or sets the currently selected standard font, or <c>null</c>.
		/// </summary>
		/// <remarks>If there is no font description for the specified font, an
		/// explicit entry is added. A later change of the font selection resets
		/// this explicit entry.</remarks>
		public INamedFontDescription NamedFontSelection {
			get {
				NamedFontItem fontItem = this._comboBox.SelectedItem as NamedFontItem;
				if (fontItem != null) {
					return fontItem.NamedFontDescription;
				}
				else {
					return null;
				}
			}
			set {
				if (value == null) {
					this._comboBox.SelectedItem = null;
					return;
				}
				foreach (IFontItem fontItem in this._comboBox.Items) {
					NamedFontItem nfi = fontItem as NamedFontItem;
					if (nfi != null) {
						INamedFontDescription fd = nfi.NamedFontDescription;
						// Named fonts are identified by Identifier, not by their displayed
						// localized name.
						if (fd.Identifier == value.Identifier) {
							this._comboBox.SelectedItem = fontItem;
							return;
						}
					}
				}

				IFontItem fitem = new NamedFontItem(value);
				this._comboBox.Items.Add(fitem);
				this._comboBox.SelectedItem = fitem;
			}
		}

		#endregion

		#region ComboBox callbacks

		private void OnMeasureItem(object sender, MeasureItemEventArgs e) {
			// Get font instance corresponding to item at index.
			using (Font font = ((IFontItem)this._comboBox.Items[e.Index]).CreateFont()) {
				// Measure size of item inside font
				SizeF size = e.Graphics.MeasureString(font.Name, font);
				// OwnerDrawVariable lets each item take the height of its own font, with a floor
				// of 8 px.
				e.ItemHeight = Math.Max(8, (int)size.Height);
				e.ItemWidth = (int)size.Width;
			}
		}

		private void OnDrawItem(object sender, DrawItemEventArgs e) {
			// Draw the backgrounds, using the selection colors
			e.DrawBackground();
			e.DrawFocusRectangle();

			// Draw the text, as long as this control has items to speak of, in the list location.
			if (e.Index >= 0) {
				IFontItem fontItem = (IFontItem)this._comboBox.Items[e.Index];
				Color clr = (e.State & DrawItemState.Selected) != 0 ? Color.White : Color.Black;
				using (Brush brush = new SolidBrush(clr)) {
					using (Font standardFont = fontItem.CreateFont()) {
						Rectangle itemRect = new Rectangle();
						// Fixed 7 px left inset; the width shrinks by the same amount so text
						// stays inside the bounds.
						itemRect.X = 7;

						itemRect.Y = e.Bounds.Y;
						itemRect.Width = e.Bounds.Width - itemRect.X;
						itemRect.Height = e.Bounds.Height;

						Font font = standardFont;
						if ((e.State & DrawItemState.ComboBoxEdit) != 0) {
							// select edit field
							itemRect.Y -= 2;
							// The edit field is shrunk to fit. If the unshrunk font is taller than
							// the height minus 2 px, e.g. more than 16 px in an 18 px field, an 11
							// px font of the same family and style is used instead.
							font = Utilities.LimitFontHeightToRectangle(fontItem.Name, standardFont, e.Graphics, itemRect);
							// if font size could not be decreased ...
							SizeF size = e.Graphics.MeasureString(fontItem.Name, standardFont);
							if (size.Height > itemRect.Height - 2)
								font = new Font(standardFont.Name, 11, standardFont.Style, GraphicsUnit.Pixel);
						}
						e.Graphics.DrawString(fontItem.Name, font, brush, itemRect, STRING_FORMAT);
						// Only fonts created in this method are disposed here; standardFont is
						// released by its using block.
						if (object.ReferenceEquals(font, standardFont) == false) {
							font.Dispose();
						}
					}
				}
			}
		}
		#endregion

		private WeakMulticastDelegate _ehSelectedFontChanged;
		public event EventHandler SelectedFontChanged {
			add {
				this._ehSelectedFontChanged = WeakMulticastDelegate.CombineUnique(this._ehSelectedFontChanged, value);
			}
			remove {
				this._ehSelectedFontChanged = WeakMulticastDelegate.Remove(this._ehSelectedFontChanged, value);
			}
		}

		private void OnSelectedIndexChanged(object sender, EventArgs e) {
			// Raised for programmatic selection changes too, including the setters above.
			if (this._ehSelectedFontChanged != null)
				this._ehSelectedFontChanged.Invoke(new object[] { this, EventArgs.Empty });
		}

		#region Component designer

		private System.ComponentModel.IContainer components;
		private ComboBox _comboBox;

		protected override void Dispose(bool disposing) {
			if (disposing && this.components != null) {
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(FontPicker));
			this._comboBox = new ComboBox();
			this.SuspendLayout();
			resources.ApplyResources(this._comboBox, "_comboBox");
			this._comboBox.DrawMode = DrawMode.OwnerDrawVariable;
			this._comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this._comboBox.FormattingEnabled = true;
			this._comboBox.Name = "_comboBox";
			this._comboBox.DrawItem += new DrawItemEventHandler(this.OnDrawItem);
			this._comboBox.MeasureItem += new MeasureItemEventHandler(this.OnMeasureItem);
			this._comboBox.SelectedIndexChanged += new EventHandler(this.OnSelectedIndexChanged);
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this._comboBox);
			this.Name = "FontPicker";
			this.ResumeLayout(false);
		}

		#endregion

		#region Nested types for combo box

		private interface IFontItem {
			string Name {
				get;
			}
			Font CreateFont();
		}

		/// <summary>
		/// Size is interpreted in pixels; the Debug assertion is the only null check.
		/// </summary>
		private abstract class FontItemBase : IFontItem {
			protected IFontDescription _fontDesc;

			protected FontItemBase(IFontDescription fontDesc) {
				System.Diagnostics.Debug.Assert(fontDesc != null, "fontDesc != null");
				this._fontDesc = fontDesc;
			}

			public abstract string Name {
				get;
			}

			public IFontDescription FontDescription {
				get { return this._fontDesc; }
			}

			/// <summary>
			/// The caller owns the returned Font and must dispose it.
			/// </summary>
			public Font CreateFont() {
				return new Font(this._fontDesc.Name, this._fontDesc.Size, this._fontDesc.Style, GraphicsUnit.Pixel);
			}
		}

		private class NamedFontItem : FontItemBase {
			public NamedFontItem(INamedFontDescription fontDesc)
				: base(fontDesc) {
			}

			public INamedFontDescription NamedFontDescription {
				get { return (INamedFontDescription)this._fontDesc; }
			}

			public override string Name {
				get { return this.NamedFontDescription.LocalizedName; }
			}
		}

		private class ExplicitFontItem : FontItemBase {
			public ExplicitFontItem(IFontDescription fontDesc)
				: base(fontDesc) {
			}

			public override string Name {
				get {
					string sStyle = string.Empty;
					if (this._fontDesc.Style != FontStyle.Regular) {
						sStyle = string.Format(", {0}", this._fontDesc.Style);
					}
					// Shows as "Name, <pt>pt" plus the style when not Regular; combined styles
					// print as "Bold, Italic".
					return string.Format("{0}, {1}pt{2}", this._fontDesc.Name, Utilities.FontSizePx2Pt(this._fontDesc.Size), sStyle);
				}
			}
		}

		#endregion
	}
}
