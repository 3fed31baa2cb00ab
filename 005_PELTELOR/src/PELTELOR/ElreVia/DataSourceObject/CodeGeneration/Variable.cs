using PELTELOR.ElreVia.Core.LanguageModel;
using System.Diagnostics;

namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
{
	/// <summary>
	/// Holds information about a variable to be declared in a generated struct/union
	/// </summary>
	internal class Variable
	{
	    #region public Variable(string name, IType type, VarFlag flags)
		/// <summary>
		/// Variable constructor.
		/// </summary>
        /// <param name="name">The name of the variable.</param>
        /// <param name="type">The type of the variable.</param>
        /// <param name="flags">The flags of the variable</param>
        public Variable(string name, IType type, VarFlag flags)
		{
			// These checks run only in debug builds, so a release build accepts a null name or
			// type.
			Debug.Assert(name != null, "Argument \"name\" is null.");
			Debug.Assert(type != null, "Argument \"type\" is null.");
            _name = name;
            _type = type;
            // Keeps only the bits in VarFlag.SignificantFlags. Both branches give the same result
            // as masking, so any bit outside the mask is dropped.
            _flags = ((flags & VarFlag.SignificantFlags) == flags) ? flags : flags & VarFlag.SignificantFlags;

        }
		#endregion
	    #region private properties
        private readonly string _name;
        private readonly IType _type;
		private readonly VarFlag _flags;
        #endregion
        #region public properties
        #region public string Name
	    /// <summary>
		/// Returns the name of the variable as defined in source code.
		/// </summary>
        public string Name
        {
            get { return _name; }

        }
        #endregion
        #region public IType Type
        /// <summary>
		/// Returns the type of the variable.
		/// </summary>
        public IType Type
        {
            get { return _type; }
        }
        #endregion
        #region public VarFlag Flags
        /// <summary>
		/// Returns  a combination of all flags.
		/// </summary>
        public VarFlag Flags
        {
            get { return _flags; }
        }
        #endregion
        #endregion
    }
}
