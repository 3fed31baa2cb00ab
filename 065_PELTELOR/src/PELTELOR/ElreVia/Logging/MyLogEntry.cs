/*
 * Wraps a non-null log entry with a Stored flag that starts false; callers change it through the
 * Stored property.
 */
using System;
using PELTELOR.ElreVia.Logging;

namespace PELTELOR.ElreVia.Logging
{
	public class MyLogEntry
	{
		public MyLogEntry(ILogEntry entry)
		{
			if (entry == null) {
				throw new ArgumentNullException("entry");
			}
			_entry = entry;
			_bStored = false;
		}

		public ILogEntry Entry
		{
			get {
				return _entry;
			}
		}

		public bool Stored
		{
			set {
				_bStored = value;
			}
			get {
				return _bStored;
			}
		}

		private bool _bStored;
		private ILogEntry _entry;
	}
}
