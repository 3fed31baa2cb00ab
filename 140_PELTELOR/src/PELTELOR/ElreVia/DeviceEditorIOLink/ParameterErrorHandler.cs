/*
 * Turns the error bytes of a failed parameter access into a fatal message. DisplayError posts that
 * message and names the index and subindex when the sender is a VariableInstance. getErrorText
 * takes byte 0 as the error code and byte 1 as the additional code. It looks the pair up first in
 * the IODD's error types and then in a resource table.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.DeviceEditorIOLink.Messages;
using PELTELOR.ElreVia.DeviceEditorIOLink.Editor;
using PELTELOR.ElreVia.DeviceEditorIOLink.Resources;
using System.Resources;
using PELTELOR.ElreVia.DeviceEditorIOLink.IODD_101.Resources;
using PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic;

namespace PELTELOR.ElreVia.DeviceEditorIOLink
{
    public class ParameterErrorHandler
    {
        /// <summary>
        /// Gives getErrorText11 access to the IODD's error types and their texts.
        /// </summary>
        private IODDTools ioddTools;

        public ParameterErrorHandler(IODDTools ioddTools)
        {
            this.ioddTools = ioddTools;
        }

        public void DisplayError(object sender, byte[] values)
        {
            if(sender is VariableInstance)
                IOLinkMessage.PostMessage(Severity.Fatal, String.Format(Strings.ParameterErrorWithName, ((VariableInstance)sender).Index, ((VariableInstance)sender).Subindex, getErrorText(values)));
            else
                IOLinkMessage.PostMessage(Severity.Fatal, String.Format(Strings.ParameterErrorNoName, getErrorText(values)));
        } 

        /// <summary>
        /// Evaluates error reason from error code and additional error code
        /// </summary>
        /// <param name="values">Read data</param>
        /// <returns>Returns error reason</returns>
        private string getErrorText(byte[] values)
        {
            string errorText = "";
            // A null array or one with fewer than two bytes yields the no-error-code text.
            if (values != null && values.Length > 1)
            {
                try
                {
                    // getErrorText11 throws when the IODD has no matching error type. The bare
                    // catch also sends any other exception from that lookup to the resource
                    // fallback.
                    errorText = getErrorText11(values[0], values[1]);
                }
                catch
                {
                    errorText = getErrorText10or101(values[0], values[1]);
                }
            }
            else
            {
                errorText = ErrorCodes.er_noerrorcode;
            }
            return errorText;
        }

        private string getErrorText11(byte code, byte additionalcode)
        {
            var type = ioddTools.IODD.ProfileBody.DeviceFunction.ErrorTypeCollection.ErrorType
                .Find(e => e.Code == code && e.AdditionalCode == additionalcode);
            if (type != null)
            {
                // Formats the result as "name (description)"; a missing description is looked up
                // with an empty text id.
                return string.Format("{0} ({1})", ioddTools.GetTextActualLang(type.Name.TextId),
                    ioddTools.GetTextActualLang(type.Description == null ? "" : type.Description.TextId));
            }
            throw new Exception();
        }

        private string getErrorText10or101(byte code, byte additionalcode)
        {
            // The key is er_ plus both bytes as two lowercase hex digits each, so code 0x12 with
            // additional code 0x0a gives er_120a. An absent key yields er_unknown.
            string text = ErrorCodes.ResourceManager.GetString(string.Format("er_{0:x2}{1:x2}", code, additionalcode));
            return (text == null) ? ErrorCodes.er_unknown : text;
        }
    }
}
