/*
 * Shared helpers for the symbol configuration editor: fixed identifiers for undo and redo, check
 * box images chosen by check state and enabled flag, a case-insensitive string comparer, error
 * reporting through the engine's message service, and whitespace collapsing for comment text.
 * CommonIcons holds the icon set, and the editor factory reads its small and large icons from it.
 * All members are static, and the readonly images are loaded from the resources once, when the
 * class is first used.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.SymbolConfigObject;
using System.Windows.Forms;
using System.Drawing;

namespace PELTELOR.ElreVia.SymbolConfigEditor
{
	internal static class Common
	{
        /// <summary>
        /// Fixed identifiers for the undo manager and the undo and redo edit commands; being static
        /// readonly, they are set once and cannot be reassigned.
        /// </summary>
        internal static readonly Guid GUID_UNDOMANAGER = new Guid("{80B00ACE-B8B1-454a-83F8-F96F29308EC6}");
        internal static readonly Guid GUID_EDITUNDO = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
        internal static readonly Guid GUID_EDITREDO = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");

        /// <summary>
        /// Images for an enabled check box; ImageForCheckState returns one of these when bEnabled
        /// is true and one from the disabled set below otherwise.
        /// </summary>
        internal static readonly Image Checkbox_Checked = Strings.Checkbox_Checked;
        internal static readonly Image Checkbox_Unchecked = Strings.Checkbox_Unchecked;
        internal static readonly Image Checkbox_Indeterminate = Strings.Checkbox_Indeterminate;

        internal static readonly Image Checkbox_Disabled_Checked = Strings.Checkbox_Disabled_Checked;
        internal static readonly Image Checkbox_Disabled_Unchecked = Strings.Checkbox_Disabled_Unchecked;
        internal static readonly Image Checkbox_Disabled_Indeterminate = Strings.Checkbox_Disabled_Indeterminate;

        /// <summary>
        /// Ordinal comparison that ignores case: "Var" and "VAR" compare equal, and no
        /// culture-specific rules are applied.
        /// </summary>
        internal static StringComparer CommonStringComparer
        {
			get { return StringComparer.OrdinalIgnoreCase; }
        }

        /// <summary>
        /// Maps each of the three check states to its enabled or disabled image; for example,
        /// Indeterminate with bEnabled false gives Checkbox_Disabled_Indeterminate. A value outside
        /// the three enum members, such as one cast from an integer, falls through to null, so code
        /// drawing the result must allow for null.
        /// </summary>
        internal static Image ImageForCheckState(CheckState checkState, bool bEnabled)
        {
            switch (checkState)
            {
                case CheckState.Checked:
                    {
                        return bEnabled ? Checkbox_Checked : Checkbox_Disabled_Checked;
                    }
                case CheckState.Unchecked:
                    {
                        return bEnabled ? Checkbox_Unchecked : Checkbox_Disabled_Unchecked;
                    }
                case CheckState.Indeterminate:
                    {
                        return bEnabled ? Checkbox_Indeterminate : Checkbox_Disabled_Indeterminate;
                    }
            }

            return null;
        }

        /// <summary>
        /// Reports an exception's message to the user through the engine's message service. If the
        /// service also implements IMessageService3, the source name "SymbolConfigEditor" and the
        /// exception itself are passed along; otherwise only the message text is given.
        /// </summary>
        public static void ErrorMessage(Exception ex)
        {
            IMessageService service = SystemInstances.Engine.MessageService;

            if (service is IMessageService3)
            {
                (service as IMessageService3).Error(ex.Message, "SymbolConfigEditor", ex);
            }
            else
            {
                service.Error(ex.Message);
            }
        }

        /// <summary>Eine Kommentar-Zeichenkette modifizieren. </summary>
        /// <remarks>
        ///   <list>
        ///     <item>Aufeinanderfolgende Whitespaces durch ein Blank ersetzen. </item>
        ///   </list>
        ///   Die Eingabezeichenkette wird nur dann verändert, wenn die Eingabe Whitespaces enthält,
        ///   die ersetzt bzw. entfernt werden müssen. <br/>
        /// </remarks>
        /// <param name="stComment">Zu modifizierender Kommentar. </param>
        /// <returns>Modifizierter Kommentar. </returns>
        internal static string FilterComments(string stComment)
        {
            // The input length is enough capacity, because collapsing whitespace can only shorten
            // the text. A null comment is not accepted: reading its Length throws.
            LStringBuilder builder = new LStringBuilder(stComment.Length);

            bool bIsLastWhitespace = false;

            // Each run of whitespace becomes one blank, written at the run's first character.
            // Leading and trailing runs are kept as one blank, not removed. Example: "a\t\t b"
            // gives "a b", and " x " stays " x ".
            foreach (char cCurrentChar in stComment)
            {
                if (char.IsWhiteSpace(cCurrentChar))
                {
                    if (bIsLastWhitespace == false)
                    {
                        builder.Append(' ');
                        bIsLastWhitespace = true;
                    }
                }
                else
                {
                    builder.Append(cCurrentChar);
                    bIsLastWhitespace = false;
                }
            }

            // Wenn sich der Kommentar durch die Modifikation nicht geändert hat,
            // ist keine Veränderung notwendig => Eingabezeichenkette wird zurückgegeben.

            string stResult = builder.ToString();
            // When no whitespace had to be collapsed, the very same string instance as the input
            // is returned instead of the equal copy built above.
            return stResult.Equals(stComment) ? stComment : stResult;
        }
	}

	internal static class CommonIcons
	{
        internal static Icon SmallSymbolConfigIcon = Strings.SymbolConfigSmall;
        /// <summary>
        /// The large icon is the same Icon object as the small one, so the factory's SmallIcon and
        /// LargeIcon return a single instance.
        /// </summary>
        internal static Icon LargeSymbolConfigIcon = SmallSymbolConfigIcon;

        internal static Icon SmallNamespaceIcon = Strings.NamespaceSmall;
        internal static Icon SmallVarIcon = Strings.VarSmall;
        internal static Icon SmallVarInputIcon = Strings.VarInputSmall;
        internal static Icon SmallVarOutputIcon = Strings.VarOutputSmall;
        internal static Icon SmallSignatureIcon = Strings.STSmall;

        internal static Icon SmallApplicationIcon = Strings.ApplicationSmall;
        internal static Icon SmallDataTypesIcon = Strings.DataTypesSmall;
        internal static Icon SmallReadOnlyIcon = Strings.ReadSmall;
        internal static Icon SmallWriteOnlyIcon = Strings.WriteSmall;
        internal static Icon SmallReadWriteIcon = Strings.ReadWriteSmall;
	}
}
