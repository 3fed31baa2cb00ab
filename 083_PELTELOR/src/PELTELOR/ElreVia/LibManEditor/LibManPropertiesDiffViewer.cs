/*
 * Fills a comparison dialog that shows two library-manager items side by side. A caller creates
 * the form, calls Initialize with each item and its caption, and then shows it. Any of these four
 * arguments may be null, which leaves that side's controls as InitializeComponent set them.
 * Properties that only some item interfaces expose show empty text or an unchecked box when an
 * item lacks that interface. GetParameterValuesString renders parameter values as one "name :=
 * value" line per entry.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.LibManEditor
{
	[AssociatedOnlineHelpTopic("core.filecommands.file.chm::/project_compare.htm")]
	public partial class LibManPropertiesDiffViewer : Form
	{
		public LibManPropertiesDiffViewer()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The left and right sides are filled independently, so an item present on only one side
		/// still shows its own values.
		/// </summary>
		internal void Initialize(ILibManItem lmiLeft, string stLeftLabel, ILibManItem lmiRight, string stRightLabel)
		{
			if (stLeftLabel != null)
			{
				_leftLabelTextBox.Text = stLeftLabel;
			}

			if (lmiLeft != null)
			{
				_leftNamespaceTextBox.Text = lmiLeft.Namespace;
				// The interface test before the cast means an item that is not an
				// IPlaceholderLibManItem shows an empty default resolution instead of throwing an
				// invalid-cast exception.
				_leftDefaultResolutionTextBox.Text = lmiLeft is IPlaceholderLibManItem ? ((IPlaceholderLibManItem)lmiLeft).DefaultResolution : string.Empty;
				_leftPublishSymbolsInContainerCheckBox.Checked = lmiLeft is IExtendedLibManItemAttributes ? ((IExtendedLibManItemAttributes)lmiLeft).PublishSymbolsInContainer : false;
				_leftQualifiedAccessOnlyCheckBox.Checked = lmiLeft is IExtendedLibManItemAttributes4 ? ((IExtendedLibManItemAttributes4)lmiLeft).QualifiedOnly : false;
				_leftHideWhenReferencedAsDependencyCheckBox.Checked = lmiLeft is IExtendedLibManItemAttributes ? ((IExtendedLibManItemAttributes)lmiLeft).HideWhenReferencedAsDependency : false;
				_leftSystemLibraryCheckBox.Checked = lmiLeft.SystemLibrary;
				_leftParameterValuesTextBox.Text = GetParameterValuesString(lmiLeft);
			}

			if (stRightLabel != null)
			{
				_rightLabelTextBox.Text = stRightLabel;
			}

			if (lmiRight != null)
			{
				_rightNamespaceTextBox.Text = lmiRight.Namespace;
				_rightDefaultResolutionTextBox.Text = lmiRight is IPlaceholderLibManItem ? ((IPlaceholderLibManItem)lmiRight).DefaultResolution : string.Empty;
				_rightPublishSymbolsInContainerCheckBox.Checked = lmiRight is IExtendedLibManItemAttributes ? ((IExtendedLibManItemAttributes)lmiRight).PublishSymbolsInContainer : false;
				_rightHideWhenReferencedAsDependencyCheckBox.Checked = lmiRight is IExtendedLibManItemAttributes ? ((IExtendedLibManItemAttributes)lmiRight).HideWhenReferencedAsDependency : false;
				_rightQualifiedAccessOnlyCheckBox.Checked = lmiRight is IExtendedLibManItemAttributes4 ? ((IExtendedLibManItemAttributes4)lmiRight).QualifiedOnly : false;
				_rightSystemLibraryCheckBox.Checked = lmiRight.SystemLibrary;
				_rightParameterValuesTextBox.Text = GetParameterValuesString(lmiRight);
			}
		}

		/// <summary>
		/// Returns empty text when the item is not ILibManItem3 or reports a null dictionary.
		/// Otherwise it writes one line per entry in the dictionary's enumeration order. For
		/// example, a key N whose expression prints as 5 yields "N := 5" followed by a line break.
		/// </summary>
		private static string GetParameterValuesString(ILibManItem lmi)
		{
			if (!(lmi is ILibManItem3))
				return string.Empty;
			Dictionary<string, IExpression> parameterValues = ((ILibManItem3)lmi).GetParameterValues();
			if (parameterValues == null)
				return string.Empty;

			LStringBuilder builder = new LStringBuilder();
			foreach (KeyValuePair<string, IExpression> parameterAndValue in parameterValues)
			{
				builder.Append(parameterAndValue.Key);
				builder.Append(" := ");
				builder.Append(parameterAndValue.Value.ToString());
				builder.AppendLine();
			}
			return builder.ToString();
		}
	}
}
