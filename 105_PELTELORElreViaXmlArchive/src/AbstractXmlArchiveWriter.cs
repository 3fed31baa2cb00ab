using System;
using System.Text;
using System.IO;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.XmlArchive
{
	/// <summary>
	/// Base class for the XML archive writers. Inherit from this class and
	/// provide a constructor with parameter "bCompact"
	/// </summary>
	public abstract class AbstractXmlArchiveWriter : IArchiveWriter4
	{
		XmlWriter _xmlWriter;
		ObjectWriter _objectWriter;
		bool _bCloseWriter;
		bool _bInitialized;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="bCompact">True if the xml should be generated in compact mode</param>
		protected AbstractXmlArchiveWriter (bool bCompact)
		{
			this._objectWriter = new ObjectWriter (bCompact);
		}

		/// <summary>
		/// Initializes the writer with a file name and an encoding
		/// </summary>
		/// <param name="stFileName">The file name to write to</param>
		/// <param name="encoding">The character encoding to use</param>
		public void Initialize (string stFileName, Encoding encoding)
		{
			this.Initialize (stFileName, encoding, false);
		}

		/// <summary>
		/// Initializes the writer with a stream and an encoding
		/// </summary>
		/// <param name="stream">The stream to write to</param>
		/// <param name="encoding">The encoding to use</param>
		public void Initialize (Stream stream, Encoding encoding)
		{
			this.Initialize (stream, encoding, false);
		}

		/// <summary>
		/// Initializes the writer with a file name, an encoding and a flag specifying if the XML
		/// declaration should be omitted
		/// </summary>
		/// <param name="stFileName">The file name to write to</param>
		/// <param name="encoding">The character encoding to use</param>
		/// <param name="bOmitXMLDeclaration">Specifies if the XML declaration should be omitted</param>
		public void Initialize (string stFileName, Encoding encoding, bool bOmitXMLDeclaration)
		{
			XmlWriterSettings settings = new XmlWriterSettings ();
			settings.Encoding = encoding;
			settings.OmitXmlDeclaration = bOmitXMLDeclaration;
			settings.Indent = true;
			// With character checking off, characters outside the XML character range are written
			// as given instead of raising an ArgumentException. A strict parser may then reject
			// the file.
			settings.CheckCharacters = false;
			this._xmlWriter = XmlWriter.Create (stFileName, settings);
			// The writer opened the file itself, so Save closes it. That makes one Save per
			// Initialize for files.
			this._bCloseWriter = true;
			this._bInitialized = true;
		}

		/// <summary>
		/// Initializes the writer with a stream, an encoding and a flag specifying if the XML
		/// declaration should be omitted
		/// </summary>
		/// <param name="stream">The stream to write to</param>
		/// <param name="encoding">The encoding to use</param>
		/// <param name="bOmitXMLDeclaration">Specifies if the XML declaration should be omitted</param>
		public void Initialize (Stream stream, Encoding encoding, bool bOmitXMLDeclaration)
		{
			XmlWriterSettings settings = new XmlWriterSettings ();
			settings.Encoding = encoding;
			settings.OmitXmlDeclaration = bOmitXMLDeclaration;
			settings.Indent = true;
			settings.CheckCharacters = false;
			this._xmlWriter = XmlWriter.Create (stream, settings);
			// The caller owns the stream. Save only flushes, leaving the stream open for the
			// caller.
			this._bCloseWriter = false;
			this._bInitialized = true;
		}

		/// <summary>
		/// Saves an object and flushes and closes the stream. The object may reference other
		/// (sub-) objects e.g. in its serializable values.
		/// </summary>
		/// <param name="rootObject">The object to save</param>
		/// <remarks>One of the initialize methods has to be called in advance</remarks>
		public void Save (IArchivable rootObject)
		{
			if (!this._bInitialized)
			{
				throw new InvalidOperationException ("The writer has not been initialized yet.");
			}
			try
			{
				this._xmlWriter.WriteStartDocument ();
				// No name, no owner and no version info are passed. That selects the pre-version path,
				// where any IArchivable is written via SerializableValueNames.
				this._objectWriter.Write (this._xmlWriter, null, rootObject, null, false, true, null, null);
				this._xmlWriter.WriteEndDocument ();
				this._xmlWriter.Flush ();
			}
			finally
			{
				if (this._bCloseWriter)
				{
					this._xmlWriter.Close ();
				}
			}
		}

		/// <summary>
		/// Saves an object and flushes and closes the stream. The object may reference other
		/// (sub-) objects e.g. in its serializable values.
		/// </summary>
		/// <param name="rootObject">The object to save</param>
		/// <param name="profile">Profile which represents the version to write object data for</param>
		/// <param name="reporter">Instance that shall collect warnings and errors while saving objects</param>
		/// <remarks>One of the initialize methods has to be called in advance</remarks>
		public void Save (IArchivable2 rootObject, Profile profile, IArchiveReporter reporter)
		{
			if (!this._bInitialized)
			{
				throw new InvalidOperationException ("The writer has not been initialized yet.");
			}

			// Passing version info makes ObjectWriter take the versioned path. There, every
			// IArchivable in the tree must be IArchivable2 and carry a storage version attribute
			// whose ranges hold its target version, or an ObjectNotSerializableException is
			// thrown.
			ArchiveVersionInfo versionInfo = new ArchiveVersionInfo (profile);
			try
			{
				this._xmlWriter.WriteStartDocument ();
				this._objectWriter.Write (this._xmlWriter, null, rootObject, null, false, true, versionInfo, reporter);
				this._xmlWriter.WriteEndDocument ();
				this._xmlWriter.Flush ();
			}
			finally
			{
				if (this._bCloseWriter)
				{
					this._xmlWriter.Close ();
				}
			}
		}

		/// <summary>
		/// Create an ISharedDataStorage object.
		/// </summary>
		/// <remarks>By supplying the ISharedDataStorage object as the appropriate parameter
		/// for a Save method, this avoids the Save method from writing shared data twice.</remarks>
		public ISharedDataStorage CreateSharedDataStorage ()
		{
			// The same empty singleton is always returned. Nothing is shared between saves.
			return EmptySharedDataStorage.Singleton;
		}

		/// <summary>
		/// Saves an object and flushes and closes the stream.
		/// </summary>
		/// <param name="obj">The object to save</param>
		/// <param name="sds">ISharedDataStorage object</param>
		/// <remarks>One of the initialize methods has to be called in advance</remarks>
		public void Save (IArchivable obj, ISharedDataStorage sds)
		{
			// The shared data storage is ignored, and the object is written in full.
			this.Save (obj);
		}

		/// <summary>
		/// Saves an object and flushes and closes the stream.
		/// </summary>
		/// <param name="obj">The object to save</param>
		/// <param name="sds">ISharedDataStorage object</param>
		/// <param name="profile">Profile which represents the version to write object data for</param>
		/// <param name="reporter">Instance that shall collect warnings and errors while saving objects</param>
		/// <remarks>One of the initialize methods has to be called in advance</remarks>
		public void Save (IArchivable2 obj, ISharedDataStorage sds, Profile profile, IArchiveReporter reporter)
		{
			// As above, the shared data storage is ignored, and only the profile and reporter take
			// effect.
			this.Save (obj, profile, reporter);
		}

		/// <summary>
		/// Specifies if non-generic collections shall be generated
		/// instead of generic collections.
		/// </summary>
		public bool ForceNonGenericCollectionSerialization
		{
			get
			{
				return this._objectWriter.ForceNonGenericCollectionSerialization;
			}
			set
			{
				this._objectWriter.ForceNonGenericCollectionSerialization = value;
			}
		}

		/// <summary>
		/// Support canonical representation for serialization or not
		/// </summary>
		/// <returns>Returns true when canonical representation is supported</returns>
		public bool SupportsCanonicalRepresentation
		{
			get
			{
				// Canonical output is never produced. The setter of WriteCanonicalRepresentation
				// below discards the value it is given.
				return false;
			}
		}

		/// <summary>
		/// Write canonical representation
		/// </summary>
		public bool WriteCanonicalRepresentation
		{
			get
			{
				return false;
			}
			set
			{
			}
		}
	}

	/// <summary>
	/// The default XML writer. Does not use compact representation.
	/// </summary>
	[TypeGuid ("{FAF50513-65D5-400a-9C60-0F93D2FE68A2}")]
	public class XmlArchiveWriter : AbstractXmlArchiveWriter
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public XmlArchiveWriter ()
			: base (false)
		{
		}
	}

	/// <summary>
	/// An XML writer which uses the compact representation.
	/// </summary>
	[TypeGuid ("{47B44770-18B8-4f47-92CC-AD8DD6B5B1B9}")]
	public class CompactXmlArchiveWriter : AbstractXmlArchiveWriter
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public CompactXmlArchiveWriter ()
			: base (true)
		{
		}
	}
}
