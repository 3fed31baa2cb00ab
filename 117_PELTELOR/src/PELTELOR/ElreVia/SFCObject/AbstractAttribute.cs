using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// Base class of the category and description objects of transition attributes. 
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{9A75F526-C78D-498d-8FED-1514FA2DA986}")]
	public abstract class AbstractAttribute : ReadOnlyAttribute
	{
		/// <summary>
		/// Guid.Empty means no factory. Until one is set, every getter that calls CheckFactory
		/// throws.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Factory")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		protected Guid _factory;

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Id")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		protected Guid _id;

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Identifier")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		protected string _identifier = null;

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Parent")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		protected Guid _parent;

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Description")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		protected string _description = string.Empty;		
		
		/// <summary>
		/// First part of the localization keys, joined as prefix.Identifier.token.
		/// </summary>
		public abstract string StringIdPrefix
		{
			get;
		}

        public System.Guid Factory
        {
            // [brief] Returns the ID of the category based on its factory guid.
            // [return value] The ID of the category.
            // [end]
            get
            {
                CheckFactory();
                return _factory;
            }

            // [brief] Sets the ID of the category based on its factory guid.
            // [param name="value"] The ID of the category.
            // [end]
            set
            {
                // A non-empty factory locks the instance, so the other properties must be set
                // before it. This setter skips CheckReadOnly, so setting Guid.Empty unlocks the
                // instance again.
                _factory = value;
                _bReadOnlyInst = _factory != Guid.Empty;
            }
        }

        public System.Guid ParentCategory
        {
            // [brief] Returns the category's id from wich this instance has been imported.
            // [return value] The id of the category.
            // [end]
            get
            {
                CheckFactory();
                return _parent;
            }

            // [brief] Sets the category's id from wich this instance has been imported.
            // [param name="value"] The id of the category.
            // [end]
            set
            {
                CheckReadOnly();
                _parent = value;
            }
        }

        public System.Guid Id
        {
            // [brief] Returns the id of the attribute.
            // [return value] The id of the attribute.
            // [end]
            get
            {
                CheckFactory();
                return _id;
            }

            // [brief] Sets the id of the attribute.
            // [param name="value"] The id of the attribute.
            // [end]
            set
            {
                CheckReadOnly();
                _id = value;
            }
        }

        public string Identifier
        {
            get
            {
                CheckFactory();
                return _identifier;
            }
            set
            {
                CheckReadOnly();
                _identifier = value;
            }
        }

        public string Title
        {
            // [brief] Returns the title of this attribute.
            // [return value] The title of this attribute.
            // [end]
            get
            {
                CheckFactory();

                if (_factory != Guid.Empty)
                {
                    ISFCLocalizer localizer = LocalizerManager.Singleton.GetLocalizer(_factory);
                    if (localizer != null)
                    {
                        // With prefix "P" and Identifier "Start", the key is "P.Start." followed
                        // by the title token.
                        string strKeyBase = StringIdPrefix + "." + Identifier + "." + SFCAttributeFactory.TOKEN_TITLE;
                        string strTitle = localizer.GetLocalizedString(strKeyBase);
                        // A missing or empty localized title falls back to the Identifier.
                        if (strTitle != null && strTitle != string.Empty)
                            return strTitle;
                    }
                }

                return Identifier;
            }
            set
            {
                // The title is always derived, so setting it always throws.
                throw new InvalidOperationException("Title can not be set but is derived from the Identifier");
            }
        }

        public string Description
        {
            // [brief] Returns the description of this attribute.
            // [return value] The description of this attribute.
            // [end]
            get
            {
                CheckFactory();

                if (_factory != Guid.Empty)
                {
                    ISFCLocalizer localizer = LocalizerManager.Singleton.GetLocalizer(_factory);
                    if (localizer != null)
                    {
                        // Same key scheme as the title, but with the description token; a missing
                        // or empty text falls back to the stored description, else the Identifier.
                        string strKeyBase = StringIdPrefix + "." + Identifier + "." + SFCAttributeFactory.TOKEN_DESCRIPTION;
                        string strTitle = localizer.GetLocalizedString(strKeyBase);
                        if (strTitle != null && strTitle != string.Empty)
                            return strTitle;
                    }
                }

                if (_description != null && _description != string.Empty)
                    return _description;

                return Identifier;
            }

            // [brief] Sets the description of this attribute.
            // [param name="value"] The description of this attribute.
            // [end]
            set
            {
                CheckReadOnly();
                _description = value;
            }
        }

		/// <summary>
		/// Guards every getter: reading before a factory is assigned throws
		/// InvalidOperationException.
		/// </summary>
		protected void CheckFactory()
		{
			if (_factory == Guid.Empty)
				throw new InvalidOperationException("No factory set yet!");
		}
	}
}
