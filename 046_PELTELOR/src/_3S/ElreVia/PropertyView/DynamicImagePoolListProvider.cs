using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.ImagePool;

namespace PELTELOR.ElreVia.PropertyView
{
	/// <summary>
	/// Provides a list with all dynamic image pools. 
	/// </summary>
	public class DynamicImagePoolListProvider
	{
		/// <summary>
		/// Searches all meta objects in the object manager of the project which 
		/// fit the requirements of dynamic image pools. 
		/// Additionally all image pools that are visible in the library manager are 
		/// searched and added to the list (aggregated library).
		/// </summary>
		/// <param name="iProjectHandle">Handle of the project to search (in the object manager)</param>
		/// <param name="gdApp">Guid of the application to serarch for the visible libraries (param for the IReferencedLibrariesSearcher)</param>
		/// <returns>List of all meta object stubs fitting to the dynamic image pool requirements.</returns>
		static IMetaObjectStub[] GetAllImagePools(int iProjectHandle, Guid gdApp)
		{
			// Project objects are collected first and library objects after them. Duplicates are
			// removed by name in GetDynamicImagePools.
			List<IMetaObjectStub> listMetaObjects = new List<IMetaObjectStub>();

			IObjectManager objectManager = SystemInstances.ObjectMgr;
			Guid[] aguList = objectManager.GetAllObjects(iProjectHandle);
			foreach (Guid gdObj in aguList)
			{
				IMetaObjectStub mos = objectManager.GetMetaObjectStub(iProjectHandle, gdObj);
				if (IsRelevantImagePool(mos))
					listMetaObjects.Add(mos);
			}

			// Add image pools of the referenced libraries.
			IReferencedLibrariesSearcher searcher =
				  (IReferencedLibrariesSearcher)ComponentManager.Singleton.CreateInstance(REFERENCED_LIBS_SEARCHER);
			// GetDynamicImagePools passes Guid.Empty as the application.
			searcher.Initialize(iProjectHandle, gdApp);
			IProject[] allLibraryProjects = searcher.AllLibraryProjects;
			foreach (IProject project in allLibraryProjects)
			{
				Guid[] aguLibraryList =
					 SystemInstances.ObjectMgr.GetAllObjects(project.Handle);
				foreach (Guid gdObj in aguLibraryList)
				{
					IMetaObjectStub mos =
					SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, gdObj);
					if (IsRelevantImagePool(mos))
						listMetaObjects.Add(mos);
				}
			}
			return listMetaObjects.ToArray();
		}

		/// <summary>
		/// Checks the meta object if it is a dynamic image pool.
		/// </summary>
		/// <param name="mos">Meta object to check.</param>
		/// <returns>Returns true if the meta object is a dynamic image pool.</returns>
		static private bool IsRelevantImagePool(IMetaObjectStub mos)
		{
			Debug.Assert(mos != null, "mos != null");

			// Both conditions are required. Type.Name has no namespace, and any other type
			// implementing IImagePoolObject under a different name is excluded.
			if (typeof(IImagePoolObject).IsAssignableFrom(mos.ObjectType) &&
				mos.ObjectType.Name.Equals(s_ImagePoolTypeName))
				return true;
			else
				return false;
		}

		/// <summary>
		/// Finds all dynamic image pools, in the primary project and the referenced libraries.
		/// </summary>
		/// <returns>ArrayList which contains the names of the found dynamic image pools.</returns>
		static public ArrayList GetDynamicImagePools()
		{
			ArrayList arr = new ArrayList();
			IProject project = SystemInstances.Engine.Projects.PrimaryProject;

			IMetaObjectStub[] mosList = GetAllImagePools(project.Handle, Guid.Empty);
			foreach (IMetaObjectStub mos in mosList)
			{
				// Duplicate names are dropped with an ordinal comparison, and the first occurrence
				// wins, so project pools come before library pools.
				IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
				if ((mo.Object is IImagePoolObject) && (!arr.Contains(mo.Name)))
					arr.Add(mo.Name);
			}
			return arr;
		}

		/// <summary>
		/// The same Guid as REFERENCED_LIBRARIES_SEARCHER in DynamicTextListProvider.
		/// </summary>
		public static readonly Guid REFERENCED_LIBS_SEARCHER = new Guid("{1FC3F153-5BE3-4d1f-B60B-EDCCC30E4745}");
		private const String s_ImagePoolTypeName = "ImagePoolObject";
	}
}
