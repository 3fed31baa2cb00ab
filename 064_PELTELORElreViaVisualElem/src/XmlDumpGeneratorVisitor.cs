/*
 * Writes a type-node tree as XML by visiting each node kind. Each node gets one element with its
 * name and kind-specific data, then an Attributes child, then its children, reached through Accept
 * so that the walk recurses. The constructor opens a Root element that no method here closes, so
 * the caller must end it once visiting is done.
 */
using System;
using System.Xml;
using System.Collections;

using PELTELOR.ElreVia.Core.Objects;
using static PELTELOR.ElreVia.Core.SystemInstances;

namespace PELTELOR.ElreVia.VisualElem
{
	public class XmlDumpGeneratorVisitor : ITypeNodeVisitor
	{
		XmlWriter m_writer;

		public XmlDumpGeneratorVisitor( XmlWriter xml )
		{
			m_writer = xml;
			m_writer.WriteStartElement( "Root" );
		}

		#region ITypeNodeVisitor Members

		public void visit(IBasicTypeNode node)
		{
			m_writer.WriteStartElement( "BasicType" );
			if( !(node.Name == null) && node.Name.Length > 0)
				m_writer.WriteAttributeString("name",node.Name);

			m_writer.WriteAttributeString("type",node.Type.Name);

			// Value is cast to object so the null test and ToString work whatever its declared
			// type. Empty text writes nothing.
			if(!((object)node.Value == null) && ((object)node.Value).ToString().Length > 0)
				m_writer.WriteString(((object)node.Value).ToString());

			// WriteAttributes starts child elements, so every XML attribute of this element has to
			// be written before it. An XmlWriter cannot add attributes once content has begun.
			WriteAttributes(node);
			m_writer.WriteEndElement();
		}

		public void visit(IPointerTypeNode node)
		{
			m_writer.WriteStartElement("PointerType");
			if( !(node.Name == null) && node.Name.Length > 0 )
				m_writer.WriteAttributeString("name",node.Name);

			WriteAttributes(node);
			foreach( ITypeNode tn in node )
			{
				tn.Accept( this );
			}
			m_writer.WriteEndElement();
		}

		public void visit(IArrayTypeNode node)
		{
			m_writer.WriteStartElement("ArrayType");
			if( !(node.Name == null) && node.Name.Length > 0)
				m_writer.WriteAttributeString("name",node.Name);

			// The bounds are written as their ToString text.
			m_writer.WriteAttributeString("lowerbound",node.LowerBound.ToString() );
			m_writer.WriteAttributeString("upperbound",node.UpperBound.ToString() );

			WriteAttributes(node);
			foreach( ITypeNode tn in node )
			{
				tn.Accept( this );
			}
			m_writer.WriteEndElement();
		}

		public void visit(IStructuredTypeNode node)
		{
			m_writer.WriteStartElement("StructuredType");
			if( !(node.Name == null) && node.Name.Length > 0 )
				m_writer.WriteAttributeString("name",node.Name);

			WriteAttributes(node);
			foreach( ITypeNode tn in node )
			{
				tn.Accept( this );
			}
			m_writer.WriteEndElement();
		}

		public void visit(IDynamicArrayNode node)
		{
			m_writer.WriteStartElement("DynamicArrayType");
			if( !(node.Name == null) && node.Name.Length > 0 )
				m_writer.WriteAttributeString("name",node.Name);

			if( !(node.Type == null) )
			{
				m_writer.WriteAttributeString("type",node.Type.Name );
			}
			WriteAttributes(node);

			foreach( ITypeNode tn in node )
			{
				tn.Accept( this );
			}
			m_writer.WriteEndElement();
		}

		public void visit(IVisualizationNode node)
		{
			m_writer.WriteStartElement("VisualizationNode");
			if( !(node.Name == null) && node.Name.Length > 0)
				m_writer.WriteAttributeString("name",node.Name);

			// Any exception while resolving the reference is swallowed and marked with an empty
			// ErrorInReference attribute. If the exception comes after ReferencedVisu is written,
			// both attributes appear.
			try
			{
				string referencedVisuGuid = node.ReferencedVisualization;
				m_writer.WriteAttributeString("ReferencedVisu",referencedVisuGuid);
				IMetaObjectStub visuStub =  Utilities.FindMetaObjectStubInAllProjects(referencedVisuGuid);
				// Stays Unknown when no stub is found in any project.
				string name = "Unknown";
				if (visuStub!=null)
				{
					name =  ObjectMgr.GetFullName(visuStub.ProjectHandle, visuStub.ObjectGuid);
				}
				m_writer.WriteAttributeString("ReferencedVisuName",name);
			}
			catch
			{
				m_writer.WriteAttributeString("ErrorInReference","");
			}
			WriteAttributes(node);

			foreach( ITypeNode tn in node )
			{
				tn.Accept( this );
			}
			m_writer.WriteEndElement();
		}

		#endregion

		/// <summary>
		/// Writes one Attributes element holding one Attribute child per entry. Each child carries
		/// a single XML attribute named by the key, whose value is the entry's value.
		/// </summary>
		private void WriteAttributes( ITypeNode node )
		{
			TypeNodeAttributes tna = node.Attributes as TypeNodeAttributes;
			
			if( tna != null )
			{
				// Entries are copied first so their count is known before anything is written. An
				// empty set writes no Attributes element.
				Hashtable htAttributes = new Hashtable();
				foreach( DictionaryEntry de in tna )
				{
					htAttributes.Add( de.Key, de.Value );
				}
				if(htAttributes.Count > 0)
				{					
					m_writer.WriteStartElement( "Attributes" );
					foreach( DictionaryEntry de in htAttributes )
					{
						// Keys and values must be strings, or the cast throws.
						string stAttr = (string) de.Key;
						string stVal = (string) de.Value;

						// Only leading single and double quote characters are trimmed before the
						// key is used as an XML attribute name. Trailing ones stay.
						stAttr = stAttr.TrimStart('\'','"');
						m_writer.WriteStartElement( "Attribute" );
						m_writer.WriteAttributeString( stAttr , stVal );
						m_writer.WriteEndElement();
					}
					m_writer.WriteEndElement();
				}
			}
		}
	}
}
