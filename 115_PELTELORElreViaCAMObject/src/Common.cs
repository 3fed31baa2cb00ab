/*
 * Collects static helpers for CAM objects: placement rules, a walk up the object tree to an
 * enclosing device, a motion-device test, and identifier and ASCII checks. It also holds a
 * compiler version manager, fetched from the component system on first use. Placement under a
 * parent is delegated to every registered ICAMObjectPermission implementation, so adding one
 * widens where CAM objects may be created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.LanguageModel;
using Core = PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CAMObject {
	internal static class Common {
		private const int MOTION_DEVICE_TYPE = 4102;
		private static ICompilerVersionManager COMPILER_VERSION_MANAGER;
		public static ICompilerVersionManager CompilerVersionManager {
			get {
				if (COMPILER_VERSION_MANAGER == null)
					COMPILER_VERSION_MANAGER = (ICompilerVersionManager)Core.Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName);
				return COMPILER_VERSION_MANAGER;
			}
		}

		public static bool AcceptsChildObject(Type childObjectType) {
			return true;
		}

		public static bool AcceptsParentObject(IObject parentObj) {
			Core.Components.ComponentManager mgr = Core.Components.ComponentManager.Singleton;
			IEnumerable<Guid> permissions = mgr.PlugInCache.GetTypesFast(typeof(ICAMObjectPermission).ToString(), (Core.Components.VersionConstraint)null);
			// Each registered implementation is instantiated and asked in turn; the first that
			// allows wins, and with none registered the answer is false.
			foreach (Guid gdCurrImpl in permissions) {
				ICAMObjectPermission perm = (ICAMObjectPermission)mgr.CreateInstance(gdCurrImpl);
				if (perm.AllowCreationBelow(parentObj))
					return true;
			}
			return false;
		}

		/// <summary>
		/// indicates whether the given device object dev is a motion device
		/// </summary>
		internal static bool IsMotionDevice(IDeviceObject devObj) {
			Debug.Assert(devObj != null);
			IDeviceObject5 devObj5 = devObj as IDeviceObject5;
			// IDeviceObject5 devices are judged by their identification without simulation; others
			// fall back to the plain identification.
			IDeviceIdentification devIdent = devObj5 != null ? devObj5.DeviceIdentificationNoSimulation : devObj.DeviceIdentification;
			return devIdent.Type == MOTION_DEVICE_TYPE;
		}

		public static bool AcceptsTopLevel(int nProjectHandle) {
			Core.IProject prj = Core.SystemInstances.Engine.Projects.GetProjectByHandle(nProjectHandle);
			// A top-level CAM object is accepted only in a project whose path ends with library,
			// ignoring case; an unknown handle yields false through the null-conditional.
			return prj?.Path.EndsWith("library", StringComparison.OrdinalIgnoreCase) == true;
		}

		public static IDeviceObject FindDeviceObject(IObject obj) {
			if (obj == null)
				return null;
			IMetaObject metaObj = obj.MetaObject;
			return (IDeviceObject)FindParentObjectOfType(typeof(IDeviceObject), metaObj.ProjectHandle, metaObj.ObjectGuid);
		}

		/// <summary>
		/// Starts with the object itself, not its parent, and climbs through ParentObjectGuid until
		/// a type implementing t is found. Reaching an empty Guid ends the walk with null.
		/// </summary>
		public static IObject FindParentObjectOfType(System.Type t, int nProjHandle, Guid gdObj) {
			if (gdObj == Guid.Empty)
				return null;
			IObjectManager om = Core.SystemInstances.ObjectMgr;
			IMetaObjectStub oms = om.GetMetaObjectStub(nProjHandle, gdObj);
			if (ReflectionHelper.CheckImplementsInterface(oms.ObjectType, t.FullName))
				return om.GetObjectToRead(nProjHandle, gdObj).Object;
			return FindParentObjectOfType(t, nProjHandle, oms.ParentObjectGuid);
		}

		/// <summary> If the passed stName is a valid identifier the method returns true </summary>
		/// <param name="stName"> string to check </param>
		/// <returns> true if the passed strings is a valid identifier, false if not</returns>
		public static bool CheckIdentifier(string stName) {
			IScanner scanner = Core.SystemInstances.LanguageModelMgr.CreateScanner(stName,
				true /*bKeywords*/, true /*bReservedWords*/, true /*bOperators*/, true /*bConstants*/);
			Debug.Assert(scanner != null);
			IToken token;
			// A positive match length from the scanner counts as a valid identifier.
			return scanner.Match(TokenType.Identifier, true, out token) > 0;
		}

		public static bool IsASCII(string st) {
			// UTF-8 spends one byte per ASCII character and more on any other, so the counts match
			// only for pure ASCII: abc gives 3 and 3, é gives 2 and 1.
			return System.Text.Encoding.UTF8.GetByteCount(st) == st.Length;
		}
	}
}
