// Part of the stand-in for the platform: creates the objects of the plug-in types that belong to a
// category. The stand-in's plug-ins declare no categories, so a category has no objects.
namespace PELTELOR.ElreVia.Core.Components
{
    public class PlugInFactory
    {
        private static readonly PlugInFactory s_singleton = new PlugInFactory();

        public static PlugInFactory Singleton
        {
            get { return s_singleton; }
        }

        /// <summary>One new object of each type of the category (a GUID string).</summary>
        public object[] CreateObjectsByCategory(string stCategory, object[] args, bool bThrowOnError)
        {
            return new object[0];
        }
    }
}
