/*
 * Defines two exceptions that differ only in the resource key their Message uses. Each reads its
 * text from the engine's resource manager on every access rather than storing it.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ProjectInfoObject
{
    class CannotRenamePropertyAccessorFunctionException : ApplicationException
    {
        public override string Message
        {
            get { return SystemInstances.Engine.ResourceManager.GetString (typeof(Strings), "CannotRenamePropertyAccessorFunctionException"); }
        }
    }

	/// <summary>
	/// Same pattern as the class above, but with its own resource key.
	/// </summary>
	class CannotModifyPropertyAccessorFunctionException : ApplicationException
	{
		public override string Message
		{
			get { return SystemInstances.Engine.ResourceManager.GetString (typeof (Strings), "CannotModifyPropertyAccessorFunctionException"); }
		}
	}
}
