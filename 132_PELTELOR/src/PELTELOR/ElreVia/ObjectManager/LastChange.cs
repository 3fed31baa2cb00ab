/*
 * Records when something last changed and how many changes there were. Equals compares both
 * values, so two snapshots differ after an Update even if the clock reading is unchanged.
 */
using System;

namespace PELTELOR.ElreVia.ObjectManager
{
	internal class LastChange
	{
		private DateTime	_dtTime		= DateTime.MinValue;
		private int			_nModCount	= 0;

		internal DateTime Time			{ get { return _dtTime; } }
		internal int ModCount			{ get { return _nModCount; } }

		internal void Update()
		{
			_dtTime = DateTime.Now;
			_nModCount++;
		}

		public override bool Equals(object obj)
		{
			LastChange lc = obj as LastChange;

			return lc != null 
				&& Time == lc.Time
				&& ModCount == lc.ModCount;
		}

		public override int GetHashCode()
		{
			return _dtTime.GetHashCode() ^ _nModCount.GetHashCode();
		}
	}
}
