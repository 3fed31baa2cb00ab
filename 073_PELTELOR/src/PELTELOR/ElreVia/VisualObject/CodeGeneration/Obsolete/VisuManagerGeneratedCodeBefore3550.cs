using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Text;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.UnitConversionObject;
using PELTELOR.ElreVia.VisualStyles;

using PELTELOR.ElreVia.VisualObject.CodeGeneration;


namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
	internal class MultipleUsageInstancesBefore3200 : MultipleUsageInstances_Textual
	{
		public MultipleUsageInstancesBefore3200(DynamicInstancesList_Base list)
			: base(list, null) {}

		public override void AddInstanceIfNeeded(ITypeNode tn)
		{
			// An equivalent structure already registered under the same type name is reused, so
			// equal type nodes share one instance.
			foreach (MultipleUsageInstances_Base.MultipleUsageStructure_Base ms in this[tn.Type.Name]) {
				if (ms.IsEquivalentTo(tn)) {
					_typeNode2InstanceMap[tn] = ms;
					return;
				}
			}

			// A new structure is registered and mapped only if Used. Otherwise tn stays out of the
			// map.
			MultipleUsageInstances_Base.MultipleUsageStructure_Base msTheNew = CreateMultipleUsageStructure(tn, _namesProv.UniqueName);
			if (msTheNew.Used) {
				DoAddInstance(tn.Type.Name, msTheNew);
				_typeNode2InstanceMap[tn] = msTheNew;
			}
		}
	}
}


namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
	internal static class VisuNameUtilsBefore33
	{
		/// ---------------------------------------------------------------------
		/// <summary>
		/// Gets visualization name, maybe cached.
		/// </summary>
		/// <param name="mosVisu">The meta object stub of the visualization.</param>
		/// <param name="dictNamespaces">optional dictionary with namespaces</param>
		/// ---------------------------------------------------------------------
		public static string GetFullVisunameCached(IMetaObjectStub mosVisu, Dictionary<int, string> dictNamespaces)
		{
			if (mosVisu == null)
				throw new ArgumentNullException("mosVisu");
			if (typeof(IVisualObject).IsAssignableFrom(mosVisu.ObjectType) == false)
				throw new ArgumentException("mosVisu");

			IMetaObjectStub mos = mosVisu;
			string stFullVisuname = mos.Name;
			// Walking upward and prepending puts outer names first. E.g. device Dev, application
			// App and visu V give "Dev.App.V". Other ancestor kinds are skipped.
			while (mos.ParentObjectGuid != Guid.Empty) {
				mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
				if ((typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType) == true)
						|| (typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType) == true)) {
					stFullVisuname = string.Format("{0}.{1}", mos.Name, stFullVisuname);
				}
			}

			// regard library projectname if in library
			if (mosVisu.ProjectHandle != SystemInstances.Engine.Projects.PrimaryProject.Handle) {
				string stNamespace;
				// Without a dictionary, or on a miss, the namespace search runs.
				if ((dictNamespaces == null) || (dictNamespaces.TryGetValue(mosVisu.ProjectHandle, out stNamespace) == false)) {
					NamespacesSearcher_Obsolete namespSearcher;
					// The compiler version selects the searcher mode.
					if (CompilerVersions.GE_V32_0_4) {
						namespSearcher = new NamespacesSearcher_Obsolete(true);
					} else {
						namespSearcher = new NamespacesSearcher_Obsolete(false);
					}
					stNamespace = namespSearcher.GetNamespaceFromProject(mosVisu.ProjectHandle, Guid.Empty);
				}

				// The result is cached even when null or empty, so each project handle is searched
				// only once per dictionary.
				if (dictNamespaces != null) {
					dictNamespaces[mosVisu.ProjectHandle] = stNamespace;
				}

				// A null or empty namespace leaves the name unqualified.
				if (stNamespace != null && stNamespace.Length > 0) {
					stFullVisuname = string.Format("{0}.{1}", stNamespace, stFullVisuname);
				}
			}

			return stFullVisuname;
		}

		public static string GetFullVisuname(IMetaObjectStub mosVisu) 
		{
			// don't use caching, takes longest
			return GetFullVisunameCached(mosVisu, null);
		}

		/// <summary>
		/// The walk starts at mosApp itself, so the application name is always included. The visu's
		/// own parent chain is not consulted.
		/// </summary>
		public static string GetFullVisuname(IMetaObjectStub mosVisu, IMetaObjectStub mosApp)
		{
			if (mosVisu == null)
				throw new ArgumentNullException("mosVisu");
			if (typeof(IVisualObject).IsAssignableFrom(mosVisu.ObjectType) == false)
				throw new ArgumentException("mosVisu");
			if (mosApp == null)
				throw new ArgumentNullException("mosApp");
			if (typeof(IApplicationObject).IsAssignableFrom(mosApp.ObjectType) == false)
				throw new ArgumentException("mosApp");

			// prepend app name and device names if present
			IMetaObjectStub mos = mosApp;
			string stFullVisuname = mosVisu.Name;
			while (true) {
				if ((typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType) == true)
						|| (typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType) == true)) {
					stFullVisuname = string.Format("{0}.{1}", mos.Name, stFullVisuname);
				}
				// The type check comes before this test, so the root object is also considered for
				// prepending.
				if (mos.ParentObjectGuid == Guid.Empty) {
					break;
				}
				mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
			}
			
			return stFullVisuname;
		}
	}
}


namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
	public class VarInfoBefore351 : VarInfo
	{
		public override void AddAttribute(string attr, string attrValue) {
			if (attr == null)
				throw new ArgumentNullException("attr");
			// Keys are matched case-insensitively. Adding the same key again overwrites, and a
			// null value is allowed.
			this.attributes[attr] = attrValue;
		}

		public override string GetAttributeValue(string attr) {
			return (string)this.attributes[attr];
		}

		public override IEnumerable<KeyValuePair<string,string>> AttributesEnumeration {
			get {
				foreach (DictionaryEntry de in this.attributes) {
					yield return new KeyValuePair<string,string>((string)de.Key, (string)de.Value);
				}
			}
		}

		private Hashtable attributes = new CaseInsensitiveHashtable();
	}
}


namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveDefaultConstructors")]
	internal class VisuSettingsHelper_Before351 : VisuSettingsHelper
	{
		/// <summary>
		/// Repeated keys overwrite earlier entries, and enumeration follows Hashtable order, not
		/// insertion order.
		/// </summary>
		private Hashtable _htBoolSettings = new Hashtable();
		private Hashtable _htStringSettings = new Hashtable();
		private Hashtable _htDintSettings = new Hashtable();

		protected override IEnumerable<KeyValuePair<string,VisuSettingsHelper.StringEntry>> BoolSettingsEnumeration
		{
			get { return HashtableToEnum(this._htBoolSettings); }
		}

		protected override IEnumerable<KeyValuePair<string,VisuSettingsHelper.StringEntry>> DintSettingsEnumeration
		{
			get { return HashtableToEnum(this._htDintSettings); }
		}

		protected override IEnumerable<KeyValuePair<string,VisuSettingsHelper.StringEntry>> StringSettingsEnumeration
		{
			get { return HashtableToEnum(this._htStringSettings); }
		}

		protected override void DoAddBoolSetting(string key, VisuSettingsHelper.StringEntry entry)
		{
			this._htBoolSettings[key] = entry;
		}

		protected override void DoAddDintSetting(string key, VisuSettingsHelper.StringEntry entry)
		{
			this._htDintSettings[key] = entry;
		}

		protected override void DoAddStringSetting(string key, VisuSettingsHelper.StringEntry entry)
		{
			this._htStringSettings[key] = entry;
		}

		protected IEnumerable<KeyValuePair<string,VisuSettingsHelper.StringEntry>> HashtableToEnum(Hashtable ht)
		{
			foreach (DictionaryEntry de in ht) {
				yield return new KeyValuePair<string, VisuSettingsHelper.StringEntry>((string)de.Key, (VisuSettingsHelper.StringEntry)de.Value);
			}
		}
	}
}


namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
	internal class CodeGenerationStyles
	{
		private const string StyleEntryKeyPrefix = "g__VisuStyle__Key__";
		private const string FontVarPrefix = "g__VisuStyle__Font__";
		private const string StyleEntriesArray = "g__VisuStyle__EntriesArray";
		private const string StyleFBInst = "g__VisuStyle__Inst";

		/// ---------------------------------------------------------------------
		/// <summary>
		/// The Visualisation Manager, that this <see cref="CodeGenerationStyles"/>
		/// instance belongs to.
		/// </summary>
		/// ---------------------------------------------------------------------
		private IVisualManagerObject _vmo;

		/// ---------------------------------------------------------------------
		/// <summary>
		/// If not <c>null</c>, contains the visu style name stored in the
		/// current view in the VisuManager being generated.
		/// </summary>
		/// ---------------------------------------------------------------------
		private string _stReferencedStyle;

		/// ---------------------------------------------------------------------
		/// <summary>
		/// Contains the identifiers to be used for written code from the
		/// library.
		/// </summary>
		/// ---------------------------------------------------------------------
		private ILibraryIdentifiers _idents;

		/// ---------------------------------------------------------------------
		/// <summary>
		/// Stores the visu style object referenced by this <see cref="_vmo"/>,
		/// if any.
		/// </summary>
		/// <remarks>
		/// <para>
		/// <list type="bullet">
		/// <item>
		/// If a reference to a visu style is set, but the associated IVisualizationStyle
		/// object cannot be obtained, consider it as installation error, rather 
		/// than a compile-time / code generation error.
		/// </item>
		/// </list>
		/// </para>
		/// </remarks>
		/// ---------------------------------------------------------------------
		private IVisualizationStyle _style;

		/// ---------------------------------------------------------------------
		/// <summary>
		/// If not <c>null</c>, contains a fatal error message regarding
		/// style installation.
		/// </summary>
		/// ---------------------------------------------------------------------
		private string _stFatalError;

		private string _stDeclararation;

		//
		// CODE GENERATION RELATED MEMBERS
		//

		/// ---------------------------------------------------------------------
		/// <summary>
		/// Indicates, whether method <see cref="InitializeCodeGen"/> has been
		/// called.
		/// </summary>
		/// ---------------------------------------------------------------------
		private bool _bInitialized;

		/// ---------------------------------------------------------------------
		/// <summary>
		/// Contains declarations for style entry string keys.
		/// </summary>
		/// ---------------------------------------------------------------------
		private List<string> _keyDecls;

		/// ---------------------------------------------------------------------
		/// <summary>
		/// Contains declarations for COMMN.FONT variables with values given by
		/// font style entries.
		/// </summary>
		/// ---------------------------------------------------------------------
		private List<string> _fontDecls;

		/// ---------------------------------------------------------------------
		/// <summary>
		/// Contains initializers for COMMN.StyleEntryStruct strutt.
		/// </summary>
		/// ---------------------------------------------------------------------
		private List<string> _entryDecls;

		/// <summary>
		/// List of named variados used to get access to fontvalues and some color values
		/// </summary>
		private List<VarInfo> _namedObjects;

		//
		// CONSTRUCTORS
		//

		/// ---------------------------------------------------------------------
		/// <summary>
		/// Creates the code genrator object and its callbacks.
		/// </summary>
		/// <param name="vmo"></param>
		/// <param name="idents"></param>
		/// ---------------------------------------------------------------------
		internal CodeGenerationStyles(IVisualManagerObject vmo, ILibraryIdentifiers idents)
		{
			Debug.Assert(vmo != null, "vmo != null");
			Debug.Assert(idents != null, "idents != null");

			// ViewSettings must implement IVisualManagerViewSettings5. Otherwise the read of
			// VisualizationStyle below throws.
			IVisualManagerViewSettings5 viewSettings5 = vmo.ViewSettings as IVisualManagerViewSettings5;
			Debug.Assert(viewSettings5 != null, "viewSettings != null");

			this._vmo = vmo;
			this._stReferencedStyle = viewSettings5.VisualizationStyle;
			this._idents = idents;

			if (this._stReferencedStyle != null) {
				try {
					this._style = Common.VisualStylesRepository.FindStyle(this._stReferencedStyle);
				} catch (Exception e) {
					this._stFatalError = e.Message;
				}
			}
		}

		//
		// DECLARATION CREATION
		//
		internal void DeclareStyleFBVariables(CodeGeneration.DeclarationHelper dh)
		{
			Debug.Assert(dh != null, "dh != null");
			// Must be empty on entry because the assignment below overwrites it.
			Debug.Assert(String.IsNullOrEmpty(dh.AdditionalDeclarations), "string.IsNullOrEmpty(dhTheVisu.AdditionalDeclarations)");

			// Every generated key and font variable starts with one of these prefixes. The array
			// and instance use the two fixed names below.
			dh.InvalidatePrefix(StyleEntryKeyPrefix);
			dh.InvalidatePrefix(FontVarPrefix);

			// invalidate all variables declared by this instance
			dh.InvalidateVarName(StyleEntriesArray);
			dh.InvalidateVarName(StyleFBInst);

			dh.AdditionalDeclarations = this.GVLDeclaration;
		}

		//
		// NAMED OBJECT DECLARATION
		//
		internal void DeclareNamedObjects(CodeGeneration.DeclarationHelper dh)
		{
			Debug.Assert(dh != null, "dh != null");

			// Must run before _namedObjects is read, because it creates that list.
			InitializeCodeGen();

			if (this._style != null) {
				/// -----------------------------------------------------------------
				/// <remarks>
				/// Generate qualified declarations only. This is important, otherwise
				/// structure and other variables with complex initializations could not
				/// be used in INIT, CALCEND or CALCEND actions.
				/// </remarks>
				/// -----------------------------------------------------------------
				Debug.Assert(this._namedObjects != null, "_namedObjects != null");

				// Set only when a style exists, and left set on dh after the call.
				dh.QualifiedOnly = true;
				dh.AddVariables(this._namedObjects);
			}
		}

		private void InitializeCodeGen()
		{
			// Runs at most once. Without a style the lists stay null, which is why
			// FillStyleDeclaration is reached only when _style is set.
			if (this._bInitialized || this._style == null) {
				return;
			}

			// initialize code gen stuff
			this._keyDecls = new List<string>(_style.StyleEntries.Count);
			this._fontDecls = new List<string>();
			this._entryDecls = new List<string>(_style.StyleEntries.Count);
			this._namedObjects = new List<VarInfo>();

			// NOTE: Entries must get sorted by keys here!
			ICollection<IVisualizationStyleEntry> sortedEntries = GetSortedStyleEntries(this._style);
			int iStringVarCounter = 0;
			foreach (IVisualizationStyleEntry entry in sortedEntries) {
				// Image entries produce no key, font or entry declaration and do not advance the
				// counter. This keeps key variable n paired with array element n.
				if (entry.Type != VisualizationStyleEntryType.Image) {

					// 1. Key declarations
					this._keyDecls.Add(string.Format(
						"{0}{1} : STRING({2}) := '{3}';",
						SimpleVarsAttribute, StringVar(iStringVarCounter), entry.Key.Length, entry.Key)
					);
					
					// prepare font var
					int iFontIndex = -1;

					// 2. Font declaration - only for font styles
					if (entry.Type == VisualizationStyleEntryType.Font) {
						// Taken before the Add, so FontVar(iFontIndex) names the declaration added
						// just below. StyleTypeHelper then points pFont at that same variable.
						iFontIndex = this._fontDecls.Count;
						string stInitTmpl = GetFontInitValue((IVisualizationStyleFont)entry.Value);
						this._fontDecls.Add(string.Format(
							"{0}{1} : {2} := {3};",
							SimpleVarsAttribute, FontVar(iFontIndex), this._idents.VisuStructFont, stInitTmpl)
						);
						
						// add a named object for the font
						AddNamedObject(StylesNamedObjectsHelper.GetNamedObjectIdentifier(entry.Key, false), this._idents.VisuStructFont, stInitTmpl);
					}

					// 3. entry declaration
					StyleTypeHelper helper = new StyleTypeHelper(entry, this._idents, iFontIndex);
					this._entryDecls.Add(string.Format(
						"( pstKey := ADR({0}), styleType := {1}, styleValue := ({2} := {3}) )",
						StringVar(iStringVarCounter), helper.Type, helper.ValueComponent, helper.Value)
					);
					
					// check for colors
					if (entry.Type == VisualizationStyleEntryType.Color)
						AddNamedObject(StylesNamedObjectsHelper.GetNamedObjectIdentifier(entry.Key, false), "DWORD", helper.Value);
					
					// Raised only for non-image entries, so StringVar(n) is the key referenced by
					// the n-th initializer in the entries array.
					iStringVarCounter++;
				}
			}

			this._bInitialized = true;
		}

		private void AddNamedObject(string stVarName, string stType, string stInitValue)
		{
			Debug.Assert(stVarName != null, "stVarName != null");
			Debug.Assert(stType != null, "stType != null");
			Debug.Assert(stInitValue != null, "stInitValue != null");
			
			// Each font or color entry becomes a constant external variable initialized with the
			// same text as its style value.
			VarInfo var = VarInfo.Create();
			var.vartype = Operator.VarExternal;
			var.name = stVarName;
			var.type = stType;
			var.InitValueString = stInitValue;
			// make it constant
			var.constant = true;

			this._namedObjects.Add(var);
		}

		/// ---------------------------------------------------------------------
		/// <summary>
		/// The GVL declaration contains style entries and fonts referenced by
		/// style entries.
		/// </summary>
		/// <value></value>
		/// ---------------------------------------------------------------------
		private string GVLDeclaration 
		{
			get {
				InitializeCodeGen();

				// Built once and then cached, so later changes to the style fields do not affect
				// the returned text.
				if (this._stDeclararation != null) {
					return this._stDeclararation;
				}

				string stTheDeclaration;
				// Without a referenced style the declaration is empty and no VAR_GLOBAL block is
				// produced.
				if (this._stReferencedStyle != null) {
					StringBuilder sb = new StringBuilder();

					VisualSourcePosition visuPos = new VisualSourcePosition();
					visuPos.IsVisuManagerGeneralPosition = true;
					visuPos.VisuManagerGeneralPosition = 1;
					sb.AppendLine(visuPos.PositionPragma);

					sb.AppendLine("VAR_GLOBAL");

					// A lookup exception takes precedence. A missing style with no exception means
					// FindStyle returned null, which gives only a compile warning.
					if (this._stFatalError == null) {
						if (this._style != null) {
							FillStyleDeclaration(sb);
						} else {
							// external style open
							string stInfoMessage = string.Format(
								Strings.VisualStyleNotInstalled,
								Utilities.MaskIecEscapeCharacters(this._stReferencedStyle)
							);
							sb.AppendLine(string.Format("{{warning '{0}' show_compile}}", stInfoMessage));
						}
					} else {
						sb.AppendLine(string.Format(
							"{{error 'Internal error during generating styles code: {0}'}}",
							Utilities.MaskIecEscapeCharacters(this._stFatalError))
						);
					}

					sb.AppendLine("END_VAR");
					stTheDeclaration = sb.ToString();
				} else {
					stTheDeclaration = String.Empty;
				}

				this._stDeclararation = stTheDeclaration;
				return this._stDeclararation;
			}
		}

		private void FillStyleDeclaration(StringBuilder sb)
		{
			Debug.Assert(sb != null, "sb != null");
			Debug.Assert(this._keyDecls != null, "_keyDecls != null");
			Debug.Assert(this._entryDecls != null, "_entryDecls != null");
			Debug.Assert(this._fontDecls != null, "_fontDecls != null");

			// Rough pre-sizing of about 300 characters per key.
			sb.EnsureCapacity(this._keyDecls.Count * 300);

			foreach (string stKeyDecl in this._keyDecls) {
				sb.AppendLine(stKeyDecl);
			}
			foreach (string stFontDecl in this._fontDecls) {
				sb.AppendLine(stFontDecl);
			}
			

			if (this._keyDecls.Count > 0) {
				// For n entries the array is declared ARRAY[0..n-1], e.g. 3 keys give ARRAY[0..2].
				// The else branch covers zero keys so that no bound of -1 is ever emitted.
				sb.AppendLine(string.Format("{0}{1} : ARRAY[0..{2}] OF {3} := [",
					PointerVarsAttributes, StyleEntriesArray, (this._keyDecls.Count - 1), _idents.VisuStruct_StyleEntry));

				bool bFirst = true;
				foreach (string stEntryDecl in this._entryDecls) {
					// The separator goes before every entry but the first, so the list has no
					// trailing comma and each comma starts the next line.
					if (!bFirst) {
						sb.Append(",");
					}
					bFirst = false;
					sb.AppendLine(stEntryDecl);
				}

				sb.AppendLine("];");
				// _iValueCount equals the key count. Keys and entries are added in the same loop
				// pass, so this is also the number of array elements.
				sb.AppendLine(string.Format(
					"{0}{1} : {2} := (_aValues := ADR({3}), _iValueCount := {4});",
					PointerVarsAttributes, StyleFBInst, _idents.VisualizationStyle, StyleEntriesArray, this._keyDecls.Count)
				);
			} else {
				// This name must match StyleFBInst so both branches declare the same instance.
				// With no entries it gets a null pointer and a count of 0.
				sb.AppendLine(string.Format(
					"{0}g__VisuStyle__Inst : {1} := (_aValues := 0, _iValueCount := 0);",
					PointerVarsAttributes, _idents.VisualizationStyle)
				);
			}
		}

		/// ---------------------------------------------------------------------
		/// <summary>
		/// Gets attributes to use for declaring pointer variables that 
		/// are assigned their values in COMP_INIT_ONLCHANGE.
		/// </summary>
		/// <value>text of pragma</value>
		/// ---------------------------------------------------------------------
		string PointerVarsAttributes 
		{
			get { 
				return string.Format(
					"{{attribute '{0}'}}",
					CompileAttributes.ATTRIBUTE_INIT_ON_ONLCHANGE
				); 
			}
		}

		/// ---------------------------------------------------------------------
		/// <summary>
		/// Gets atributes to use for declaring simple vars that 
		/// are assigned their values in COMP_INIT_ONLCHANGE.
		/// </summary>
		/// <value>text of pragma</value>
		/// ---------------------------------------------------------------------
		string SimpleVarsAttribute 
		{
			get { 
				return string.Format(
					"{{attribute '{0}'}}",
					CompileAttributes.ATTRIBUTE_INIT_ON_ONLCHANGE
				); 
			}
		}

		/// ---------------------------------------------------------------------
		/// <summary>
		/// Gets IEC textual representation of a new instance of a FONT type.
		/// </summary>
		/// <param name="font">IVisualizationStyleFont instance</param>
		/// <returns>IEC expression initializing the string instance based on the 
		/// input parameter.</returns>
		/// ---------------------------------------------------------------------
		private string GetFontInitValue(IVisualizationStyleFont font)
		{
			Debug.Assert(font != null, "font != null");

			// CharSet is always 0 and Height takes the style's font size unchanged.
			return string.Format(
				"(Name := '{0}', Height := {1}, Flags := {2}, CharSet := 0)",
				font.Name,
				font.Size,
				Utilities.ConvertFontStyle(font.Style)
			);
		}

		/// ---------------------------------------------------------------------
		/// <summary>
		/// Gets a string variable name depending on <paramref name="iIndex"/>.
		/// </summary>
		/// <param name="iIndex">the input index.</param>
		/// <returns></returns>
		/// ---------------------------------------------------------------------
		private static string StringVar(int iIndex)
		{
			return string.Format("{0}{1}", StyleEntryKeyPrefix, iIndex);
		}

		/// ---------------------------------------------------------------------
		/// <summary>
		/// Gets a font variable name depending on <paramref name="iIndex"/>.
		/// </summary>
		/// <param name="iIndex">the input index.</param>
		/// <returns></returns>
		/// ---------------------------------------------------------------------
		private static string FontVar(int iIndex)
		{
			return string.Format("{0}{1}", FontVarPrefix, iIndex);
		}

		/// ---------------------------------------------------------------------
		/// <summary>
		/// Retrieves a collection of style entries from a visu style sorted by
		/// entry keys.
		/// </summary>
		/// <param name="style">Carries the visu style - a collection of 
		/// style entries.</param>
		/// <returns>A sorted style entry collection.</returns>
		/// ---------------------------------------------------------------------
		private static ICollection<IVisualizationStyleEntry> GetSortedStyleEntries(IVisualizationStyle style)
		{
			Debug.Assert(style != null, "style != null");

			List<IVisualizationStyleEntry> list = new List<IVisualizationStyleEntry>(style.StyleEntries);
			list.Sort( delegate(IVisualizationStyleEntry entry1, IVisualizationStyleEntry entry2) {
				return String.Compare(entry1.Key, entry2.Key, StringComparison.Ordinal);
			} );
			return list;
		}

		/// ---------------------------------------------------------------------
		/// <summary>
		/// Used to generate IEC visu style entries depending on value type
		/// currently there are 'string', 'uint', 'int', 'color' and 'font'
		/// style entry value types.
		/// </summary>
		/// ---------------------------------------------------------------------
		private class StyleTypeHelper
		{
			/// <summary>Style value type identifier (VisuEnum constant).</summary>
			private string _stType;			

			/// <summary>Name of the value component of the style entry struct.</summary>
			private string _stValueComponent;
			
			/// <summary>Value IEC text.</summary>
			private string _stValue;

			/// <summary>
			/// Initializes a helper instance so it contains enough information to
			/// generate a style entry declaration (like this:
			///		StyleValue_Colot( Value := 0xff00ff ) 
			/// ).
			/// </summary>
			/// <param name="styleEntry">the style entry instance.</param>
			/// <param name="idents">identifier provider.</param>
			/// <param name="iFontIndex">index of the font if style type is font,
			/// otherwise -1.</param>
			public StyleTypeHelper(IVisualizationStyleEntry styleEntry, ILibraryIdentifiers idents, int iFontIndex) 
			{
				Debug.Assert(styleEntry != null, "styleEntry != null");
				Debug.Assert(idents != null, "idents != null");

				string stSuffix = null;
				switch (styleEntry.Type) {
				case VisualizationStyleEntryType.Color:
					stSuffix = "StyleColor";
					this._stValueComponent = "udiValue";
					// ToArgb puts alpha in the high byte. The cast to uint gives the IEC hex
					// literal its unsigned form, e.g. opaque red becomes 16#FFFF0000. Leading
					// zeros are not padded.
					this._stValue = String.Format("16#{0:X}", (uint)((Color)styleEntry.Value).ToArgb());
					break;

				case VisualizationStyleEntryType.DWord:
					stSuffix = "StyleUDINT";
					this._stValueComponent = "udiValue";
					this._stValue = ((uint)styleEntry.Value).ToString();
					break;

				case VisualizationStyleEntryType.DWordSigned:
					stSuffix = "StyleDINT";
					this._stValueComponent = "diValue";
					this._stValue = ((int)styleEntry.Value).ToString();
					break;

				case VisualizationStyleEntryType.String:
					stSuffix = "StyleString";
					this._stValueComponent = "pstrValue";
					// The string value is referenced by address of a literal, not copied into a
					// variable.
					this._stValue = string.Format("ADR('{0}')", styleEntry.Value);
					break;

				case VisualizationStyleEntryType.Font:
					Debug.Assert(iFontIndex != -1, "iFontIndex != -1");
					stSuffix = "StyleFont";
					this._stValueComponent = "pFont";
					this._stValue = string.Format("ADR({0})", CodeGenerationStyles.FontVar(iFontIndex));
					break;

				// Image entries are filtered out before this constructor is called, so any type
				// reaching here throws.
				default:
					Debug.Fail("Unexpected type of style value: " + styleEntry.Type.ToString());
					throw new InvalidOperationException("Unexpected type of style value: " + styleEntry.Type.ToString());
				}

				Debug.Assert(stSuffix != null, "stSuffix != null");
				this._stType = String.Format("{0}.{1}", idents.VisuEnum_StyleEntryType, stSuffix);
			}

			/// <summary>
			/// Value type identifier. E.g. DWORD_OF_StyleEntryType_t.StyleColor
			/// </summary>
			public string Type { get{ return this._stType; } }
			
			/// <summary>
			/// Value component of the style entry struct. E.g. diValue for signed integer values.
			/// </summary>
			public string ValueComponent { get{ return this._stValueComponent; } }
			
			/// <summary>
			/// Value IEC text.
			/// </summary>
			public string Value { get{ return this._stValue; } }
		}
	}
}
