/*
 * Loads the unit conversion interface library and locates a project's application object.
 */
using System;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    /// <summary>
    /// Helpers for the conversion interface library
    /// </summary>
	internal static class Utilities
	{
		internal static void LoadUnitConversionInterfaceLibrary(int nProjectHandle, Guid appGuid)
		{
			// Nothing is loaded unless the loader also implements ILibraryLoader6; the load call
			// itself still goes through ILibraryLoader.
			ILibraryLoader6 loader = Common.LibraryLoader as ILibraryLoader6;
			if (loader != null)
			{
				string stLibrary = "Unit Conversion Interfaces, * (Intern)";
				((ILibraryLoader)loader).LoadLibrary(stLibrary, nProjectHandle, appGuid, false);
			}
		}

		private static Guid FindApplicationGuid(int nProjectHandle)
		{
			// Returns the Guid of the first object whose type can be assigned to
			// IApplicationObject, in the order GetAllObjects gives them, or Guid.Empty when there
			// is none.
			foreach (Guid objectGuid in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
			{
				IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
				if (typeof(IApplicationObject).IsAssignableFrom(stub.ObjectType))
					return objectGuid;
			}
			return Guid.Empty;
		}
	}
}
