/*
 * Exception type that carries only a message string and adds nothing to ApplicationException.
 */
using System;

namespace PELTELOR.ElreVia.VarDeclObject
{
	class AutoDeclareException : ApplicationException
	{
		public AutoDeclareException(string stMessage)
			: base(stMessage)
		{
		}
	}
}
