/*
 * Supplies an exception whose Message is looked up on each read from the engine's resource
 * manager, keyed by the Strings type.
 */
using System;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.ProjectInfoObject
{
    class CannotRemoveProjectInfoObjectException : ApplicationException
    {
        public override string Message
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CannotRemoveProjectInfoObject"); }
        }
    }
}
