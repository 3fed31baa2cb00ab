/*
 * Draws detail cells whose value is a detail adapter and marks missing or incomplete details as
 * problems. When the row has neither details nor an observation type in column 1, it shows a gray
 * hint supplied at construction. ConvertToString turns the adapter into its Details text for the
 * base class's text handling.
 */
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;

using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Adapter;

using PELTELOR.ElreVia.AlarmConfigurationObjects;


namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Renderer
{
	internal sealed class DetailTreeTableViewRenderer : ProblemIndicatingTreeTableViewRenderer
	{
		private string _stMessageForEmptyRow;


		internal DetailTreeTableViewRenderer(int iMinWidth, bool bDisabled, string stMessageForEmptyRow) : base(iMinWidth, bDisabled)
		{
			_stMessageForEmptyRow = stMessageForEmptyRow;
		}


		/// <summary>
		/// A problem exists when no adapter is present or when the adapter reports itself
		/// incomplete.
		/// </summary>
		protected override bool ExistsProblem(TreeTableViewNode node, int nColumnIndex)
		{
			IDetailAdapter detailAdapter = node.CellValues[nColumnIndex] as IDetailAdapter;
			if (null == detailAdapter)
			{
				return true;
			}

			return detailAdapter.Incomplete;
		}


		public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (null != node && null != g)
			{
				TreeTableView view = node.View;
				if (null != view)
				{
					IDetailAdapter detailAdapter = node.CellValues[nColumnIndex] as IDetailAdapter;
					
					Brush brush = null;
					string stDetail = null;

					Rectangle contentBounds = node.GetBounds(nColumnIndex, CellBoundsPortion.ContentArea);

					if (null == detailAdapter)
					{
						// Column 1 is read as the observation-type column, whatever column is
						// being drawn.
						IObservationType observationType = node.CellValues[1] as IObservationType;
						if (null == observationType)
						{
							// Brushes.DarkGray is a shared system brush, so it is not disposed
							// here.
							brush = Brushes.DarkGray;

							// language dependent message for empty details row
							stDetail = GetTruncatedText(_stMessageForEmptyRow, contentBounds.Width, view.Font);
							g.DrawString(stDetail, view.Font, brush, contentBounds.Left, contentBounds.Top);

							// When there is no adapter but column 1 holds an observation type, the
							// method ends without drawing anything.
							return;
						}
					}
					else
					{
						brush = GetForeColorBrush(node, nColumnIndex);
						stDetail = GetTruncatedText(view, node, nColumnIndex, contentBounds.Width);
						g.DrawString(stDetail, view.Font, brush, contentBounds.Left, contentBounds.Top);
						// The foreground brush is disposed here after drawing.
						brush.Dispose();

						DrawCellProblemIndicating(node, nColumnIndex, g);
					}

				}

			}
		}


		protected override string ConvertToString(object value)
		{
			IDetailAdapter detailAdapter = value as IDetailAdapter;

			if (null == detailAdapter)
			{
				return base.ConvertToString(value);
			}
			
			// Adapters show their Details text; all other values use the base conversion.
			return detailAdapter.Details;

		}

	}
}
