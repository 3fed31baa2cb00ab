using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
	/// <summary>
	/// Position within a document where the message is refererring relevant to
	/// </summary>
	internal class SingleStyleEntryMsgPosition
	{
		// Identical style model id the message is raised for
		private long _entryId;

		/// <summary>
		/// Initialize
		/// </summary>
		/// <param name="entryId"></param>
		public SingleStyleEntryMsgPosition(long entryId)
		{
			// The id refers to StyleDataEntry.Id.
			_entryId = entryId;
		}

		/// <summary>
		/// Gets the entry id
		/// </summary>
		public long EntryId
		{
			get { return _entryId; }
		}
	}

	/// <summary>
	/// Position within a document where the message is refererring relevant to
	/// </summary>
	internal class SeveralStyleEntriesMsgPosition
	{
		// Identical style model ids the message is raised for
		private IEnumerable<long> _entryIds;

		/// <summary>
		/// Initialize
		/// </summary>
		/// <param name="entryIds">entry ids the message is raised for</param>
		public SeveralStyleEntriesMsgPosition(IEnumerable<long> entryIds)
		{
			// The sequence is stored as passed in. A lazy sequence is evaluated again on each
			// enumeration.
			_entryIds = entryIds;
		}

		/// <summary>
		/// Gets the entry ids
		/// </summary>
		public IEnumerable<long> EntryIds
		{
			get { return _entryIds; }
		}
	}	

	/// <summary>
	/// Message with an optional position referring to a style entry
	/// </summary>
	internal class ValidationMessage
	{
		private string _message;

		private IValidationMsgPosition _position;

		/// <summary>
		/// Initialize
		/// </summary>
		/// <param name="msg">text</param>
		/// <param name="position">optional position the text is refering to</param>
		public ValidationMessage(string msg, IValidationMsgPosition position)
		{
			// Null is rejected, but empty text is allowed.
			if (msg == null)
			{
				throw new ArgumentNullException("msg");
			}
			_message = msg;
			// The position is optional; StyleDataModel.Validate always passes null.
			_position = position;
		}

		/// <summary>
		/// Message text
		/// </summary>
		public string Message
		{
			get { return _message; }
		}
	}
}
