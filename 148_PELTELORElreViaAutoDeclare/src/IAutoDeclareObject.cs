/*
 * Defines the items an AutoDeclare object choice can hold. An existing object is identified by a
 * META object GUID and a name. Two fixed singletons stand beside it: one displays a localized
 * "create object" text and one displays nothing. Both singletons ignore their setters and report
 * an empty name and Guid.Empty, so they differ from each other and from existing objects only by
 * their type. Equality and hashing follow the same split: existing objects compare by GUID alone,
 * and the singletons compare by type.
 */
using System;

namespace PELTELOR.ElreVia.AutoDeclare
{
    /// <summary>
    /// Represents an AutoDeclare object.
    /// </summary>
    public interface IAutoDeclareObject
    {
        /// <summary>
        /// Gets/Sets a <see cref="Guid">Guid</see> that represents a METAobject.
        /// </summary>
        Guid ObjectGuid { get; set; }
        /// <summary>
        /// Gets/Sets the name
        /// </summary>
        string Name { get; set; }
    }

    /// <summary>
    /// Represents an existing AutoDeclare object.
    /// </summary>
    public class ExistingAutoDeclareObject : IAutoDeclareObject
    {
        /// <summary>
        /// This is the identity used by Equals and GetHashCode. The name plays no part in either.
        /// </summary>
        private Guid _objectGuid;
        private string _stName;


        public ExistingAutoDeclareObject(Guid objectGuid, string stName)
        {
            _objectGuid = objectGuid;
            _stName = stName;
        }

        #region IAutoDeclareObject Members

        public Guid ObjectGuid
        {
            get { return _objectGuid; }
            // Setting a new GUID changes equality and the hash code. Don't set it while the object
            // is held in a hash-based collection.
            set { _objectGuid = value; }
        }

        public string Name
        {
            get { return _stName; }
            set { _stName = value; }
        }

        #endregion

        public override string ToString()
        {
            return _stName;
        }

        /// <summary>
        /// Two existing objects with the same GUID but different names are equal. An existing
        /// object with Guid.Empty still never equals either singleton, because the type check
        /// fails.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (   (obj != null)
                    && (obj is ExistingAutoDeclareObject)
                    && (_objectGuid == ((ExistingAutoDeclareObject)obj)._objectGuid));
        }

        public override int GetHashCode()
        {
            return _objectGuid.GetHashCode();
        }
    }

    /// <summary>
    /// Represents a "Create object..." AutoDeclare object.
    /// </summary>
    public class CreateAutoDeclareObject : IAutoDeclareObject
    {
        /// <summary>
        /// This is the shared instance, since the constructor is private.
        /// </summary>
        public static readonly CreateAutoDeclareObject Singleton = new CreateAutoDeclareObject();

        private CreateAutoDeclareObject()
        {
        }

        #region IAutoDeclareObject Members

        public string Name
        {
            get { return string.Empty; }
            // The setter discards the value, so Name stays empty.
            set { }
        }

        public Guid ObjectGuid
        {
            get { return Guid.Empty; }
            set { }
        }

        #endregion

        public override string ToString()
        {
            // The display text comes from the resource strings, not from Name, which is empty.
            return Strings.CreateObject;
        }

        public override bool Equals(object obj)
        {
            return (obj is CreateAutoDeclareObject);
        }

        public override int GetHashCode()
        {
            // The hash is derived from the type, which matches Equals accepting any instance of
            // this class.
            return (typeof(CreateAutoDeclareObject).GetHashCode());
        }
    }

    /// <summary>
    /// Represents an empty AutoDeclare object.
    /// </summary>
    public class EmptyAutoDeclareObject : IAutoDeclareObject
    {
        /// <summary>
        /// This is the shared instance, since the constructor is private.
        /// </summary>
        public static readonly EmptyAutoDeclareObject Singleton = new EmptyAutoDeclareObject();

        private EmptyAutoDeclareObject()
        {
        }

        #region IAutoDeclareObject Members

        public string Name
        {
            get { return string.Empty; }
            set { }
        }

        public Guid ObjectGuid
        {
            get { return Guid.Empty; }
            set { }
        }

        #endregion

        public override string ToString()
        {
            // Shows as blank text, unlike the create item, although both report the same empty
            // Name and GUID.
            return string.Empty;
        }

        public override bool Equals(object obj)
        {
            return (obj is EmptyAutoDeclareObject);
        }

        public override int GetHashCode()
        {
            return (typeof(EmptyAutoDeclareObject).GetHashCode());
        }
    }
}
