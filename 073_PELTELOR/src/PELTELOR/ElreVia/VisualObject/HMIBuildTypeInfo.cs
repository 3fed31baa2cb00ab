using System;
using System.Security.Cryptography;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Used as a default class for hmi build-type information (will be stored in visu xml file).
    /// </summary>
    [TypeGuid("{A5C89908-EF2D-4264-B656-E968CE6CE1F8}")]
    [StorageVersionAttribute("3.4.3.0")]
    public class HMIBuildTypeInfo :
                        GenericObject2,
                        IHMIBuildType
    {
        #region Serialized member fields
        // Define a default type of transfer.
        private HMIBuildType _buildType = HMIBuildType.Transfer;

        // Define the remote work directory on the hosts.
        [DefaultSerializationAttribute("PackagePath"),
        StorageVersion("3.4.3.0"), 
        DefaultDuplication(DuplicationMethod.Cloned)]
        private string _stPackagePath = string.Empty;
        #endregion

        #region Serialization (Rough)
        [DefaultSerializationAttribute("BuildType"),
        StorageVersion("3.4.3.0"), 
        DefaultDuplication(DuplicationMethod.Cloned)]
        private int BuildTypeSerialization
        {
            get { return (int)_buildType; }
            set { _buildType = (HMIBuildType)value; }
        }
        #endregion

        #region IHMIBuildType Members

        /// <summary>
        /// Gets or sets the type of build.
        /// </summary>
        public HMIBuildType BuildType
        {
            get { return _buildType; }
            set { _buildType = value; }
        }

        /// <summary>
        /// Configuration for the target-/media- specific remote work/install directory
        /// into which to download the compiled data to the HMI target.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">If set would be invoked with a null value.</exception>
        public string HMIPackagePath
        {
            get { return _stPackagePath; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("HMIPackagePath");
                }

                _stPackagePath = value;
            }
        }

        #endregion
    }
}
