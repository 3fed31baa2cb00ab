/*
 * Reads library category definitions from an XML file and from every file those categories name as
 * a parent location, collecting them into one table keyed by id, and builds pipe-separated display
 * names by walking parent links. The public parse method creates the shared state (the id table,
 * the set of visited paths and the list of root-file ids) and hands it to the private recursive
 * parser. That parser reads all of a file's own categories before descending into the files they
 * reference. Once every file is read, each non-empty parent id must resolve to a loaded category,
 * or an exception is raised.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

using PELTELOR.ElreVia.ProjectInfoObject;

namespace PELTELOR.ElreVia.ProjectInfoEditor
{
	/// <summary>
	/// Util class for library categories.
	/// </summary>
	internal static class LibraryCategoryUtil
	{
		#region Methods

		/// <summary>
		/// Gets all library categories from the specified xml file.
		/// <param name="stFile">The category file to parse.</param>
		/// <param name="categoriesInRootFile">[out] The category ids defined in the root category file.</param>
		/// <returns>Returns all library categories from the specified xml file.</returns>
		/// </summary>
		public static LibraryCategory[] ParseLibraryCategoriesFile(string stFile, out Guid[] categoriesInRootFile)
		{
			// Keyed by id, so a category defined again in a later file replaces the earlier one
			// and the last parsed definition wins.
			Dictionary<Guid, LibraryCategory> categories = new Dictionary<Guid, LibraryCategory>();
			// Only the keys matter; it serves as a set of normalized paths already parsed.
			Dictionary<string, string> visitedFiles = new Dictionary<string, string>();
			// Receives only ids from the first file, in document order, even when other files
			// redefine them.
			List<Guid> rootCategories = new List<Guid>();
			ParseLibraryCategoriesFile(stFile, true, categories, visitedFiles, rootCategories);
			foreach (LibraryCategory cat in categories.Values)
			{
				// Checked only after all files are read, because a parent may be defined in a file
				// parsed later; an empty parent id marks a top-level category.
				if (cat.ParentCategoryId != Guid.Empty)
					if (!categories.ContainsKey(cat.ParentCategoryId))
						throw new ApplicationException(string.Format("The parent category '{0}' could not be found.", cat.ParentCategoryId.ToString("B")));
			}
			// The result follows dictionary enumeration, so no file or document order is promised.
			LibraryCategory[] foundCats = new LibraryCategory[categories.Count];
			categories.Values.CopyTo(foundCats, 0);
			categoriesInRootFile = rootCategories.ToArray();
			return foundCats;
		}

		/// <summary>
		/// Generates a unique display name for the specified category.
		/// <example>
		/// For example, category 'Userdefined function blocks' with parent category 'Project' would be named 'Project|UserdefinedFB'.
		/// </example> 
		/// </summary>
		/// <param name="categoryId">The id of the category</param>
		/// <param name="allCategories">All existing categories</param>
		/// <returns>Returns unique display name for the specified category.</returns>
		public static string GetDisplayName(Guid categoryId, Dictionary<Guid, LibraryCategory> allCategories)
		{
			if (allCategories == null)
				throw new ArgumentNullException("allCategories");
			StringBuilder category = new StringBuilder();
			// Stops parent cycles: if A's parent is B and B's parent is A, starting at A gives
			// "A", then "B|A", and the loop ends because A was already seen.
			Dictionary<Guid, bool> seenIds = new Dictionary<Guid, bool>();
			seenIds[categoryId] = true;
			LibraryCategory cat;
			// An unknown id leaves cat null, so the loop never runs and the result is empty.
			allCategories.TryGetValue(categoryId, out cat);
			while (cat != null)
			{
				// Each ancestor is prepended with a separator, so names read from the topmost
				// ancestor down to the requested category.
				if (category.Length > 0)
					category.Insert(0, "|");
				category.Insert(0, cat.GetLocalizedName(CultureInfo.CurrentUICulture, true));
				if (cat.ParentCategoryId == Guid.Empty || seenIds.ContainsKey(cat.ParentCategoryId))
					break;
				seenIds[cat.ParentCategoryId] = true;
				// A parent id missing from the table sets cat to null and ends the walk with the
				// partial path built so far.
				allCategories.TryGetValue(cat.ParentCategoryId, out cat);
			}
			return category.ToString();
		}

		/// <summary>
		/// Gets all library categories from the specified xml file.
		/// </summary>
		private static void ParseLibraryCategoriesFile(string stFile, bool bRootFile, Dictionary<Guid, LibraryCategory> categories, Dictionary<string, string> visitedFiles, List<Guid> categoriesInRootFile)
		{
			// solve circular references (e.g. A includes B, B includes A)
			string stFileKey = Path.GetFullPath(stFile).ToLowerInvariant();
			// The key is the full path in lower case, so one file reached through different
			// relative paths or casing is parsed only once.
			if (visitedFiles.ContainsKey(stFileKey))
				return;
			visitedFiles[stFileKey] = stFileKey;

			XmlDocument document = new XmlDocument();
			// With no resolver, loading fetches no external resources such as DTDs or entities.
			document.XmlResolver = null;
			document.Load(stFile);

			List<string> xmlFilesToParse = new List<string>();
			// Only direct child elements named LibraryCategory are read; other nodes are skipped.
			foreach (XmlNode node in document.DocumentElement)
			{
				if (!(node is XmlElement))
					continue;
				if (node.Name != "LibraryCategory")
					continue;
				XmlElement element = (XmlElement)node;
				XmlElement idElement = element["Id"];
				XmlElement versionElement = element["Version"];
				XmlElement parentCategoryElement = element["ParentCategory"];
				XmlElement defaultNameElement = element["DefaultName"];
				XmlElement localizedNamesElement = element["LocalizedNames"];

				// Every schema error is prefixed with the file path, so errors from included files
				// can be traced.
				if (idElement == null)
					throw new XmlSchemaException(string.Format("{0}: {1}", stFile, "The element 'Id' is mandatory."));
				Guid id;
				try
				{
					id = new Guid(idElement.InnerText);
				}
				catch
				{
					throw new XmlSchemaException(string.Format("{0}: {1}", stFile, "The element 'Id' must contain a valid GUID."));
				}

				if (versionElement == null)
					throw new XmlSchemaException(string.Format("{0}: {1}", stFile, "The element 'Version' is mandatory."));
				Version version;
				try
				{
					// System.Version needs at least major and minor parts, so "1.0" parses but "1"
					// raises the schema error.
					version = new Version(versionElement.InnerText);
				}
				catch
				{
					throw new XmlSchemaException(string.Format("{0}: {1}", stFile, "The element 'Version' must contain a valid version number."));
				}

				Guid parentCategoryId;
				string stParentCategoryRelativePath;
				// ParentCategory is optional; when present its Id is mandatory and its Path is
				// optional.
				if (parentCategoryElement != null)
				{
					XmlElement parentIdElement = parentCategoryElement["Id"];
					XmlElement parentPathElement = parentCategoryElement["Path"];
					if (parentIdElement == null)
						throw new XmlSchemaException(string.Format("{0}: {1}", stFile, "The element 'Id' within 'ParentCategory' is mandatory."));
					try
					{
						parentCategoryId = new Guid(parentIdElement.InnerText);
					}
					catch
					{
						throw new XmlSchemaException(string.Format("{0}: {1}", stFile, "The element 'Id' within 'ParentCategory' must contain a valid GUID."));
					}
					if (parentPathElement != null)
						stParentCategoryRelativePath = parentPathElement.InnerText;
					else
						stParentCategoryRelativePath = null;
				}
				else
				{
					parentCategoryId = Guid.Empty;
					stParentCategoryRelativePath = null;
				}

				if (defaultNameElement == null)
					throw new XmlSchemaException(string.Format("{0}: {1}", stFile, "The element 'DefaultName' is mandatory."));
				string stDefaultName = defaultNameElement.InnerText;

				// Stays null unless at least one LocalizedName element is read, so the category
				// can receive null instead of an empty table.
				Hashtable localizedNames = null;
				if (localizedNamesElement != null)
				{
					foreach (XmlNode nodeLocalizedName in localizedNamesElement)
					{
						if (!(nodeLocalizedName is XmlElement))
							continue;
						if (nodeLocalizedName.Name != "LocalizedName")
							continue;
						XmlElement elementLocalizedName = (XmlElement)nodeLocalizedName;

						string stCulture = elementLocalizedName.GetAttribute("Culture");
						string stName = elementLocalizedName.InnerText;
						CultureInfo culture;
						try
						{
							culture = new CultureInfo(stCulture);
						}
						catch
						{
							throw new XmlSchemaException(string.Format("{0}: {1}", stFile, "The attribute 'Culture' within element 'LocalizedName' must contain a valid culture."));
						}
						if (localizedNames == null)
							localizedNames = new Hashtable();
						// Keyed by culture, so a later entry for the same culture replaces the
						// earlier name.
						localizedNames[culture] = stName;
					}
				}

				LibraryCategory newCategory = new LibraryCategory(id, parentCategoryId, stDefaultName, localizedNames, version);
				categories[id] = newCategory;
				if (bRootFile)
					categoriesInRootFile.Add(id);
				// A relative path is combined with the current file's directory, e.g.
				// "..\Common\Cats.xml" inside "C:\Lib\A.xml" becomes "C:\Lib\..\Common\Cats.xml";
				// files are queued and parsed after this loop.
				if (stParentCategoryRelativePath != null)
				{
					if (Path.IsPathRooted(stParentCategoryRelativePath))
						xmlFilesToParse.Add(stParentCategoryRelativePath);
					else
						xmlFilesToParse.Add(Path.Combine(Path.GetDirectoryName(stFile), stParentCategoryRelativePath));
				}
			}

			// parse all xml files we've found as well
			foreach (string stFileToParse in xmlFilesToParse)
				ParseLibraryCategoriesFile(stFileToParse, false, categories, visitedFiles, categoriesInRootFile);
		}
		#endregion

	}
}
