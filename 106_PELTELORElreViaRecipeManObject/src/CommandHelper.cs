/*
 * Holds what the recipe commands share: a command category GUID, a localized command name, and a
 * routine that regenerates an object's GUIDs only when another object of the same type in the
 * project reports the same comparison GUID. The routine first reads objects through the object
 * manager. It opens the target for modification only when it finds a conflict, and it hands that
 * object back through SetObject in a finally block. Failures come back through out parameters
 * rather than as exceptions.
 */
using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.RecipeManObject
{
		#region class CommandHelper
		internal static class CommandHelper
		{
				public static readonly Guid RecipeCommandCategory = new Guid("{737B5CAB-CA01-49B1-B766-1C41D35645DF}");

				public static string UpdateGuidsCommandName
				{
						get
						{
								return Strings.UpdateGuidsCommand_Name;
						}
				}

				/// <summary>
				/// The out values are set to empty first, so they are defined on every path. On
				/// failure, stErrorObj holds the object's dotted full name and stError holds the
				/// exception message.
				/// </summary>
				public static void DoUpdateGuidsIfNecessary(IMetaObjectStub mos, out bool bError, out string stErrorObj, out string stError)
				{
						bError = false;
						stError = String.Empty;
						stErrorObj = String.Empty;

						IMetaObject metaObject = null;
						try
						{
								IMetaObject readOnlyMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
								// This cast, and the same cast on each compared object, throws if
								// the object does not implement IUpdateableGuids. The catch below
								// reports that as an error for this object.
								IUpdateableGuids updateableObject = (IUpdateableGuids)readOnlyMetaObject.Object;

								Guid guidCurrent = updateableObject.GetComparisonGuid();

								// ensure that the guid does not exist for another object of the same kind in the project
								bool bConflict = false;
								foreach (Guid guidObj in SystemInstances.ObjectMgr.GetAllObjects(mos.ProjectHandle))
								{
										IMetaObjectStub mosTest = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, guidObj);
										// Only objects of exactly the same type are compared, and
										// the object itself is skipped. The first match ends the
										// scan.
										if (mosTest.ObjectType == mos.ObjectType && guidObj != mos.ObjectGuid)
										{
												IMetaObject objTestReadOnly = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, guidObj);
												IUpdateableGuids objTestUpdate = (IUpdateableGuids)objTestReadOnly.Object;

												if (guidCurrent == objTestUpdate.GetComparisonGuid())
												{
														bConflict = true;
														break;
												}
										}
								}

								if (bConflict)
								{
										metaObject = SystemInstances.ObjectMgr.GetObjectToModify(mos.ProjectHandle, mos.ObjectGuid);
										Debug.Assert(metaObject != null);
										IUpdateableGuids updateableObjectModifyable = (IUpdateableGuids)metaObject.Object;
										updateableObjectModifyable.UpdateGuids();
								}
						}
						catch (Exception e)
						{
								bError = true;
								stErrorObj = SystemInstances.ObjectMgr.GetDottedFullName(mos.ProjectHandle, mos.ObjectGuid);
								stError = e.Message;
						}
						finally
						{
								if (metaObject != null)
								{
										// This runs even when UpdateGuids throws, so an object
										// opened for modification is handed back in every case.
										SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
								}
						}
				}
		}
		#endregion
}
