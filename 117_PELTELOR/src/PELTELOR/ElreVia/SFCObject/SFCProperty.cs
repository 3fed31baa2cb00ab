/*
 * Holds one object's library build options (title, company, version, namespace,
 * CalcActiveTransOnly) and a table of Use/Declare settings for fourteen flags. When UseDefaults is
 * set, the getters and GetFlagData bypass the stored values: build options come live from
 * OptionsHelper, and flags come from a second, unserialized table filled lazily from
 * OptionsHelper. The constructor starts from "empty" defaults: OptionsHelper constants for the
 * build options, and every flag with Use and Declare false. Storage is driven by the
 * attribute-marked fields. GetSerializableValue replaces the effective values for target versions
 * below 3.5.3.0.
 */
namespace PELTELOR.ElreVia.SFCObject {
	using System;
	using static Common;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Utilities;

	// ID of the class: {58548D2C-F1B1-453d-9195-66C94E2A3AE0}
	[StorageVersionAttribute("3.3.0.0")]
	[TypeGuidAttribute("{58548D2C-F1B1-453d-9195-66C94E2A3AE0}")]
	public class SFCProperty : GenericObject2, ISFCProperty2
	{
		#region Load/Store

		/// <summary>
		/// The backing fields always hold the stored values. While _bUseDefaults is true the public
		/// getters ignore them, but the setters still write them.
		/// </summary>
		[DefaultDuplicationAttribute(DuplicationMethod.Copy), DefaultSerializationAttribute("Title"), StorageVersionAttribute("3.3.0.0")]
		protected string _stTitle;
		[DefaultDuplicationAttribute(DuplicationMethod.Copy), DefaultSerializationAttribute("Company"), StorageVersionAttribute("3.3.0.0")]
		protected string _stCompany;
		[DefaultDuplicationAttribute(DuplicationMethod.Copy), DefaultSerializationAttribute("Version"), StorageVersionAttribute("3.3.0.0")]
		protected string _stVersion;
		[DefaultDuplicationAttribute(DuplicationMethod.Copy), DefaultSerializationAttribute("Namespace"), StorageVersionAttribute("3.3.0.0")]
		protected string _stNamespace;
		[DefaultDuplicationAttribute(DuplicationMethod.Copy), DefaultSerializationAttribute("CalcActiveTransOnly"), StorageVersionAttribute("3.3.0.0")]
		protected bool _bCalcActiveTransOnly;
		/// <summary>
		/// When true, the Lib* getters, CalcActiveTransOnly and GetFlagData read
		/// OptionsHelper-derived values instead of the stored fields and _flags.
		/// </summary>
		[DefaultDuplicationAttribute(DuplicationMethod.Copy), DefaultSerializationAttribute("UseDefaults"), StorageVersionAttribute("3.5.3.0"), StorageIgnorable]
		protected bool _bUseDefaults;

		/// <summary>
		/// Exposes the error-analysis entry for storage only when it exists and its Use is true.
		/// Otherwise it yields null, which matches the declared storage default.
		/// </summary>
		[DefaultDuplicationAttribute(DuplicationMethod.Clone), DefaultSerializationAttribute("SFCErrorAnalyzation"), StorageVersionAttribute("3.5.3.40"), StorageDefaultValueAttribute(null)]
		protected ISFCPropertyFlagData SFCErrorAnalyzation_ForSerializationOnly
		{
			get
			{
				ISFCPropertyFlagData pro;
				if (_flags.TryGetValue(Flags.sfcErrorAnalyzation, out pro) && pro.Use)
					return pro;
				return null;
			}
			set
			{
				// Replaces the entry the constructor created with the loaded value; a stored null
				// (the flag not in use) keeps that entry.
				if (value != null)
					_flags[Flags.sfcErrorAnalyzation] = value;
			}
		}
		/// <summary>
		/// Same scheme as the property above, for the table flag. A null value on load keeps the
		/// entry the constructor created.
		/// </summary>
		[DefaultDuplicationAttribute(DuplicationMethod.Clone), DefaultSerializationAttribute("SFCErrorAnalyzationTable"), StorageVersionAttribute("3.5.3.40"), StorageDefaultValueAttribute(null)]
		protected ISFCPropertyFlagData SFCErrorAnalyzationTable_ForSerializationOnly
		{
			get
			{
				ISFCPropertyFlagData pro;
				if (_flags.TryGetValue(Flags.sfcErrorAnalyzationTable, out pro) && pro.Use)
					return pro;
				return null;
			}
			set
			{
				if (value != null)
					_flags[Flags.sfcErrorAnalyzationTable] = value;
			}
		}

