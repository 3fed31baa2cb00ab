using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>
    /// What the package engine reaches of its surroundings: the component manager and the system
    /// instances. The engine's tests can hand in another one.
    /// </summary>
    public interface IEnvironment
    {
        ComponentManager ComponentManager { get; }

        IEnvironmentSystemInstances SystemInstances { get; }
    }

    public interface IEnvironmentSystemInstances
    {
        IEngine Engine { get; }
    }

    /// <summary>
    /// The environment of the running program: the component manager's singleton and its system
    /// instances.
    /// </summary>
    internal class EnvironmentImpl : IEnvironment, IEnvironmentSystemInstances
    {
        public ComponentManager ComponentManager
        {
            get { return PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton; }
        }

        public IEnvironmentSystemInstances SystemInstances
        {
            get { return this; }
        }

        public IEngine Engine
        {
            get { return PELTELOR.ElreVia.Core.SystemInstances.Engine; }
        }
    }
}
