using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
	internal sealed class AlarmGroupEnumGenerator : AbstractEnumGenerator
	{
		private AlarmConfigurationObject _alarmConfigurationObject;
		private AlarmGroupObject[] _alarmGroups;

		internal AlarmGroupEnumGenerator(AlarmConfigurationObject alarmConfigurationObject, AlarmGroupObject[] alarmGroups, string stPrefix) : base(alarmConfigurationObject, stPrefix)
		{
			_alarmConfigurationObject = alarmConfigurationObject;
			_alarmGroups = alarmGroups;
		}


		/// <summary>
		/// Example: with an application named "App" under data-source generation, the name is
		/// "Alm_App_AlarmConfiguration_Alarmgroup_IDs"; otherwise it is the fixed default.
		/// </summary>
		internal string EnumName
		{
			get
			{
				string stEnumName = "Alm_AlarmConfiguration_Alarmgroup_IDs";
				if( CompilerVersions.GE_V35_1 && CodegenerationForDataSource )
				{
					stEnumName = string.Format( "Alm_{0}_AlarmConfiguration_Alarmgroup_IDs", FullyQualifiedApplicationName );
				}
				return stEnumName;
			}
		}

		internal string GetEnumMemberName( IAlarmGroupObject alarmGroup )
		{
			return string.Format( "ID_{0}", alarmGroup.MetaObject.Name );
		}

		private string EnumDeclaration
		{
			get
			{
				StringBuilder stEnumDeclaration = new StringBuilder();

				if( CompilerVersions.GE_V35_1 && CodegenerationForDataSource )
				{
					stEnumDeclaration.AppendLine( "{implicit on}" );
				}

				stEnumDeclaration.AppendLine( string.Format( "{0}{{attribute 'qualified_only'}}\r\n{2}\r\nTYPE {1}:\r\n(",
					_alarmConfigurationObject.MessageGuidPragma, EnumName, 
					GetEnumIdentifyingAttribute( "BE10C9AB-C8D2-477E-840E-881BB4FC7A45" ) ) );

				bool hasValueAdded = false;
				if( null != _alarmGroups )
				{
					for( int i = 0; i < _alarmGroups.Length; i++ )
					{
						// The separator goes before every member except the first, so the list
						// never ends in a comma.
						if( 0 < i )
						{
							stEnumDeclaration.Append( "," );
						}
						stEnumDeclaration.AppendLine( GetEnumMemberName( _alarmGroups[ i ] ) );
						hasValueAdded = true;
					}
				}

				// On GE_V35_1 compilers an empty group list still yields one member,
				// ID_NoAlarmGroups, so the enum is never empty there.
				if( CompilerVersions.GE_V35_1 && !hasValueAdded )
				{
					stEnumDeclaration.AppendLine( "ID_NoAlarmGroups" );
				}
				stEnumDeclaration.AppendLine( "\r\n) USINT;\r\nEND_TYPE" );

				if( CompilerVersions.GE_V35_1 && CodegenerationForDataSource )
				{
					stEnumDeclaration.AppendLine( "{implicit off}" );
				}

				return stEnumDeclaration.ToString();
			}
		}

		internal string GenerateCode( List<List<string>> codeTables )
		{
			StringWriter stringWriter = null;
			XmlTextWriter xmlWriter = null;

			try
			{
				stringWriter = new StringWriter();
				xmlWriter = new XmlTextWriter( stringWriter );

				xmlWriter.WriteStartElement( "data-type" );
				xmlWriter.WriteAttributeString( "id", _alarmConfigurationObject.LanguageModelData.AlarmgroupIDEnumGuid.ToString() );
				xmlWriter.WriteAttributeString( "name", EnumName );

				xmlWriter.WriteStartElement( "interface" );
				xmlWriter.WriteRaw( EnumDeclaration );
				xmlWriter.WriteEndElement();

				xmlWriter.WriteEndElement();
			}
			finally
			{
				if( null != xmlWriter )
				{
					xmlWriter.Close();
				}

				if( null != stringWriter )
				{
					stringWriter.Close();
				}
			}

			// Closing flushes the XML writer into the StringWriter; its ToString still returns the
			// collected text after Close.
			return stringWriter.ToString();
		}
	}
}
