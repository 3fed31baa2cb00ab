/*
 * Pairs the Guid of an object with the text of the error reported for it.
 */
namespace PELTELOR.ElreVia.ProfinetIO.Config
{
	using System;

	internal class CompileError
	{
		internal Guid objectGuid;
		internal string errorMessage;
        internal CompileError(Guid objectGuid, string errorMessage)
        {
            this.objectGuid = objectGuid;
            this.errorMessage = errorMessage;
        }
	}
}