		/// <summary>
		/// Per-object flag table. The constructor fills all fourteen entries. GetFlagData adds any
		/// missing entry with Use and Declare false.
		/// </summary>
		[DefaultDuplicationAttribute(DuplicationMethod.Clone), DefaultSerializationAttribute("Flags"), StorageVersionAttribute("3.3.0.0"), StorageSaveAsNonGenericCollectionAttribute("3.3.0.0-3.5.0.255")]
		protected LDictionary<Flags, ISFCPropertyFlagData> _flags = new LDictionary<Flags, ISFCPropertyFlagData>();
		/// <summary>
		/// Flag entries used while UseDefaults is true. Each entry is built from OptionsHelper on
		/// first request and then cached, so later changes in OptionsHelper do not reach entries
		/// that already exist. This table carries no storage attributes.
		/// </summary>
		private LDictionary<Flags, ISFCPropertyFlagData> _flagsGlobal = new LDictionary<Flags, ISFCPropertyFlagData>();

		#endregion
	
		#region ctor

		public SFCProperty()
		{
			// Without this call, _flags would start empty and the string fields would be null.
			SetEmptyDefaults();
		}
		#endregion
	
		public static Guid Guid 
		{
			get 
			{
				// Reads the GUID from this class's own TypeGuidAttribute, so SFCLibraryProperty
				// also yields the SFCProperty GUID here. Index 0 relies on the attribute declared
				// on the class.
				object[] typeGuidValues = typeof(SFCProperty).GetCustomAttributes(typeof(TypeGuidAttribute), false);
				return ((TypeGuidAttribute)typeGuidValues[0]).Guid;
			}
		}

		#region public Properties
		/// <summary>
		/// When UseDefaults is set, a value assigned here is stored but not returned until
		/// UseDefaults is cleared again. The same holds for LibCompany, LibVersion, LibNamespace
		/// and CalcActiveTransOnly.
		/// </summary>
		public string LibTitle
		{
			get
			{
				if (_bUseDefaults)
					return DefaultTitle;
				return _stTitle;
			}
			set
			{
				_stTitle = value;
			}
		}
		public string LibCompany
		{
			get
			{
				if (_bUseDefaults)
					return DefaultCompany;
				return _stCompany;
			}
			set
			{
				_stCompany = value;
			}
		}

		public string LibVersion
		{
			get
			{
				if (_bUseDefaults)
					return DefaultVersion;
				return _stVersion;
			}
			set
			{
				_stVersion = value;
			}
		}

		public string LibNamespace
		{
			get
			{
				if (_bUseDefaults)
					return DefaultNamespace;
				return _stNamespace;
			}
			set
			{
				_stNamespace = value;
			}
		}
		
		public bool CalcActiveTransOnly
		{
			get
			{
				if (_bUseDefaults)
					return DefaultCalcActiveTransOnly;
				return _bCalcActiveTransOnly;
			}
			set
			{
				_bCalcActiveTransOnly = value;
			}
		}

		/// <summary>
		/// Toggling copies nothing. Stored values and the flag table stay as they were, and only
		/// the source the getters read from switches.
		/// </summary>
		public bool UseDefaults
		{
			get
			{
				return _bUseDefaults;
			}
			set
			{
				_bUseDefaults = value;
			}
		}
		#endregion

		#region Defaults
		/// <summary>
		/// Each Default* property reads OptionsHelper on every access, so it reflects the current
		/// global options rather than a snapshot.
		/// </summary>
		public string DefaultTitle
		{
			get
			{
				return OptionsHelper.LibraryTitle;
			}
		}
		public string DefaultCompany
		{
			get
			{
				return OptionsHelper.LibraryCompany;
			}
		}
		public string DefaultVersion
		{
			get
			{
				return OptionsHelper.LibraryVersion;
			}
		}
		public string DefaultNamespace
		{
			get
			{
				return OptionsHelper.LibraryNamespace;
			}
		}
		public bool DefaultCalcActiveTransOnly
		{
			get
			{
				return OptionsHelper.CalcActiveTransOnly;
			}
		}
		#endregion

		#region methods
		/// <summary>
		/// Never returns null: a missing entry is created, from OptionsHelper in the global table
		/// or with Use and Declare false in _flags. The live instance is returned, so callers that
		/// change Use or Declare edit the table directly. With UseDefaults set, those edits land in
		/// _flagsGlobal.
		/// </summary>
		public ISFCPropertyFlagData GetFlagData(Flags flag)
		{
			ISFCPropertyFlagData data;
			if (_bUseDefaults)
			{
				if (!_flagsGlobal.TryGetValue(flag, out data))
					data = AddFlagGlobal(flag);
			}
			else
			{
				if (!_flags.TryGetValue(flag, out data))
					data = AddFlagDefault(flag, true);
			}
			return data;
		}

