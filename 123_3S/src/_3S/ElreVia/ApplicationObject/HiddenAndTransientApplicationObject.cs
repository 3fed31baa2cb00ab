using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.ApplicationObject
{
	/// <summary>
	/// Hidden application object. This can be used to create applications for internal use. 
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{6C18428F-9489-4435-BFC1-E25CB7497787}")]
	public class HiddenAndTransientApplicationObject : ApplicationObject, ITransientObject, IHiddenObject
	{
		#region Construction

		/// <summary>
		/// Public constructor.
		/// </summary>
		public HiddenAndTransientApplicationObject()
		{
		}
		#endregion

	}
}
