/*
 * Copies the content at an XmlReader's current position to an XmlTextWriter. DumpInnerXml is the
 * entry point. On an attribute it writes only the attribute's value. On an element it writes the
 * descendants but not the element's own tags, then steps past its end tag. Any other node is just
 * skipped.
 */
using System;
using System.Xml;

namespace  PELTELOR.ElreVia.ObjectCommands
{
	internal static class XmlHelper
	{
		#region Xml-helper methods (taken from .NET-BugFix 315000)
		internal static void DumpInnerXml(XmlTextWriter writer, XmlReader source) 
		{
			// Does nothing unless the reader is positioned inside a document.
			if (source.ReadState != ReadState.Interactive) {
				return;
			}
			// Other node kinds are consumed with one Read, so a caller's loop still moves forward.
			if (source.NodeType != XmlNodeType.Attribute && source.NodeType != XmlNodeType.Element) {
				source.Read();
				return;
			}
			SetNamespacesFlag(writer, source);
			if (source.NodeType == XmlNodeType.Attribute) {
				writer.QuoteChar = source.QuoteChar;
				WriteAttributeValue(writer, source);
			}
			if (source.NodeType == XmlNodeType.Element) {
				WriteNode(writer, source, false);
			}
		}

		private static void WriteNode(XmlTextWriter writer, XmlReader source, bool defAttr) 
		{
			// Only nodes deeper than the start node are written. Starting from None uses -1, so
			// every node is copied.
			int initialDepth = (source.NodeType == XmlNodeType.None) ? -1 : source.Depth;
			while (source.Read() && initialDepth < source.Depth) {
				switch (source.NodeType) {
					case XmlNodeType.Element:
						writer.WriteStartElement(source.Prefix, source.LocalName, source.NamespaceURI);
						writer.QuoteChar = source.QuoteChar;
						writer.WriteAttributes(source, defAttr);
						if (source.IsEmptyElement) {
							writer.WriteEndElement();
						}
						break;
					case XmlNodeType.Text:
						writer.WriteString(source.Value);
						break;
					case XmlNodeType.CDATA:
						writer.WriteCData(source.Value);
						break;
					case XmlNodeType.EntityReference:
						writer.WriteEntityRef(source.Name);
						break;
					case XmlNodeType.ProcessingInstruction: 
					case XmlNodeType.XmlDeclaration:
						writer.WriteProcessingInstruction(source.Name, source.Value);
						break;
					case XmlNodeType.Comment:
						writer.WriteComment(source.Value);
						break;
					case XmlNodeType.DocumentType:
						writer.WriteDocType(source.Name, source.GetAttribute("PUBLIC"), source.GetAttribute("SYSTEM"), source.Value);
						break;
					case XmlNodeType.Whitespace:
					case XmlNodeType.SignificantWhitespace:	
						writer.WriteWhitespace(source.Value);
						break;
					case XmlNodeType.EndElement:
						writer.WriteFullEndElement();
						break;
				}
			}
			
			// If the loop stopped on the start element's own end tag, this read moves the reader
			// onto the following node.
			if (initialDepth == source.Depth && source.NodeType == XmlNodeType.EndElement) {
				source.Read();
			}
		}

		private static void WriteAttributeValue(XmlTextWriter writer, XmlReader source) 
		{
			string stAttributeName = source.Name;
			
			// Writes the value piece by piece, keeping entity references as references instead of
			// expanding them.
			while (source.ReadAttributeValue()) {
				if (source.NodeType == XmlNodeType.EntityReference) {
					writer.WriteEntityRef(source.Name);
				} else {
					writer.WriteString(source.Value);
				}
			}

			// ReadAttributeValue leaves the reader on a value node, so this moves it back onto the
			// attribute.
			source.MoveToAttribute(stAttributeName);
		}

		private static void  SetNamespacesFlag(XmlTextWriter writer, XmlReader source) 
		{
			// Only these two reader types expose a Namespaces flag; with any other reader the
			// writer's setting stays as it was.
			XmlTextReader textReader = source as XmlTextReader;
			if (textReader != null) {
				writer.Namespaces = textReader.Namespaces;
			} else  {
				XmlValidatingReader validatingReaader = source as XmlValidatingReader;
				if (validatingReaader != null) {
					writer.Namespaces = validatingReaader.Namespaces;
				}
			}
		}

		#endregion
	}
}
