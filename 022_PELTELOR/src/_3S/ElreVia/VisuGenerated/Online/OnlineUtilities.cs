using System;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.VisuGenerated.PluginAccess;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.VisuGenerated.Visualisation;

namespace PELTELOR.ElreVia.VisuGenerated.Online
{
    /// <summary>
    /// Helper methods for visualization online handling.
    /// </summary>
    public static class OnlineUtilities
    {
        /// <summary>
        /// Creates an online variable.
        /// </summary>
        /// <param name="variable">IOnlineVarRefArguments for the variable that should be created.</param>
        /// <param name="visualizationData">Data used to manage online expressions and variables.</param>
        /// <returns>IVisuOnlineVariable for the expression is returned.</returns>
        public static IOnlineVarRef CreateOnlineVariable(IOnlineVarRefCreateArguments variable, VisualizationData visualizationData)
        {
            // Only visualizationData is checked here. variable goes straight to CreateWatch.
            if (visualizationData == null)
                throw new ArgumentNullException("visualizationData");

            IOnlineVarRef onlineVar = OnlineManagerAccess.CreateWatch(variable);
            // A watch that is not ONLINE_SUCCESS is suspended before it is registered. It is still
            // added below, so visualizationData holds every created reference, suspended or not.
            if (onlineVar.State != VarRefState.ONLINE_SUCCESS)
            {
                onlineVar.SuspendMonitoring();
            }

            visualizationData.AddOnlineVarRef(onlineVar);

            return onlineVar;
        }

        /// <summary>
        /// Notify that an online expression was created.
        /// </summary>
        /// <param name="expression">Visual expression that was created.</param>
        /// <param name="visualizationData">Data used to manage online expressions and variables.</param>
        public static void OnlineExpressionCreated(IOnlineExpression expression, VisualizationData visualizationData)
        {
            // Suspends the expression and registers it the same way CreateOnlineVariable handles a
            // watch.
            if (expression == null)
                throw new ArgumentNullException("expression");

            if (visualizationData == null)
                throw new ArgumentNullException("visualizationData");

            if (expression.State != VarRefState.ONLINE_SUCCESS)
            {
                expression.SuspendMonitoring();
            }

            visualizationData.AddOnlineExpression(expression);
        }
    }
}
