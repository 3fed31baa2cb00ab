using PELTELOR.ElreVia.Core.Online;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    /// <summary>
    /// Wraps the interface of the PLC to allow setting necessary information, which the interface does not need by default.
    /// </summary>
    internal class DirServiceStateInformation
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dirService">the directory-service of the PLC</param>
        public DirServiceStateInformation(IDirectoryFunctionService dirService)
        {
            // The service is fixed at construction; only Infos can be replaced later.
            _dirService = dirService;
        }

        #region Public Properties

        /// <summary>
        /// Property to get the Runtime-Directory-Service
        /// </summary>
        public IDirectoryFunctionService DirService
        {
            get
            {
                return _dirService;
            }
        }


        /// <summary>
        /// Property to set storage for results.
        /// </summary>
        public IDirInfo[] Infos
        {
            get
            {
                // This is null until a caller stores results, so readers have to allow for null.
                return _infos;
            }
            set
            {
                _infos = value;
            }
        }
        #endregion

        #region Private Instancevariables
        private IDirectoryFunctionService _dirService;
        private IDirInfo[] _infos;
        #endregion
    }
}
