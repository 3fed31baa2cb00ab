using System;
using System.Collections;
using System.Drawing;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.PrintEngine
{
	/// <summary>
	/// Header/footer layout grid: a table of Rows by Columns cells, each with its own formatting
	/// and content, plus two border grids that have one more row and one more column than the cell
	/// grid, so an edge shared by neighbouring cells is stored once. Resizing goes through the Rows
	/// and Columns setters, which keep all five lists in step. The layout methods then turn column
	/// width rules and row heights into rectangles for a given total width.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{917857E2-F87B-4d43-8783-3DFD5291EF03}")]
	public class HeaderFooter : PELTELOR.ElreVia.Core.Objects.GenericObject2
	{
		/// <summary>
		/// Row count is the length of _rows. The setter adds or removes whole rows at the bottom,
		/// so existing rows keep their indices and content.
		/// </summary>
		public int Rows
		{
			get
			{
				return (_rows.Count);
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException();
				}
				// A positive difference grows the grid, a negative one shrinks it, and zero
				// changes nothing. Setting Rows = 3 on a 5-row grid removes two rows; a value
				// below zero is rejected before any list is touched.
				int nDifference = (value - Rows);
				if (nDifference < 0) // shorten
				{
					for (int nIndex = 0; nIndex < -nDifference; nIndex++)
					{
						// Only the last border row is dropped each time, so the horizontal border
						// row that was the top edge of the removed row becomes the new bottom
						// edge. The border grids stay exactly one row longer than the cell grid.
						_rows.RemoveAt(_rows.Count - 1);
						_cells.RemoveAt(_cells.Count - 1);
						_horizontalBorders.RemoveAt(_horizontalBorders.Count - 1);
						_verticalBorders.RemoveAt(_verticalBorders.Count - 1);
					}
				}
				else if (nDifference > 0) // enlarge
				{
					for (int nIndex = 0; nIndex < nDifference; nIndex++)
					{
						// New rows start with height 100. SetRowHeight later accepts only positive
						// heights.
						_rows.Add(100);
						ArrayList newRow = new ArrayList();
						ArrayList newRowHorzBorders = new ArrayList();
						ArrayList newRowVertBorders = new ArrayList();
						// One cell and one border pair is added per existing column. The extra
						// border added after the loop gives each border row Columns + 1 entries,
						// e.g. 4 cells and 5 borders in a 4-column grid.
						for (int nCol = 0; nCol < Columns; nCol++)
						{
							newRow.Add(new Cell());
							newRowHorzBorders.Add(new CellBorder());
							newRowVertBorders.Add(new CellBorder());
						}
						_cells.Add(newRow);

						newRowHorzBorders.Add(new CellBorder());
						newRowVertBorders.Add(new CellBorder());

						_horizontalBorders.Add(newRowHorzBorders);
						_verticalBorders.Add(newRowVertBorders);
					}
				}
			}
		}
		/// <summary>
		/// Column count is the length of _columns. The setter appends or drops columns at the right
		/// edge, changing every row of the cell list and of both border lists.
		/// </summary>
		public int Columns
		{
			get
			{
				return (_columns.Count);
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException();
				}
				int nDifference = (value - Columns);
				if (nDifference < 0) // shorten
				{
					for (int nIndex = 0; nIndex < -nDifference; nIndex++)
					{
						_columns.RemoveAt(_columns.Count - 1);
						// Iterating the border lists covers Rows + 1 rows, so the extra bottom
						// border row shrinks too and stays Columns + 1 wide.
						foreach (ArrayList row in _cells)
						{
							row.RemoveAt(row.Count - 1);
						}
						foreach (ArrayList row in _horizontalBorders)
						{
							row.RemoveAt(row.Count - 1);
						}
						foreach (ArrayList row in _verticalBorders)
						{
							row.RemoveAt(row.Count - 1);
						}
					}
				}
				else if (nDifference > 0) // enlarge
				{
					for (int nIndex = 0; nIndex < nDifference; nIndex++)
					{
						// A new column takes a share of the leftover width, as a
						// GreedyColumnWidth, until a caller sets a fixed or relative width.
						_columns.Add(new GreedyColumnWidth());
						foreach (ArrayList row in _cells)
						{
							row.Add(new Cell());
						}
						foreach (ArrayList row in _horizontalBorders)
						{
							row.Add(new CellBorder());
						}
						foreach (ArrayList row in _verticalBorders)
						{
							row.Add(new CellBorder());
						}
					}
				}
			}
		}

		/// <summary>
		/// The per-cell getters and setters below index the cell directly and pass values through
		/// to it. A row or column outside the grid raises the ArrayList's
		/// ArgumentOutOfRangeException.
		/// </summary>
		public StringAlignment GetHorizontalAlignment(int nRow, int nColumn)
		{
			return (GetCell(nRow, nColumn).HorizontalAlignment);
		}
		public void SetHorizontalAlignment(int nRow, int nColumn, StringAlignment alignment)
		{
			GetCell(nRow, nColumn).HorizontalAlignment = alignment;
		}
		public StringAlignment GetVerticalAlignment(int nRow, int nColumn)
		{
			return (GetCell(nRow, nColumn).VerticalAlignment);
		}
		public void SetVerticalAlignment(int nRow, int nColumn, StringAlignment alignment)
		{
			GetCell(nRow, nColumn).VerticalAlignment = alignment;
		}
		public int GetOrientation(int nRow, int nColumn)
		{
			return (GetCell(nRow, nColumn).Orientation);
		}
		public void SetOrientation(int nRow, int nColumn, int nOrientation)
		{
			GetCell(nRow, nColumn).Orientation = nOrientation;
		}
		/// <summary>
		/// Spanning counts are read from the anchor cell of a merged block. Covered cells keep
		/// their own values, and IsVisible ignores them once they are hidden.
		/// </summary>
		public int GetRowSpanning(int nRow, int nColumn)
		{
			return (GetCell(nRow, nColumn).RowSpanning);
		}
		public void SetRowSpanning(int nRow, int nColumn, int nSpanning)
		{
			GetCell(nRow, nColumn).RowSpanning = nSpanning;
		}
		public int GetColumnSpanning(int nRow, int nColumn)
		{
			return (GetCell(nRow, nColumn).ColumnSpanning);
		}
		public void SetColumnSpanning(int nRow, int nColumn, int nSpanning)
		{
			GetCell(nRow, nColumn).ColumnSpanning = nSpanning;
		}

		public ColumnWidth GetColumnWidth(int nColumn)
		{
			return ((ColumnWidth)_columns[nColumn]);
		}
		/// <summary>
		/// Replacing the width object is the only way to change a column's rule, because the width
		/// classes expose read-only Width fields.
		/// </summary>
		public void SetColumnWidth(int nColumn, ColumnWidth width)
		{
			if (width == null)
			{
				throw new ArgumentNullException("width");
			}
			_columns[nColumn] = width;
		}
		public int GetRowHeight(int nRow)
		{
			return ((int)_rows[nRow]);
		}
		/// <summary>
		/// Heights must be positive, so no row adds zero or less to CalculateTotalHeight or
		/// CalculateBounds.
		/// </summary>
		public void SetRowHeight(int nRow, int nHeight)
		{
			if (nHeight <= 0)
			{
				throw new ArgumentOutOfRangeException("nHeight");
			}
			_rows[nRow] = nHeight;
		}

		public Font GetFont(int nRow, int nColumn)
		{
			return (GetCell(nRow, nColumn).Font);
		}
		public void SetFont(int nRow, int nColumn, Font font)
		{
			GetCell(nRow, nColumn).Font = font;
		}
		public Color GetForeColor(int nRow, int nColumn)
		{
			return (GetCell(nRow, nColumn).ForeColor);
		}
		public void SetForeColor(int nRow, int nColumn, Color color)
		{
			GetCell(nRow, nColumn).ForeColor = color;
		}

		/// <summary>
		/// Left and top borders map straight onto the border grids at the cell's own index. They
		/// are the same objects as the right border of a one-column neighbour to the left and the
		/// bottom border of a one-row neighbour above.
		/// </summary>
		public CellBorder GetLeftBorder(int nRow, int nColumn)
		{
			return (GetVerticalBorder(nRow, nColumn));
		}
		public void SetLeftBorder(int nRow, int nColumn, CellBorder border)
		{
			SetVerticalBorder(nRow, nColumn, border);
		}
		public CellBorder GetTopBorder(int nRow, int nColumn)
		{
			return (GetHorizontalBorder(nRow, nColumn));
		}
		public void SetTopBorder(int nRow, int nColumn, CellBorder border)
		{
			SetHorizontalBorder(nRow, nColumn, border);
		}
		/// <summary>
		/// The right edge lies at column + ColumnSpanning in the vertical border grid. A cell at
		/// column 1 spanning 2 columns in a 4-column grid uses border index 3. A span running past
		/// the grid is clamped to Columns, the last valid index in a row of Columns + 1 borders.
		/// </summary>
		public CellBorder GetRightBorder(int nRow, int nColumn)
		{
			Cell cell = GetCell(nRow, nColumn);
			nColumn += cell.ColumnSpanning;
			if (nColumn > Columns)
			{
				nColumn = Columns;
			}
			return (GetVerticalBorder(nRow, nColumn));
		}
		public void SetRightBorder(int nRow, int nColumn, CellBorder border)
		{
			Cell cell = GetCell(nRow, nColumn);
			nColumn += cell.ColumnSpanning;
			if (nColumn > Columns)
			{
				nColumn = Columns;
			}
			SetVerticalBorder(nRow, nColumn, border);
		}
		/// <summary>
		/// The same mapping applies downwards. The bottom edge is horizontal border row nRow +
		/// RowSpanning, clamped to Rows, which is the extra row below the last cell row.
		/// </summary>
		public CellBorder GetBottomBorder(int nRow, int nColumn)
		{
			Cell cell = GetCell(nRow, nColumn);
			nRow += cell.RowSpanning;
			if (nRow > Rows)
			{
				nRow = Rows;
			}
			return (GetHorizontalBorder(nRow, nColumn));
		}
		public void SetBottomBorder(int nRow, int nColumn, CellBorder border)
		{
			Cell cell = GetCell(nRow, nColumn);
			nRow += cell.RowSpanning;
			if (nRow > Rows)
			{
				nRow = Rows;
			}
			SetHorizontalBorder(nRow, nColumn, border);
		}
		public CellInterior GetInterior(int nRow, int nColumn)
		{
			return (GetCell(nRow, nColumn).Interior);
		}
		public void SetInterior(int nRow, int nColumn, CellInterior interior)
		{
			GetCell(nRow, nColumn).Interior = interior;
		}
		public bool GetWrapLines(int nRow, int nColumn)
		{
			return (GetCell(nRow, nColumn).WrapLines);
		}
		public void SetWrapLines(int nRow, int nColumn, bool bWrapLines)
		{
			GetCell(nRow, nColumn).WrapLines = bWrapLines;
		}
		public bool GetClipText(int nRow, int nColumn)
		{
			return (GetCell(nRow, nColumn).ClipText);
		}
		public void SetClipText(int nRow, int nColumn, bool bClipText)
		{
			GetCell(nRow, nColumn).ClipText = bClipText;
		}

		public CellContent GetContent(int nRow, int nColumn)
		{
			return (GetCell(nRow, nColumn).Content);
		}
		public void SetContent(int nRow, int nColumn, CellContent content)
		{
			GetCell(nRow, nColumn).Content = content;
		}

		/// <summary>
		/// Resolves each column's width rule against the available width nWidth. Absolute widths
		/// are used as they are, relative widths are thousandths of nWidth, and any other rule,
		/// greedy included, shares what is left equally. With nWidth 1000 and columns Absolute 200,
		/// Relative 250, Greedy, Greedy, the result is 200, 250, 275, 275.
		/// </summary>
		public int[] CalculateColumnWidths(int nWidth)
		{
			if (nWidth <= 0)
			{
				throw new ArgumentOutOfRangeException("nWidth");
			}
			int[] nWidths = new int[Columns];
			int nUsedSpace = 0;
			int nGreedyColumns = 0;
			for (int nIndex = 0; nIndex < Columns; nIndex++)
			{
				ColumnWidth width = GetColumnWidth(nIndex);
				Debug.Assert(width != null);

				if (width is AbsoluteColumnWidth)
				{
					nWidths[nIndex] = ((AbsoluteColumnWidth)width).Width;
					nUsedSpace += nWidths[nIndex];
				}
				else if (width is RelativeColumnWidth)
				{
					// The multiplication comes before the division, in integer arithmetic: a
					// relative width of 333 on nWidth 500 gives 166500 / 1000 = 166, truncated.
					nWidths[nIndex] = ((RelativeColumnWidth)width).Width * nWidth / 1000;
					nUsedSpace += nWidths[nIndex];
				}
				else
				{
					// -1 marks a column to be filled in the second pass. Fixed and relative
					// results are zero or more for any width the constructors accept, so the
					// marker cannot clash with them.
					nWidths[nIndex] = -1;
					nGreedyColumns++;
				}
			}
			if (nGreedyColumns > 0)
			{
				// Remaining space is divided evenly with truncation, so up to nGreedyColumns - 1
				// units stay unassigned: 550 over 3 greedy columns gives 183 each. When fixed and
				// relative columns already exceed nWidth, greedy columns get 0 rather than a
				// negative width, and the total can then be wider than nWidth.
				int nGreedyWidth = (nWidth - nUsedSpace) / nGreedyColumns;
				if (nGreedyWidth < 0)
				{
					nGreedyWidth = 0;
				}
				for (int nIndex = 0; nIndex < Columns; nIndex++)
				{
					if (nWidths[nIndex] < 0)
					{
						nWidths[nIndex] = nGreedyWidth;
					}
				}
			}
			return (nWidths);
		}
		/// <summary>
		/// Sums all row heights; the result is 0 when the grid has no rows.
		/// </summary>
		public int CalculateTotalHeight()
		{
			int nHeight = 0;
			for (int nIndex = 0; nIndex < Rows; nIndex++)
			{
				nHeight += GetRowHeight(nIndex);
			}
			return (nHeight);
		}
		/// <summary>
		/// This overload resolves the column widths on every call. When laying out many cells,
		/// compute the widths once and use the array overload.
		/// </summary>
		public Rectangle CalculateBounds(int nRow, int nColumn, int nWidth)
		{
			int[] colWidths = CalculateColumnWidths(nWidth);
			return (CalculateBounds(nRow, nColumn, colWidths));
		}
		/// <summary>
		/// Returns the cell's rectangle relative to the grid's top-left corner, or Rectangle.Empty
		/// for a cell hidden under another cell's span. Rows are measured by their stored heights
		/// and columns by the supplied array, which must have at least Columns entries.
		/// </summary>
		public Rectangle CalculateBounds(int nRow, int nColumn, int[] columnWidths)
		{
			if (columnWidths == null)
			{
				throw new ArgumentNullException("columnWidths");
			}
			if (IsVisible(nRow, nColumn))
			{
				int nX = 0;
				int nY = 0;
				int nWidth = 0;
				int nHeight = 0;
				for (int nIndex = 0; nIndex < nRow; nIndex++)
				{
					nY += GetRowHeight(nIndex);
				}
				for (int nIndex = 0; nIndex < nColumn; nIndex++)
				{
					nX += columnWidths[nIndex];
				}
				// Spans that run past the last row or column add only the parts inside the grid.
				// With row heights 100, 120, 80, a cell at row 1 spanning 3 rows gets Y = 100 and
				// height 120 + 80 = 200.
				for (int nIndex = nRow; nIndex < nRow + GetRowSpanning(nRow, nColumn); nIndex++)
				{
					if (nIndex < Rows)
					{
						nHeight += GetRowHeight(nIndex);
					}
				}
				for (int nIndex = nColumn; nIndex < nColumn + GetColumnSpanning(nRow, nColumn); nIndex++)
				{
					if (nIndex < Columns)
					{
						nWidth += columnWidths[nIndex];
					}
				}
				return (new Rectangle(nX, nY, nWidth, nHeight));
			}
			else
			{
				return (Rectangle.Empty);
			}
		}

		/// <summary>
		/// Decides whether a cell is drawn or covered by a merged block by rebuilding a full
		/// visibility map on each call. The cost therefore grows with the whole grid, not with one
		/// cell.
		/// </summary>
		public bool IsVisible(int nRow, int nColumn)
		{
			bool[,] visibleCells = new bool[Rows, Columns];
			for (int nIndex1 = 0; nIndex1 < Rows; nIndex1++)
			{
				for (int nIndex2 = 0; nIndex2 < Columns; nIndex2++)
				{
					visibleCells[nIndex1, nIndex2] = true;
				}
			}
			// A row-major scan: each still-visible cell hides every other cell inside its span,
			// but a cell already hidden is skipped, so its own span has no effect. If (0,0) spans
			// 2 columns and (0,1) spans 3, only (0,1) is hidden and (0,2) stays visible.
			for (int nIndex1 = 0; nIndex1 < Rows; nIndex1++)
			{
				for (int nIndex2 = 0; nIndex2 < Columns; nIndex2++)
				{
					if (visibleCells[nIndex1, nIndex2])
					{
						int nRowSpanning = GetRowSpanning(nIndex1, nIndex2);
						int nColumnSpanning = GetColumnSpanning(nIndex1, nIndex2);
						for (int nIndex3 = nIndex1; nIndex3 < nIndex1 + nRowSpanning; nIndex3++)
						{
							for (int nIndex4 = nIndex2; nIndex4 < nIndex2 + nColumnSpanning; nIndex4++)
							{
								// The anchor cell itself stays visible. Parts of a span beyond the
								// grid are ignored instead of indexing outside the map.
								if (nIndex3 == nIndex1 && nIndex4 == nIndex2)
								{
									continue;
								}
								else if (nIndex3 < Rows && nIndex4 < Columns)
								{
									visibleCells[nIndex3, nIndex4] = false;
								}
							}
						}
					}
				}
			}
			// Coordinates outside the grid make this array access throw IndexOutOfRangeException,
			// and so does any call on a grid with no rows or no columns.
			return (visibleCells[nRow, nColumn]);
		}

		/// <summary>
		/// The cell list is indexed [row][column]. Both border lists are indexed the same way but
		/// hold Rows + 1 rows of Columns + 1 entries.
		/// </summary>
		private Cell GetCell(int nRow, int nColumn)
		{
			return ((Cell)((ArrayList)_cells[nRow])[nColumn]);
		}
		private CellBorder GetVerticalBorder(int nRow, int nColumn)
		{
			return ((CellBorder)((ArrayList)_verticalBorders[nRow])[nColumn]);
		}
		private CellBorder GetHorizontalBorder(int nRow, int nColumn)
		{
			return ((CellBorder)((ArrayList)_horizontalBorders[nRow])[nColumn]);
		}
		/// <summary>
		/// Null is refused, so every entry replaced through these setters is a CellBorder object.
		/// </summary>
		private void SetVerticalBorder(int nRow, int nColumn, CellBorder border)
		{
			if (border == null)
			{
				throw new ArgumentNullException("border");
			}
			((ArrayList)_verticalBorders[nRow])[nColumn] = border;
		}
		private void SetHorizontalBorder(int nRow, int nColumn, CellBorder border)
		{
			if (border == null)
			{
				throw new ArgumentNullException("border");
			}
			((ArrayList)_horizontalBorders[nRow])[nColumn] = border;
		}

		/// <summary>
		/// Row heights, one boxed int per row; its length defines Rows.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Rows")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		private ArrayList _rows = new ArrayList();
		/// <summary>
		/// One ColumnWidth rule per column; its length defines Columns.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Columns")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		private ArrayList _columns = new ArrayList();
		/// <summary>
		/// Cells as one ArrayList per row, each holding Columns Cell objects.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Cells")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		private ArrayList _cells = new ArrayList();
		/// <summary>
		/// Entry r of each column is the top edge of row r, and entry Rows is the bottom edge of
		/// the grid. The list starts as one row with one border, matching the empty 0 x 0 grid, so
		/// the Rows and Columns setters keep the one-extra layout from the start.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("HorizontalBorders")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		private ArrayList _horizontalBorders = new ArrayList(new ArrayList[] {new ArrayList(new CellBorder[] {new CellBorder()})});
		/// <summary>
		/// Entry c in each row is the left edge of column c, and entry Columns is the right edge.
		/// Like the horizontal list, it starts at 1 x 1 for the empty grid.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("VerticalBorders")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		private ArrayList _verticalBorders = new ArrayList(new ArrayList[] {new ArrayList(new CellBorder[] {new CellBorder()})});

		/// <summary>
		/// Formatting and content of one cell. Where a value's type is not stored directly, a
		/// private surrogate property carries the serialization attributes and converts to and from
		/// the public value.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[TypeGuid("{ECC814DD-3846-4198-A0DF-78C3122CF55B}")]
		public class Cell : PELTELOR.ElreVia.Core.Objects.GenericObject2
		{
			/// <summary>
			/// Spans count cells, starting at 1 for a single cell; values below 1 throw.
			/// </summary>
			public int RowSpanning
			{
				get
				{
					return (_nRowSpanning);
				}
				set
				{
					if (value < 1)
					{
						throw new ArgumentOutOfRangeException();
					}
					_nRowSpanning = value;
				}
			}
			[StorageVersion("3.3.0.0")]
			[DefaultSerialization("RowSpanning")]
			[DefaultDuplication(DuplicationMethod.Required)]
			private int _nRowSpanning = 1;
			public int ColumnSpanning
			{
				get
				{
					return (_nColumnSpanning);
				}
				set
				{
					if (value < 1)
					{
						throw new ArgumentOutOfRangeException();
					}
					_nColumnSpanning = value;
				}
			}
			[StorageVersion("3.3.0.0")]
			[DefaultSerialization("ColumnSpanning")]
			[DefaultDuplication(DuplicationMethod.Required)]
			private int _nColumnSpanning = 1;
			public Font Font
			{
				get
				{
					return (_font);
				}
				set
				{
					if (value == null)
					{
						throw new ArgumentNullException();
					}
					_font = value;
				}
			}
			/// <summary>
			/// Reading builds a SerializableFont from the current font, and writing takes its Font
			/// back. A null value leaves the current font unchanged.
			/// </summary>
			[StorageVersion("3.3.0.0")]
			[DefaultSerialization("Font")]
			[DefaultDuplication(DuplicationMethod.Clone)]
			private SerializableFont _Font
			{
				get
				{
					return (new SerializableFont(_font));
				}
				set
				{
					if (value != null)
					{
						_font = value.Font;
					}
				}
			}
			/// <summary>
			/// The default text font is the generic sans-serif family at size 10.
			/// </summary>
			private Font _font = new Font(FontFamily.GenericSansSerif, 10);
			public Color ForeColor = Color.Black;
			[StorageVersion("3.3.0.0")]
			[DefaultSerialization("ForeColor")]
			[DefaultDuplication(DuplicationMethod.Clone)]
			private SerializableColor _ForeColor
			{
				get
				{
					return (new SerializableColor(ForeColor));
				}
				set
				{
					if (value != null)
					{
						ForeColor = value.Color;
					}
				}
			}
			/// <summary>
			/// Defaults to the enum's zero value, StringAlignment.Near, while vertical alignment
			/// defaults to Center.
			/// </summary>
			public StringAlignment HorizontalAlignment;
			[StorageVersion("3.3.0.0")]
			[DefaultSerialization("HorizontalAlignment")]
			[DefaultDuplication(DuplicationMethod.Clone)]
			private SerializableStringAlignment _HorizontalAlignment
			{
				get
				{
					return (new SerializableStringAlignment(HorizontalAlignment));
				}
				set
				{
					if (value != null)
					{
						HorizontalAlignment = value.StringAlignment;
					}
				}
			}
			public StringAlignment VerticalAlignment = StringAlignment.Center;
			[StorageVersion("3.3.0.0")]
			[DefaultSerialization("VerticalAlignment")]
			[DefaultDuplication(DuplicationMethod.Clone)]
			private SerializableStringAlignment _VerticalAlignment
			{
				get
				{
					return (new SerializableStringAlignment(VerticalAlignment));
				}
				set
				{
					if (value != null)
					{
						VerticalAlignment = value.StringAlignment;
					}
				}
			}
			/// <summary>
			/// Stored and returned as a plain integer; this class puts no range on it.
			/// </summary>
			[StorageVersion("3.3.0.0")]
			[DefaultSerialization("Orientation")]
			[DefaultDuplication(DuplicationMethod.Required)]
			public int Orientation;
			public CellInterior Interior
			{
				get
				{
					return (_interior);
				}
				set
				{
					if (value == null)
					{
						throw new ArgumentNullException();
					}
					_interior = value;
				}
			}
			/// <summary>
			/// The default interior does not draw and has a white color.
			/// </summary>
			[StorageVersion("3.3.0.0")]
			[DefaultSerialization("Interior")]
			[DefaultDuplication(DuplicationMethod.Clone)]
			private CellInterior _interior = new CellInterior();
			[StorageVersion("3.3.0.0")]
			[DefaultSerialization("WrapLines")]
			[DefaultDuplication(DuplicationMethod.Required)]
			public bool WrapLines;
			[StorageVersion("3.3.0.0")]
			[DefaultSerialization("ClipText")]
			[DefaultDuplication(DuplicationMethod.Required)]
			public bool ClipText;
			public CellContent Content
			{
				get
				{
					return (_content);
				}
				set
				{
					if (value == null)
					{
						throw new ArgumentNullException();
					}
					_content = value;
				}
			}
			/// <summary>
			/// New cells hold empty text, so Content is not null for a cell created here.
			/// </summary>
			[StorageVersion("3.3.0.0")]
			[DefaultSerialization("Content")]
			[DefaultDuplication(DuplicationMethod.Clone)]
			private CellContent _content = new TextCellContent(String.Empty);
		}
	}

	/// <summary>
	/// Base of the column width rules. CalculateColumnWidths matches its subclasses by type.
	/// </summary>
	public abstract class ColumnWidth : PELTELOR.ElreVia.Core.Objects.GenericObject2
	{
		protected ColumnWidth()
		{
		}
	}

	/// <summary>
	/// A fixed width in the same units as the nWidth passed to CalculateColumnWidths, used as is
	/// whatever the available width.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{2175F6C9-7231-4f79-964C-37172008ED50}")]
	public class AbsoluteColumnWidth : ColumnWidth
	{
		public AbsoluteColumnWidth()
		{
		}
		/// <summary>
		/// The parameterless constructor leaves Width at 0; this one rejects negative widths.
		/// </summary>
		public AbsoluteColumnWidth(int nWidth)
		{
			if (nWidth < 0)
			{
				throw new ArgumentOutOfRangeException("nWidth");
			}
			Width = nWidth;
		}
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Width")]
		[DefaultDuplication(DuplicationMethod.Required)]
		public readonly int Width;
	}

	/// <summary>
	/// Width in thousandths of the available width: 500 is half and 1000 the whole width. Values
	/// above 1000 are accepted and give more than the available width.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{179EC4F0-6BC0-4d75-84AF-DA095703054B}")]
	public class RelativeColumnWidth : ColumnWidth
	{
		public RelativeColumnWidth()
		{
		}
		public RelativeColumnWidth(int nWidth)
		{
			if (nWidth < 0)
			{
				throw new ArgumentOutOfRangeException("nWidth");
			}
			Width = nWidth;
		}
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Width")]
		[DefaultDuplication(DuplicationMethod.Required)]
		public readonly int Width;
	}

	/// <summary>
	/// Carries no data; its type alone marks a column that shares the leftover width.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{C95FAE75-062E-4716-8811-F137B6B5DC53}")]
	public class GreedyColumnWidth : ColumnWidth
	{
		public GreedyColumnWidth()
		{
		}
	}

	/// <summary>
	/// Line style for one cell edge, which by default is drawn, 0.5 thick and black. Its values can
	/// be set only through the constructors, so changing a border means storing a new CellBorder
	/// through the HeaderFooter border setters.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{FEE79B34-3627-412f-8E9E-E95A3C44A6C4}")]
	public class CellBorder : PELTELOR.ElreVia.Core.Objects.GenericObject2
	{
		public CellBorder()
		{
		}
		public CellBorder(bool bDraw, float fThickness, Color color)
		{
			_bDraw = bDraw;
			_fThickness = fThickness;
			_color = color;
		}

		public bool Draw
		{
			get
			{
				return (_bDraw);
			}
		}
		public float Thickness
		{
			get
			{
				return (_fThickness);
			}
		}
		public Color Color
		{
			get
			{
				return (_color);
			}
		}

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Draw")]
		[DefaultDuplication(DuplicationMethod.Required)]
		private bool _bDraw = true;
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Thickness")]
		[DefaultDuplication(DuplicationMethod.Required)]
		private float _fThickness = 0.5F;
		private Color _color = Color.Black;
		/// <summary>
		/// The color is kept in _color and serialized through this SerializableColor surrogate. A
		/// null value leaves the color as it was.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Color")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		private SerializableColor _Color
		{
			get
			{
				return (new SerializableColor(Color));
			}
			set
			{
				if (value != null)
				{
					_color = value.Color;
				}
			}
		}
	}

	/// <summary>
	/// Fill of a cell, by default not drawn and white. Like CellBorder, it is read-only after
	/// construction.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{1E2F8D43-F271-4fef-A61C-B2021BB0B341}")]
	public class CellInterior : PELTELOR.ElreVia.Core.Objects.GenericObject2
	{
		public CellInterior()
		{
		}

		public CellInterior(bool bDraw, Color color)
		{
			_bDraw = bDraw;
			_color = color;
		}

		public bool Draw
		{
			get
			{
				return (_bDraw);
			}
		}
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Draw")]
		[DefaultDuplication(DuplicationMethod.Required)]
		private bool _bDraw;
		public Color Color
		{
			get
			{
				return (_color);
			}
		}
		private Color _color = Color.White;
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Color")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		private SerializableColor _Color
		{
			get
			{
				return (new SerializableColor(Color));
			}
			set
			{
				if (value != null)
				{
					_color = value.Color;
				}
			}
		}
	}

	/// <summary>
	/// Base of the cell content kinds, text and picture.
	/// </summary>
	public abstract class CellContent : PELTELOR.ElreVia.Core.Objects.GenericObject2
	{
		protected CellContent()
		{
		}
	}

	/// <summary>
	/// Text content. The parameterless constructor leaves Text null, while the other constructor
	/// rejects null.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{A8A4CA64-3CB9-43e7-A2CA-776AF7446C5C}")]
	public class TextCellContent : CellContent
	{
		public TextCellContent()
		{
		}
		public TextCellContent(string stText)
		{
			if (stText == null)
			{
				throw new ArgumentNullException("stText");
			}
			Text = stText;
		}
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Text")]
		[DefaultDuplication(DuplicationMethod.Required)]
		public readonly string Text;
	}

	/// <summary>
	/// Picture content held as encoded image bytes rather than as an Image object.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{CE5FCEB3-FE50-4b32-AB5B-5209FF2F9293}")]
	public class PictureCellContent : CellContent
	{
		public PictureCellContent()
		{
		}
		public PictureCellContent(byte[] imageData)
		{
			_imageData = imageData;
		}

		/// <summary>
		/// Decodes a new Image from the bytes on each read, so callers get a separate object every
		/// time. Returns null when no bytes are held.
		/// </summary>
		public Image Image
		{
			get
			{
				if (_imageData != null)
				{
					ChunkedMemoryStream stream = new ChunkedMemoryStream(_imageData);
					return (Image.FromStream(stream));
				}
				else
				{
					return (null);
				}
			}
		}
		/// <summary>
		/// Returns the held array itself, not a copy.
		/// </summary>
		public byte[] ImageData
		{
			get
			{
				return (_imageData);
			}
		}

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("ImageData")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		private byte[] _imageData;
	}

	/// <summary>
	/// Describes a font as name, size in points and style text, so it can be stored without a Font
	/// object.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{81C014D0-E6DE-4ec4-8D9C-D3CA981FB34F}")]
	public class SerializableFont : PELTELOR.ElreVia.Core.Objects.GenericObject2
	{
		public SerializableFont()
		{
		}
		public SerializableFont(Font font)
		{
			if (font == null)
			{
				throw new ArgumentNullException("font");
			}
			_stFont = font.Name;
			// SizeInPoints matches the unit that Font(string, float, FontStyle) uses by default,
			// so a 10 pt font comes back as 10 pt.
			_fSize = font.SizeInPoints;
			// Combined styles are written as text such as "Bold, Italic", which Enum.Parse reads
			// back as the flag combination.
			_stStyle = font.Style.ToString();
		}

		public Font Font
		{
			get
			{
				// A missing or unreadable style falls back to Regular instead of throwing. The
				// name and size are used as stored.
				FontStyle style = FontStyle.Regular;
				try
				{
					style = (FontStyle)Enum.Parse(typeof(FontStyle), _stStyle, true);
				}
				catch
				{ }
				return (new Font(_stFont, _fSize, style));
			}
		}

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Font")]
		[DefaultDuplication(DuplicationMethod.Required)]
		private string _stFont;
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Size")]
		[DefaultDuplication(DuplicationMethod.Required)]
		private float _fSize;
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Style")]
		[DefaultDuplication(DuplicationMethod.Required)]
		private string _stStyle;
	}
}
