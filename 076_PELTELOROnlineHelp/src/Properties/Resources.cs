namespace PELTELOR.OnlineHelp.Properties
{
    /// <summary>
    /// The viewer's texts (Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager s_resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (s_resourceMan == null)
                    s_resourceMan = new global::System.Resources.ResourceManager("PELTELOR.OnlineHelp.Properties.Resources", typeof(Resources).Assembly);
                return s_resourceMan;
            }
        }

        /// <summary>"Index results for '{0}': {1}": the keyword and the number of topics.</summary>
        internal static string IndexResultsCaption
        {
            get { return ResourceManager.GetString("IndexResultsCaption"); }
        }

        /// <summary>"Search results for '{0}': {1}": the searched text and the number of pages.</summary>
        internal static string SearchResultsCaption
        {
            get { return ResourceManager.GetString("SearchResultsCaption"); }
        }
    }
}
