using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ObjectManager
{
    /// <summary>
    /// Implementation of the <see cref="IGenericObjectServiceFactory"/> interface.
    /// </summary>
    [TypeGuid("{7D29F0A2-55DA-471F-81EE-9C11783C51D7}")]
    public sealed class GenericObjectServiceFactory : IGenericObjectServiceFactory
    {
        #region IGenericObjectServiceFactory Members

        /// <summary>
        /// Create an instance of a generic object service.
        /// </summary>
        /// <param name="type">The type of the objects that are managed by this object service.</param>
        /// <returns>An instance of a generic object service.</returns>
        public IGenericObjectService Create(Type type)
        {
            // A new service is created on every call; nothing is cached, so two calls with the
            // same type return separate instances.
            return new GenericObjectService(type);
        }

        #endregion
    }
}
