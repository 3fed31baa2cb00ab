/*
 * Holds one offset-and-size byte range and tests it for overlap with another range.
 */
namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	class DataRange
	{
		private long _lOffset;
		private long _lSize;

		public DataRange(long lOffset, long lSize)
		{
			_lOffset = lOffset;
			_lSize = lSize;
		}

		/// <summary>
		/// Either start must lie inside the other range, so (4,2) meets (5,3) but not the adjacent
		/// (6,2).
		/// </summary>
		public bool Intersects(long lOffset, long lSize)
		{
			if((_lOffset >= lOffset && _lOffset < (lOffset + lSize)))
			{
				return true;
			}
			else if((lOffset >= _lOffset && lOffset < (_lOffset + _lSize)))
			{
				return true;
			}

			return false;
		}
	}
}
