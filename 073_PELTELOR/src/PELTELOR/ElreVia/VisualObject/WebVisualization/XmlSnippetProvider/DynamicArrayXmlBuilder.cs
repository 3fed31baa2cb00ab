/*
 * Builds XML snippets describing a dynamic array and serves as the delegate that a processor calls
 * while it walks the array. The instance the processor holds acts only as a factory: CreateArray
 * returns a fresh sub-builder that carries the type name and child count. Every later call
 * receives that sub-builder and appends snippets to it. The expected order is CreateArray, then
 * CreateArrayElement followed by InitializeArrayElement calls for each element, then Finished.
 * Values are written as keyed, typed elements, recursing into user-defined and array components.
 */
using System;

using System.Xml;

using PELTELOR.ElreVia.VisualElem;

using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisualObject.WebVisualization.Xml;

namespace PELTELOR.ElreVia.VisualObject.WebVisualization.XmlSnippetProvider
{
	internal sealed class DynamicArrayXmlBuilder : AbstractXmlSnippetProvider, IDynamicArrayProcessorDelegate3, IDynamicArrayProcessorDelegate2, IDynamicArrayProcessorDelegate
	{
		#region LocalTypeNodePathComponent
		/// <summary>
		/// Pairs a key with its value so the string-and-object overload can reuse the
		/// component-based overload.
		/// </summary>
		private class LocalTypeNodePathComponent : ITypeNodePathComponent
		{
			private string _stPath;
			private object _value;

			internal LocalTypeNodePathComponent( string stPath, object value )
			{
				_stPath = stPath;
				_value = value;
			}

			#region ITypeNodePathComponent Members

			public string Path
			{
				get { return _stPath; }
			}

			public object Value
			{
				get { return _value; }
			}

			#endregion
		}
		#endregion
		private string _stTypeName;
		private int _iChildCount;


		#region IDynamicArrayProcessorDelegate3 Members

		public void Initialize( IVisualisationFactoryCreateArguments createArguments )
		{
		}

		public object CreateArray( string stTypeName, int iChildCount )
		{
			DynamicArrayXmlBuilder subBuilder = new DynamicArrayXmlBuilder();
			subBuilder._stTypeName = stTypeName;
			subBuilder._iChildCount = iChildCount;
			return subBuilder;
		}

		public object CreateArrayElement( object array, int iIndex, string stTypeName )
		{
			DynamicArrayXmlBuilder subBuilder = (DynamicArrayXmlBuilder)array;
			
			// Each element's Child is closed when the next element starts, so index 0 has nothing
			// to close. With three elements the sequence is Child, End+Child, End+Child, and
			// Finished closes the last one.
			if( 0 < iIndex )
				subBuilder.Add( new EndElementSnippet() );
			
			subBuilder.Add( new StartElementSnippet( "Child" ) );
			return array;
		}

		public void InitializeArrayElement( object arrayElement, string stKey, object value )
		{
			// With no generator passed, values under m_sColumnVariable are not replaced by a
			// normalized name.
			InitializeArrayElement( arrayElement, stKey, value, null );
		}

		public void Finished( object array )
		{
			DynamicArrayXmlBuilder subBuilder = (DynamicArrayXmlBuilder)array;
			subBuilder.Add( new EndElementSnippet() );
		}

		#endregion
		/// <summary>
		/// Written on the enclosing element; XmlConvert formats the count without regard to the
		/// current culture.
		/// </summary>
		public override void AppendXmlAttributes( System.Xml.XmlTextWriter xmlwriter )
		{
			xmlwriter.WriteAttributeString( "TypeNode", "IDynamicArrayNode" );
			xmlwriter.WriteAttributeString( "Type", _stTypeName );
			xmlwriter.WriteAttributeString( "ChildCount", XmlConvert.ToString( _iChildCount ) );
		}

		public void InitializeArrayElement( object arrayElement, string stKey, object value, IWebVisualizationXmlGenerator2 webVisualizationXmlGenerator )
		{
			InitializeArrayElement( arrayElement, new LocalTypeNodePathComponent( stKey, value ), webVisualizationXmlGenerator );
		}

