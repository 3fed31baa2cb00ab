using System;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated
{
    [TypeGuid("{1E9011EE-880F-4362-81A5-3A06F7AF69B4}")]
    public class OnlineVarRefCreateArgumentsFactory : IOnlineVarRefCreateArgumentsFactory
    {
        #region IOnlineVarRefCreateArgumentsFactory Members

        /// <summary>
        /// Sets the application stamped onto every later CreateInstance result. Instances created
        /// before this call carry whatever value the field held then.
        /// </summary>
        public void Initialize(Guid gdApplication)
        {
            _gdApplication = gdApplication;
        }

        /// <summary>
        /// Creates an instance of <see cref="IOnlineVarRefCreateArguments"/>.
        /// </summary>
        /// <param name="stVariable">Name of the identifier.</param>
        /// <returns>Instance of <see cref="IOnlineVarRefCreateArguments"/>.</returns>
        public IOnlineVarRefCreateArguments CreateInstance(string stVariable)
        {
            // No result type is attached here.
            return new OnlineVarRefCreateArguments(stVariable, _gdApplication, null);
        }

        /// <summary>
        /// Creates an instance of <see cref="IOnlineVarRefCreateArguments"/>.
        /// </summary>
        /// <param name="stExpression">Name of the expression.</param>
        /// <param name="resultType">Compiled type of the expression.</param>
        /// <returns>Instance of <see cref="IOnlineVarRefCreateArguments"/>.</returns>
        public IOnlineVarRefCreateArguments CreateInstance(string stExpression, ICompiledType resultType)
        {
            // Unlike the single-argument overload, this one keeps the compiled type of the
            // expression.
            return new OnlineVarRefCreateArguments(stExpression, _gdApplication, resultType);
        }

        #endregion

        Guid _gdApplication;
    }
}
