using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.ObjectManager
{
    /// <summary>
    /// Manger of registered <see cref="IObjectFactory"/>s.
    /// </summary>
    internal class ObjectFactoryManager : IObjectFactoryManager
    {
        /// <summary>
        /// Array of all registered <see cref="ObjectFactory"/>s.
        /// </summary>
        private IObjectFactory[] _factories = null;

        /// <summary>
        /// Dictionary of all registered <see cref="ObjectFactory"/>s with type Guid as key.
        /// </summary>
        private LDictionary<Guid, IObjectFactory> _factoriesByTypeGuid = null;

        #region IObjectFactoryManager Members
        /// <summary>
        /// Gets array of all registered <see cref="ObjectFactory"/>s.
        /// </summary>
        public IObjectFactory[] Factories
        {
            get
            {
                // The factories are discovered on first use. Initialize rebuilds both the array
                // and the Guid dictionary.
                if (_factories == null)
                {
                    Initialize();
                }
                return _factories;
            }
        }

        /// <summary>
        /// Gets all registered <see cref="IObjectFactory"/>s whose <see cref="ObjectFactory.ObjectType"/> is
        /// compatible with the type named by the input <see cref="String"/>.
        /// </summary>
        /// <param name="stObjectItf"><see cref="String"/> with type which should be assignable from desired  <see cref="ObjectFactory.ObjectType"/>.</param>
        /// <returns>Array of filtered <see cref="IObjectFactory"/>s.</returns>
        public IObjectFactory[] GetFactories(string stObjectItf)
        {
            if (stObjectItf == null)
            {
                throw new ArgumentNullException("stObjectItf");
            }
            if (_factories == null)
            {
                Initialize();
            }
            LList<IObjectFactory> listFactories = new LList<IObjectFactory>();
            foreach (IObjectFactory factory in _factories)
            {
                try
                {
                    // The match is made on the type name string, so the caller needs no loaded
                    // Type.
                    if (ReflectionHelper.IsAssignableFrom(stObjectItf, factory.ObjectType))
                    {
                        listFactories.Add(factory);
                    }
                }
                catch
                {
                    // A factory whose type check throws is left out of the result, and the rest of
                    // the query still runs.
                    continue;
                }
            }
            return listFactories.ToArray();
        }

        /// <summary>
        /// Gets all registered <see cref="IObjectFactory"/>s which contain <see cref="ObjectFactory.ObjectType"/> which
        /// is assignable to the input <see cref="Type"/>. Factories with <see cref="ObjectFactory.ObjectType"/> exactly equal
        /// to the input type are in front of others in result array.
        /// </summary>
        /// <param name="typeObject"><see cref="Type"/> which should be assignable from desired <see cref="ObjectFactory.ObjectType"/> 
        /// or be equal to <see cref="ObjectFactory.ObjectType"/>.</param>
        /// <returns>Array of filtered <see cref="IObjectFactory"/>s.</returns>
        public IObjectFactory[] GetFactories(Type typeObject)
        {
            if (typeObject == null)
            {
                throw new ArgumentNullException("typeObject");
            }
            if (_factories == null)
            {
                Initialize();
            }
            // Exact matches and assignable matches go into separate lists, so exact ones can come
            // first. For example, registry order A(exact), B(derived), C(exact) gives A, C, B.
            LList<IObjectFactory> listFactoriesSame = new LList<IObjectFactory>();
            LList<IObjectFactory> listFactoriesOthers = new LList<IObjectFactory>();
            //loop for checking and filtering IObjectFactories
            foreach (IObjectFactory factory in _factories)
            {
                try
                {
                    if (typeObject == factory.ObjectType)
                    {
                        listFactoriesSame.Add(factory);
                    }
                    else if (typeObject.IsAssignableFrom(factory.ObjectType))
                    {
                        listFactoriesOthers.Add(factory);
                    }
                }
                catch
                {
                    // A factory whose type check throws is left out of the result, and the rest of
                    // the query still runs.
                    continue;
                }
            }
            //create result array
            LList<IObjectFactory> listFactories = new LList<IObjectFactory>();
            // Exact matches are added before assignable ones. Registry order is kept within each
            // group.
            listFactories.AddRange(listFactoriesSame);
            listFactories.AddRange(listFactoriesOthers);
            return listFactories.ToArray();
        }

        /// <summary>
        /// Gets <see cref="ObjectFactory"/> with the specified type Guid (if exists).
        /// </summary>
        /// <param name="objectFactoryGuid">Type Guid of desired <see cref="ObjectFactory"/>.</param>
        /// <returns><see cref="IObjectFactory"/> with speified type Guid. If such factory does not exist, <b>null</b> is returned.</returns>
        public IObjectFactory GetFactory(Guid objectFactoryGuid)
        {
            // This tests the dictionary rather than the array. Initialize fills both.
            if (_factoriesByTypeGuid == null)
            {
                Initialize();
            }
            IObjectFactory factory;
            // For an unknown Guid, TryGetValue leaves factory null, and that null is returned.
            _factoriesByTypeGuid.TryGetValue(objectFactoryGuid, out factory);
            return factory;
        }
        #endregion

        /// <summary>
        /// Find all installed <see cref="IObjectFactory"/>s using Component Model.
        /// </summary>
        private void Initialize()
        {
            LList<IObjectFactory> listFactories = new LList<IObjectFactory>();
            _factoriesByTypeGuid = new LDictionary<Guid, IObjectFactory>();
            // Only types registered under the IObjectFactory full name are considered.
            foreach (Guid typeGuid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IObjectFactory).FullName, null))
            {
                try
                {
                    //use Component Model system to create instance of factory object
                    IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(typeGuid);
                    listFactories.Add(factory);
                    _factoriesByTypeGuid[typeGuid] = factory;
                }
                catch
                {
                    // A factory that fails to be created is skipped. It then appears in neither
                    // the array nor the dictionary.
                    continue;
                }
            }
            // The array is assigned only after every factory has been created. Factories and
            // GetFactories test this field for null to decide whether to initialize.
            _factories = listFactories.ToArray();
        }
    }
}
