/*
 * Wraps search results as entries for message storage. FindResultsMessage records one hit. It
 * keeps the object stub, a combined position value and the match length. At construction it reads
 * the object's content once to cache a display text, which is never refreshed afterwards. Position
 * and PositionOffset both come from splitting that single stored value.
 * FindResultsOccurrencesMessage carries only three counters and builds its summary text from a
 * resource format string each time Text is read.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.FindReplace
{
	/// <summary>
	/// Message object for one occurrence of the searched string in an object.
	/// </summary>
	[TypeGuid("{AB1DA137-DF38-4fa6-BE0B-414C4EA7BD10}")]
    public class FindResultsMessage : IMessage2
    {
        private IMetaObjectStub _mos = null;
        private long _nPosition = 0;
        private short _nLength = 0;
        private string _stText = null;

		/// <summary>
		/// Needed for serialization with History.
		/// </summary>
		public FindResultsMessage()
		{
		}

        /// <summary>
        /// nPosition is the combined value that Position and PositionOffset later split apart.
        /// nLength is narrowed to short when stored, and Length reports that narrowed value.
        /// </summary>
        public FindResultsMessage(IMetaObjectStub mos, long nPosition, int nLength)
        {
            if (mos == null)
                throw new ArgumentNullException("mos");

            _mos = mos;
            _nPosition = nPosition;
            _nLength = (short)nLength;
            try
            {
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(_mos.ProjectHandle, _mos.ObjectGuid);
                System.Diagnostics.Debug.Assert(mo != null);

                // The match length is already stored, so the local nLength can be reset before it
                // is passed by reference. nPosition is a by-value parameter copy, so whatever
                // GetContentString writes back leaves _nPosition unchanged.
                nLength = 0;
                _stText = mo.Object.GetContentString(ref nPosition, ref nLength, false);
                // A null content string becomes empty, so Text never returns null for an instance
                // built with this constructor.
                if (_stText == null) _stText = string.Empty;
            }
            catch
            {
                // Any failure while reading the object leaves the text empty instead of failing
                // construction; the stored stub, position and length are already set.
                _stText = string.Empty;
            }
        }
       
        #region IMessage Members

        public short Length
        {
            get 
            {
                return _nLength;
            }
        }

        public long Position
        {
            get
            {
                long nPos;
                short nOffs;
                // SplitPosition separates the stored value into the main position, returned here,
                // and the offset, returned by PositionOffset.
                PositionHelper.SplitPosition(_nPosition, out nPos, out nOffs);
                return nPos;
            }
        }

        public Severity Severity
        {
            get 
            {
                return Severity.Information;
            }
        }

		/// <summary>
		/// For serialization.
		/// </summary>
		public Guid ObjectGuid
		{
			get
			{
				// Reads through the stub given to the main constructor; the parameterless
				// constructor leaves _mos null.
				return _mos.ObjectGuid;
			}
		}

        public short PositionOffset
        {
            get 
            {
                long lPosition;
                short nOffs;
                PositionHelper.SplitPosition(_nPosition, out lPosition, out nOffs);
                return nOffs;
            }
        }

        public string Text
        {
            get 
            { 
                return _stText;
            }
        }

        public System.Drawing.Color FontColor
        {
            get { return System.Drawing.Color.Empty; }
        }

        public int ProjectHandle
        {
            get 
            { 
                return _mos.ProjectHandle; 
            }
        }
        #endregion
    }

	/// <summary>
	/// Message that transports the information about number of objects and occurrences found.
	/// </summary>
	[TypeGuid("{83E23F87-CEA0-48ef-BD54-6334FABD3493}")]
	public class FindResultsOccurrencesMessage : IMessage
	{
		private int _nTotalFound;
		private int _nMatchingObjects;
		private int _nTotalObjectsSearched;

		public FindResultsOccurrencesMessage() { }

		/// <summary>
		/// The counters are stored as given and are only formatted when Text is read.
		/// </summary>
		public FindResultsOccurrencesMessage(int nTotalFound, int nMatchingObjects, int nTotalObjectsSearched)
		{
			_nTotalFound = nTotalFound;
			_nMatchingObjects = nMatchingObjects;
			_nTotalObjectsSearched = nTotalObjectsSearched;
		}

		public short Length
		{
			get
			{
				return 0;
			}
		}

		public long Position
		{
			get
			{
				return 0;
			}
		}

		public Severity Severity
		{
			get
			{
				return Severity.Text;
			}
		}

		public Guid ObjectGuid
		{
			get
			{
				return Guid.Empty;
			}
		}

		public short PositionOffset
		{
			get
			{
				return 0;
			}
		}

		public string Text
		{
			get
			{
				string stFormat = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FindResultsOccurrences");
				// The arguments go to the format in the order total occurrences, matching objects,
				// objects searched, so the resource's {0}, {1} and {2} refer to these
				// respectively.
				return String.Format(stFormat, _nTotalFound, _nMatchingObjects, _nTotalObjectsSearched);
			}
		}

		public int ProjectHandle
		{
			get
			{
				// Together with Guid.Empty, -1 ties the summary to no project or object.
				return -1;
			}
		}
	}
}
