using System;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
	public class GlobalErrorChecks_Textual : GlobalErrorChecks
	{
		public GlobalErrorChecks_Textual(CodeGenContext cgCon)
			: base(cgCon)
		{
		}

		public string ErrorMessages
		{
			get
			{
				if (NoErrors)
					return string.Empty;

				StringBuilder sb = new StringBuilder();

				if (_stMissingProfileError != null)
					sb.Append(String.Format("{{error '{0}'}}", _stMissingProfileError));

				GenerateMissingElementsError(sb);
				GenerateDuplicateIdsErrors(sb);

				return sb.ToString();
			}
		}

		private string GetPositionedError(string stError, VisualElemIndexOrID elemIndexOrID)
		{
			VisualSourcePosition source = VisualSourcePosition.GetCompilePositionForElement(elemIndexOrID);
            source.VisuInitMethod = true;
			return string.Format("{0}{1}", source.PositionPragma, stError);
		}

		private void GenerateMissingElementsError(StringBuilder sb)
		{
			foreach (MissingElementInfo elem in _notInstalledElements)
			{
				string stError = string.Format(Strings.VisuElemNotInstalled_Pattern, elem.Name);
				string stTextualError = string.Format("{{error '{0}' show_compile}}", stError);
				sb.AppendLine(GetPositionedError(stTextualError, elem.IndexOrID));
			}
		}

		private void GenerateDuplicateIdsErrors(StringBuilder sb)
		{
			foreach (VisualElemIndexOrID idoi in _duplicateElementIds)
			{
				// The message text is the same for every duplicate, and only the position differs.
				string stError = string.Format("{{error '{0}' show_compile}}", Strings.DuplicateElementIds_Error);
				sb.AppendLine(GetPositionedError(stError, idoi));
			}
		}
	}
}