		public void InitializeArrayElement( object arrayElement, ITypeNodePathComponent typeNodePathComponent, IWebVisualizationXmlGenerator2 webVisualizationXmlGenerator )
		{
			object value = typeNodePathComponent.Value;

			DynamicArrayXmlBuilder subBuilder = (DynamicArrayXmlBuilder)arrayElement;
			string stValue = String.Empty;
			if( null != value )
			{
				stValue = value.ToString();
				// A char array is treated as a fixed buffer. The scan runs backward from the last
				// index and stops at the first zero it meets, which is the highest zero in the
				// array, and the text is everything before it. For example, {'a','b','c','\0'}
				// gives "abc". If no zero appears at index 1 or above, the result is empty.
				if( value is char[] )
				{
					char[] acString = (char[])value;
					int iLength = acString.Length;
					int iStringLength = iLength - 1;
					bool bFound = false;
					
					while( !bFound && iStringLength > 0 )
					{
						if( acString[iStringLength] == (char)0 )
						{
							bFound = true;
						}
						else
						{
							iStringLength--;
						}
					}
					stValue = new String( acString, 0, iStringLength );
				}
			}

			//we have to check if we should take the variable imports of complex variables into account
			if( "m_sColumnVariable".Equals( typeNodePathComponent.Path ) && null != webVisualizationXmlGenerator )
			{
				// The generator's return value replaces the column variable's text.
				stValue = webVisualizationXmlGenerator.AddNormalizedComplexVariable( stValue );
			}

			// A zero-size array opens no element, so the closing snippet must be skipped for it.
			bool bEndElement = true;
			// Nested components of a user-defined type are written inside this element one after
			// another with no Child wrapper. Array elements, by contrast, each get their own Child
			// element.
			if( typeNodePathComponent is IUserDefinedTypeNodePathComponent )
			{
				subBuilder.Add( new StartElementSnippet( "SetValueGenericUserDefined" ) );

				subBuilder.Add( new AttributeStringSnippet( "Key", typeNodePathComponent.Path ) );
				IUserDefinedTypeNodePathComponent userDefinedTypeNodePathComponent = (IUserDefinedTypeNodePathComponent)typeNodePathComponent;
				subBuilder.Add( new AttributeStringSnippet( "Type", userDefinedTypeNodePathComponent.ClassName ) );

				ITypeNodePathComponent[] values = userDefinedTypeNodePathComponent.Values;
				for( int i = 0; i < values.Length; i++ )
				{
					InitializeArrayElement( arrayElement, values[i], webVisualizationXmlGenerator );
				}
			}
			else if( typeNodePathComponent is IArrayTypeNodePathComponent )
			{
				IArrayTypeNodePathComponent arrayTypeNodePathComponent = (IArrayTypeNodePathComponent)typeNodePathComponent;
				if( 0 == arrayTypeNodePathComponent.Size )
				{
					bEndElement = false;
				}
				else
				{
					subBuilder.Add( new StartElementSnippet( "SetValueGenericArray" ) );

					subBuilder.Add( new AttributeStringSnippet( "Key", typeNodePathComponent.Path ) );
					subBuilder.Add( new AttributeStringSnippet( "Type", arrayTypeNodePathComponent.BaseClassName ) );
					subBuilder.Add( new AttributeStringSnippet( "Size", arrayTypeNodePathComponent.Size.ToString() ) );

					ITypeNodePathComponent[][] values = arrayTypeNodePathComponent.Values;
					for( int i = 0; i < values.Length; i++ )
					{
						subBuilder.Add( new StartElementSnippet( "Child" ) );
						for( int j = 0; j < values[i].Length; j++ )
						{
							InitializeArrayElement( arrayElement, values[i][j], webVisualizationXmlGenerator );
						}
						subBuilder.Add( new EndElementSnippet() );
					}
				}
			}
			else
			{
				// A scalar value gets its Java type from the runtime type of the value; a null
				// value gives an empty Value attribute.
				subBuilder.Add( new StartElementSnippet( "SetValueGeneric" ) );

				subBuilder.Add( new AttributeStringSnippet( "Key", typeNodePathComponent.Path ) );
				subBuilder.Add( new AttributeStringSnippet( "Value", stValue ) );
				subBuilder.Add( new AttributeStringSnippet( "Type", XmlGenerator.GetJavaTypeForCSharpType( value ) ) );
			}
			if( bEndElement )
			{
				subBuilder.Add( new EndElementSnippet() );
			}
		}
	}
}
