using System;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.VisuGenerated.Visualisation;

namespace PELTELOR.ElreVia.VisuGenerated.VisualElement.TypeNode
{
    /// <summary>
    /// A TypeNodePathComponent that belongs to a typenode that
    /// represents a user defined datatype.
    /// </summary>
    sealed class UserDefinedTypeNodePathComponent : TypeNodePathComponent, IUserDefinedTypeNodePathComponent
    {
        private string _stClassName;//!< full qualified classname
        private TypeNodePathComponent[] _values;//!< children

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="stPath">Current path.</param>
        /// <param name="stClassName">Full qualified class name.</param>
        /// <param name="values">Array of children.</param>
        internal UserDefinedTypeNodePathComponent(string stPath, string stClassName, TypeNodePathComponent[] values)
            :base(stPath, null)
        {
            _stClassName=stClassName;
            _values=values;
        }

        /// <summary>
        /// Full qualified class name of the class of the TypeNode this component is dependent of.
        /// </summary>
        public string ClassName
        {
            get { return _stClassName; }
        }

        /// <summary>
        /// Array of all children.
        /// </summary>
        public ITypeNodePathComponent[] Values
        {
            // Returns the stored array through array covariance. Writing an element that is not a
            // TypeNodePathComponent through this view throws ArrayTypeMismatchException.
            get { return _values; }
        }

    }
}
