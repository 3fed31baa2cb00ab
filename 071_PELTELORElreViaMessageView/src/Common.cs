using System.Diagnostics;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.MessageView
{
	/// <summary>
	/// Common methods
	/// </summary>
	internal abstract class Common
	{
		#region Public properties

		/// <summary>
		/// Gets the message view.
		/// </summary>
		/// <value>The message view or <see langword="null"/> if no message view is opened.</value>
		public static MessageView TheMessageView
		{
			get
			{
				// This assumes a frame exists. When several message views are open, only the first
				// one returned is used.
				IView[] views = SystemInstances.Engine.Frame.GetViews(MessageViewFactory.TypeGuid);
				Debug.Assert(views != null);

				if (views.Length <= 0)
					return null;

				return views[0] as MessageView;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the message view is the focused view.
		/// </summary>
		/// <value><see langword="true"/> if the message view is the focused view; <see langword="false"/> otherwise.</value>
		public static bool IsMessageViewFocused
		{
			get
			{
				IView view = SystemInstances.Engine.Frame.ActiveView;
				// This is true only when the active view itself is a MessageView; an open but
				// inactive message view gives false.
				return (view != null) && (view is MessageView);
			}
		}
		#endregion
	}
}
