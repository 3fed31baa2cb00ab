// Writes the textual code builders (function blocks, methods, declarations, statements) as language-model
// elements: <pou id name><interface>declaration</interface><body>statements</body></pou> and <method id pou-id ...>.
// The class was missing from the source and is written from its callers.
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
    public class LanguageModelGenerator : IStGeneratorVisitor
    {
        private readonly XmlWriter _writer;
        private readonly List<List<string>> _codeTables;

        public LanguageModelGenerator(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            _writer = writer;
        }

        /// <summary>
        /// With code tables, a body goes into a new table of its own and the body element names its
        /// index (string-table-reference), as the other language model providers (part 084) write it.
        /// </summary>
        public LanguageModelGenerator(XmlWriter writer, List<List<string>> codeTables)
            : this(writer)
        {
            _codeTables = codeTables;
        }

        private void WriteBody(string stBody)
        {
            if (_codeTables == null)
            {
                _writer.WriteElementString("body", stBody);
                return;
            }
            _writer.WriteStartElement("body");
            _writer.WriteAttributeString("string-table-reference", _codeTables.Count.ToString());
            _codeTables.Add(new List<string> { stBody });
            _writer.WriteEndElement();
        }

        /// <summary>A pragma put before each declaration (e.g. the message guid), null for none.</summary>
        public string MessageGuidPragma { get; set; }

        public void visit(IStStatement elem)
        {
            _writer.WriteString(elem.GenerateST());
        }

        public void visit(DeclarationHelper dh)
        {
            _writer.WriteString(dh.GenerateST());
        }

        public void visit(MethodHelper mh)
        {
            _writer.WriteStartElement("method");
            _writer.WriteAttributeString("id", XmlConvert.ToString(mh.Guid));
            if (mh.ParentGuid != Guid.Empty)
                _writer.WriteAttributeString("pou-id", XmlConvert.ToString(mh.ParentGuid));
            _writer.WriteAttributeString("name", mh.Name);
            if (mh.Implicit)
                _writer.WriteAttributeString("implicit", "true");
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(MessageGuidPragma))
                sb.AppendLine(MessageGuidPragma);
            sb.Append(mh.Attributes.GenerateST());
            sb.Append("METHOD ").Append(mh.Name);
            if (!string.IsNullOrEmpty(mh.ReturnType))
                sb.Append(" : ").Append(mh.ReturnType);
            sb.AppendLine();
            sb.Append(mh.Declaration.GenerateST());
            if (mh.Statements != null)
            {
                // Local variables of the statements (e.g. FOR run variables) are declared with the method.
                DeclarationHelper locals = new DeclarationHelper();
                locals.AddVariables(mh.Statements.GetLocalVars());
                sb.Append(locals.GenerateST());
            }
            _writer.WriteElementString("interface", sb.ToString());
            WriteBody(mh.Statements != null ? mh.Statements.GenerateST() : string.Empty);
            _writer.WriteEndElement();
        }

        public void visit(FbHelper fb)
        {
            _writer.WriteStartElement("pou");
            _writer.WriteAttributeString("id", XmlConvert.ToString(fb.Guid));
            _writer.WriteAttributeString("name", fb.Name);
            if (fb.Implicit)
                _writer.WriteAttributeString("implicit", "true");
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(MessageGuidPragma))
                sb.AppendLine(MessageGuidPragma);
            sb.Append(fb.Attributes.GenerateST());
            sb.Append("FUNCTION_BLOCK ").Append(fb.Name);
            if (!string.IsNullOrEmpty(fb.Inheritance))
                sb.Append(' ').Append(fb.Inheritance.Trim());
            sb.AppendLine();
            sb.Append(fb.Declaration.GenerateST());
            _writer.WriteElementString("interface", sb.ToString());
            WriteBody(string.Empty);
            _writer.WriteEndElement();
            foreach (MethodHelper mh in fb.Methods)
                mh.Generate(this);
        }
    }
}
