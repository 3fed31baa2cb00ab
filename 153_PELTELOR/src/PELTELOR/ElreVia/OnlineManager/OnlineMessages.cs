/*
 * Reports an error text through the engine's message service; the object GUID is ignored.
 */
using System;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.OnlineManager
{
	internal class OnlineMessages
	{
		public static void Error( Guid guidObj, string text )
		{
			SystemInstances.Engine.MessageService.Error( text );
		}
    }
}
