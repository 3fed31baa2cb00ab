/*
 * Records one compile error: the guid of the object it belongs to and its message.
 */
using System;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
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
