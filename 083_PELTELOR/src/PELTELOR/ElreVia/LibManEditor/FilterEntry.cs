/*
 * Holds one visibility rule read from a target-settings section: a category to hide, with
 * exceptions given as categories or library display names. Match first checks whether the library
 * falls under the hidden category through any category's ancestor chain. If it does not, the rule
 * is NotApplicable. If it does, the library is shown when it also falls under a listed
 * show-category or matches a listed show-library, and hidden otherwise.
 */
using System;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor
{
    class FilterEntry
    {
        Guid _hideCategory;
        Guid[] _showCategories;
        string[] _showLibraries;

        internal FilterEntry (PELTELOR.ElreVia.Core.TargetSettings.ITargetSection section)
        {
            if (section == null)
            {
                throw new ArgumentNullException("section");
            }
            // The "hide-category" value must be GUID text; otherwise the Guid constructor throws
            // FormatException.
            _hideCategory = new Guid(section.Settings["hide-category"].DefaultValue.ToString());
            LList<Guid> showCategories  = new LList<Guid>();
            LList<string> showLibraries = new LList<string>();
            // The settings are scanned by index, so any number of "show-category" and
            // "show-library" entries are collected in order. Other names are ignored.
            for (int i = 0; i < section.Settings.Count; ++i)
            {
                if (section.Settings[i].Name == "show-category")
                {
                    showCategories.Add(new Guid(section.Settings[i].DefaultValue.ToString()));
                }
                else if (section.Settings[i].Name == "show-library")
                {
                    showLibraries.Add(section.Settings[i].DefaultValue.ToString());
                }
            }
            _showCategories = showCategories.ToArray();
            _showLibraries  = showLibraries.ToArray();
        }

        internal FilterEntryMatch Match(IManagedLibrary2 library, IManagedLibraryManager2 libraryManager)
        {
            Guid[] categories = library.CategoryIds;
            if (categories == null)
            {
                return FilterEntryMatch.NotApplicable;
            }
            bool hideCategory = false;
            foreach (Guid id in categories)
            {
                PELTELOR.ElreVia.ProjectInfoObject.ILibraryCategory category = libraryManager.GetLibraryCategory(id);
                // The walk climbs parents until GetLibraryCategory returns null. The break leaves
                // only this walk, and the outer loop continues.
                while (category != null)
                {
                    if (category.Id == _hideCategory)
                    {
                        hideCategory = true;
                        break;
                    }
                    category = libraryManager.GetLibraryCategory(category.ParentCategoryId);
                }
            }
            // A library with no category under the hidden one is left to other rules.
            if (!hideCategory)
            {
                return FilterEntryMatch.NotApplicable;
            }

            if (_showCategories != null)
            {
                // Each show-category is checked against every ancestor chain of the library's
                // categories, and the first hit shows the library.
                foreach (Guid id in _showCategories)
                {
                    foreach (Guid libCategory in categories)
                    {
                        PELTELOR.ElreVia.ProjectInfoObject.ILibraryCategory category = libraryManager.GetLibraryCategory (libCategory);
                        while (category != null)
                        {
                            if (category.Id == id)
                            {
                                return FilterEntryMatch.Show;
                            }
                            category = libraryManager.GetLibraryCategory(category.ParentCategoryId);
                        }
                    }
                }
            }

            if (_showLibraries != null)
            {
                foreach (string disp in _showLibraries)
                {
                    string title;
                    AbstractVersion version;
                    string company;
                    Common.ParseDisplayName (disp, out title, out version, out company);

                    // Title and company must match exactly, with case-sensitive string equality.
                    if (library.Title == title && library.Company == company)
                    {
                        // A NewestVersion entry accepts any version of the library. An
                        // ExactVersion entry accepts only an equal Version. Any other version kind
                        // never matches.
                        if (version is NewestVersion || ((version is ExactVersion) && ((ExactVersion)version).ToVersion() == library.Version))
                        {
                            return FilterEntryMatch.Show;
                        }
                    }
                }
            }

            // The library falls under the hidden category and matched no exception.
            return FilterEntryMatch.Hide;
        }
    }
}
