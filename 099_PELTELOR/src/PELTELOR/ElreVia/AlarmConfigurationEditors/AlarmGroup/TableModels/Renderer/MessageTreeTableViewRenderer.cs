/*
 * Draws cells whose value is a text-list row adapter and marks cells with a problem. Multi-line
 * text shows only its first line, followed by a linefeed bitmap at the right edge. NeedsTooltip
 * reports CRLF text, so the full text can appear in a tooltip. ConvertToString and
 * GetStringRepresentation turn the adapter into its Default text for the base class's text
 * handling. The object model supplied at construction tells DrawCell whether the text list is
 * available.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;

using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Renderer;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Textlist;


namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels.Renderer
{
	internal sealed class MessageTreeTableViewRenderer : ProblemIndicatingTreeTableViewRenderer, ITreeTableViewRenderer2
	{
		/// <summary>
		/// Only a CRLF pair counts as a line break here, both when drawing and when deciding on a
		/// tooltip.
		/// </summary>
		private const string LINEFEED = "\r\n";

		private static readonly Bitmap LINEFEED_BITMAP;

		private static readonly int LINEFEED_BITMAP_WIDTH;
		
		private IAlarmGroupObjectModel _alarmGroupObjectModel;
		
		/// <summary>
		/// The linefeed bitmap and its width are loaded once for the type and shared by every
		/// instance.
		/// </summary>
		static MessageTreeTableViewRenderer()
		{
			LINEFEED_BITMAP = SystemInstances.Engine.ResourceManager.GetBitmap(typeof(MessageTreeTableViewRenderer), @"PELTELOR.ElreVia.AlarmConfigurationEditors.Resources.Linefeed.png");
			LINEFEED_BITMAP_WIDTH = LINEFEED_BITMAP.Size.Width;
		}

		
		internal MessageTreeTableViewRenderer(int iMinWidth, IAlarmGroupObjectModel alarmGroupObjectModel) : base(iMinWidth, false)
		{
			_alarmGroupObjectModel = alarmGroupObjectModel;
		}

		
		/// <summary>
		/// A cell has a problem when it holds no row adapter, when its row does not exist in the
		/// text list, or when its default text is null or empty.
		/// </summary>
		protected override bool ExistsProblem(TreeTableViewNode node, int nColumnIndex)
		{
			ITextListRowAdapter textListRow = node.CellValues[nColumnIndex] as ITextListRowAdapter;
			if (null == textListRow)
			{
				return true;
			}
			
			if (TextListRowState.NotExisting == textListRow.State)
			{
				return true;
			}
			
			return string.IsNullOrEmpty(textListRow.Default);
		}

		
		public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (null != node && null != g)
			{
				TreeTableView view = node.View;
				if (null != view)
				{
					ITextListRowAdapter textListRow = node.CellValues[nColumnIndex] as ITextListRowAdapter;
					if (null != textListRow)
					{
						Rectangle contentBounds = node.GetBounds(nColumnIndex, CellBoundsPortion.ContentArea);
						
						using (Brush brush = GetForeColorBrush(node, nColumnIndex))
						{
							// Which message is handed to GetTruncatedText depends on whether the
							// text list is available; the result of that call is what gets drawn.
							string stMessage = Strings.PleaseEnterText_Text;
							
							if (!_alarmGroupObjectModel.TextListAdapter.Available)
							{
								stMessage = Strings.TextListNotFound2_Error;
							}
							stMessage = GetTruncatedText(view, node, nColumnIndex, contentBounds.Width, stMessage);


							// -1 means no line break; an empty or null message keeps it at -1 and
							// takes the single-line branch.
							int nLinefeedIndex = -1;
							if (!string.IsNullOrEmpty(stMessage))
							{
								nLinefeedIndex = stMessage.IndexOf(LINEFEED);							
							}

							if (0 > nLinefeedIndex)
							{
								// no linefeed found
								g.DrawString(stMessage, view.Font, brush, contentBounds.Left, contentBounds.Top);

								DrawCellProblemIndicating(node, nColumnIndex, g);
							}
							else
							{
								// linefeed found
								stMessage = stMessage.Substring(0, nLinefeedIndex);

								// Room is left for the bitmap: a 200 px cell with a 16 px bitmap
								// leaves 184 px for the text.
								int nWidth = contentBounds.Width - LINEFEED_BITMAP_WIDTH;

								stMessage = GetTruncatedText(view, node, nColumnIndex, nWidth, stMessage, null);
								g.DrawString(stMessage, view.Font, brush, contentBounds.Left, contentBounds.Top);

								// In this branch the bitmap takes the right edge and no problem
								// indicator is drawn.
								DrawIconRightJustified(LINEFEED_BITMAP, node, nColumnIndex, g);
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Row adapters show their Default text; all other values use the base conversion.
		/// </summary>
		protected override string ConvertToString(object value)
		{
			ITextListRowAdapter textListRow = value as ITextListRowAdapter;

			if (null == textListRow)
			{
				return base.ConvertToString(value);
			}
			
			return textListRow.Default;
		}


		public override string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
		{
			object value = node.CellValues[nColumnIndex];

			if (null == value)
			{
				return base.GetStringRepresentation(node, nColumnIndex);
			}

			return ConvertToString(value);
		}


		/// <summary>
		/// True only when the cell text contains a CRLF, which is exactly when DrawCell shows just
		/// the first line.
		/// </summary>
		public bool NeedsTooltip(TreeTableViewNode node, int nColumnIndex)
		{
			string stRepresentation = GetStringRepresentation(node, nColumnIndex);

			return null != stRepresentation && stRepresentation.Contains(LINEFEED);
		}

	}
}
