/*
 * Holds one stored recipe value as a string, together with the type class of the variable it
 * belongs to. Recipe creates these with an empty string and the variable's type.
 */
#region Imports

using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;
using System.Xml.Serialization;

#endregion

namespace PELTELOR.ElreVia.RecipeManObject
{
    /// <summary>
    /// Value for the recipe
    /// </summary>
	[TypeGuid("{57D4D5A5-2244-4ADB-B7C3-3E65DA497DCC}"), StorageVersion("3.3.0.0")]
    public class RecipeValue : GenericObject2, IRecipeValue
	{
        #region fields
		/// <summary>
		/// Starts empty, and the setter rejects null, so Value is never null.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.IDeepCloneable), DefaultSerialization("Value")]
		[StorageVersion("3.3.0.0")]
		private string _stVal = string.Empty;
		[DefaultDuplication(DuplicationMethod.IDeepCloneable), DefaultSerialization("Type"), StorageVersion("3.3.0.0")]
		private TypeClass _tc;

        #endregion
        #region IRecipeValue

        #region properties
        /// <summary>
        /// No check ties this to the string in Value; it holds whatever the creator or a later
        /// caller assigned.
        /// </summary>
        public TypeClass Type
        {
            get { return _tc; }
            set { _tc = value; }
        }
        public string Value
        {
            get { return _stVal; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                _stVal = value;
            }
        }

        #endregion

	    #endregion

    }
}
