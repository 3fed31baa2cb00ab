/*
 * Orders option editors by display name, alphabetically and ignoring case, so the settings dialog
 * lists its categories sorted.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.WorkspaceEditor
{
	internal class OptionEditorComparer : IComparer<IOptionEditor>
	{
	    #region IComparer members

        public int Compare(IOptionEditor x, IOptionEditor y)
        {
            return string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
	}
}