		/// <summary>
		/// Copies the same fourteen flags that AddFlagDefaults creates. Each side's own UseDefaults
		/// decides which of its tables is read or written.
		/// </summary>
		public void AssignFlagPropertiesFrom(ISFCProperty source)
		{
			GetFlagData(Flags.sfcTransitionNameRelation).AssignFrom(source.GetFlagData(Flags.sfcTransitionNameRelation));
			GetFlagData(Flags.sfcFixIndentation).AssignFrom(source.GetFlagData(Flags.sfcFixIndentation));
			GetFlagData(Flags.sfcExceptionReset).AssignFrom(source.GetFlagData(Flags.sfcExceptionReset));
			GetFlagData(Flags.sfcDependencies).AssignFrom(source.GetFlagData(Flags.sfcDependencies));
			GetFlagData(Flags.sfcAliasSubCall).AssignFrom(source.GetFlagData(Flags.sfcAliasSubCall));
			GetFlagData(Flags.sfcTransitionClassic).AssignFrom(source.GetFlagData(Flags.sfcTransitionClassic));
			GetFlagData(Flags.sfcOptimizeForCodegenerator).AssignFrom(source.GetFlagData(Flags.sfcOptimizeForCodegenerator));
			GetFlagData(Flags.sfcChangeNamingConvention).AssignFrom(source.GetFlagData(Flags.sfcChangeNamingConvention));
			GetFlagData(Flags.sfcSupervision).AssignFrom(source.GetFlagData(Flags.sfcSupervision));
			GetFlagData(Flags.sfcTransitionPrefix).AssignFrom(source.GetFlagData(Flags.sfcTransitionPrefix));
			GetFlagData(Flags.sfcTransitionPostfix).AssignFrom(source.GetFlagData(Flags.sfcTransitionPostfix));
			GetFlagData(Flags.sfcWriteStepTimeElements).AssignFrom(source.GetFlagData(Flags.sfcWriteStepTimeElements));
			GetFlagData(Flags.sfcErrorAnalyzation).AssignFrom(source.GetFlagData(Flags.sfcErrorAnalyzation));
			GetFlagData(Flags.sfcErrorAnalyzationTable).AssignFrom(source.GetFlagData(Flags.sfcErrorAnalyzationTable));
		}

		public void SetToCurrentDefaults()
		{
			// Build options are reset first, then flags. The two steps touch separate state.
			SetBuildToCurrentDefaults();
			SetFlagsToCurrentDefaults();
		}
		public void SetBuildToCurrentDefaults()
		{
			SetBuildOptionsToDefaults(false);
		}
		public void SetFlagsToCurrentDefaults()
		{
			// The clear is needed because AddFlagDefault keeps an existing entry. Without it, no
			// flag would pick up the current OptionsHelper values.
			AddFlagDefaults(true, false);
		}
		
		#endregion

		#region private stuff

		private void SetEmptyDefaults()
		{
			// Uses the OptionsHelper constants, not the live options, and leaves every flag unused
			// and undeclared.
			SetBuildOptionsToDefaults(true);
			AddFlagDefaults(true, true);
		}
		/// <summary>
		/// Creates an entry only when the flag is absent, and returns an existing entry unchanged.
		/// For a new entry, bEmpty=true forces Use and Declare to false. bEmpty=false takes both
		/// values from OptionsHelper.
		/// </summary>
		private ISFCPropertyFlagData AddFlagDefault(Flags flag, bool bEmpty)
		{
			ISFCPropertyFlagData data;
			if (!_flags.TryGetValue(flag, out data))
			{
				SFCPropertyFlagData flaggy = new SFCPropertyFlagData();
				flaggy.Use = !bEmpty && OptionsHelper.GetFlagUse(flag);
				flaggy.Declare = !bEmpty && OptionsHelper.GetFlagDeclare(flag);
				_flags.Add(flag, flaggy);
				return flaggy;
			}
			return data;
		}
		
		private ISFCPropertyFlagData AddFlagGlobal(Flags flag)
		{
			ISFCPropertyFlagData data;
			if (!_flagsGlobal.TryGetValue(flag, out data))
			{
				SFCPropertyFlagData flaggy = new SFCPropertyFlagData();
				flaggy.Use = OptionsHelper.GetFlagUse(flag);
				flaggy.Declare = OptionsHelper.GetFlagDeclare(flag);
				_flagsGlobal.Add(flag, flaggy);
				return flaggy;
			}
			return data;
		}

