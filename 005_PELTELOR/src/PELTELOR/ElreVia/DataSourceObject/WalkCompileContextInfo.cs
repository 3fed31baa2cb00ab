/*
 * Bundles the state shared by one walk over a compile context: the context, a global scope created
 * from it, the dataserver and using application guids, a namespaces cache and a types-information
 * collector bound to the same context. The constructor sets every member, and only getters expose
 * them, so a caller that needs a different context creates a new instance.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourceObject
{
    public class WalkCompileContextInfo
    {
        // FIELDS
        private ICompileContext _comcon;
        private IScope _scope;
        private Guid _gdApplicationDataserver;
        private Guid _gdUsingApplication;
        /// <summary>
        /// The field initializer runs before the constructor body, so each instance gets its own
        /// new cache from GetNamespacesCache.
        /// </summary>
        private INamespacesCache _nsCache = GetNamespacesCache();
        private WalkTypesInformationCollector _typesInfoCollector;

        // CONSTRUCTORS
        public WalkCompileContextInfo(ICompileContext comconToWalk, Guid gdApplicationDataserver, Guid gdUsingApplication)
        {
            // Only the context and the dataserver guid are checked. The using application guid may
            // be Guid.Empty.
            if (comconToWalk == null)
                throw new ArgumentNullException("comconToWalk");
            if (gdApplicationDataserver == Guid.Empty)
                throw new ArgumentException("gdApplicationDataserver");

            _comcon = comconToWalk;
            // The global scope is created once here and returned through Scope for every search
            // during the walk.
            _scope = _comcon.CreateGlobalIScope();
            _gdApplicationDataserver = gdApplicationDataserver;
            _gdUsingApplication = gdUsingApplication;
            // The collector gets the same context, so the base signature ids it resolves come from
            // this compilation.
            _typesInfoCollector = new WalkTypesInformationCollector(_comcon);
        }

        // PROPERTIES
        /// <summary>
        /// The application which is connected to the dataserver in which the code and/or data is stored.
        /// </summary>
        public ICompileContext CompileContext
        {
            get
            {
                return _comcon;
            }
        }
        /// <summary>
        /// iscope for searching
        /// </summary>
        public IScope Scope
        {
            get
            {
                return _scope;
            }
        }
        public Guid ApplicationDataserver
        {
            get
            {
                return _gdApplicationDataserver;
            }
        }
        public Guid UsingApplication
        {
            get
            {
                return _gdUsingApplication;
            }
        }
        internal INamespacesCache NamespacesCache
        {
            get
            {
                return _nsCache;
            }
        }
        public WalkTypesInformationCollector TypesInformationCollector
        {
            get
            {
                return _typesInfoCollector;
            }
        }

        // HELPERS
        private static INamespacesCache GetNamespacesCache()
        {
            // The CompilerVersions.GE_V35_1 flag picks which cache implementation is used. It is
            // evaluated again for every new instance.
            if (CompilerVersions.GE_V35_1)
                return new NamespacesCache();
            else
                return new PELTELOR.ElreVia.DataSourceObject.Obsolete.NamespacesCache_Before_35_1();
        }
    }
}
