using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.XmlArchive
{
	/// <summary>
	/// Base class for all serialization exceptions
	/// </summary>
	public abstract class XmlArchiveException : ApplicationException
	{
		/// <summary>
		/// Formats an error message
		/// </summary>
		/// <param name="args">Message parts according to composite formatting</param>
		/// <returns>Formatted message string</returns>
		protected string FormatMessage (params object[] args)
		{
			// The resource key is the runtime class name of the concrete exception, so each
			// subclass needs a string under its own name, and renaming a subclass breaks its
			// message lookup.
			string input = SystemInstances.Engine.ResourceManager.GetString (typeof (Strings), this.GetType ().Name);
			// The args fill the placeholders of the resource string. If the string has more
			// placeholders than args are passed, string.Format throws a FormatException.
			return string.Format (input, args);
		}
	}

	/// <summary>
	/// Thrown when trying to serialize an object that neither implements IArchivable nor
	/// is assignable to an object that does implement IArchivable.
	/// </summary>
	public class ObjectNotSerializableException : XmlArchiveException
	{
		private Type _type;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="type">Type of the object which is not serializable</param>
		public ObjectNotSerializableException (Type type)
			: base ()
		{
			// Only the type is stored. The message is built again on each read of Message, from
			// whatever the resource string is at that time.
			this._type = type;
		}

		/// <summary>
		/// Type of the object which is not serializable
		/// </summary>
		public Type Type
		{
			get
			{
				return this._type;
			}
		}

		/// <summary>
		/// Exception message describing the problem. Do not overwrite this class in order to
		/// provide a message!
		/// Instead, provide a message for key ObjectNotSerializableException in file XmlArchive.Strings.properties.
		/// </summary>
		public override string Message
		{
			get
			{
				// The assembly-qualified name is used so the message identifies the exact type,
				// including its assembly.
				return this.FormatMessage (this._type.AssemblyQualifiedName);
			}
		}
	}


    /// <summary>
    /// Thrown when trying to serialize a multi-dimensional array.
    /// </summary>
    public class MultiDimensionalArraysNotSupportedException : XmlArchiveException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MultiDimensionalArraysNotSupportedException ()
            : base ()
        {
        }

        /// <summary>
        /// Exception message describing the problem. Do not overwrite this class in order to
        /// provide a message!
        /// Instead, provide a message for key MultiDimensionalArraysNotSupportedException in file XmlArchive.Strings.properties.
        /// </summary>
        public override string Message
        {
            get
            {
                // No arguments are passed, so the resource string for this key must hold no
                // placeholders.
                return this.FormatMessage ();
            }
        }
    }

    /// <summary>
    /// Thrown when trying to serialize an array with a non-zero lower bound.
    /// </summary>
    public class NonZeroLowerBoundNotSupportedException : XmlArchiveException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public NonZeroLowerBoundNotSupportedException ()
            : base ()
        {
        }

        /// <summary>
        /// Exception message describing the problem. Do not overwrite this class in order to
        /// provide a message!
        /// Instead, provide a message for key NonZeroLowerBoundNotSupportedException in file XmlArchive.Strings.properties.
        /// </summary>
        public override string Message
        {
            get
            {
                return this.FormatMessage ();
            }
        }
    }

	/// <summary>
	/// Thrown when an XML schema is invalid
	/// </summary>
	public class XmlSchemaException : XmlArchiveException
	{
		string _stOuterXml;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="stOuterXml">The invalid schema</param>
		public XmlSchemaException (string stOuterXml)
			: base ()
		{
			this._stOuterXml = stOuterXml;
		}

		/// <summary>
		/// Constructor for a schema error whose text is not at hand
		/// </summary>
		public XmlSchemaException ()
			: this (null)
		{
		}

		/// <summary>
		/// The invalid schema
		/// </summary>
		public string OuterXml
		{
			get
			{
				return this._stOuterXml;
			}
		}

		/// <summary>
		/// Exception message describing the problem. Do not overwrite this class in order to
		/// provide a message!
		/// Instead, provide a message for key XmlSchemaException in file XmlArchive.Strings.properties.
		/// </summary>
		public override string Message
		{
			get
			{
				// The whole schema text is put into the message, so a large schema gives a message
				// of the same size.
				return this.FormatMessage (this._stOuterXml);
			}
		}
	}
}
