using System.Runtime.Serialization.Formatters;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Defines settings used for login with specified credentials.
    /// </summary>
    [TypeGuid("{42A83093-D2CF-4653-9A37-D9E7C04493EA}")]
    [StorageVersionAttribute("3.4.3.0")]
    public class HMISourceCommunicationLoginSettings :
        GenericObject2,
        IHMISourceCommunicationLoginSettings
    {
        #region Serialized member fields
        /// <summary>
        /// Stores type of login.
        /// </summary>
		private HMISourceCommunicationLoginType _loginType;

        /// <summary>
        /// Stores credentials used for login process.
        /// </summary>
        [DefaultSerializationAttribute("Credentials"),
		StorageVersion("3.4.3.0"), 
        DefaultDuplication(DuplicationMethod.Cloned)]
        private HMICredentials _credentials = new HMICredentials();
        #endregion

        #region Serialization (Rough)
        [DefaultSerializationAttribute("LoginType"),
        StorageVersion("3.4.3.0"), 
        DefaultDuplication(DuplicationMethod.Cloned)]
        private int LoginTypeSerialization
        {
            get { return (int)_loginType; }
            set { _loginType = (HMISourceCommunicationLoginType)value; }
        }
        #endregion

        #region IHMISourceCommunicationLoginSettings Members

        /// <summary>
        /// Gets or sets the type of login.
        /// </summary>
        public HMISourceCommunicationLoginType LoginType
        {
            get { return _loginType; }
            set { _loginType = value; }
        }

        /// <summary>
        /// Gets reference to serializable credentials for login process.
        /// </summary>
        public IHMICredentials Credentials
        {
            get { return _credentials; }
        }
        #endregion
    }
}
