/*
 * Holds the upper and lower bounds of a recipe variable as strings, together with the type class
 * they apply to. Nothing is validated or parsed here: either bound may be any string or null, and
 * they are not checked against each other or against the type. When the boundaries are assigned to
 * a RecipeVariable, that variable overwrites Type whenever its resolved type class changes.
 */
#region Imports

using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.LibManObject;
using System.Xml.Serialization;

#endregion

namespace PELTELOR.ElreVia.RecipeManObject
{
	/// <summary>
	/// Represents the boundaries of a recipevariable
	/// </summary>
	[TypeGuid("{27F9AF88-23E7-4A13-82AA-C97C4E06A71A}"), StorageVersion("3.3.0.0")]
	public class RecipeVariableBoundaries : GenericObject2, IRecipeVariableBoundaries
	{
	    #region  fields
		[DefaultDuplication(DuplicationMethod.IDeepCloneable),
		DefaultSerialization("UpperBound"), StorageVersion("3.3.0.0")]
        private String _upperBound;
		[DefaultDuplication(DuplicationMethod.IDeepCloneable),
		DefaultSerialization("LowerBound"), StorageVersion("3.3.0.0")]
		private String _lowerBound;
		[DefaultDuplication(DuplicationMethod.IDeepCloneable),
		DefaultSerialization("Type"), StorageVersion("3.3.0.0")]
		private TypeClass _type;
        #endregion

        #region ctor
        /// <summary>
        /// Used by RecipeVariable.CreateBoundaries to start with the variable's current type; both
        /// bounds stay null.
        /// </summary>
        public RecipeVariableBoundaries(TypeClass tc)
        {
            _type=tc;
        }
        /// <summary>
        /// Leaves the type at its default value and both bounds null.
        /// </summary>
        public RecipeVariableBoundaries()
        {
        }
        #endregion

        #region IRecipeVariableBoundaries

        #region properties
        public string UpperBound
        {
            get { return _upperBound;}
            set { _upperBound = value;}
        }


        public string LowerBound
        {
            get { return _lowerBound; }
            set { _lowerBound = value; }
        }
	    #endregion

        #region Type

        public TypeClass Type
        {
            get { return _type; }
            set { _type = value; }
        }

        #endregion
    }

	#endregion

}
