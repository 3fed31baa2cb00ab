/*
 * An exception that carries only a message and derives from ApplicationException.
 */
using System;

namespace PELTELOR.ElreVia.AutoDeclare
{
	using System;

	class AutoDeclareException : ApplicationException
	{
		public AutoDeclareException(string stMessage)
			: base(stMessage)
		{
		}
	}
}
