using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.POUObject
{
	[AssociatedOnlineHelpTopic("core.frame.overview.chm::/POUs_for_implicit_checks.htm")]
	public partial class CheckPOUWizardPage : System.Windows.Forms.UserControl, IValidateableControl
	{
		/// <summary>
		/// Emitted in decimal form through ToString as the value of the signature-flag attribute,
		/// which _GetInterfaceAttributes yields first for every known selection, for example
		/// "1073741824".
		/// </summary>
		private const int DefinedInterfaceSignatureFlag = 0x40000000;

		/// <summary>
		/// Built in code rather than by the designer and kept hidden; it is never added to
		/// Controls, so it only carries the name given to SetName and serves as ObjectNameControl.
		/// </summary>
		private Label _nameLabel;

		public CheckPOUWizardPage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			_nameLabel = new Label();
			_nameLabel.Hide();
		}

		#region Infrastructure
		
		/// <summary>
		/// Returns true when at least one box ends up enabled, that is, at least one check function
		/// can still be created for the application identified by guidApplication. Without a
		/// precompile context or signature list, every box is disabled and unchecked and the method
		/// returns false. Example: if the signatures carry only the bounds and pointer check
		/// attributes, six boxes stay enabled and the result is true.
		/// </summary>
		public bool CheckOfCheckBoxes(Guid guidApplication)
		{
			IPreCompileContext pcc =SystemInstances.LanguageModelMgr.GetPrecompileContext(guidApplication);

			if (pcc != null && pcc.AllSignatures != null)
			{
				// Every box is reset first so that the state from an earlier call, perhaps for
				// another application, does not carry over into this one.
				_cbCheckBounds.Enabled = true;
				_cbCheckDivInt32.Enabled = true;
				_cbCheckDivInt64.Enabled = true;
				_cbCheckDivReal32.Enabled = true;
				_cbCheckDivReal64.Enabled = true;
				_cbCheckPointer.Enabled = true;
				_cbCheckRangeSigned.Enabled = true;
				_cbCheckRangeUnsigned.Enabled = true;
                _cbCheckBounds.Checked = false;
                _cbCheckDivInt32.Checked = false;
                _cbCheckDivInt64.Checked = false;
                _cbCheckDivReal32.Checked = false;
                _cbCheckDivReal64.Checked = false;
                _cbCheckPointer.Checked = false;
                _cbCheckRangeSigned.Checked = false;
                _cbCheckRangeUnsigned.Checked = false;

				// For each signature only the first matching attribute in this else-if order is
				// acted on, so the order of the tests decides which single box one signature can
				// disable.
				foreach (ISignature item in pcc.AllSignatures)
				{
					if (item.HasAttribute(CompileAttributes.ATTRIBUTE_CHECK_BOUNDS))
					{
						_cbCheckBounds.Enabled = false;
						_cbCheckBounds.Checked = false;
					}
					else if (item.HasAttribute(CompileAttributes.ATTRIBUTE_CHECK_DIV_INT32))
					{
						_cbCheckDivInt32.Enabled = false;
						_cbCheckDivInt32.Checked = false;
					}
					else if (item.HasAttribute(CompileAttributes.ATTRIBUTE_CHECK_DIV_INT64))
					{
						_cbCheckDivInt64.Enabled = false;
						_cbCheckDivInt32.Checked = false;
					}
					else if(item.HasAttribute(CompileAttributes.ATTRIBUTE_CHECK_DIV_REAL32))
					{
						_cbCheckDivReal32.Enabled = false;
						_cbCheckDivInt32.Checked = false;
					}
					else if(item.HasAttribute(CompileAttributes.ATTRIBUTE_CHECK_DIV_REAL64))
					{
						_cbCheckDivReal64.Enabled = false;
						_cbCheckDivInt32.Checked = false;
					}
					else if(item.HasAttribute(CompileAttributes.ATTRIBUTE_CHECK_POINTER))
					{
						_cbCheckPointer.Enabled = false;
						_cbCheckDivInt32.Checked = false;
					}
					else if(item.HasAttribute(CompileAttributes.ATTRIBUTE_CHECK_RANGE_SIGNED))
					{
						_cbCheckRangeSigned.Enabled = false;
						_cbCheckDivInt32.Checked = false;
					}
					else if(item.HasAttribute(CompileAttributes.ATTRIBUTE_CHECK_RANGE_UNSIGNED))
					{
						_cbCheckRangeUnsigned.Enabled = false;
						_cbCheckDivInt32.Checked = false;
					}
				}
			}

			else
			{
                _cbCheckBounds.Enabled = false;
                _cbCheckDivInt32.Enabled = false;
                _cbCheckDivInt64.Enabled = false;
                _cbCheckDivReal32.Enabled = false;
                _cbCheckDivReal64.Enabled = false;
                _cbCheckPointer.Enabled = false;
                _cbCheckRangeSigned.Enabled = false;
                _cbCheckRangeUnsigned.Enabled = false;
                _cbCheckBounds.Checked = false;
                _cbCheckDivInt32.Checked = false;
                _cbCheckDivInt64.Checked = false;
                _cbCheckDivReal32.Checked = false;
                _cbCheckDivReal64.Checked = false;
                _cbCheckPointer.Checked = false;
                _cbCheckRangeSigned.Checked = false;
                _cbCheckRangeUnsigned.Checked = false;

                return false;
			}

			// Only the first branch reaches this point; the else branch has already returned
			// false.
			return _cbCheckBounds.Enabled || 
				_cbCheckDivInt32.Enabled||
				_cbCheckDivInt64.Enabled||
				_cbCheckDivReal32.Enabled||
				_cbCheckDivReal64.Enabled||
				_cbCheckPointer.Enabled||
				_cbCheckRangeSigned.Enabled||
				_cbCheckRangeUnsigned.Enabled;
		}
		
        /// <summary>
        /// Builds a new list on every read, in the fixed order CheckBounds, CheckDivInt32,
        /// CheckDivInt64, CheckDivReal32, CheckDivReal64, CheckPointer, CheckRangeSigned,
        /// CheckRangeUnsigned; an empty list means no box is checked.
        /// </summary>
        internal List<CheckFunctionSelection> SelectedItems
        {
            get
            {
                List<CheckFunctionSelection> selectedItems = new List<CheckFunctionSelection>();
                if (_cbCheckBounds.Checked)
                    selectedItems.Add(CheckFunctionSelection.CheckBounds);
                if (_cbCheckDivInt32.Checked)
                    selectedItems.Add(CheckFunctionSelection.CheckDivInt32);
                if (_cbCheckDivInt64.Checked)
                    selectedItems.Add(CheckFunctionSelection.CheckDivInt64);
                if (_cbCheckDivReal32.Checked)
                    selectedItems.Add(CheckFunctionSelection.CheckDivReal32);
                if (_cbCheckDivReal64.Checked)
                    selectedItems.Add(CheckFunctionSelection.CheckDivReal64);
                if (_cbCheckPointer.Checked)
                    selectedItems.Add(CheckFunctionSelection.CheckPointer);
                if (_cbCheckRangeSigned.Checked)
                    selectedItems.Add(CheckFunctionSelection.CheckRangeSigned);
                if (_cbCheckRangeUnsigned.Checked)
                    selectedItems.Add(CheckFunctionSelection.CheckRangeUnsigned);

                return selectedItems;
            }
        }

		#endregion Infrastructure 

        #region IValidateableControl Members

        /// <summary>
        /// Always accepts the page; neither ref argument is changed.
        /// </summary>
        public bool Validate(ref string stMessage, ref Control failedControl)
        {
            return true;
        }

        public Control ObjectNameControl
        {
            get { return _nameLabel; }
        }

        public void SetName(string stName)
        {
            _nameLabel.Text = stName;
        }

        #endregion

		protected override void OnLoad(EventArgs e)
        {
            base.OnLoad (e);
        }

		/// <summary>
		/// Gives the name used after FUNCTION in GetInterfaceText, for example CheckDivReal64
		/// becomes CheckDivLReal and CheckDivInt32 becomes CheckDivDInt. Values outside the eight
		/// cases give an empty string.
		/// </summary>
		internal static string GetFunctionName(CheckFunctionSelection cfs)
		{
			switch (cfs)
			{
				case CheckFunctionSelection.CheckBounds:
					return "CheckBounds";
				case CheckFunctionSelection.CheckPointer:
					return "CheckPointer";
				case CheckFunctionSelection.CheckRangeUnsigned:
					return "CheckRangeUnsigned";
				case CheckFunctionSelection.CheckRangeSigned:
					return "CheckRangeSigned";
				case CheckFunctionSelection.CheckDivReal64:
					return "CheckDivLReal";
				case CheckFunctionSelection.CheckDivReal32:
					return "CheckDivReal";
				case CheckFunctionSelection.CheckDivInt64:
					return "CheckDivLInt";
				case CheckFunctionSelection.CheckDivInt32:
					return "CheckDivDInt";
				default:
					return "";

			}

		}

		private static string FormatAttribute(string stName)
		{
			return string.Format("attribute '{0}'", stName);
		}
		private static string FormatAttribute(string stName, string stValue)
		{
			return string.Format("attribute '{0}' := '{1}'", stName, stValue);
		}

		/// <summary>
		/// Lazy iterator: each of the eight known selections yields exactly two strings, first the
		/// signature-flag attribute and then the same check attribute that CheckOfCheckBoxes tests
		/// to decide that a function already exists. An unknown value yields nothing.
		/// </summary>
		private static IEnumerable<string> _GetInterfaceAttributes(CheckFunctionSelection cfs)
        {
			switch (cfs)
			{
				case CheckFunctionSelection.CheckBounds:
					yield return FormatAttribute(CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, DefinedInterfaceSignatureFlag.ToString());
					yield return FormatAttribute(CompileAttributes.ATTRIBUTE_CHECK_BOUNDS);
					break;
				case CheckFunctionSelection.CheckPointer:
					yield return FormatAttribute(CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, DefinedInterfaceSignatureFlag.ToString());
					yield return FormatAttribute(CompileAttributes.ATTRIBUTE_CHECK_POINTER);
					break;
				case CheckFunctionSelection.CheckRangeUnsigned:
					yield return FormatAttribute(CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, DefinedInterfaceSignatureFlag.ToString());
					yield return FormatAttribute(CompileAttributes.ATTRIBUTE_CHECK_RANGE_UNSIGNED);
					break;
				case CheckFunctionSelection.CheckRangeSigned:
					yield return FormatAttribute(CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, DefinedInterfaceSignatureFlag.ToString());
					yield return FormatAttribute(CompileAttributes.ATTRIBUTE_CHECK_RANGE_SIGNED);
					break;
				case CheckFunctionSelection.CheckDivReal64:
					yield return FormatAttribute(CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, DefinedInterfaceSignatureFlag.ToString());
					yield return FormatAttribute(CompileAttributes.ATTRIBUTE_CHECK_DIV_REAL64);
					break;
				case CheckFunctionSelection.CheckDivReal32:
					yield return FormatAttribute(CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, DefinedInterfaceSignatureFlag.ToString());
					yield return FormatAttribute(CompileAttributes.ATTRIBUTE_CHECK_DIV_REAL32);
					break;
				case CheckFunctionSelection.CheckDivInt64:
					yield return FormatAttribute(CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, DefinedInterfaceSignatureFlag.ToString());
					yield return FormatAttribute(CompileAttributes.ATTRIBUTE_CHECK_DIV_INT64);
					break;
				case CheckFunctionSelection.CheckDivInt32:
					yield return FormatAttribute(CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, DefinedInterfaceSignatureFlag.ToString());
					yield return FormatAttribute(CompileAttributes.ATTRIBUTE_CHECK_DIV_INT32);
					break;
			}
		}

		/// <summary>
		/// Wraps each attribute in braces and ends it with CRLF, so a known selection gives two
		/// lines shaped like {attribute '...' := '...'} and {attribute '...'}. An unknown selection
		/// gives an empty string.
		/// </summary>
		internal static string GetInterfaceAttributes(CheckFunctionSelection cfs)
		{
			string stAtt = string.Empty;

			foreach (string s in _GetInterfaceAttributes(cfs))
			{
				stAtt += "{" + s + "}\r\n";
			}

			return stAtt;
		}
		internal static IEnumerable<IStatement> GetInterfaceAttributes(ILanguageModelBuilder3 builder, CheckFunctionSelection cfs)
        {
			foreach (string attribute in _GetInterfaceAttributes(cfs))
			{
				yield return builder.CreatePragmaStatement2(null, attribute);
			}

        }
		/// <summary>
		/// Keys looked up in the POUObject section of the OEM customization by GetInterfaceText.
		/// For an unknown value the empty default string is passed to HasValue as it is.
		/// </summary>
		internal static string GetCheckFunctionInterfaceCustomizationKey(CheckFunctionSelection cfs)
		{

			switch (cfs)
			{

				case CheckFunctionSelection.CheckBounds:
					return "CheckBoundsInterface";
				case CheckFunctionSelection.CheckPointer:
					return "CheckPointerInterface";
				case CheckFunctionSelection.CheckRangeUnsigned:
					return "CheckRangeUnsignedInterface";
				case CheckFunctionSelection.CheckRangeSigned:
					return "CheckRangeSignedInterface";
				case CheckFunctionSelection.CheckDivReal64:
					return "CheckDivReal64Interface";
				case CheckFunctionSelection.CheckDivReal32:
					return "CheckDivReal32Interface";
				case CheckFunctionSelection.CheckDivInt64:
					return "CheckDivInt64Interface";
				case CheckFunctionSelection.CheckDivInt32:
					return "CheckDivInt32Interface";
				default:
					return "";

			}
		}

		/// <summary>
		/// Counterpart keys, read by GetDefaultImplementationText.
		/// </summary>
		internal static string GetCheckFunctionImplementationCustomizationKey(CheckFunctionSelection cfs)
		{

			switch (cfs)
			{

				case CheckFunctionSelection.CheckBounds:
					return "CheckBoundsImplementation";
				case CheckFunctionSelection.CheckPointer:
					return "CheckPointerImplementation";
				case CheckFunctionSelection.CheckRangeUnsigned:
					return "CheckRangeUnsignedImplementation";
				case CheckFunctionSelection.CheckRangeSigned:
					return "CheckRangeSignedImplementation";
				case CheckFunctionSelection.CheckDivReal64:
					return "CheckDivReal64Implementation";
				case CheckFunctionSelection.CheckDivReal32:
					return "CheckDivReal32Implementation";
				case CheckFunctionSelection.CheckDivInt64:
					return "CheckDivInt64Implementation";
				case CheckFunctionSelection.CheckDivInt32:
					return "CheckDivInt32Implementation";
				default:
					return "";

			}
		}

		/// <summary>
		/// An OEM string stored under the selection's interface key replaces the whole result,
		/// including the warning header. Otherwise the localized ImplicitWarning text and a line
		/// break come before a built-in declaration whose FUNCTION name matches GetFunctionName.
		/// </summary>
		internal static string GetInterfaceText(CheckFunctionSelection cfs)
		{
            IOEMCustomization oem = (SystemInstances.Engine as IEngine3).OEMCustomization;

            if(oem != null && oem.HasValue("POUObject", GetCheckFunctionInterfaceCustomizationKey(cfs)))
            {
                return oem.GetStringValue("POUObject", GetCheckFunctionInterfaceCustomizationKey(cfs));
            }

			string st = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImplicitWarning")+"\r\n";
			switch (cfs)
			{
				
				case CheckFunctionSelection.CheckBounds:


					return st + 
						"FUNCTION CheckBounds : DINT\r\n"+
						"VAR_INPUT\r\n" +
						"\tindex, lower, upper: DINT;\r\n" +
						"END_VAR\r\n"; 

				case CheckFunctionSelection.CheckPointer:
					string stTest = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CP_Comment_ptToTest");
					string stSize = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CP_Comment_iSize");
					string stGran = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CP_Comment_iGran");
					string stWrite = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CP_Comment_bWrite");


					// The template may contain no braces except the placeholders {0} to {3},
					// because String.Format treats any brace as a format item; the four localized
					// comments fill those placeholders, one for each input variable.
					string stVAR = "FUNCTION CheckPointer : POINTER TO BYTE\r\n" +
						"VAR_INPUT \r\n" +
						"\tptToTest : POINTER TO BYTE; // {0}\r\n" +
						"\tiSize : DINT;\t\t        // {1}" +
						"\r\n\tiGran : DINT;\t\t        // {2}"+
						"\r\n\tbWrite: BOOL;\t\t        // {3}\r\n" +
						"END_VAR\r\n";					
					string stHelper = String.Format(stVAR, stTest, stSize, stGran, stWrite);

					return st + stHelper;
				// The range and division declarations end at END_VAR with no trailing line break,
				// unlike the bounds and pointer declarations.
				case CheckFunctionSelection.CheckRangeUnsigned:
					return st +
						"FUNCTION CheckRangeUnsigned : UDINT\r\n" +
						"VAR_INPUT\r\n" +
						"\tvalue, lower, upper: UDINT;\r\n" +
						"END_VAR";
				case CheckFunctionSelection.CheckRangeSigned:
					return st +
						"FUNCTION CheckRangeSigned : DINT\r\n" +
						"VAR_INPUT\r\n" +
						"\tvalue, lower, upper: DINT;\r\n" +
						"END_VAR";
				case CheckFunctionSelection.CheckDivReal64:
					return st +
						"FUNCTION CheckDivLReal : LREAL\r\n" +
						"VAR_INPUT\r\n" +
						"\tdivisor:LREAL;\r\n" +
						"END_VAR";
				case CheckFunctionSelection.CheckDivReal32:
					return st +
						"FUNCTION CheckDivReal : REAL\r\n" +
						"VAR_INPUT\r\n" +
						"\tdivisor:REAL;\r\n"+
						"END_VAR";
				case CheckFunctionSelection.CheckDivInt64:
					return st +
						"FUNCTION CheckDivLInt : LINT\r\n" +
						"VAR_INPUT\r\n" +
						"\tdivisor:LINT;\r\n" +
						"END_VAR";
				case CheckFunctionSelection.CheckDivInt32:
					return st +
						"FUNCTION CheckDivDInt : DINT\r\n" +
						"VAR_INPUT\r\n" +
						"\tdivisor:DINT;\r\n"+
						"END_VAR";
				default:
					return "";

			}
		}

		/// <summary>
		/// Uses the same OEM override rule as GetInterfaceText, but with the implementation key;
		/// otherwise the localized ImplementationSuggestion header comes before a sample body.
		/// </summary>
		internal static string GetDefaultImplementationText(CheckFunctionSelection cfs)
		{

            IOEMCustomization oem = (SystemInstances.Engine as IEngine3).OEMCustomization;

            if(oem != null && oem.HasValue("POUObject", GetCheckFunctionImplementationCustomizationKey(cfs)))
            {
                return oem.GetStringValue("POUObject", GetCheckFunctionImplementationCustomizationKey(cfs));
            }

			string st = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImplementationSuggestion") + "\r\n";
			switch (cfs)
			{	
				case CheckFunctionSelection.CheckBounds:
					// Clamps index into [lower, upper]: index 12 with lower 0 and upper 9 returns
					// 9, and index -3 returns 0.
					return st + 
						"IF  index < lower THEN\r\n" +
						"\tCheckBounds := lower;\r\n" +
						"ELSIF  index > upper THEN\r\n" +
						"\tCheckBounds := upper;\r\n" +
						"ELSE  \r\n" +
						"\tCheckBounds := index;\r\n" +
						"END_IF\r\n";
				
				// Unlike the other cases, the header here is the PointerText resource rather than
				// the suggestion text, and the body returns the pointer it was given unchanged.
				case CheckFunctionSelection.CheckPointer:
					string stPointer = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PointerText");
					return stPointer+"\r\nCheckPointer := ptToTest;";
				
				// The same clamp on unsigned values: value 5 with lower 10 and upper 20 returns
				// 10.
				case CheckFunctionSelection.CheckRangeUnsigned:
					return st +
						"IF (value < lower) THEN\r\n" +
						"\tCheckRangeUnsigned := lower;\r\n" +
						"ELSIF(value > upper) THEN\r\n" +
						"\tCheckRangeUnsigned := upper;\r\n" +
						"ELSE\r\n" +
						"\tCheckRangeUnsigned := value;\r\n"+
						"END_IF";
				
				case CheckFunctionSelection.CheckRangeSigned:
					return st +
						"IF (value < lower) THEN\r\n" +
						"\tCheckRangeSigned := lower;\r\n" +
						"ELSIF(value > upper) THEN\r\n" +
						"\tCheckRangeSigned := upper;\r\n" +
						"ELSE\r\n" +
						"\tCheckRangeSigned := value;\r\n"+
						"END_IF";
				
				// This division sample replaces a zero divisor with 1, so the guarded division
				// gives the dividend itself; any nonzero divisor passes through unchanged.
				case CheckFunctionSelection.CheckDivReal64:
					return st +
						"IF divisor = 0 THEN\r\n" +
						"\tCheckDivLReal:=1;\r\n" +
						"ELSE\r\n" +
						"\tCheckDivLReal:=divisor;\r\n" +
						"END_IF;";
				case CheckFunctionSelection.CheckDivReal32:
					return st +
						"IF divisor = 0 THEN\r\n" +
						"\tCheckDivReal:=1;\r\n" +
						"ELSE\r\n" +
						"\tCheckDivReal:=divisor;\r\n" +
						"END_IF;";
				
				case CheckFunctionSelection.CheckDivInt64:
					return st +
						"IF divisor = 0 THEN\r\n" +
						"\tCheckDivLInt:=1;\r\n" +
						"ELSE\r\n" +
						"\tCheckDivLInt:=divisor;\r\n" +
						"END_IF;";
				
				case CheckFunctionSelection.CheckDivInt32:
					return st +
						"IF divisor = 0 THEN\r\n" +
						"\tCheckDivDInt:=1;\r\n" +
						"ELSE\r\n" +
						"\tCheckDivDInt:=divisor;\r\n" +
						"END_IF;";
				default:
					return "";

			}
 
		}
	}
}
