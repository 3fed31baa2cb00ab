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
            IMessageService3 service3 = service as IMessageService3;
            if (service3 != null)
                service3.Error(stMessage, stMessageKey, messageArguments);
            else
                service.Error(stMessage);
        }
    }
}
