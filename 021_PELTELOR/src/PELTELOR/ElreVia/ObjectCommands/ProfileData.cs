using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.ObjectCommands
{
    /// <summary>
    /// Structure for items in _profileComboBox. Combines a profile and its name.
    /// </summary>
    class ProfileData
    {
        /// <summary>
        /// Equality and hashing use only the name, so two profiles with the same name count as one
        /// list item.
        /// </summary>
        internal readonly Profile Profile;
        internal readonly string ProfileName;

        internal ProfileData(Profile profile, string stProfileName)
        {
            this.Profile = profile;
            this.ProfileName = stProfileName;
        }

        /// <summary>
        /// Returns the profile's name.
        /// </summary>
        public override string ToString()
        {
            return ProfileName;
        }

        /// <summary>
        /// Test for equal name.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ProfileData && ProfileName == ((ProfileData)obj).ProfileName;
        }

        /// <summary>
        /// Hash code calculated from the name.
        /// </summary>
        public override int GetHashCode()
        {
            return ProfileName.GetHashCode();
        }
    }
}
