using System;

using System.Runtime.CompilerServices;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.LibManObject
{
    //////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// A library profile entry describes a single hop on a resolution chain
    /// of a certain placeholder library to a concrete library identification.
    /// </summary>
    class LibraryProfileEntry : ILibraryProfileEntry2
    {
        /// <summary>
        /// Creates a new <see cref="LibraryProfileEntry"/>.
        /// </summary>
        /// <param name="stPlaceholderName">The name of the placeholder of the library.</param>
        /// <param name="stResolution">The resolution, i.e. the identification of the
        /// concrete library against which the placeholder library has to be resolved.</param>
        /// <param name="compilerVersionRange">The version range of the compiler to compile the library.</param>
        /// <param name="stGroupName">The group name. For new libraries this is the same as stResolution.
        /// For legacy (1.x, 2.x) libraries this is the name
        /// of the repository, followed by a colon (':').</param>
        internal LibraryProfileEntry(
          string stPlaceholderName,
          string stResolution,
          CompilerVersionRange compilerVersionRange,
          string stGroupName
        )
        {
            // Entries cannot be changed after construction; a new mapping means replacing the
            // entry in the version table.
            _stPlaceholderName = stPlaceholderName;
            _stResolution = stResolution;
            _compilerVersionRange = compilerVersionRange;
            _stGroupName = stGroupName;
        }

        #region ILibraryProfileEntry Members
        private string _stPlaceholderName;
        //////////////////////////////////////////////////////////////////////////
        public string PlaceholderName
        {
            get { return _stPlaceholderName; }
        }

        //////////////////////////////////////////////////////////////////////////
        public Version CompilerVersion
        {
            get {
                // Callers using only this interface see the lower bound of the range; null when no
                // range was given.
                if (_compilerVersionRange == null)
                {
                    return null;
                }
                else
                {
                    return _compilerVersionRange.FromVersion;
                }
            }
        }

        //////////////////////////////////////////////////////////////////////////
        private string _stResolution;
        public string Resolution
        {
            get { return _stResolution; }
        }

        //////////////////////////////////////////////////////////////////////////
        private string _stGroupName;
        public string GroupName
        {
            get { return _stGroupName; }
        }
        #endregion

        #region ILibraryProfileEntry2 Members
        ////////////////////////////////////////////////////////////////////////////
        private CompilerVersionRange _compilerVersionRange;
        public ICompilerVersionRange CompilerVersionRange
        {
            // For entries of this type MergeEntries and Export key on this range rather than on
            // CompilerVersion.
            get { return _compilerVersionRange; }
        }
        #endregion
    }
}
