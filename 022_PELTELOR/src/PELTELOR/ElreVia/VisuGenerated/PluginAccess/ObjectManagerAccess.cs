/*
 * Static pass-throughs to the object manager for listing a project's object GUIDs, reading an
 * object's stub and opening an object for reading; the private constructor prevents instances.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisuGenerated.PluginAccess
{
	internal sealed class ObjectManagerAccess
	{

		internal static System.Guid[] GetAllObjects(int iProjectHandle)
		{
			return SystemInstances.ObjectMgr.GetAllObjects(iProjectHandle);
		}

		internal static IMetaObjectStub GetMetaObjectStub(int nProjectHandle, System.Guid objectGuid)
		{
			return SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
		}

		internal static IMetaObject GetObjectToRead(int nProjectHandle, System.Guid objectGuid)
		{
			return SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
		}

		private ObjectManagerAccess()
		{

		}
	}
}
