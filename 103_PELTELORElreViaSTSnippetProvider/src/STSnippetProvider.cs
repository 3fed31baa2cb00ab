/*
 * Builds one string from a text document by walking its lines in order and appending each line's
 * text plus a newline. A line scanner runs over every line, and the context it returns decides
 * whether the next line is prefixed with a "{p id}" marker holding that line's id, so lines that
 * continue an open token get no marker.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Text;

namespace PELTELOR.ElreVia.STSnippetProvider
{
	[TypeGuid("{A74FEBE2-C68C-48be-868E-A2DBD099AD27}")]
	public class STSnippetProvider : ISTSnippetProvider
    {
        private static readonly Guid GUID_LINESCANNER = new Guid("{8E3106BE-2809-4180-9C92-A751D0AB7914}"); 

        public string GetLanguageModelSnippet(ITextDocument textDocument, IScanner scanner)
        {
            if (textDocument == null)
                throw new System.ArgumentNullException("textDocument");

            if (scanner == null)
                throw new System.ArgumentNullException("scanner");

            ILineScanner lineScanner = (ILineScanner)ComponentManager.Singleton.CreateInstance(GUID_LINESCANNER);

            Debug.Assert(lineScanner != null);

            StringBuilder sb = new StringBuilder(textDocument.Length);           

            ILineScannerContext lineScannerContext = null;
            for (var i = 0; i < textDocument.LineCount; i++)
            {
                var lineText = textDocument.GetLineText(i);
                var lineId = textDocument.GetLineId(i);
                // The first line always gets a marker because no context exists yet.
                if (lineScannerContext == null || lineScannerContext.IncompleteTokenType == TokenType.None)
                {
                    sb.Append("{p ");
                    sb.Append(lineId);
                    sb.Append("}");
                }
                sb.Append(lineText);
                sb.Append(Environment.NewLine);

                ILineScannerToken[] tokens;
                // Only the returned context is used and the tokens are ignored. Passing the
                // previous context lets the scan continue a token begun on an earlier line.
                lineScannerContext = lineScanner.ScanLine(scanner, lineText, lineScannerContext, false, out tokens);
            }
            return sb.ToString();
        }
    }
}
