/*
 * Defines an exception whose Message is fetched on every read from the engine's resource manager
 * under one fixed key, with Strings as the lookup type.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ProjectInfoObject
{
    class CannotRemovePropertyAccessorFunctionException : ApplicationException
    {
        public override string Message
        {
            get { return SystemInstances.Engine.ResourceManager.GetString (typeof(Strings), "CannotRemovePropertyAccessorFunctionException"); }
        }
    }
}
