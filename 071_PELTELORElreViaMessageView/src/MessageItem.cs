using System;
using System.Diagnostics;
using System.Text;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.MessageView
{
	/// <summary>
	/// Represents a message in the view.
	/// </summary>
	internal class MessageItem : ITreeTableNode
	{
		#region member variables

		/// <summary>
		/// The column index of the description column.
		/// </summary>
		public const int COLUMNINDEX_DESCRIPTION = 0;
		/// <summary>
		/// The column index of the details column.
		/// </summary>
		public const int COLUMNINDEX_DETAILS = 1;
		/// <summary>
		/// The column index of the project column.
		/// </summary>
		public const int COLUMNINDEX_PROJECT = 2;
		/// <summary>
		/// The column index of the object column.
		/// </summary>
		public const int COLUMNINDEX_OBJECT = 3;
		/// <summary>
		/// The column index of the position column.
		/// </summary>
		public const int COLUMNINDEX_POSITION = 4;

		/// <summary>
		/// The 'real' message.
		/// </summary>
		private IMessage _message;

		/// <summary>
		/// The position string.
		/// </summary>
		private string _stPosition;

		/// <summary>
		/// The bitmap created from the message's own icon.
		/// </summary>
		private Image _iconImage;

		/// <summary>
		/// The icon that <see cref="_iconImage"/> was created from.
		/// </summary>
		private Icon _iconImageSource;

		/// <summary>
		/// Icons for fatal error.
		/// </summary>
		private static readonly Image IMAGE_FATALERROR;
		/// <summary>
		/// Icons for error.
		/// </summary>
		private static readonly Image IMAGE_ERROR;
		/// <summary>
		/// Icons for warning.
		/// </summary>
		private static readonly Image IMAGE_WARNING;
		/// <summary>
		/// Icons for information.
		/// </summary>
		private static readonly Image IMAGE_INFO;
		/// <summary>
		/// Icons for empty.
		/// </summary>
		private static readonly Image IMAGE_EMPTY;
		#endregion

		#region static constructor

		/// <summary>
		/// Initializes the <see cref="MessageItem"/> class.
		/// </summary>
		static MessageItem()
		{
			// The bitmaps are loaded once for the type on first use, so the engine's resource
			// manager must be available by then. Each bitmap is then made transparent, using its
			// top-left pixel colour as the key.
			IMAGE_FATALERROR = SystemInstances.Engine.ResourceManager.GetBitmap(typeof(MessageItem), "PELTELOR.ElreVia.MessageView.Resources.FatalError.bmp");
			IMAGE_ERROR	     = SystemInstances.Engine.ResourceManager.GetBitmap(typeof(MessageItem), "PELTELOR.ElreVia.MessageView.Resources.Error.bmp");
			IMAGE_WARNING    = SystemInstances.Engine.ResourceManager.GetBitmap(typeof(MessageItem), "PELTELOR.ElreVia.MessageView.Resources.Warning.bmp");
			IMAGE_INFO	     = SystemInstances.Engine.ResourceManager.GetBitmap(typeof(MessageItem), "PELTELOR.ElreVia.MessageView.Resources.Info.bmp");
			IMAGE_EMPTY      = SystemInstances.Engine.ResourceManager.GetBitmap(typeof(MessageItem), "PELTELOR.ElreVia.MessageView.Resources.Empty.bmp");

			((Bitmap) IMAGE_FATALERROR).MakeTransparent(((Bitmap) IMAGE_FATALERROR).GetPixel(0, 0));
			((Bitmap) IMAGE_ERROR).MakeTransparent(((Bitmap) IMAGE_ERROR).GetPixel(0, 0));
			((Bitmap) IMAGE_WARNING).MakeTransparent(((Bitmap) IMAGE_WARNING).GetPixel(0, 0));
			((Bitmap) IMAGE_INFO).MakeTransparent(((Bitmap) IMAGE_INFO).GetPixel(0, 0));
			((Bitmap) IMAGE_EMPTY).MakeTransparent(((Bitmap) IMAGE_EMPTY).GetPixel(0, 0));
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a <see cref="MessageItem"/> for the specified message.
		/// </summary>
		/// <param name="message">The message.</param>
		public MessageItem(IMessage message)
		{
			// Every item wraps exactly one message, and all column values are derived from it on
			// request.
			if (message == null)
				throw new ArgumentNullException("message");

			_message = message;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets the message.
		/// </summary>
		/// <value>The message.</value>
		public IMessage Message
		{
			get { return _message; }
		}

		#endregion

		#region ITreeTableNode Members

		/// <summary>
		/// Returns whether the node could have children in general.
		/// </summary>
		/// <value><see langword="true"/>, if the node has children in general; <see langword="false"/>, if not.</value>
		public bool HasChildren
		{
			// Items form a flat list, so they have no children and no parent, and the child
			// members return empty results.
			get { return false; }
		}

		/// <summary>
		/// Returns the number of children of the node without the node having to create
		/// the children objects itself.
		/// </summary>
		/// <value>The number of children of the node.</value>
		public int ChildCount
		{
			get { return 0; }
		}

		/// <summary>
		/// Gets the value of the specified column.
		/// </summary>
		/// <param name="nColumnIndex">The index of the column to get the value for.</param>
		/// <returns>The value of the specified column.</returns>
		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case COLUMNINDEX_DESCRIPTION:
				{
					// Unknown severities get the empty image, so the description cell always
					// carries an image.
					Image image = null;
					switch (_message.Severity)
					{
						case Severity.FatalError:
							image = IMAGE_FATALERROR;
							break;
						case Severity.Error:
							image = IMAGE_ERROR;
							break;
						case Severity.Warning:
							image = IMAGE_WARNING;
							break;
						case Severity.Info:
							image = IMAGE_INFO;
							break;
						default:
							image = IMAGE_EMPTY;
							break;
					}
					string stPrefix = string.Empty;
					// An IMessage4 may replace the severity image with its own icon. It adds a
					// prefix only when both number and prefix are set. For example, prefix "C" and
					// number 42 give "C0042:  " with two trailing spaces; d4 pads but never cuts,
					// so 12345 gives "C12345:  ".
					if (_message is IMessage4)
					{
						IMessage4 iMessage4 = _message as IMessage4;
						if (iMessage4.Icon != null)
						{
							if (_iconImage == null || _iconImageSource != iMessage4.Icon)
							{
								_iconImage = Bitmap.FromHicon(iMessage4.Icon.Handle);
								_iconImageSource = iMessage4.Icon;
							}
							image = _iconImage;
						}

						if (iMessage4.Number != null && !string.IsNullOrEmpty(iMessage4.Prefix))
						{
							stPrefix = string.Format("{0}{1:d4}:  ", iMessage4.Prefix, iMessage4.Number);
						}
					}

					string stText = stPrefix + _message.Text;

					// Replace line ends by spaces (since this is a single line, no multi-line!)
					stText = stText.Replace("\r\n", "\n");
					// CRLF has already been reduced to one LF, so it ends as one space rather than
					// two; for example, "a\r\nb" gives "a b".
					stText = stText.Replace("\r", "\n");
					stText = stText.Replace("\n", " ");

					return new IconLabelTreeTableViewCellData(image, stText);
				}

				case COLUMNINDEX_DETAILS:
				{
					// The details column shows "..." only as a marker that details exist. It stays
					// empty for messages without IMessage3 or without a handler.
					if (_message is IMessage3)
					{
						if (((IMessage3) _message).DetailsHandler != null)
							return "...";
					}
					return string.Empty;
				}

				case COLUMNINDEX_PROJECT:
				{
					// Project and object names use the effective handle, which may be -1 when no
					// project can be determined.
					return MessageListModel.GetProjectName(GetEffectiveProjectHandle());
				}

				case COLUMNINDEX_OBJECT:
				{
					return MessageListModel.GetObjectName(GetEffectiveProjectHandle(), _message.ObjectGuid);
				}

				case COLUMNINDEX_POSITION:
				{
					// The position text is computed once and cached, and null means not yet
					// computed. Failures and missing objects are cached as an empty string, so
					// they are not retried for this item.
					if (_stPosition == null)
					{
						try
						{
							IMetaObject metaObject = GetMetaObject();
							if (metaObject != null)
								_stPosition = metaObject.Object.GetPositionText((_message is IMessage2) ? PositionHelper.CombinePosition(_message.Position, ((IMessage2)_message).PositionOffset) : _message.Position);

							if (_stPosition == null)
								_stPosition = string.Empty;
						}
						catch
						{
							_stPosition = string.Empty;
						}
					}
					return _stPosition;
				}

				default:
				{
					// Only the five COLUMNINDEX_ constants are valid.
					throw new ArgumentOutOfRangeException("nColumnIndex");
				}
			}
		}

		/// <summary>
		/// Sets the value of the specified column.
		/// </summary>
		/// <param name="nColumnIndex">The index of the column to set the value for.</param>
		/// <param name="value">The value to set.</param>
		public void SetValue(int nColumnIndex, object value)
		{
			// Items are read-only, and IsEditable always returns false as well.
			throw new InvalidOperationException("This node is read-only.");
		}

		/// <summary>
		/// Returns the index of the specified child node.
		/// </summary>
		/// <param name="node">The child to get the index for.</param>
		/// <returns>The index of the specified child node.</returns>
		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		/// <summary>
		/// Swaps the children at the 2 specified indices.
		/// </summary>
		/// <param name="nIndex1">The index of the first child to swap.</param>
		/// <param name="nIndex2">The index of the second child to swap.</param>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			// Empty
		}

		/// <summary>
		/// Returns the child node at the specified index.
		/// </summary>
		/// <param name="nIndex">The index of the child to get.</param>
		public ITreeTableNode GetChild(int nIndex)
		{
			return null;
		}

		/// <summary>
		/// Determines whether the specified column is editable.
		/// </summary>
		/// <param name="nColumnIndex">The index of the column to determine whether it is editable.</param>
		/// <returns><see langword="true"/>, if the specified column is editable; <see langword="false"/>, otherwise.</returns>
		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		/// <summary>
		/// Returns the parent node.
		/// </summary>
		/// <value>The parent node or <see langword="null"/> if it is the root node.</value>
		public ITreeTableNode Parent
		{
			get { return null; }
		}

		#endregion

		/// <summary>
		/// Goes to the source position of the message.
		/// </summary>
		public void GotoSourcePosition()
		{
			try
			{
				int nProjectHandle = GetEffectiveProjectHandle();
				// Any exception from here on, including a missing stub in release builds where the
				// assertion is inactive, is swallowed by the catch below, so navigation then
				// silently does nothing.
				IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, _message.ObjectGuid);
				Debug.Assert(stub != null);

				Type type = stub.ObjectType;
				Type[] embeddedTypes = stub.EmbeddedObjectTypes;

				Guid factoryGuid = SystemInstances.Engine.Frame.ViewFactoryManager.GetDefaultEditorViewFactory(type, embeddedTypes);
				IEditorView view = SystemInstances.Engine.Frame.OpenEditorView(stub, factoryGuid, null);
				if (view != null)
				{
					// Select source position. Use embedded object path as offset.
					long nPosition = PositionHelper.CombinePosition(_message.Position, (_message is IMessage2) ? ((IMessage2)_message).PositionOffset : (short)0);
					// The selection starts at the message position combined with its offset, and
					// the length is narrowed to int.
					view.Select(nPosition, (int)_message.Length);
				}
			}
			catch
			{
				// never mind
			}
		}

		/// <summary>
		/// Determines whether the source position of the message can be navigated to.
		/// </summary>
		/// <returns><see langword="true"/> if the source position of the message can be navigated to; <see langword="false"/> otherwise.</returns>
		public bool CanGotoSourcePosition()
		{
			// Navigation is offered only when the object column resolves to a non-empty name.
			string stObjectName = (string) this.GetValue(COLUMNINDEX_OBJECT);
			return stObjectName != string.Empty;
		}

		#region object override

		/// <summary>
		/// Converts the <see cref="MessageItem"/> to a string.
		/// </summary>
		/// <returns>A string representation of the <see cref="MessageItem"/>.</returns>
		public override string ToString()
		{
			// The severity enum name doubles as the resource key, and a missing string is treated
			// as empty.
			string stSeverity = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), _message.Severity.ToString());
			string stProject = (string) this.GetValue(COLUMNINDEX_PROJECT);
			string stObject = (string) this.GetValue(COLUMNINDEX_OBJECT);
			string stPosition = (string) this.GetValue(COLUMNINDEX_POSITION);
			string stDescription = ((IconLabelTreeTableViewCellData) this.GetValue(COLUMNINDEX_DESCRIPTION)).Label;

			string stResult = string.Empty;
			// Severity
			if (stSeverity == null)
				stSeverity = string.Empty;
			// The severity is padded to a 16-character column with at least one space, so "Error"
			// gets 11 spaces and a 20-character name gets one.
			stResult += string.Format("{0}{1}", stSeverity, new string(' ', Math.Max(1, 16 - stSeverity.Length)));
			
			// Project
			if (stProject.Length > 0)
				stResult += string.Format("{0}: ", stProject);

			// Object
			if (stObject.Length > 0)
			{
				// The position appears in parentheses only when an object name exists, so a
				// position without an object is dropped.
				if (stPosition.Length > 0)
					stResult += string.Format("{0}({1}): ", stObject, stPosition);
				else
					stResult += string.Format("{0}: ", stObject);
			}

			// Description
			stResult += stDescription;

			// Every item ends with a newline so that several items can be concatenated into
			// multi-line text.
			stResult += System.Environment.NewLine;

			return stResult;
		}

		#endregion

		/// <summary>
		/// Gets the project handle of the message to use.
		/// </summary>
		/// <returns>The project handle of the message to use or <see langword="-1"/> if no project can be determined.</returns>
		private int GetEffectiveProjectHandle()
		{
			// An explicit handle (>= 0) takes precedence. Otherwise the primary project is
			// assumed, but only when the message names an object.
			if (_message.ProjectHandle >= 0)
				return _message.ProjectHandle;

			if (_message.ObjectGuid != Guid.Empty && SystemInstances.Engine.Projects.PrimaryProject != null)
				return SystemInstances.Engine.Projects.PrimaryProject.Handle;

			return -1;
		}

		/// <summary>
		/// Gets the meta object.
		/// </summary>
		/// <returns>The meta object or <see langword="null"/> if the meta object could not be found.</returns>
		private IMetaObject GetMetaObject()
		{
			int nProjectHandle = GetEffectiveProjectHandle();
			// Existence is checked before GetObjectToRead, so an unknown handle, an empty Guid or
			// a missing object yields null.
			if ((nProjectHandle >= 0) && (_message.ObjectGuid != Guid.Empty) && SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, _message.ObjectGuid))
				return SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, _message.ObjectGuid);

			return null;
		}
	}
}
