using System;
using System.Collections.Generic;
using System.Globalization;
using PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic;
using System.IO;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceEditorIOLink {
	public class IODDTools
	{
		// different ProcessData identifier in the IODDs
		public string ID_V_ProcessDataInput;
		/// <summary>
		/// Both ids are set only for the two IO-Link device module types and differ between them.
		/// </summary>
		public string ID_V_ProcessDataOutput;

		/// <summary>
		/// Only the two known module types assign a loader. Other values leave it null.
		/// </summary>
		private I_IODDLoader loader;
		
		private int moduleType;
		public int ModuleType
		{
			get
			{
				return moduleType;
			}
		}

		// actual or neutral culture
		private static string culture;
		/// <summary>
		/// Computed once and shared by all instances, so later UI culture changes are not seen. For
		/// example, de-DE becomes de, and neutral en stays en.
		/// </summary>
		public static string Culture
		{
			get
			{
				if (culture == null)
				{
					// culture (e.g. en-UK, en)
					CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentUICulture;
					culture = ci.Name;
					// for a specific culture use its neutral parent culture: e.g. de
					if (!ci.IsNeutralCulture)
					{
						culture = ci.Parent.Name;
					}
				}
				return culture;
			}
		}

		private bool ioddIsValid;
		private IODevice iodd;
		
		/// <summary>
		/// Gets the IODD of the given Device index. When loading a new file, the IODD cache is invalidated.
		/// </summary>
		public IODevice IODD
		{
			get
			{
				// The cache is refilled from the loader on the first access after LoadIODD or
				// AddAdditionalLanguageFile clears the flag.
				if (!ioddIsValid)
				{
					iodd = loader.GetGenericIODD();
					ioddIsValid = true;
				}
				return iodd;
			}
		}

		public IODDStandardUnitDefinitionsT Units
		{
			get
			{
				// Not cached: the loader is queried on every access, three times per
				// GetUnitTextActualLang call.
				IODDStandardUnitDefinitionsT units = loader.getUnits();
				return units;
			}
		}

		/// <summary>
		/// Determines if the loaded IO-Link device description file is the generic one
		/// </summary>
		public bool IsGenericDevice
		{
			get
			{
				// Both the device id and the vendor id must match the generic constants.
				return ((this.IODD.ProfileBody.DeviceIdentity.DeviceId == Constants.GENERIC_DEVICE)
						&& (this.IODD.ProfileBody.DeviceIdentity.VendorId == Constants.GENERIC_VENDOR));
			}
		}

		/// <summary>
		/// IODDTools constructor
		/// </summary>
		/// <param name="moduleType"></param>
		public IODDTools(int moduleType)
		{
			this.moduleType = moduleType;
			
			// add new iodd_version plugin parts here
			// Instantiate the Loader and get the ID-values
			if (moduleType == Constants.CT_IOLINK_DEVICE_101) {
				// The two device description versions name their process data variables
				// differently.
				loader = new IODD_101.IODDLoader();
				ID_V_ProcessDataInput = "V_ProcessDataIn";
				ID_V_ProcessDataOutput = "V_ProcessDataOut";
			}
			if (moduleType == Constants.CT_IOLINK_DEVICE_11) {
				loader = new IODD_11.IODDLoader(); 
				ID_V_ProcessDataInput = "V_ProcessDataInput";
				ID_V_ProcessDataOutput = "V_ProcessDataOutput";
			}
		}

		/// <summary>
		/// Loads a IODD from the given stream.
		/// </summary>
		/// <param name="streamIODD">Stream of the IODD.</param>
		public void LoadIODD(Stream streamIODD) {
			try {
				// load new IODD 
				loader.LoadIODD(streamIODD);
				ioddIsValid = false;

			} catch (Exception e) {
				// if an exception occurred - notify user and discard changes
				MessageBox.Show(
					PELTELOR.ElreVia.DeviceEditorIOLink.Resources.Strings.InvalidIODDFileFormat + "\n" +
					e.Message + "\n" +
					PELTELOR.ElreVia.DeviceEditorIOLink.Resources.Strings.OperationCanceled,
					PELTELOR.ElreVia.DeviceEditorIOLink.Resources.Strings.IODDParseError,
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);

				// revert the change by deleting local copy of IODD
				iodd = null;
				ioddIsValid = false;
			}
		}
		
		/// <summary>
		/// Adds an additional language file to the IODD stream
		/// </summary>
		/// <param name="languageFilestream">the language file file stream</param>
		public void AddAdditionalLanguageFile(Stream languageFilestream)
		{
			// Unlike LoadIODD, loader exceptions propagate to the caller here.
			loader.LoadAdditionalLanguageFile(languageFilestream);
			ioddIsValid = false;
		}
		
		/// <summary>
		/// Returns a event text in the actual language based on the code
		/// </summary>
		/// <param name="code">the IO-Link event code</param>
		/// <returns>the event text</returns>
		public string getEventTextActualLang(ushort code) {
			// The first event with a matching code wins. An unknown code falls back to its decimal
			// form, so 42 gives "42".
			EventDescT eventDesc = IODD.ProfileBody.DeviceFunction.EventCollection.Event.Find(delegate(EventDescT e) {
				return e.Code == code;
			});
			if (eventDesc != null) {
				// get event name
				string eventText = GetTextActualLang(eventDesc.Name.TextId);
				// check if a description is available
				if (eventDesc.Description != null) {
					// add description
					eventText += string.Format(" ({0})", GetTextActualLang(eventDesc.Description.TextId));
				}
				return eventText;
			}
			return code.ToString();
		}
		
		/// <summary>
		/// Returns a ProcessData element based on the according condition value
		/// </summary>
		/// <param name="conditionValue">value of the StatusWord</param>
		/// <returns>ProcessData containing the index and subindex to read and write the ValuePart of the V_ProcessDataIn/Out data object</returns>
		public ProcessDataT GetProcessData(byte conditionValue)
		{
			List<ProcessDataT> list = IODD.ProfileBody.DeviceFunction.ProcessDataCollection.ProcessData;
			foreach (ProcessDataT processData in list)
			{
				// The loop returns null at the first entry without a Condition, even if a later
				// entry would match.
				if (processData.Condition == null) {
					return null;
				}
				if (processData.Condition.Value == conditionValue)
				{
					return processData;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns a reference to a ProcessData element based on the according processDataId.
		/// </summary>
		/// <param name="processDataId">The id of the ProcessData configured in the DeviceFunction --> ProcessDataCollection.</param>
		/// <returns>The ProcessDataRef object used in the UserInterface --> ProcessDataRefs list.</returns>
		public ProcessDataRefT GetProcessDataRef(string processDataId) {
			List<ProcessDataRefT> list = IODD.ProfileBody.DeviceFunction.UserInterface.ProcessDataRefCollection;
			ProcessDataRefT proceDataRef = list.Find(delegate(ProcessDataRefT t) {
				return t.ProcessDataId == processDataId;
			});

			return proceDataRef;
		}

		/// <summary>
		/// Returns the unit abbreviation for a given unit code
		/// </summary>
		/// <param name="unitCode"></param>
		/// <returns>unit text as string or an empty string if unit code is invalid</returns>
		public string GetUnitAbbr(string unitCode) {
			if (unitCode == null)
				return "";

			// An unknown code gives an empty string rather than null.
			UnitCollectionTUnit unit = Units.UnitCollection.Unit.Find(delegate(UnitCollectionTUnit u) { return u.Code == unitCode; });
			if (unit == null)
				return "";
			return unit.Abbr;
		}

		/// <summary>
		/// Return the unit string for a given unitCode in actual language 
		/// </summary>
		/// <param name="unitCode"></param>
		/// <returns></returns>
		public string GetUnitTextActualLang(string unitCode) {
			string res;

			if (unitCode == null)
				return "";
			
			// get name ID
			res = "";
			// Any missing link (unknown code, text id or culture) throws and is swallowed. res
			// keeps the last value reached: the primary text if found, otherwise "".
			try {
				string key = Units.UnitCollection.Unit.Find(delegate(UnitCollectionTUnit u)
					{ return u.Code == unitCode; }).TextId;
				// get standard unit name
				res = Units.ExternalTextCollection.PrimaryLanguage.Text.Find(delegate(TextDefinitionT s)
					{ return s.Id == key; }).Value;

				// get neutral culture name
				LanguageT lT = Units.ExternalTextCollection.Language.Find(delegate(LanguageT l)
					{ return l.Lang == Culture; });
				TextDefinitionT tt = lT.Text.Find(delegate(TextDefinitionT s)
					{ return s.Id == key; });
				res = tt.Value;
			}
			catch { }

			return res;
		}

		public VariableT DereferenceVariable(string VariableId)
		{
			// Each Dereference method returns the first match by id, or null when none matches.
			return IODD.ProfileBody.DeviceFunction.VariableCollection.Variable.Find(delegate(VariableT v) { return v.Id == VariableId; });
		}

		public DatatypeT DereferenceDatatype(DatatypeRefT datatypeRefT)
		{
			return IODD.ProfileBody.DeviceFunction.DatatypeCollection.Datatype.Find(delegate(DatatypeT d) { return d.Id == datatypeRefT.DatatypeId; });
		}
		
		public MenuT DereferenceMenu(UIMenuRefSimpleT menuRef)
		{
			return IODD.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.Find(delegate(MenuT m) { return m.Id == menuRef.MenuId; });
		}

		public string GetTextPrimaryLang(string key)
		{
			string tr = "";
			
			// catch invalid IO-Link device description file exceptions because index was not found
			try {
				// get standard 
				tr = IODD.ExternalTextCollection.PrimaryLanguage.Text.Find(delegate(TextDefinitionT s) { return s.Id == key; }).Value;
			} catch {}

			return tr;
		}
		
		/// <summary>
		/// Return the actual language string for a given key (ID)
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public string GetTextActualLang(string key)
		{
			string text = "";

			// catch invalid IO-Link device description file exceptions because index was not found
			try {
				// get default primary language
				text = IODD.ExternalTextCollection.PrimaryLanguage.Text.Find(delegate(TextDefinitionT s) {
					return s.Id == key;
				}).Value;

				// get also the translated string from the language attribute(s)
				LanguageT languageTemp = IODD.ExternalTextCollection.Language.Find(delegate(LanguageT l) {
					return l.Lang == Culture;
				});
				// A translation for Culture replaces the primary text. A missing translation keeps
				// the primary text.
				if (languageTemp != null) {
					// found a translation for the actual culture
					TextDefinitionT textTemp = languageTemp.Text.Find(delegate(TextDefinitionT s) {
						return s.Id == key;
					});
					// if a translated string is available take this value
					if (textTemp != null) {
						text = textTemp.Value;
					}
				}
			} catch {}

			return text;
		}

		// Helper method to ease mergin of arrays
		private static T[] mergeArray<T>(T[] first, T[] last) {
			int firstLength = first.Length;
			int lastLength = last.Length;
			T[] result = (T[])Array.CreateInstance(typeof(T), firstLength + lastLength);
			Array.Copy(first, 0, result, 0, firstLength);
			Array.Copy(last, 0, result, firstLength, lastLength);

			return result;
		}
	}
}
