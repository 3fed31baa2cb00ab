using System;
using System.IO;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.XmlArchive
{
	/// <summary>
	/// Base class for the XML archive readers. Inherit from this class and
	/// provide a constructor with parameter "bCompact"
	/// </summary>
	public abstract class AbstractXmlArchiveReader : IArchiveReader
	{
		XmlTextReader _xmlReader;
		ObjectReader _reader;
		bool _bInitialized;
		bool _bOwnsFile;
		/// <summary>
		/// The default is true, so a missing type makes Load throw unless a caller switches this
		/// off.
		/// </summary>
		bool _bThrowIfTypeIsMissing = true;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="bCompact">True for compact mode, false for normal mode</param>
		protected AbstractXmlArchiveReader (bool bCompact)
		{
			this._reader = new ObjectReader (bCompact);
		}

		/// <summary>
		/// Initializes the reader to read from a file
		/// </summary>
		/// <param name="stFileName">The file name</param>
		public void Initialize (string stFileName)
		{
			this._xmlReader = new XmlTextReader (File.OpenRead (stFileName));
			this._bOwnsFile = true;
			// With no resolver, external entities and DTDs named in the document are not fetched.
			// Loading never opens other files or URLs on the document's behalf.
			this._xmlReader.XmlResolver = null;
			this._bInitialized = true;
		}

		/// <summary>
		/// Initializes the reader to read from a stream
		/// </summary>
		/// <param name="stream">The stream</param>
		public void Initialize (Stream stream)
		{
			this._xmlReader = new XmlTextReader (stream);
			this._bOwnsFile = false;
			this._xmlReader.XmlResolver = null;
			this._bInitialized = true;
		}

		/// <summary>
		/// Reads an object from the file or stream supplied to one of the initialize methods
		/// </summary>
		/// <returns>The object contained in the file or stream</returns>
		/// <remarks>One of the initialize methods has to be called in advance</remarks>
		public IArchivable Load ()
		{
			if (!this._bInitialized)
			{
				throw new InvalidOperationException ("The reader has not been initialized yet.");
			}
			// Load has no use for the two out values of Read, so they are received here and then
			// dropped.
			string dummyException;
			bool dummyAssStriped;
			// A null result casts to null. A root that is not IArchivable throws an
			// InvalidCastException at this cast.
			try
			{
				return (IArchivable)this._reader.Read (this._xmlReader, null, null, this._bThrowIfTypeIsMissing, out dummyException, out dummyAssStriped);
			}
			finally
			{
				if (this._bOwnsFile)
				{
					this._xmlReader.Close ();
				}
			}
		}

        /// <summary>
        /// Fills the supplied IArchivable object with serializable values stored in the input file or stream
        /// </summary>
        /// <param name="obj">The IArchivable object to fill</param>
        /// <remarks>One of the initialize methods has to be called in advance</remarks>
        public void Fill (IArchivable obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException ("obj");
            }
            if (!this._bInitialized)
            {
                throw new InvalidOperationException ("The reader has not been initialized yet.");
            }
            // Fill loads a separate object and copies its values by name. Values of obj that the
            // loaded object does not name are kept, and if Load returns null, obj is left as it
            // was.
            IArchivable objOther = this.Load ();
            if (objOther != null)
            {
                string[] aValueNames = objOther.SerializableValueNames;
                foreach (string stValueName in aValueNames)
                {
                    obj.SetSerializableValue (stValueName, objOther.GetSerializableValue (stValueName));
                }
            }
        }

		/// <summary>
		/// Specifies if exceptions from assembly searches should lead to Load() throwing an exception.
		/// </summary>
		public bool ThrowIfTypeIsMissing
		{
			get
			{
				return this._bThrowIfTypeIsMissing;
			}
			set
			{
				this._bThrowIfTypeIsMissing = value;
			}
		}
	}


	/// <summary>
	/// The default XML reader. Does not use compact representation.
	/// </summary>
	[TypeGuid ("{0062BBB3-1CC2-4e64-B515-CAB76C9F7EBB}")]
	public class XmlArchiveReader : AbstractXmlArchiveReader
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public XmlArchiveReader ()
			: base (false)
		{
		}
	}


	/// <summary>
	/// An XML reader which is able to read the compact representation.
	/// Plug-Ins which use an own IArchiveReader must aggregate this class instead of directly implementing IArchiveReader.
	/// </summary>
	[TypeGuid ("{6F129F88-6420-403f-B776-7752427BD61F}")]
	public class CompactXmlArchiveReader : AbstractXmlArchiveReader
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public CompactXmlArchiveReader ()
			: base (true)
		{
		}
	}
}
