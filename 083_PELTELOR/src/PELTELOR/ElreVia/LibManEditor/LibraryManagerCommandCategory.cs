/*
 * Defines the menu category that groups the library manager commands, with its display name and
 * description read from localized resources. TypeGuid reads the GUID from this class's own
 * TypeGuid attribute, so commands can report the category without repeating the literal.
 */
using System;

namespace PELTELOR.ElreVia.LibManEditor
{
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.Commands;

    [TypeGuid("{AD0B4C59-2BDC-4c59-AF24-0347972CC4E8}")]
    public class LibraryManagerCommandCategory : ICommandCategory
    {
        #region ICommandCategory Members

        public string Description
        {
            get 
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), 
                                                                        "LibraryManagerCommandCategory_Description");
            }
        }

        public string Text
        {
            get 
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), 
                                                                        "LibraryManagerCommandCategory_Name");
            }
        }
        #endregion
        public static Guid TypeGuid
        {
            get
            {
                // Reflection runs on each call. Index 0 relies on the TypeGuid attribute being
                // present on this class; without it the lookup throws.
                return ((TypeGuidAttribute)typeof(LibraryManagerCommandCategory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
            }
        }
    }
}
