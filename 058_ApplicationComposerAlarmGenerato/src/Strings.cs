/*
 * Exposes the alarm generator's two error texts as static properties, each looked up by its key in
 * the resource ApplicationComposerAlarmGenerator.Strings. The resource manager is created on first
 * use and shared by both properties. Neither getter passes a culture, so lookups follow the
 * thread's current UI culture.
 */
namespace ApplicationComposerAlarmGenerator
{
    /// <summary>
    /// The texts of the alarm generator, read from the resource ApplicationComposerAlarmGenerator.Strings.
    /// </summary>
    internal class Strings
    {
        /// <summary>
        /// Null until the ResourceManager getter first runs; it is then kept for the life of the
        /// process.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The base name must match the embedded resource's manifest name; otherwise
                // GetString throws a MissingManifestResourceException.
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("ApplicationComposerAlarmGenerator.Strings", typeof(Strings).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// GetString returns null when the resource has no entry under this key.
        /// </summary>
        internal static string Err_NotAllowedExpression
        {
            get { return ResourceManager.GetString("Err_NotAllowedExpression"); }
        }

        internal static string Err_NotSupportedVariableOrConstant_1
        {
            get { return ResourceManager.GetString("Err_NotSupportedVariableOrConstant_1"); }
        }
    }
}