		/// <summary>
		/// Assigns through the public setters, which always write the backing fields whatever
		/// UseDefaults is set to.
		/// </summary>
		private void SetBuildOptionsToDefaults(bool bEmpty)
		{
			if (bEmpty)
			{
				LibTitle = OptionsHelper.DEFAULT_LIBTITLE;
				LibCompany = OptionsHelper.DEFAULT_LIBCOMPANY;
				LibVersion = OptionsHelper.DEFAULT_LIBVERSION;
				LibNamespace = OptionsHelper.DEFAULT_LIBNAMESPACE;
				CalcActiveTransOnly = OptionsHelper.DEFAULT_CALCACTIVETRANSONLY;
			}
			else
			{
				LibTitle = DefaultTitle;
				LibCompany = DefaultCompany;
				LibVersion = DefaultVersion;
				LibNamespace = DefaultNamespace;
				CalcActiveTransOnly = DefaultCalcActiveTransOnly;
			}
		}

		/// <summary>
		/// The flag list here must stay in step with AssignFlagPropertiesFrom and with the two
		/// error-analysis storage properties.
		/// </summary>
		private void AddFlagDefaults(bool bClear, bool bEmpty)
		{
			if (bClear)
				_flags.Clear();

			AddFlagDefault(Flags.sfcTransitionNameRelation, bEmpty);
			AddFlagDefault(Flags.sfcFixIndentation, bEmpty);
			AddFlagDefault(Flags.sfcExceptionReset, bEmpty);
			AddFlagDefault(Flags.sfcDependencies, bEmpty);
			AddFlagDefault(Flags.sfcAliasSubCall, bEmpty);
			AddFlagDefault(Flags.sfcTransitionClassic, bEmpty);
			AddFlagDefault(Flags.sfcOptimizeForCodegenerator, bEmpty);
			AddFlagDefault(Flags.sfcChangeNamingConvention, bEmpty);
			AddFlagDefault(Flags.sfcSupervision, bEmpty);
			AddFlagDefault(Flags.sfcTransitionPrefix, bEmpty);
			AddFlagDefault(Flags.sfcTransitionPostfix, bEmpty);
			AddFlagDefault(Flags.sfcWriteStepTimeElements, bEmpty);
			AddFlagDefault(Flags.sfcErrorAnalyzation, bEmpty);
			AddFlagDefault(Flags.sfcErrorAnalyzationTable, bEmpty);
		}

		public override object GetSerializableValue(string stValueName, IArchiveVersionInfo info, IArchiveReporter reporter)
		{
			switch(stValueName)
			{
				case "Flags" :
					if (info != null && info.GetTargetVersion(this) < new Version("3.5.3.0"))
					{
						LDictionary<Flags, ISFCPropertyFlagData> flagsToSave;
						// Copies the chosen table so the removals below leave the live dictionary
						// untouched.
						if (_bUseDefaults)
							flagsToSave = new LDictionary<Flags, ISFCPropertyFlagData>(_flagsGlobal);
						else
							flagsToSave = new LDictionary<Flags, ISFCPropertyFlagData>(_flags);

						if (info.GetTargetVersion(this) < new Version("3.5.2.0"))
						{	// remove SFCErrorAnalyzation...
							if (flagsToSave.ContainsKey(Flags.sfcErrorAnalyzation))
								flagsToSave.Remove(Flags.sfcErrorAnalyzation);
							if (flagsToSave.ContainsKey(Flags.sfcErrorAnalyzationTable))
								flagsToSave.Remove(Flags.sfcErrorAnalyzationTable);
							return flagsToSave;
						}
						return flagsToSave;
					}
					break;
				case "CalcActiveTransOnly" :
					if (info != null && info.GetTargetVersion(this) < new Version("3.5.3.0"))
						return CalcActiveTransOnly;
					break;
				case "Title" :
					if (info != null && info.GetTargetVersion(this) < new Version("3.5.3.0"))
						return LibTitle;
					break;
				case "Company" :
					if (info != null && info.GetTargetVersion(this) < new Version("3.5.3.0"))
						return LibCompany;
					break;
				case "Version" :
					if (info != null && info.GetTargetVersion(this) < new Version("3.5.3.0"))
						return LibVersion;
					break;
				case "Namespace" :
					if (info != null && info.GetTargetVersion(this) < new Version("3.5.3.0"))
						return LibNamespace;
					break;
			}
			return base.GetSerializableValue(stValueName, info, reporter);
		}
		#endregion
	}

	// ID of the class: {70A2F410-22AA-43c6-81B4-86102E8FFC1F}
	[StorageVersionAttribute("3.3.0.0")]
	[TypeGuidAttribute("{70A2F410-22AA-43c6-81B4-86102E8FFC1F}")]
	public class SFCLibraryProperty : SFCProperty
	{
		public SFCLibraryProperty() : base()
		{
		}
	}
}
