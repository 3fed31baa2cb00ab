/*
 * Event data for MessageListModel.MessagesAdded, telling whether a processed batch raised any
 * severity counter.
 */
using System;

namespace PELTELOR.ElreVia.MessageView
{
	internal class MessagesAddedEventArgs : EventArgs
	{
		internal bool CountableMessageHasBeenAdded { get; private set; }

		internal MessagesAddedEventArgs(bool countableMessageHasBeenAdded)
		{
			this.CountableMessageHasBeenAdded = countableMessageHasBeenAdded;
		}
	}
}
