/*
 * Expert-mode flag kept in a static field, so every instance shares one value.
 */
namespace PELTELOR.ElreVia.Ethercat
{
	public class Expertmode
	{
		private static bool bstate;
		public bool bExpertstate
		{
			set{bstate = value;}
			get{return bstate;}
		}
	}
}
