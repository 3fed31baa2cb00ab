namespace PELTELOR.ElreVia.VisuGenerated
{
	using System;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;

	/// <summary>
	/// Message event arguments.
	/// </summary>
	/*================================================*/
	[PELTELOR.ElreVia.Core.Components.ReleasedClassAttribute]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal.LogMessageEventArgs)]
	/*================================================*/
	public class LogMessageEventArgs : EventArgs
	{
		/// <summary>
		/// ClassId, ErrorId and InfoId are only stored and handed out; nothing here validates them.
		/// </summary>
		private int _iClassId;
		private int _iErrorId;
		private int _iInfoId;
		private string _stLogMessage;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="iClassId">Class ID if the generated logging is to be connected to the IEC infrastructure</param>
		/// <param name="iErrorId">Error ID if the generated logging is to be connected to the IEC infrastructure</param>
		/// <param name="iInfoId">Info ID if the generated logging is to be connected to the IEC infrastructure</param>
		/// <param name="stMessage">Message text</param>
		/*================================================*/
		public LogMessageEventArgs(int iClassId, int iErrorId, int iInfoId, string stMessage)
		/*================================================*/
		{
			// Only the message is checked. The three IDs are stored as given with no range check,
			// so zero or negative values pass.
			if (stMessage == null)
			{
				throw new ArgumentNullException("stMessage");
			}
			// The fields are written only here, so an instance does not change after construction.
			_iClassId = iClassId;
			_iErrorId = iErrorId;
			_iInfoId = iInfoId;
			_stLogMessage = stMessage;
		}

		/// <summary>
		/// Access to the message text 
		/// </summary>
		/*================================================*/
		public string LogMessage
		/*================================================*/
		{
			get
			{
				// Never null, because the constructor rejects a null message.
				return _stLogMessage;
			}
		}

		/// <summary>
		/// Class ID if logging is to be incorporated into the log early 
		/// </summary>
		/*================================================*/
		public int ClassId
		/*================================================*/
		{
			get
			{
				return _iClassId;
			}
		}

		/// <summary>
		/// Error ID if logging is to be incorporated into the log early 
		/// </summary>
		/*================================================*/
		public int ErrorId
		/*================================================*/
		{
			get
			{
				return _iErrorId;
			}
		}

		/// <summary>
		/// Info ID if logging is to be incorporated into the log early 
		/// </summary>
		/*================================================*/
		public int InfoId
		/*================================================*/
		{
			get
			{
				return _iInfoId;
			}
		}
	}
}
