/*
 * Orders library-browser tree nodes first by node type and then by their text, using
 * case-insensitive ordinal comparisons throughout.
 */
using System;

using System.Collections;

namespace PELTELOR.ElreVia.LibManEditor
{
    class LibraryBrowserComparer : IComparer
    {
        public static readonly LibraryBrowserComparer Singleton = new LibraryBrowserComparer();

        #region IComparer Members

        /// <summary>
        /// When x is a category node, it sorts after any node of another type. A title-company node
        /// sorts before categories and after every other type. Version and title-version-company
        /// nodes sort before any node of another type. An x of any other type compares equal to
        /// everything.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (x is LibraryCategoryNode)
            {
                if (y is LibraryCategoryNode)
                {
                    return string.Compare(((LibraryCategoryNode)x).Category, ((LibraryCategoryNode)y).Category, StringComparison.OrdinalIgnoreCase);
                }
                return 1;
            }
            else if (x is LibraryTitleCompanyNode)
            {
                if (y is LibraryCategoryNode)
                {
                    return -1;
                }
                else if (y is LibraryTitleCompanyNode)
                {
                    // Titles are compared first; the company text only decides between equal titles.
                    int titleResult = string.Compare(((LibraryTitleCompanyNode)x).Title, ((LibraryTitleCompanyNode)y).Title, StringComparison.OrdinalIgnoreCase);
                    return titleResult != 0 ? titleResult : string.Compare(((LibraryTitleCompanyNode)x).Company,
                        ((LibraryTitleCompanyNode)y).Company, StringComparison.OrdinalIgnoreCase);
                }
                return 1;
            }
            else if (x is LibraryVersionNode)
            {
                if (y is LibraryVersionNode) 
                {
                    string xVer = ((LibraryVersionNode)x).Version;
                    string yVer = ((LibraryVersionNode)y).Version;
                    // A "*" version is compared as "A", which puts it after versions that start
                    // with a digit. For example, against "3.5" the comparison is 'A' (65) with '3'
                    // (51). Left unchanged, '*' (42) would sort first.
                    if (xVer == "*") xVer = "A";
                    if (yVer == "*") yVer = "A";

                    return string.Compare(xVer, yVer, StringComparison.OrdinalIgnoreCase);
                }
                return -1;
            }
            else if (x is LibraryTitleVersionCompanyNode)
            {
                if (y is LibraryTitleVersionCompanyNode)
                {
                    int titleResult = string.Compare(((LibraryTitleVersionCompanyNode)x).Title, ((LibraryTitleVersionCompanyNode)y).Title, StringComparison.OrdinalIgnoreCase);
                    // Equal titles fall back to the version followed directly by the company, so
                    // version 1.0 with company X is compared as "1.0X".
                    return titleResult != 0 ? titleResult : string.Compare(((LibraryTitleVersionCompanyNode)x).Version + ((LibraryTitleVersionCompanyNode)x).Company,
                        ((LibraryTitleVersionCompanyNode)y).Version + ((LibraryTitleVersionCompanyNode)y).Company, StringComparison.OrdinalIgnoreCase);
                }
                return -1;
            }
            return 0;
        }

        #endregion
    }
}
