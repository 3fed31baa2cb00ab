/*
 * Supplies the three cell renderers for message rows in a tree table view, each shared through a
 * static Singleton. The icon renderer and the plain renderer use the message's own FontColor for
 * text when the row's model node is a MessageItem whose message implements IMessage2 with a colour
 * set, and otherwise fall back to the base colouring. The details renderer draws a small flat
 * "..." button, but only for messages implementing IMessage3 that have a DetailsHandler.
 */
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls.Controls;

using Severity=PELTELOR.ElreVia.Core.Messages.Severity;

namespace PELTELOR.ElreVia.MessageView
{
	internal class MessageItemRendererWithIcon : IconLabelTreeTableViewRenderer
	{
		internal static readonly MessageItemRendererWithIcon Singleton = new MessageItemRendererWithIcon();

		internal MessageItemRendererWithIcon() : base(false)
		{
		}

		protected override Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
		{
			// Each step yields null when the step before it found nothing, so a missing view, a
			// non-MessageItem node or a message without IMessage2 falls through to the base brush.
			TreeTableView view = node != null ? node.View : null;
			MessageItem item = view != null ? view.GetModelNode(node) as MessageItem : null;
			IMessage2 message = item != null ? item.Message as IMessage2 : null;
			// Color.Empty means the message sets no colour of its own.
			if (message != null && message.FontColor != Color.Empty)
			{
				return new SolidBrush(message.FontColor);
			}
			return base.GetForeColorBrush(node, nColumnIndex);
		}
	}

	internal class MessageItemDetailsRenderer : LabelTreeTableViewRenderer
	{
		internal static readonly MessageItemDetailsRenderer Singleton = new MessageItemDetailsRenderer();

		internal MessageItemDetailsRenderer() : base(false)
		{
		}

		public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			// Any exception while drawing is swallowed, so a failing node leaves its cell empty
			// instead of breaking the paint of the whole view.
			try
			{
				MessageItem mi = node.View.GetModelNode(node) as MessageItem;
				if (mi == null)
				{
					return;
				}
				IMessage3 im3 = mi.Message as IMessage3;
				if (im3 == null || im3.DetailsHandler == null)
				{
					return;
				}

				// Insets the data area by one pixel on every side; a 100x20 cell at (0,0) becomes
				// a 98x18 button at (1,1).
				Rectangle r = node.GetBounds(nColumnIndex, CellBoundsPortion.Data);
				r.X += 1;
				r.Y += 1;
				r.Width -= 2;
				r.Height -= 2;
				ControlPaint.DrawButton(g, r, ButtonState.Flat);
				g.DrawString("...", node.View.Font, Brushes.Black, r, _centerFormat);
			}
			catch
			{
			}
		}
	}

	internal class MessageItemRenderer : LabelTreeTableViewRenderer
	{
		internal static readonly MessageItemRenderer Singleton = new MessageItemRenderer();

		internal MessageItemRenderer() : base(false)
		{
		}

		protected override Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
		{
			// Same colour lookup as MessageItemRendererWithIcon, on a plain label renderer;
			// MessageListModel uses it for the project, object and position columns.
			TreeTableView view = node != null ? node.View : null;
			MessageItem item = view != null ? view.GetModelNode(node) as MessageItem : null;
			IMessage2 message = item != null ? item.Message as IMessage2 : null;
			if (message != null && message.FontColor != Color.Empty)
			{
				return new SolidBrush(message.FontColor);
			}
			return base.GetForeColorBrush(node, nColumnIndex);
		}
	}
}
