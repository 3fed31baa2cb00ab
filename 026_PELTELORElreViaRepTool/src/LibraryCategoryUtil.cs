/*
 * Loads library category definitions from an XML file and from every file it names as a parent
 * category path, and builds one category object per Id through a plug-in type found by a fixed
 * GUID. After all files are read, each parent Id is checked against the collected set. The objects
 * are then returned as an array of that plug-in type, together with the Ids defined directly in
 * the root file. The public overload seeds shared dictionaries and a list that the private
 * recursive overload fills. GetDisplayName later follows parent links through such a dictionary to
 * build a '|' separated path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using System.IO;
using System.Text;
using System.Globalization;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ProjectInfoObject;

namespace PELTELOR.ElreVia.RepTool
{
	static class LibraryCategoryUtil
	{
		/// <summary>
		/// Throws ApplicationException if any parent Id is defined in none of the parsed files. The
		/// result's element type is the plug-in type, so callers can cast it to a typed array.
		/// </summary>
		public static Array ParseLibraryCategoriesFile(string stFile, out Guid[] categoriesInRootFile)
		{
			Dictionary<Guid, ILibraryCategory> categories = new Dictionary<Guid, ILibraryCategory>();
			Dictionary<string, string> visitedFiles = new Dictionary<string, string>();
			List<Guid> lstCategoriesInRootFile = new List<Guid>();
			ParseLibraryCategoriesFile(stFile, true, categories, visitedFiles, lstCategoriesInRootFile);

			// The parent check runs only after every file is parsed, because a parent may be
			// defined in an included file that is read later.
			foreach (ILibraryCategory cat in categories.Values)
				if (cat.ParentCategoryId != Guid.Empty && !categories.ContainsKey(cat.ParentCategoryId))
					throw new ApplicationException(String.Format("The parent category '{0}' could not be found.", cat.ParentCategoryId.ToString("B")));

			// do not use ICollection.CopyTo() below because it does not work
			// when executing this tool with "plugins=*" on the command line!
            Array resultArray = Array.CreateInstance(ComponentManager.Singleton.GetPlugInType(new Guid("{AECB3560-8A8A-40ab-9E88-42F4B333AF8B}"), true), categories.Count);
			// The element order follows the dictionary's enumeration and is not guaranteed to
			// match the order in the files.
			new ArrayList(categories.Values).CopyTo(resultArray);
			categoriesInRootFile = lstCategoriesInRootFile.ToArray();
			return resultArray;
		}

		/// <summary>
		/// Builds the name from leaf to root by inserting each name at the front. For example, C
		/// with parent B with parent A gives "A|B|C". An Id not in the dictionary gives "", and a
		/// missing parent ends the path early.
		/// </summary>
		public static string GetDisplayName(Guid categoryId, Dictionary<Guid, ILibraryCategory> allCategories)
		{
			if (allCategories == null)
				throw new ArgumentNullException("allCategories");

			StringBuilder sb = new StringBuilder();
			Dictionary<Guid, bool> seenIds = new Dictionary<Guid, bool>();
			// The start Id is marked as seen, so a category that is its own parent stops after one
			// name. A longer cycle stops at the first repeated Id.
			seenIds[categoryId] = true;
			ILibraryCategory childCat;
			allCategories.TryGetValue(categoryId, out childCat);
			while (childCat != null)
			{
				if (sb.Length > 0)
					sb.Insert(0, "|");
				sb.Insert(0, childCat.GetLocalizedName((CultureInfo)CultureInfo.CurrentUICulture, true));
				if (childCat.ParentCategoryId == Guid.Empty || seenIds.ContainsKey(childCat.ParentCategoryId))
					break;
				seenIds[childCat.ParentCategoryId] = true;
				// If the parent is missing, TryGetValue sets childCat to null and the loop ends.
				allCategories.TryGetValue(childCat.ParentCategoryId, out childCat);
			}
			return sb.ToString();
		}

		private static void ParseLibraryCategoriesFile(string stFile, bool bRootFile, Dictionary<Guid, ILibraryCategory> categories, Dictionary<string, string> visitedFiles, List<Guid> categoriesInRootFile)
		{
			// The key is the full path in lower case, so different spellings of the same file are
			// parsed once. This also ends include cycles.
			string stFileKey = Path.GetFullPath(stFile).ToLowerInvariant();
			if (visitedFiles.ContainsKey(stFileKey))
				return;
			// The file is marked before it is parsed, so a file that includes itself, directly or
			// through other files, returns at once.
			visitedFiles[stFileKey] = stFileKey;

			XmlDocument doc = new XmlDocument();
			doc.Load(stFile);

			List<string> lstIncludedFiles = new List<string>();
			// Only direct LibraryCategory element children are read, and any other nodes are
			// skipped.
			foreach (XmlNode node in doc.DocumentElement)		// root = "LibraryCategories"
			{
				if (!(node is XmlElement) || node.Name != "LibraryCategory")
					continue;
				XmlElement elem = (XmlElement)node;
				XmlElement elemId = elem["Id"];
				XmlElement elemVersion = elem["Version"];
				XmlElement elemParentCat = elem["ParentCategory"];
				XmlElement elemDefaultName = elem["DefaultName"];
				XmlElement elemLocalizedNames = elem["LocalizedNames"];

				// Id, Version and DefaultName are required. A missing or unparsable value becomes
				// an XmlSchemaException that is prefixed with the file path.
				if (elemId == null)
					throw new System.Xml.Schema.XmlSchemaException(String.Format("{0}: {1}", stFile, "The element 'Id' is mandatory."));
				Guid stId;
				try
				{
					stId = new Guid(elemId.InnerText);
				}
				catch
				{
					throw new System.Xml.Schema.XmlSchemaException(String.Format("{0}: {1}", stFile, "The element 'Id' must contain a valid GUID."));
				}
				if (elemVersion == null)
					throw new System.Xml.Schema.XmlSchemaException(String.Format("{0}: {1}", stFile, "The element 'Version' is mandatory."));
				Version version;
				try
				{
					version = new Version(elemVersion.InnerText);
				}
				catch
				{
					throw new System.Xml.Schema.XmlSchemaException(String.Format("{0}: {1}", stFile, "The element 'Version' must contain a valid version number."));
				}
				Guid stParentCatId;
				string stParentCatIncludePath;
				// Without ParentCategory, the parent is Guid.Empty, which the parent check and
				// GetDisplayName treat as a top-level category.
				if (elemParentCat != null)
				{
					XmlElement elemParentCatId = elemParentCat["Id"];
					XmlElement elemParentCatIncludePath = elemParentCat["Path"];

					if (elemParentCatId == null)
						throw new System.Xml.Schema.XmlSchemaException(String.Format("{0}: {1}", stFile, "The element 'Id' within 'ParentCategory' is mandatory."));
					try
					{
						stParentCatId = new Guid(elemParentCatId.InnerText);
					}
					catch
					{
						throw new System.Xml.Schema.XmlSchemaException(String.Format("{0}: {1}", stFile, "The element 'Id' within 'ParentCategory' must contain a valid GUID."));
					}

					if (elemParentCatIncludePath != null)
						stParentCatIncludePath = elemParentCatIncludePath.InnerText;
					else
						stParentCatIncludePath = null;
				}
				else
				{
					stParentCatId = Guid.Empty;
					stParentCatIncludePath = null;
				}
				if (elemDefaultName == null)
					throw new System.Xml.Schema.XmlSchemaException(String.Format("{0}: {1}", stFile, "The element 'DefaultName' is mandatory."));
				
				string stDefaultName = elemDefaultName.InnerText;
				Hashtable localizedNames = null;
				if (elemLocalizedNames != null)
				{
					foreach (XmlNode localizedName in elemLocalizedNames)
					{
						if (!(localizedName is XmlElement) || localizedName.Name != "LocalizedName")
							continue;
						XmlElement elemLocalizedName = (XmlElement)localizedName;
						string stCulture = elemLocalizedName.GetAttribute("Culture");
						string stLocalizedName = elemLocalizedName.InnerText;

						CultureInfo ci;
						try
						{
							ci = new CultureInfo(stCulture);
						}
						catch
						{
							throw new System.Xml.Schema.XmlSchemaException(String.Format("{0}: {1}", stFile, "The attribute 'Culture' within element 'LocalizedName' must contain a valid culture."));
						}

						// If the same culture appears more than once, the later name overwrites
						// the earlier one.
						if (localizedNames == null)
							localizedNames = new Hashtable();
						localizedNames[ci] = stLocalizedName;
					}
				}

				// The constructor is looked up by its exact five-parameter signature: two Guids,
				// string, Hashtable and Version.
				Type catType = ComponentManager.Singleton.GetPlugInType(new Guid("{AECB3560-8A8A-40ab-9E88-42F4B333AF8B}"), true);
				Debug.Assert(catType != null);
				ConstructorInfo ctor = catType.GetConstructor(new Type[] { 
					typeof(Guid),				// GUID of this category
					typeof(Guid),				// GUID of parent category
					typeof(string),				// default name
					typeof(Hashtable),			// localized names
					typeof(Version) });	// version of the category
				ILibraryCategory cat = (ILibraryCategory)ctor.Invoke(new object[] {		// creates a new ILibraryCategory object
					stId,								// GUID of this category
					stParentCatId,						// GUID of parent category (can be Guid.Empty)
					stDefaultName,						// default name
					localizedNames,						// localized names (can be null) as name/value pairs where name is of type CultureInfo and value of type string
					version });							// version of the category
				// A later duplicate Id, in this file or another, replaces the earlier object. In
				// the root file, each duplicate is added to the root list again.
				categories[stId] = cat;					// store it into the global dictionary
				if (bRootFile)
					categoriesInRootFile.Add(stId);		// remember categories which are directly in the root file
				// A relative path is resolved against the including file's folder. For example,
				// "common\base.xml" included from "C:\cats\root.xml" resolves to
				// "C:\cats\common\base.xml".
				if (stParentCatIncludePath != null)
				{
					if (Path.IsPathRooted(stParentCatIncludePath))
						lstIncludedFiles.Add(stParentCatIncludePath);
					else
						lstIncludedFiles.Add(Path.Combine(Path.GetDirectoryName(stFile), stParentCatIncludePath));
				}
			}

			// Included files are parsed only after the whole current file, depth first, with
			// bRootFile false so their categories are left out of the root list.
			foreach (string stIncludedFile in lstIncludedFiles)
			{
				ParseLibraryCategoriesFile(stIncludedFile, false, categories, visitedFiles, categoriesInRootFile);
			}
		}
	}
}
