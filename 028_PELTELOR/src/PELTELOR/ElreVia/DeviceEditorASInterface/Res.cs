/*
 * Supplies the out-of-range message text. It looks the text up by name through one resource
 * manager that is built on first access.
 */
namespace PELTELOR.ElreVia.DeviceEditorASInterface
{
	/// <summary>
	/// The messages of the editor pages' checks, read from Res.resx.
	/// </summary>
	internal class Res
	{
		private static global::System.Resources.ResourceManager resourceMan;

		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				// Built once from the resources named after this class in its own assembly, then
				// reused.
				if (object.ReferenceEquals(resourceMan, null))
					resourceMan = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.DeviceEditorASInterface.Res", typeof(Res).Assembly);
				return resourceMan;
			}
		}

		internal static string ErrorValueNotInRange
		{
			// Uses the current UI culture on each read.
			get { return ResourceManager.GetString("ErrorValueNotInRange"); }
		}
	}
}
