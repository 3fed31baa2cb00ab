/*
 * Hands out consecutive ids from 0, and each NextId read advances the counter.
 */
namespace PELTELOR.ElreVia.Logging
{
	public class IdManager
	{
		public const int InvalidId = -1;

		private int _iNextId;
		public int NextId
		{
			get { return _iNextId++; }
		}
	}
}
