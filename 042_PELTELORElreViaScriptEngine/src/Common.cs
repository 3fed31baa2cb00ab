/*
  * @brief This file contains helpers shared by the classes of the script engine.
  */

using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.ScriptEngine
{
    internal static class Common
    {
        /// <summary>
        /// Reports an error through the engine's message service (a box with the window, the
        /// console without it), under a message key where the service knows keys.
        /// </summary>
        internal static void Error(string stMessage, string stMessageKey, params object[] messageArguments)
        {
            IMessageService service = SystemInstances.Engine.MessageService;
            IMessageService2 service2 = service as IMessageService2;
            if (service2 != null)
                service2.Error(stMessage, stMessageKey, messageArguments);
            else
                service.Error(stMessage);
        }
    }
}
