#region Using Directives

using System;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

#endregion Using Directives

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>
    /// 	Defines the command category for ElreVia frame. 
    /// </summary> 
    [TypeGuid("{1260DD67-6E1D-4e7b-BB9F-351070E52587}")]
    public class FdtCommandCategory : ICommandCategory
    {
        #region ICommandCategory Members

        /// <summary>
        /// Returns the description of the command category. The description can be shown in
        /// the user interface.
        /// </summary>
        public string Description
        {
            get { return Strings.CommandFdtCategory; }
        }

        /// <summary>
        /// Returns the name of the command category. The name of the category can be shown in
        /// the user interface.
        /// </summary>
        public string Text
        {
            // Text and Description return the same string, so the category name and its
            // description are always identical.
            get { return Strings.CommandFdtCategory; }
        }

        #endregion ICommandCategory Members

        #region Static Members

        /// <summary>
        /// Returns the GUID of the command category.
        /// </summary>
        public static Guid Guid
        {
            // Read from this class's own TypeGuid attribute, so it always matches the registered
            // GUID. Removing the attribute makes the [0] index throw.
            get { return ((TypeGuidAttribute)typeof(FdtCommandCategory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid; }
        }

        #endregion Static Members
    }
}
