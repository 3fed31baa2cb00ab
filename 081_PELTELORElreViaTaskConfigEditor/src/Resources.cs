namespace PELTELOR.ElreVia.TaskConfigEditor
{
    /// <summary>
    /// Type used to locate the string resources of this plugin
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// Has no members; it serves only as a type key for resource lookups.
        /// </summary>
        public Resources()
        {
        }
    }
}
