/*
 * An exception for a library repository that cannot be reached. Message passes the name and then
 * the root folder to Strings.RepositoryNotAvailable. It derives directly from
 * ApplicationException, not from ManagedLibraryException.
 */
using System;
namespace PELTELOR.ElreVia.LibManObject
{
    public class ManagedLibraryRepositoryNotAvailableException : ApplicationException
    {
        private string _stName;
        private string _stRootFolder;

        public ManagedLibraryRepositoryNotAvailableException(string stName, string stRootFolder)
        {
            _stName = stName;
            _stRootFolder = stRootFolder;
        }

        public override string Message
        {
            get
            {
                return string.Format(Strings.RepositoryNotAvailable, _stName, _stRootFolder);
            }
        }
    }
}
