using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>
    /// The namespaces under which the libraries (by project id) are reached from an application,
    /// looked up once per application and project id (ignoring case) through the library
    /// managers of the primary project; a library reached by none gives an empty namespace.
    /// </summary>
    internal class NamespacesCache : INamespacesCache
    {
        private readonly Dictionary<string, string> _dictProjectId2Namespace =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string GetNamespace(Guid gdApplication, string stProjectId)
        {
            if (stProjectId == null)
                throw new ArgumentNullException("stProjectId");

            string stKey = gdApplication.ToString() + stProjectId;
            string stNamespace;
            if (!_dictProjectId2Namespace.TryGetValue(stKey, out stNamespace))
            {
                stNamespace = Obsolete.NamespaceSearcher_Before35_1.GetNamespaceFromProject(gdApplication, stProjectId) ?? string.Empty;
                _dictProjectId2Namespace.Add(stKey, stNamespace);
            }
            return stNamespace;
        }
    }
}
