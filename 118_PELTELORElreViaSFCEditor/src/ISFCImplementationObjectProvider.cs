using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.SFCObject;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// Gives the SFC implementation held by an object (the SFC body of a POU or of an action).
	/// </summary>
	public interface ISFCImplementationObjectProvider
	{
		ISFCImplementationObject GetSFCImplementationObject(IObject obj);
	}
}
