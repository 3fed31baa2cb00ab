/*
 * The "=" version, which means the same version as the container.
 */
#region Using Directives


#endregion

namespace PELTELOR.ElreVia.LibManEditor
{
	class SameAsContainerVersion : AbstractVersion
	{
		#region Methods (instance, public)
		
		public override string ToString()
		{
			return "=";
		}
		
		#endregion
	}
}
