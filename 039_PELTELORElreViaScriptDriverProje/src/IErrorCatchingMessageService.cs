/*
 * Declares a disposable service that exposes an error message as text.
 */
using System;

namespace PELTELOR.ElreVia.ScriptDriverProjects
{
	interface IErrorCatchingMessageService : IDisposable
	{
		string ErrorMessage
		{
			get;
		}
	}
}
