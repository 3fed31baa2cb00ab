/*
 * Abstract store for the library build settings that BuildControl reads on Reload and writes on
 * each edit.
 */
namespace PELTELOR.ElreVia.SFCObject
{
	public abstract class BuildOptionsProvider
	{
		protected BuildOptionsProvider()
		{
		}

		public abstract string LibTitle
		{
			get;
			set;
		}
		public abstract string LibCompany
		{
			get;
			set;
		}
		public abstract string LibVersion
		{
			get;
			set;
		}
		public abstract string LibNamespace
		{
			get;
			set;
		}

		public abstract bool CalcActiveTransOnly
		{
			get;
			set;
		}
	}

}
