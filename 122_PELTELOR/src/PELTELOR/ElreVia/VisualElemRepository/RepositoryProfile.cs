using System;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;

namespace PELTELOR.ElreVia.VisualElemRepository {
    /// <summary>
    /// Simple class combining a VisualProfile with a matching RepositoryRepresentation
    /// </summary>
    public class RepositoryProfile : IRepositoryProfile {
        // The Visu Profile for this repository content.
        private VisualizationProfile _profile;

        // RepositoryContent contains the repository content
        private RepositoryContent _content;

        /// <summary>
        /// Creates a new RepositoryProfile from VisualizationProfile and RepositoryContent
        /// Both arguments may not be null.
        /// 
        /// Creation also sets OwningProfile field within RepositoryContent
        /// </summary>
        public RepositoryProfile(VisualizationProfile visuProfile, RepositoryContent content) {
            // Both checks run before OwningProfile is set, so a rejected call leaves the content
            // unchanged.
            if (visuProfile == null)
                throw new ArgumentNullException("visuProfile");
            if (content == null)
                throw new ArgumentNullException("content");
            _content = content;
            _content.OwningProfile = this;
            _profile = visuProfile;
        }

        #region Implementation of IRepositoryProfile

        /// <summary>
        /// Gets the VisualizationProfile
        /// </summary>
        public IVisualizationProfile Profile {
            get { return _profile; }
        }

        /// <summary>
        /// Getter for RepositoryContent
        /// </summary>
        public IRepositoryContent2 Content {
			get { return _content; }
        }

        #endregion

        #region internal implementation

        internal RepositoryProfile Duplicate() {
            // The duplicate shares the same profile object but gets its own content copy, whose
            // OwningProfile the constructor points at the new instance.
            return new RepositoryProfile(_profile, _content.Duplicate());
        }

        /// <summary>
        /// Used by VisualRepositoryMgr on deserialization
        /// </summary>
        internal RepositoryContent _Content {
            set {
                // Unlike the constructor, this setter does not set OwningProfile on the new
                // content.
                if (value == null)
                    throw new ArgumentNullException("_Content");
                _content = value;
            }
            get {
                return _content;
            }
        }

		/// <summary>
		/// Used by VisualRepositoryMgr on serialization
		/// </summary>
		internal VisualizationProfile _Profile {
			get {
				return _profile;
			}
		}

        #endregion
    }
}
