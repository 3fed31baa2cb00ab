/*
 * Holds one directory entry's metadata (name, a name-length string, three timestamps, size and a
 * flag word) and formats the size for display. Timestamps arrive as seconds through the set
 * methods and are exposed read-only as DateTime.
 */
using System;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.OnlineManager
{
	public class DirInfo : IDirInfo
	{
		string _stName;
		string _nNameLength;
		DateTime _lCreation;
		DateTime _lLastAccess;
		DateTime _lLastModification;
		uint _lSize;
		uint _lFlag;
		
		public string Name
		{
			get { return _stName; }
			set { _stName = value; }
		}
		
		public string NameLength
		{
			get { return _nNameLength; }
			set { _nNameLength = value; }
		}
		
		public DateTime Creation
		{
			get { return _lCreation; }                  
		}
		
		/// <summary>
		/// Turns a count of seconds after midnight on 1970-01-01 into a DateTime of unspecified
		/// kind. For example, 86400 gives 1970-01-02 00:00. LastAccess and LastModification are set
		/// the same way.
		/// </summary>
		public void setCreation(uint creation)
		{
			_lCreation = new System.DateTime(1970, 1, 1, 0, 0, 0);
			_lCreation = _lCreation.AddSeconds((double)creation);
		}
		
		public DateTime LastAccess
		{
			get { return _lLastAccess; }
		}
		
		public void setLastAccess(uint lastAccess)
		{
			_lLastAccess = new System.DateTime(1970, 1, 1, 0, 0, 0);
			_lLastAccess = _lLastAccess.AddSeconds((double)lastAccess);                        
		}
		
		public DateTime LastModification
		{
			get { return _lLastModification; }
		}
		
		public void setLastModification(uint lastModification)
		{
			_lLastModification = new System.DateTime(1970, 1, 1, 0, 0, 0);
			_lLastModification = _lLastModification.AddSeconds((double)lastModification);                        
		}
		
		public uint Flag
		{
			get { return _lFlag; }
			set { _lFlag = value; }
		}
		
		public uint Size
		{
			get { return _lSize; }
			// A zero value is ignored, so the last non-zero size stays in place.
			set 
			{ 
				if (value != 0)
				_lSize = value; 
			}
		}
		
		/// <summary>
		/// Picks a unit by binary thresholds and passes both the scaled value and the raw byte
		/// count to that unit's resource pattern. For example, 1536 is below 1024*1024, so the KB
		/// pattern gets 1.5 and 1536.
		/// </summary>
		public string GetFileSize()
		{			
			if (_lSize < 1024)
				return string.Format(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "B_Pattern"), _lSize);
			if (_lSize < 1024 * 1024)
				return string.Format(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "KB_Pattern"), (float)_lSize / (1024), _lSize);
			if (_lSize < 1024 * 1024 * 1024)
			{
				return string.Format(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MB_Pattern"), (float)_lSize / (1024 * 1024), _lSize);
			}

			return string.Format(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GB_Pattern"), (float)_lSize / (1024 * 1024 * 1024), _lSize);
		}
		
	}
}
