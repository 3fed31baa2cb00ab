using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.TextList;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.PropertyView
{
	/// <summary>
	/// Provides a list with all dynamic text lists. 
	/// </summary>
	public class DynamicTextListProvider
	{
		/// <summary>
		/// Searches all meta objects in the object manager of the project which 
		/// fit the requirements of dynamic text lists. 
		/// Additionally all text lists that are visible in the library manager are 
		/// searched and added to the list (aggregated library).
		/// </summary>
		/// <param name="iProjectHandle">Handle of the project to search (in the object manager)</param>
		/// <param name="gdApp">Guid of the application to serarch for the visible libraries (param for the IReferencedLibrariesSearcher)</param>
		/// <returns>List of all meta object stubs fitting to the dynamic text list requirements.</returns>
		static IMetaObjectStub[] GetAllTextLists(int iProjectHandle, Guid gdApp)
		{
			// Project objects are collected first and library objects after them. The same list
			// can appear more than once; GetDynamicTextLists removes duplicates by name.
			List<IMetaObjectStub> listMetaObjects = new List<IMetaObjectStub>();

			IObjectManager objectManager = SystemInstances.ObjectMgr;
			Guid[] aguList = objectManager.GetAllObjects(iProjectHandle);
			foreach (Guid gdObj in aguList)
			{
				IMetaObjectStub mos = objectManager.GetMetaObjectStub(iProjectHandle, gdObj);
				if (IsRelevantTextList(mos))
					listMetaObjects.Add(mos);
			}

			// Add text lists of the referenced libraries.
			IReferencedLibrariesSearcher searcher =
				  (IReferencedLibrariesSearcher)ComponentManager.Singleton.CreateInstance(REFERENCED_LIBRARIES_SEARCHER);
			// GetDynamicTextLists passes Guid.Empty as the application.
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
					if (IsRelevantTextList(mos))
						listMetaObjects.Add(mos);
				}
			}
			return listMetaObjects.ToArray();
		}

		/// <summary>
		/// Checks the meta object if it is a dynamic text list.
		/// </summary>
		/// <param name="mos">Meta object to check.</param>
		/// <returns>Returns true if the meta object is a dynamic text list.</returns>
		static private bool IsRelevantTextList(IMetaObjectStub mos)
		{
			Debug.Assert(mos != null, "mos != null");

			if (typeof(ITextListObject).IsAssignableFrom(mos.ObjectType))
			{
				// Global text lists are excluded even though they are also ITextListObject.
				if (typeof(IGlobalTextListObject).IsAssignableFrom(mos.ObjectType))
					return false;

				// Make sure that the text list is for application or library
				// by checking the DownloadForVisu property.
				// If the property doesn't exist, accept it for backwards compatibbility.
				ITextListObjectProperty textListProperty =
					mos.GetProperty(TEXTLIST_PROPERTY_TYPEGUID) as ITextListObjectProperty;
				
				// Workaround to set the visibility of a object by the build property (HIDE will work).
                IBuildProperty buildProperty = mos.GetProperty(GUID_BUILDPROPERTY) as IBuildProperty;
                if (buildProperty != null)
                {
                    // Each comma-separated define is trimmed and compared case-insensitively, so
                    // "DEBUG, Hide" hides the list. This runs before the DownloadForVisu check, so
                    // hiding wins even when DownloadForVisu is true.
                    string compilerDefines = buildProperty.CompilerDefines;
                    if (!string.IsNullOrEmpty(compilerDefines))
                    {
                        string[] compilerDefinesSplit = compilerDefines.Split(new char[] { ',' });
                        foreach (string compilerDefine in compilerDefinesSplit)
                        {
                            if (compilerDefine.ToLowerInvariant().Trim().Equals("hide"))
                                return false;
                        }
                    }
                }
				
				if (textListProperty == null || textListProperty.DownloadForVisu == true)
					return true;
				else
					return false;								
			}
			return false;
		}

		/// <summary>
		/// Finds all dynamic text lists, in the primary project and the referenced libraries.
		/// </summary>
		/// <returns>ArrayList which contains the names of the found dynamic text lists.</returns>
		static public ArrayList GetDynamicTextLists()
		{
			ArrayList arr = new ArrayList();
			IProject project = SystemInstances.Engine.Projects.PrimaryProject;

			IMetaObjectStub[] mosList = GetAllTextLists(project.Handle, Guid.Empty);
			foreach (IMetaObjectStub mos in mosList)
			{
				// Each object is loaded only to read its name, and its loaded type is checked
				// again.
				IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
				// Duplicate names are dropped with an ordinal, case-sensitive comparison. The
				// first occurrence wins, so project entries come before library entries of the
				// same name.
				if ((mo.Object is ITextListObject) && (!arr.Contains(mo.Name)))
					arr.Add(mo.Name);
			}
			return arr;
		}

        /// <summary>
        /// The same Guid as REFERENCED_LIBS_SEARCHER in DynamicImagePoolListProvider.
        /// </summary>
        public static readonly Guid REFERENCED_LIBRARIES_SEARCHER = new Guid("{1FC3F153-5BE3-4d1f-B60B-EDCCC30E4745}");
		static readonly Guid TEXTLIST_PROPERTY_TYPEGUID = new Guid("{9DB18249-9FCF-4264-A9DE-410A659A36B3}");
		private static readonly Guid GUID_BUILDPROPERTY = new Guid("{24568A24-C491-472c-A21F-EE5D33859FAB}");
	}
}
