/*
 * Stands in for all repository locations at once as a repository source that has no content or
 * root folder of its own. Only Name, which gives a localized string, and Internal, which is always
 * true, can be read; every other member access throws InvalidOperationException. Callers share the
 * single instance held in Singleton.
 */
using System;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    public class AllRepositoryLocations : IRepositorySource
    {
        #region IRepositorySource
        public IRepositoryContent Content
        {
            get { InvalidCallException("Content"); return null; }
        }

        public string RootFolder
        {
            get { InvalidCallException("RootFolder_get"); return null; }
            set { InvalidCallException("RootFolder_set"); }
        }

        public string Name
        {
            get { return Strings.AllRepositories_Name; }
            set { InvalidCallException("Name_set"); }
        }

        public bool Internal
        {
            get { return true; }
        }
        #endregion

        public override string ToString()
        {
            return Name;
        }


        /// <summary>
        /// Always throws, so the return null that follows each call is never reached; stMethod
        /// names the accessor in the message.
        /// </summary>
        private void InvalidCallException(string stMethod)
        {
            throw new InvalidOperationException(string.Format("Call to {0} of AllRepositoryLocations not allowed.", stMethod));
        }

        #region Singleton
        public static IRepositorySource Singleton = new AllRepositoryLocations();
        #endregion
    }
}
