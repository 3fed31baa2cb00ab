using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualStyles.Resources;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
	/// <summary>
	/// Mutable main data model of a style containing all styles (not mutable from outside)
	/// </summary>
	public class StyleDataModel
	{
		// Name
		private string _stName;

		// Company
		private string _stCompany;

		// Version as string, wrap to Version instead, because Version is immutable
		private string _stVersion;

		// Localization table
		private LocalizationTable _localization;

		// List of entries
		private List<StyleDataEntry> _lstEntries = new List<StyleDataEntry>();
		
		// Dictionary from entry id to entry
		private Dictionary<long, StyleDataEntry> _dictId2Entry = new Dictionary<long, StyleDataEntry>();

		// next free identical id
		private long _lNextId = 0;
		
		// Optional encoding, null means autodetection
		private Encoding _optEncoding = null;

		/// <summary>
		/// Initialize
		/// </summary>
		internal StyleDataModel(string stName, string stCompany, Version version, LocalizationTable localization)
		{
			// Name and company must be non-empty here. The setters later accept empty values,
			// which Validate then reports.
			if (stName == null)
			{
				throw new ArgumentNullException("stName");
			}
			if (stName == string.Empty)
			{
				throw new ArgumentException("Must be a non empty string", "stName");
			}
			if (stCompany == null)
			{
				throw new ArgumentNullException("stCompany");
			}
			if (stCompany == string.Empty)
			{
				throw new ArgumentException("Must be a non empty string", "stCompany");
			}
			if (localization == null)
			{
				throw new ArgumentNullException("localization");
			}

			_stName = stName;
			_stCompany = stCompany;
			// Version must not be null. It is kept as text so the user can enter an invalid
			// version that validation reports instead of the setter rejecting it.
			_stVersion = version.ToString();
			_localization = localization;
		}

		/// <summary>
		/// Gets or sets the name
		/// </summary>
		public string Name
		{
			get { return _stName; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("Name");
				}
				// Empty names and invalid characters are accepted here; CheckNameValid reports
				// them.
				_stName = value;
			}
		}

		/// <summary>
		/// Gets or sets the company
		/// </summary>
		public string Company
		{
			get { return _stCompany; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("Company");
				}
				_stCompany = value;
			}
		}

		/// <summary>
		/// Gets the version
		/// </summary>
		public Version Version
		{
			// Throws while VersionString holds invalid text. Each call builds a new Version
			// instance.
			get { return new Version(_stVersion); }
		}

		/// <summary>
		/// Gets or sets the version string
		/// </summary>
		public string VersionString
		{
			get { return _stVersion; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("VersionString");
				}
				_stVersion = value;
			}
		}

		/// <summary>
		/// Gets entries
		/// </summary>
		public IEnumerable<StyleDataEntry> Entries
		{
			// Returns the live list. Adding or removing entries while enumerating it throws.
			get { return _lstEntries; }
		}

		/// <summary>
		/// Gets the localization metadata and data
		/// </summary>
		public LocalizationTable Localization
		{
			get { return _localization; }
		}

		/// <summary>
		/// Optional style entry encoding
		/// </summary>
		internal Encoding Encoding
		{
			get { return _optEncoding; }
		}

		// Create default value from type

		internal static object GetDefaultValue(VisualizationStyleEntryType type)
		{
			switch (type)
			{
				case VisualizationStyleEntryType.Color:
					return Color.Black;

				case VisualizationStyleEntryType.DInt:
				case VisualizationStyleEntryType.UDint:
					// Integer values are held as decimal text.
					return "0";

				case VisualizationStyleEntryType.Font:
					return new VisualizationStyleFont("Arial", 16, FontStyle.Regular);

				case VisualizationStyleEntryType.Picture:
					return new VisualizationStyleImage(string.Empty, string.Empty);

				case VisualizationStyleEntryType.String:
					return string.Empty;

				default:
					// Every entry type needs a case here, otherwise seeding and defaults throw.
					throw new InvalidOperationException("Unexpected style type: " + type.ToString());
			}
		}

		/// <summary>
		/// Add a new entry and return the new internal entry id
		/// </summary>
		/// <param name="stName"></param>
		/// <param name="type"></param>
		/// <param name="value"></param>
		/// <param name="stComment"></param>
		/// <param name="attributes"></param>
		internal long AddEntry(string stName, VisualizationStyleEntryType type, object value, string stComment, IEnumerable<string> attributes)
		{
			// The attributes are joined without spaces, e.g. {"a","b"} becomes "a,b" and no
			// attributes become "".
			return AddEntryAfter(stName, type, value, stComment, string.Join(",", Fun.ToArr(attributes)), -1);
		}

		/// <summary>
		/// Add a new entry
		/// </summary>
		/// <param name="stName">name</param>
		/// <param name="type">type</param>
		/// <param name="value">value</param>
		/// <param name="stComment">comment</param>
		/// <param name="attributes">comma separated string</param>
		/// <param name="predecessorId">inserts after entry with this id, -1 is insert as last</param>
		internal long AddEntryAfter(string stName, VisualizationStyleEntryType type, object value, string stComment, string attributes, long predecessorId)
		{
			// entry names must be unique
			int nExistingEntryIndex = _lstEntries.FindIndex((entryExisting) => entryExisting.Name.Equals(stName, StringComparison.OrdinalIgnoreCase));
			// Names are compared ignoring case, so "EditColor" and "editcolor" collide.
			if (nExistingEntryIndex != -1)
			{
				throw new VisualStylesException(string.Format(Strings.DuplicatedStyleEntries, stName));
			}

			// The pre-increment starts ids at 1, and this counter never hands out the same id
			// twice.
			StyleDataEntry entry = new StyleDataEntry(stName, type, value, stComment, attributes, ++_lNextId);

			// -1 means append at the end.
			if (predecessorId == -1)
			{
				_lstEntries.Add(entry);
			}
			else
			{
				// An unknown predecessor id throws KeyNotFoundException before anything is
				// inserted.
				_lstEntries.Insert(GetEntryIndexById(predecessorId) + 1, entry);
			}
			// The list and the dictionary must always hold the same entries.
			_dictId2Entry.Add(entry.Id, entry);

			return entry.Id;
		}

		/// <summary>
		/// Gets if the entry with the specified id was added already
		/// </summary>
		/// <param name="id"></param>
		internal bool ContainsId(long id)
		{
			return _dictId2Entry.ContainsKey(id);
		}

		/// <summary>
		/// Gets the entry with the specified id
		/// </summary>
		internal StyleDataEntry GetEntryById(long id)
		{
			// Throws KeyNotFoundException for unknown ids; check with ContainsId first.
			return _dictId2Entry[id];
		}

		/// <summary>
		/// Gets the entry index with the specified id
		/// </summary>
		internal int GetEntryIndexById(long id)
		{
			return _lstEntries.IndexOf(GetEntryById(id));
		}

		/// <summary>
		/// Remove the entry with the specified id if available
		/// </summary>
		internal void RemoveEntryById(long id)
		{
			// An unknown id throws before either collection changes.
			_lstEntries.RemoveAt(GetEntryIndexById(id));
			_dictId2Entry.Remove(id);
		}

		/// <summary>
		/// Insert style entry
		/// </summary>
		/// <param name="index"></param>
		/// <param name="entry"></param>
		internal void InsertEntry(int index, StyleDataEntry entry)
		{
			// Unlike AddEntryAfter, this does not check the name, and it keeps the entry's own id
			// without advancing _lNextId.
			_lstEntries.Insert(index, entry);
			_dictId2Entry.Add(entry.Id, entry);
		}

		/// <summary>
		/// Change style id
		/// </summary>
		internal void SetEntryId(StyleDataEntry entry, long lId)
		{
			// The entry must be registered under its current id; re-adding it keeps the dictionary
			// keyed by the new id.
			_dictId2Entry.Remove(entry.Id);
			entry.Id = lId;
			_dictId2Entry.Add(lId, entry);
		}

		/// <summary>
		/// Change the encoding. Do not set to null, because internal data will become incorrect
		/// </summary>
		internal void SetEncoding(Encoding encoding)
		{
			// Null means autodetection.
			_optEncoding = encoding;
		}

		delegate string CheckEntryDelegate(StyleDataEntry entry);
		delegate IEnumerable<string> SeveralMessagesCheckDelegate();
		delegate string SingleMessageCheckDelegate();

		/// <summary>
		/// Validate the model
		/// </summary>
		/// <returns>True if no validation message was raised</returns>
		internal bool Validate(IRepositoryProfile optProfile, out IEnumerable<ValidationMessage> msgs)
		{
			// Every check runs; a failure does not stop the following checks, so all messages are
			// collected.
			List<ValidationMessage> ret = new List<ValidationMessage>();

			// Single message check methods use AddCheck
			//
			AddCheck(ret, new SingleMessageCheckDelegate(CheckNameValid));
			AddCheck(ret, new SingleMessageCheckDelegate(CheckCompanyValid));
			AddCheck(ret, new SingleMessageCheckDelegate(CheckVersionValid));

			// multi check methods use AddChecks
			//
			AddChecks(ret, new SeveralMessagesCheckDelegate(CheckDuplicateNames));
			AddChecks(ret, new SeveralMessagesCheckDelegate(CheckValidArbitraryTypeValues));
			AddChecks(ret, new SeveralMessagesCheckDelegate(CheckValidImagePaths));
			{
				if (optProfile != null)
				{
					// Required entries can only be checked against a profile, so this check is
					// skipped without one.
					CheckForMissingRequiredEntries(ret, optProfile);
				}
			}
			
			msgs = ret;
			return (ret.Count == 0);
		}

		internal string CheckNameValid()
		{
			return CheckNameOrCompanyValid(Strings.Name, _stName);
		}

		internal string CheckCompanyValid()
		{
			return CheckNameOrCompanyValid(Strings.Company, _stCompany);
		}

		internal string CheckVersionValid()
		{
			try
			{
				// Needs two to four numeric parts: "1.0" passes, "1" and "1.x" fail.
				Version v = new Version(_stVersion);
				return null;
			}
			catch
			{
				return Strings.InvalidVersion;
			}
		}

		// AddCheck adds a message when a condisered check failed
		//
		private void AddCheck(List<ValidationMessage> lstMsgs, SingleMessageCheckDelegate dlg)
		{
			string stMsg = dlg();
			if (stMsg != null)
			{
				lstMsgs.Add(new ValidationMessage(stMsg, null));
			}
		}

		// AddChecks add messages when a considered checks failed
		private void AddChecks(List<ValidationMessage> lstMsgs, SeveralMessagesCheckDelegate dlg)
		{
			IEnumerable<string> stMsgs = dlg();
			if (stMsgs != null)
			{
				foreach (string msg in stMsgs)
				{
					lstMsgs.Add(new ValidationMessage(msg, null));
				}
			}
		}

		private string CheckNameOrCompanyValid(string stMember, string stValue)
		{
			// Only the empty string is caught here; a whitespace-only value passes this check.
			if (stValue == string.Empty)
			{
				return string.Format(Strings.EmptyValueNotAllowed, stMember);
			}
			char chInvalid;
			if (Utilities.ContainsInvalidPathChar(stValue, out chInvalid))
			{
				return string.Format(Strings.CharNotAllowedInNameOrCompany, chInvalid);
			}

			return null;
		}

		private IEnumerable<string> CheckValidImagePaths()
		{
			return CheckAllEntries((entry) =>
			{
				if (entry.Type == VisualizationStyleEntryType.Picture)
				{
					IVisualizationStyleImage img = (VisualizationStyleImage) entry.Value;

					System.Drawing.Image imgOpened = null;
					try
					{
						// The image is really opened to prove it loads. The finally block disposes
						// it, so the file is not kept open.
						imgOpened = img.CreateImage();
					}
					catch
					{
						// Any exception while opening counts as an invalid image.
						return string.Format(Strings.ImageInvalid, img.ImageFilePath, entry.Name);
					}
					finally
					{
						if (imgOpened != null)
						{
							imgOpened.Dispose();
						}
					}
				}

				return null;
			});
		}

		// Check that all required entries of the visualization profile exist and have the correct type
		private void CheckForMissingRequiredEntries(List<ValidationMessage> ret, IRepositoryProfile optProfile)
		{
			Dictionary<string, VisualizationStyleEntryType> typeFromName = new Dictionary<string, VisualizationStyleEntryType>();

			foreach (var o in optProfile.Content.Elements)
			{
				IVisualElementIdentification5 visualElement = o as IVisualElementIdentification5;
				if (visualElement != null)
				{
					// Iterate all required style entrie
					StyleEntriesVisualElementAttributesEvaluator evaluator = new StyleEntriesVisualElementAttributesEvaluator();
					evaluator.Initialize(visualElement);
					// Only required entries are checked; recommended entries are not.
					foreach (IReferencedStyleEntry reference in evaluator.AllRequiredStyleEntries())
					{
						// The indexer overwrites, so if elements disagree on a type, the last
						// element seen decides.
						typeFromName[reference.StyleEntryName] = reference.Type;
					}
				}
			}

			// Check agains model entries
			{
				Dictionary<string, VisualizationStyleEntryType> existingEntries =
					new Dictionary<string, VisualizationStyleEntryType>(StringComparer.OrdinalIgnoreCase);
				foreach (StyleDataEntry entry in _lstEntries)
				{
					// The indexer tolerates duplicate names; the last entry wins.
					existingEntries[entry.Name] = entry.Type;
				}

				VisualizationStyleEntryType type;
				foreach (KeyValuePair<string, VisualizationStyleEntryType> re in typeFromName)
				{
					if (existingEntries.TryGetValue(re.Key, out type))
					{
						// Do the types of the required match with the entry in the style?
						if (type != re.Value)
						{
							ret.Add(new ValidationMessage(string.Format(Strings.RequiredStyleEntryInvalidType, re.Key, re.Value, type), null));
						}
						continue;
					}

					// Required style entry was not available
					ret.Add(new ValidationMessage(string.Format(Strings.RequiredStyleEntryNotAvailable, re.Key), null));
				}
			}
		}

		private IEnumerable<string> CheckDuplicateNames()
		{
			// Micro optimized method that avoids checking "all entries with all entries" for being identical...
			HashSet<string> entries = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

			return CheckAllEntries((entry) =>
			{
				if (!entries.Add(entry.Name))
				{
					return string.Format(Strings.DuplicatedStyleEntries, entry.Name); 
				}
				return null;
			});
		}

		private IEnumerable<string> CheckValidArbitraryTypeValues()
		{
			return CheckAllEntries((entry) =>
			{
				if (entry.Type == VisualizationStyleEntryType.DInt)
				{
					// CheckValue guarantees that integer entries hold strings.
					string sDInt = entry.Value as string;

					int dummy;
					if (!ValueParser.ParseDInt(sDInt, out dummy))
					{
						return string.Format(Strings.NoValidIntegralValue, sDInt, entry.Name, "DINT");
					}
				} 
				else if (entry.Type == VisualizationStyleEntryType.UDint)
				{
					string sUdint = entry.Value as string;

					uint dummy;
					if (!ValueParser.ParseUDint(sUdint, out dummy))
					{
						return string.Format(Strings.NoValidIntegralValue, sUdint, entry.Name, "UDINT");
					}
				}
				return null;
			});
		}

		/// <summary>
		/// One pass over the entries, with messages in entry order.
		/// </summary>
		private IEnumerable<string> CheckAllEntries(CheckEntryDelegate dlg)
		{
			List<string> ret = new List<string>();

			string stMsg;
			foreach (StyleDataEntry entry in _lstEntries)
			{
				// Get message
				stMsg = dlg(entry);
				if (stMsg != null)
				{
					ret.Add(stMsg);
				}
			}

			return ret;
		}
	}
}
