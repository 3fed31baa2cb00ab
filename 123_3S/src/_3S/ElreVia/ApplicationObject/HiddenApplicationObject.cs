using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ApplicationObject
{
	/// <summary>
	/// Hidden application object. This can be used to create applications for internal use. 
	/// </summary>
	[StorageVersion("3.5.0.0")]
	[TypeGuid("{B6BB8495-F8DE-43C6-B51E-F5AE5811EAE0}")]
	public class HiddenApplicationObject : ApplicationObject, Core.Objects.IHiddenObject
	{
		#region Construction

		/// <summary>
		/// Public constructor.
		/// </summary>
		public HiddenApplicationObject()
		{
		}
		#endregion

	}
}
