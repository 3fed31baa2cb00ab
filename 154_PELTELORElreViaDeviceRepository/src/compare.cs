/*
 * Support types for showing repository sources in a tree table. A comparer sorts sources by
 * display text, ignoring case, with the aggregate AllRepositorySource placed last. The cell data
 * class carries an icon, an optional second icon, a label object and a tooltip. The renderer reads
 * that data from a node's cells to draw icons followed by single-line trimmed text, and to report
 * preferred widths, edit areas and string forms that match the drawn layout.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.DeviceRepository;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceRepository
{
	class RepositorySourceComparer :  IComparer
	{
		#region IComparer Members

		public int Compare(object x, object y)
		{
			IRepositorySource src1 = (IRepositorySource)x;
			IRepositorySource src2 = (IRepositorySource)y;

			// Identity is checked first, so an AllRepositorySource compared with itself ties
			// instead of reporting itself as greater.
			if(src1 == src2)
				return 0;

			// int.MinValue + 1 is the exact negation of int.MaxValue, so the two branches mirror
			// each other and the All source sorts after every other source.
			if(src1 is AllRepositorySource)
				return int.MaxValue;
			if(src2 is AllRepositorySource)
				return  int.MinValue + 1;

			return String.Compare(src1.ToString(),src2.ToString(),StringComparison.OrdinalIgnoreCase);
		}

		#endregion
	}
	
	class RepositoryIconLabelTreeTableViewRenderer : ITreeTableViewRenderer2
	{
		/// <summary>
		/// Three formats are built once and reused by GetStringFormat, one per column alignment and
		/// otherwise identical. bPathEllipses selects path trimming, which elides the middle of a
		/// path, over trimming at the end of the text.
		/// </summary>
		public RepositoryIconLabelTreeTableViewRenderer(bool bPathEllipses)
		{
			_bPathEllipses = bPathEllipses;
			
			_leftFormat = new StringFormat(StringFormat.GenericDefault);
			_leftFormat.Alignment = StringAlignment.Near;
			_leftFormat.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
			_leftFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			_leftFormat.LineAlignment = StringAlignment.Center;
			_leftFormat.Trimming = _bPathEllipses ? StringTrimming.EllipsisPath : StringTrimming.EllipsisCharacter;
			
			_centerFormat = new StringFormat(StringFormat.GenericDefault);
			_centerFormat.Alignment = StringAlignment.Center;
			_centerFormat.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
			_centerFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			_centerFormat.LineAlignment = StringAlignment.Center;
			_centerFormat.Trimming = _bPathEllipses ? StringTrimming.EllipsisPath : StringTrimming.EllipsisCharacter;
			
			_rightFormat = new StringFormat(StringFormat.GenericDefault);
			_rightFormat.Alignment = StringAlignment.Far;
			_rightFormat.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
			_rightFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			_rightFormat.LineAlignment = StringAlignment.Center;
			_rightFormat.Trimming = _bPathEllipses ? StringTrimming.EllipsisPath : StringTrimming.EllipsisCharacter;					
		}

		#region ITreeTableViewRenderer Members

		/// <summary>
		/// Only column 0 can have a tooltip, and only when its cell data carries a non-empty
		/// tooltip text.
		/// </summary>
		public bool NeedsTooltip(TreeTableViewNode node, int nColumnIndex)
		{
			if(nColumnIndex == 0)
			{
				RepositoryIconLabelTreeTableViewCellData cellData = node.CellValues[nColumnIndex] as RepositoryIconLabelTreeTableViewCellData;
				@Debug.Assert(cellData != null);
				if(cellData != null && !string.IsNullOrEmpty(cellData.ToolTip))
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Layout with 16 px icons and a cell at X=100, width 200: the icon is drawn at 102, a
		/// second icon at 120, and text starts at 122 (width 178), or at 144 (width 156) when a
		/// second icon exists.
		/// </summary>
		public void DrawCell(TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g)
		{
			if(node == null) throw new ArgumentNullException("node");
			if(g == null) throw new ArgumentNullException("g");

			TreeTableView view = node.View;
			if(view == null) throw new ArgumentException("The node is not associated with a view.");

			RepositoryIconLabelTreeTableViewCellData repoData = node.CellValues[nColumnIndex]as RepositoryIconLabelTreeTableViewCellData;
			
			Rectangle bounds = node.GetBounds(nColumnIndex,CellBoundsPortion.LabelTextImage);

			if(repoData != null )
			{
				if(repoData.Image != null)
				{
					// Icons are skipped when the cell is no wider than an icon plus 4 px, but the
					// text offset below is still applied.
					if(bounds.Width>SystemInformation.SmallIconSize.Width+4)
						g.DrawImage(repoData.Image,bounds.Left + 2,bounds.Top+(bounds.Height - SystemInformation.SmallIconSize.Height)/2,SystemInformation.SmallIconSize.Width,SystemInformation.SmallIconSize.Height);
				}

				if(repoData.AdditionalImage != null)
				{
					if(bounds.Width>SystemInformation.SmallIconSize.Width+4)
						g.DrawImage(repoData.AdditionalImage,bounds.Left + 4 + SystemInformation.SmallIconSize.Width,bounds.Top+(bounds.Height - SystemInformation.SmallIconSize.Height)/2,SystemInformation.SmallIconSize.Width,SystemInformation.SmallIconSize.Height);
				}

				string stLabel = ConvertToString(repoData);
				
				bounds.X		= bounds.X + SystemInformation.SmallIconSize.Width +6;
				bounds.Width	= bounds.Width - SystemInformation.SmallIconSize.Width - 6;

				if(repoData.AdditionalImage != null)
				{
					bounds.X		= bounds.X + SystemInformation.SmallIconSize.Width + 6;
					bounds.Width	= bounds.Width - SystemInformation.SmallIconSize.Width - 6;
				}
				

				// Text is drawn only if the icon offsets leave a positive width.
				if(stLabel != null && bounds.Width>0)
				{
					// The formats use NoWrap, so line breaks become two spaces. CRLF is replaced
					// first so it yields two spaces rather than four.
					stLabel = stLabel.Replace("\r\n","  ");
					stLabel = stLabel.Replace("\r","  ");
					stLabel = stLabel.Replace("\n","  ");
					StringFormat stringFormat = GetStringFormat(view,nColumnIndex);
					
					using(Brush brush1 = GetBackColorBrush(node,nColumnIndex))
					{
						g.FillRectangle(brush1,bounds);
					}

					using(Brush brush = GetForeColorBrush(node,nColumnIndex))
					{
						// A font with the node's style is created for each draw and disposed right
						// after it.
						using(Font font = new Font(view.Font, GetFontStyle(node,nColumnIndex)))
						{
							g.DrawString(stLabel,font,brush,bounds,stringFormat);
						}
					}
				}
			}		
		}


		/// <summary>
		/// The editable area starts one icon width plus 4 px right of the cell's label bounds,
		/// whether or not a second icon is set.
		/// </summary>
		public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g)
		{
			Rectangle bounds = node.GetBounds(nColumnIndex,CellBoundsPortion.LabelTextImage);
			
			bounds.X = bounds.X + SystemInformation.SmallIconSize.Width + 4;
			bounds.Width = bounds.Width - SystemInformation.SmallIconSize.Width - 4;

			return bounds;
		}


		public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g)
		{
			if(node == null) throw new ArgumentNullException("node");
			if(g == null) throw new ArgumentNullException("g");

			TreeTableView view = node.View;
			if(view == null) throw new ArgumentException("The node is not associated with a view.");

			RepositoryIconLabelTreeTableViewCellData repoData = node.CellValues[nColumnIndex] as RepositoryIconLabelTreeTableViewCellData;

			// This width has to cover what DrawCell draws, otherwise the text is trimmed. With 16
			// px icons and 50 px of text: 50 + 2 + 20 = 72, or 94 with an additional image.
			string stLabel = ConvertToString(repoData);

			int nWidth = 0;
			if(stLabel != null)
			{
				stLabel = stLabel.Replace("\r\n","  ");
				stLabel = stLabel.Replace("\r","  ");
				stLabel = stLabel.Replace("\n","  ");
				
				StringFormat stringFormat = GetStringFormat(view,nColumnIndex);
				
				using(Font font = new Font(view.Font, GetFontStyle(node,nColumnIndex)))
				{
					// The text is measured with the same font and style that DrawCell uses.
					Size size = TextRenderer.MeasureText(stLabel,font);
					nWidth = size.Width;
				}
				nWidth += 2;	// just a rescue....
			}
				
			// The icon allowance is added even when the label is null, so an empty cell still
			// reserves room for its icon.
			nWidth += SystemInformation.SmallIconSize.Width + 4;
			if(repoData.AdditionalImage != null)
			{
				nWidth += SystemInformation.SmallIconSize.Width + 6;
			}
			return nWidth;
			}


		/// <summary>
		/// Returns the tooltip when NeedsTooltip holds, otherwise the label converted to text, or
		/// an empty string if its converter cannot produce one.
		/// </summary>
		public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
		{
			if(node == null) throw new ArgumentNullException("node");

			RepositoryIconLabelTreeTableViewCellData repoData = node.CellValues[nColumnIndex]as RepositoryIconLabelTreeTableViewCellData;
			@Debug.Assert(repoData != null);
			if(NeedsTooltip(node,nColumnIndex))
			{
				return repoData.ToolTip;
			}
			
			TypeConverter converter = TypeDescriptor.GetConverter(repoData.Label);

			if(converter != null && converter.CanConvertTo(typeof(string)))
			{
				return converter.ConvertToString(repoData.Label);
			}

			return string.Empty;
		}
		#endregion

		#region Helper methods

		/// <summary>
		/// Takes the whole cell data, not the label. It returns null for other objects or when the
		/// label's converter cannot convert to string, and callers treat null as no text.
		/// </summary>
		protected string ConvertToString(object value)
		{
			RepositoryIconLabelTreeTableViewCellData repoData = value as RepositoryIconLabelTreeTableViewCellData;
			@Debug.Assert(repoData != null);
			if(repoData != null)
			{
				TypeConverter converter = TypeDescriptor.GetConverter(repoData.Label);

				if(converter != null && converter.CanConvertTo(typeof(string)))
					{
					return converter.ConvertToString(repoData.Label);
					}
			}
			return null;
		}

		
		/// <summary>Returns a string format object override the specified column.</summary>
		protected StringFormat GetStringFormat(TreeTableView view, int nColumnIndex)
		{
			if(view == null) throw new ArgumentNullException("view");

			HorizontalAlignment align = view.Columns[nColumnIndex].TextAlign;

			switch(align)
			{
				case HorizontalAlignment.Left: return _leftFormat;
				case HorizontalAlignment.Center: return _centerFormat;
				case HorizontalAlignment.Right: return _rightFormat;
				default: @Debug.Assert(false); return _leftFormat;
			}
		}

		
		/// <summary>Returns the font style used to draw the text in the specified node and column.</summary>
		protected FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
		{
			return FontStyle.Regular;
		}
		

		/// <summary>Returns the brush used to draw the text in the specified node and column.</summary>
		protected Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
		{
			return new SolidBrush(node.View.ForeColor);
					}

		protected Brush GetBackColorBrush(TreeTableViewNode node, int nColumnIndex)
		{
			return new SolidBrush(Color.Transparent);
				}

		#endregion

		#region Local fields

		private bool _bPathEllipses;
		protected StringFormat _leftFormat;
		protected StringFormat _centerFormat;
		protected StringFormat _rightFormat;

		#endregion
		}

	/// <summary>
	/// Label, Image and ToolTip are fixed at construction; only AdditionalImage can be set later,
	/// and setting it shifts the text right by one more icon slot in the renderer.
	/// </summary>
	public class RepositoryIconLabelTreeTableViewCellData : System.IComparable
	{
		Image _image = null;
		Image _additionalImage = null;
		object _label = null;
		String _stToolTip = string.Empty;
		

		public RepositoryIconLabelTreeTableViewCellData(Image image, object label, String stToolTip)
		{
			_image = image;
			_label = label;
			_stToolTip = stToolTip;
		}

		
		public Image Image
		{
			get 
			{
				return _image;
			}
		}

		public Image AdditionalImage
		{
			get 
			{
				return _additionalImage;
			}

			set 
			{
				_additionalImage = value;
			}
		}

		public object Label
		{
			get 
			{
				return _label;
			}
		}

		public string ToolTip
		{
			get 
			{
				return _stToolTip;
			}
		}

		/// <summary>
		/// When both labels implement IComparable they compare natively, so the ints 2 and 10 order
		/// as 2 &lt; 10. Other labels fall back to their ToString texts, where "10" sorts before
		/// "2".
		/// </summary>
		public int CompareTo(object obj)
		{
			object x = _label;
			object y = ((RepositoryIconLabelTreeTableViewCellData)obj)._label;

			if(x is IComparable && y is IComparable)
			{
				return ((IComparable)x).CompareTo(y);
			}

			return x.ToString().CompareTo(y.ToString());
		}
	}
}
