/*
 * Represents a persisted repository location with a display name, a location URL and an internal
 * flag. The fields carry storage attributes for serialization and duplication, and the constructor
 * and setters intern the strings. Internal sources refuse renaming and relocation, and changing
 * the location of any other source saves the whole source list at once.
 */
using System;

using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceRepository
{

    [StorageVersion("3.5.0.0"), TypeGuid("{9CBDD3ED-23B8-40CB-8B8B-51B95C3CA41C}")]
    public class RepositorySource : PELTELOR.ElreVia.Core.Objects.GenericObject2, PELTELOR.ElreVia.DeviceObject.IRepositorySource
	{
        #region Private Fields
        [StorageDefaultValue("")]
        [DefaultSerialization("Name")]
        [StorageVersion("3.5.0.0")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        private string _stName;

        [StorageVersion("3.5.0.0")]
        [StorageDefaultValue("")]
        [DefaultSerialization("LocationUrl")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        private string _stLocationUrl;

        [DefaultSerialization("Internal")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        [StorageVersion("3.5.0.0")]
        [StorageDefaultValue(false)]
        private bool _bInternal;
        #endregion

        #region Constructors
		public RepositorySource()
		{
		}

		/// <summary>
		/// string.Intern throws ArgumentNullException for null, so stName and stLocationUrl must
		/// not be null.
		/// </summary>
		public RepositorySource(string stName, string stLocationUrl, bool bInternal)
		{
			this._stName			        = string.Intern(stName);
			this._stLocationUrl	            = string.Intern(stLocationUrl);
            this._bInternal = bInternal;
        }
        #endregion

        #region Overridden methods
		public override string ToString()
		{
            return this.RepositoryName;
		}

        /// <summary>
        /// Hashes only the URL; equal sources always share their URL, so this agrees with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return this._stLocationUrl.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Requires exactly the same runtime type, then compares name, URL and internal flag;
            // two sources with the same URL but different names are not equal.
            if (null == obj || GetType() != obj.GetType())
            {
                return false;
            }
            RepositorySource src = (RepositorySource)obj;

            return this._stName == src._stName && this._stLocationUrl == src._stLocationUrl && this._bInternal == src._bInternal;
        }
        #endregion

        #region IRepositorySource Members

        public string RepositoryName
		{
			get
			{
				return this._stName;
			}
			set
			{
                if (this.Internal)
                    throw new InvalidOperationException("Cannot change the name of an internal repository source");

				this._stName = string.Intern(value);
			}
		}

		public string LocationUrl
		{
			get
			{
				return this._stLocationUrl;
			}
			set
			{
                if (this.Internal)
                    throw new InvalidOperationException("Cannot change the location of an internal repository source");

				// Saves through the list returned by Common.Repository.Sources, cast to
				// RepositorySourceList; renaming, by contrast, does not save.
				this._stLocationUrl = string.Intern(value);
                (Common.Repository.Sources as RepositorySourceList).SaveOptions();
			}
		}

        public bool Internal
        {
            get
            {
                return this._bInternal;
            }
        }
        #endregion
    }
}
