using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.TextList
{
	/// <summary>
	/// Represents a messages connected to a TextList.
	/// </summary>
	internal class TextListMessage : IMessage
	{
		private string _stText;
		private int _iProjectHandle;
		private System.Guid _gdObject;
		private long _lPosition;
		private Severity _severity;

		/// <summary>
		/// Constructs a TextListMessage.
		/// </summary>
		/// <param name="stText">The message text.</param>
		/// <param name="iProjectHandle">The project handle.</param>
		/// <param name="gdObject">The emitting object.</param>
		/// <param name="lPosition">The position of the message.</param>
		/// <param name="severity">The severity.</param>
		public TextListMessage(string stText, int iProjectHandle, System.Guid gdObject, long lPosition, Severity severity)
		{
			// All values are kept as given. With no setters, the message never changes after
			// construction.
			_stText = stText;
			_iProjectHandle = iProjectHandle;
			_gdObject = gdObject;
			_lPosition = lPosition;
			_severity = severity;
		}

		#region IMessage Members

		/// <summary>
		/// Gets the project handle.
		/// </summary>
		public int ProjectHandle
		{
			get { return _iProjectHandle; }
		}

		/// <summary>
		/// Gets the GUID identifying the object emitting the message.
		/// </summary>
		public System.Guid ObjectGuid
		{
			get { return _gdObject; }
		}

		/// <summary>
		/// Gets the start position in ChararcterTextEditor (<see cref="PELTELOR.ElreVia.TE.ITEDocument"/>)
		/// </summary>
		public long Position
		{
			// Returned exactly as passed to the constructor, with no conversion to row or column.
			get { return _lPosition; }
		}

		/// <summary>
		/// Necessary only for GraphicEditor objects. Always return 0 in the messengers for other objects.
		/// </summary>
		public short PositionOffset
		{
			// Always 0, because a text list message carries no graphic offset or length.
			get { return 0; }
		}

		/// <summary>
		/// Necessary only for GraphicEditor objects. Always return 0 in the messengers for other objects.
		/// </summary>
		public short Length
		{
			get { return 0; }
		}

		/// <summary>
		/// Gets the message text.
		/// </summary>
		public string Text
		{
			get { return _stText; }
		}

		/// <summary>
		/// Gets the severity. Possible values are:  Severity.Error, Severity.Warning and Severity.Message.
		/// </summary>
		public Severity Severity
		{
			get { return _severity; }
		}
		#endregion
	}

}
