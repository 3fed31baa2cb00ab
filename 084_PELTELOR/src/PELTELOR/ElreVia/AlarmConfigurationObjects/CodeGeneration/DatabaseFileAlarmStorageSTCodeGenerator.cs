using System;
using System.IO;
using System.Xml;
using PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration.NotificationActions;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.RuntimeStorage;
using PELTELOR.ElreVia.Utilities;
using Core = PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ApplicationObject;
using System.Collections.Generic;
using System.Text;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{   
    #region class DatabaseFileAlarmStorageSTCodeGenerator

    internal sealed class DatabaseFileAlarmStorageSTCodeGenerator
    {
        /// <summary>
        /// Each name serves both as the method name in the XML and as the target of the return
        /// assignment in its ST body, such as "GetFileLimit := ...;".
        /// </summary>
        private const string METHOD_GET_SUBDIRECTORY = "GetSubDirectory";
		private const string METHOD_GET_FILELIMIT = "GetFileLimit";
		private const string METHOD_GET_MAX_RECORD_COUNT = "GetMaxRecordCount";

		// see http://www.sqlite.org/fileformat2.html#pagesize
		private const ulong SQLITE_PAGE_SIZE = 32768;

		// see src/os.h: 
		//
		// ** This value is large enough for everything SQLite needs, 
		// ** but small enough to avoid unnecessary network traffic
		// ** when updating the file.
		// ** #define SQLITE_DEFAULT_PAGE_SIZE 1024
		//
		private const ulong SQLITE_MIN_FILE_SIZE = SQLITE_PAGE_SIZE *6;

		// 1024 bytes is saved for the database. 31 resp. 32 *kilo*bytes is the size reserved for a record (stored in 32 *kibi*bytes SQLite pages)
		private const ulong SQLITE_COUNT_RECORDS_PER_PAGE = 364;

		private DatabaseFileAlarmStorageObject _databaseFileAlarmStorageObject;
		/// <summary>
		/// GUID of the application object that owns the storage, written as the application-id
		/// attribute.
		/// </summary>
		private Guid _gdApplicationObject;

        #region constructor

		internal DatabaseFileAlarmStorageSTCodeGenerator( DatabaseFileAlarmStorageObject databaseFileAlarmStorageObject )
        {
			_databaseFileAlarmStorageObject = databaseFileAlarmStorageObject;

			int iProjectHandle = _databaseFileAlarmStorageObject.MetaObject.ProjectHandle;
			// The storage's owner is searched by type IApplicationObject within the same project;
			// its GUID is taken directly from the result.
			IMetaObjectStub owner = AlarmCommon.ObjectManagerUtilities.FindOwningObject( iProjectHandle, _databaseFileAlarmStorageObject.MetaObject.ObjectGuid, typeof( IApplicationObject ) );
			_gdApplicationObject = owner.ObjectGuid;
        }
        #endregion

		/// <summary>
		/// Static so other code can build the same name; for example "Log" gives
		/// "__Alm_Log_AlarmStorage".
		/// </summary>
		internal static string GetDatabaseFileAlarmStorageFbName( string stAlarmStorageName )
		{
			string stDatabaseFileAlarmStorageFbName = string.Format( "{0}{1}_AlarmStorage", "__Alm_", stAlarmStorageName );
			return stDatabaseFileAlarmStorageFbName;
		}

        #region database file alarm storage - función de bloques

        private string DatabaseFileAlarmStorageFbName
        {
            get
            {
				return GetDatabaseFileAlarmStorageFbName( _databaseFileAlarmStorageObject.MetaObject.Name );
            }
        }

        private string DatabaseFileAlarmStorageFbDeclaration
        {
            get
            {
				string stDummyVariable = string.Format(
					"{{implicit on}}\r\n"
				+ @"{0}FUNCTION_BLOCK {1} EXTENDS {2}DatabaseFileAlarmStorage" + @"
VAR
	g_bDummy : BOOL := {2}GloballyForAlarmStorage.g_bDummy;
END_VAR
{{implicit off}}"
					, _databaseFileAlarmStorageObject.MessageGuidPragma, DatabaseFileAlarmStorageFbName, "AlarmManager." );

				return stDummyVariable;
            }
        }

        private string DatabaseFileAlarmStorageFbImplementation
        {
            get
            {
                string stDatabaseFileAlarmStorageFbImplementation = string.Format( "{0};\n",
					_databaseFileAlarmStorageObject.MessageGuidPragma
                        );
                return stDatabaseFileAlarmStorageFbImplementation;
            }
        }
        #endregion

        #region database file alarm storage - metodo GetSubdirectory

        private string MethodGetSubdirectoryDeclaration
        {
            get
            {
                string stMethodExecuteDeclaration = string.Format(
"{0}METHOD {1} : STRING\n",
                    _databaseFileAlarmStorageObject.MessageGuidPragma, METHOD_GET_SUBDIRECTORY );

                return stMethodExecuteDeclaration;
            }
        }

		/// <summary>
		/// An empty or null subdirectory yields an empty body, so the method only returns a value
		/// when one is configured; the value is written inside single quotes as an ST string
		/// literal.
		/// </summary>
		private string MethodGetSubdirectoryImplementation
		{
			get
			{
				string stMethodImplementation = string.Empty;

				if( false == string.IsNullOrEmpty( _databaseFileAlarmStorageObject.SubDirectory ) )
				{
					stMethodImplementation = string.Format( "{0} := '{1}';", METHOD_GET_SUBDIRECTORY, _databaseFileAlarmStorageObject.Subdirectory );
				}

				return stMethodImplementation;
			}
		}
        #endregion

		#region database file alarm storage - metodo GetFileLimit

		private string MethodGetFileLimitDeclaration
		{
			get
			{
				string stMethodExecuteDeclaration = string.Format(
"{0}METHOD {1} : {2}FileLimit\n",
					_databaseFileAlarmStorageObject.MessageGuidPragma, METHOD_GET_FILELIMIT, "AlarmManager." );

				return stMethodExecuteDeclaration;
			}
		}

		/// <summary>
		/// The member name of the enum is written as text; RecordCountSqlStorage2 becomes
		/// RecordCount because the runtime knows only the latter, and any other type is written
		/// unchanged.
		/// </summary>
		private string MethodGetFileLimitImplementation
		{
			get
			{
				// map to the limit type known by the runtime
				FileLimit limit = _databaseFileAlarmStorageObject.FileLimit.Type;

				if( FileLimit.RecordCountSqlStorage2 == limit )
				{
					limit = FileLimit.RecordCount;
				}

				return string.Format( "{0} := {1};", METHOD_GET_FILELIMIT, limit.ToString() );
			}
		}
        #endregion

		#region database file alarm storage - metodo GetMaxRowCount

		private string MethodGetMaxRecordCountDeclaration
		{
			get
			{
				string stMethodExecuteDeclaration = string.Format(
"{0}METHOD {1} : UDINT\n",
					_databaseFileAlarmStorageObject.MessageGuidPragma, METHOD_GET_MAX_RECORD_COUNT );

				return stMethodExecuteDeclaration;
			}
		}

		private string MethodGetMaxRecordCountImplementation
		{
			get
			{
				StringBuilder stMethodImplementation = new StringBuilder();
				stMethodImplementation.Append( _databaseFileAlarmStorageObject.MessageGuidPragma );

				ulong maxRowCount = 0;
				switch( _databaseFileAlarmStorageObject.FileLimit.Type )
				{
					case FileLimit.RecordCount:
					{
						ICountRecordsLimit limit = (ICountRecordsLimit)_databaseFileAlarmStorageObject.FileLimit;
						maxRowCount = limit.CountRecords;
						if( maxRowCount < 1 )
						{
							stMethodImplementation.AppendLine( Utils.GetErrorPositionPragma( EditorPosition.ValueInMaxRecordCountCell ) );
							stMethodImplementation.AppendLine( Utils.GetCompileErrorPragma( Strings.MaxRowCountTooSmall_Error ) );
						}
					}
					break;

					// computations are only valid for FileLimit.RecordCountSqlStorage
					// note: the Runtime internally uses RecordCount! only the settings dialog, the tooltip & documentation use RecordCountSqlStorage
					//
					// any case else falls through to default and simply returns zero
					//
					case FileLimit.RecordCountSqlStorage2:
					{
						// The numeric value of Unit is the byte multiplier, so the size in bytes
						// is Size times that value.
						IStorageSizeLimit limit = (IStorageSizeLimit)_databaseFileAlarmStorageObject.FileLimit;
						ulong sizeInBytes = limit.Size * (ulong)limit.Unit;
						bool mustFail = true;
						// Sizes up to the minimum of six pages fail; so do sizes that leave less
						// than one whole extra page, for example 200000 bytes leaves 3392 bytes
						// and 0 pages.
						if( SQLITE_MIN_FILE_SIZE < sizeInBytes )
						{
							mustFail = false;
							ulong remainingSize = sizeInBytes - SQLITE_MIN_FILE_SIZE;							
							ulong effectivePageCount = remainingSize / SQLITE_PAGE_SIZE;
							if( 0 < effectivePageCount )
							{
								maxRowCount = effectivePageCount * SQLITE_COUNT_RECORDS_PER_PAGE;
							}
							else
							{
								mustFail = true;
							}
						}

						if( mustFail )
						{
							stMethodImplementation.AppendLine( Utils.GetErrorPositionPragma( EditorPosition.ValueInFileLimitSizeCell ) );

							// 196608 / 1024 + 32 = 224 KB, the smallest size that leaves one full
							// page after the minimum; it fills the error text's placeholder.
							const ulong sizeInKiloBytes = SQLITE_MIN_FILE_SIZE / 1024 + 32;
							string message = string.Format( Strings.MinFileSizeTooSmall_Error, sizeInKiloBytes );
							stMethodImplementation.AppendLine( Utils.GetCompileErrorPragma( message ) );

							return stMethodImplementation.ToString();
						}
					}
					break;
				}

				stMethodImplementation.AppendLine( string.Format( "{0} := {1};", METHOD_GET_MAX_RECORD_COUNT, maxRowCount ) );

				return stMethodImplementation.ToString();
			}
		}
		#endregion

		#region generador de código

		/// <summary>
		/// The fragment from GenerateLanguageModel is inserted unescaped, so it must already be
		/// well-formed XML.
		/// </summary>
		internal string GetLanguageModel( List<List<string>> codeTables )
		{
			StringWriter stringWriter = null;
			XmlTextWriter xmlWriter = null;

			try
			{
				stringWriter = new StringWriter();
				xmlWriter = new XmlTextWriter( stringWriter );

				// language model
				xmlWriter.WriteStartElement( "language-model" );
				xmlWriter.WriteAttributeString( "application-id", _gdApplicationObject.ToString() );
				xmlWriter.WriteAttributeString( "object-id", _databaseFileAlarmStorageObject.MetaObject.ObjectGuid.ToString() );

                xmlWriter.WriteRaw( GenerateLanguageModel( codeTables ) );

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

			return stringWriter.ToString();
		}

		/// <summary>
		/// Output is a fragment of sibling elements: the pou with its declaration and body, then
		/// each method element, linked back to the pou through pou-id. Declarations are written
		/// raw, while method bodies go through Utils.AddMethodImplementation together with
		/// codeTables.
		/// </summary>
		internal string GenerateLanguageModel( List<List<string>> codeTables )
		{
			new LocalUniqueIdGenerator();

			StringWriter stringWriter = null;
			XmlTextWriter xmlWriter = null;

			try
			{
				stringWriter = new StringWriter();
				xmlWriter = new XmlTextWriter( stringWriter );

				// el declaration y el implementation de la función de bloques
				xmlWriter.WriteStartElement( "pou" );
				// XmlConvert writes the boolean as "true".
				xmlWriter.WriteAttributeString( "inhibit-online-change", XmlConvert.ToString( true ) );
				xmlWriter.WriteAttributeString( "id", _databaseFileAlarmStorageObject.LanguageModelData.FbInstanceGuid.ToString() );
				xmlWriter.WriteAttributeString( "name", DatabaseFileAlarmStorageFbName );

				// el declaration de la función de bloques
				xmlWriter.WriteStartElement( "interface" );
				xmlWriter.WriteRaw( DatabaseFileAlarmStorageFbDeclaration );
				xmlWriter.WriteEndElement();

				// el implementation de la función de bloques
				xmlWriter.WriteStartElement( "body" );
				xmlWriter.WriteRaw( DatabaseFileAlarmStorageFbImplementation );
				xmlWriter.WriteEndElement();

				xmlWriter.WriteEndElement();

				// el metodo GetSubDirectory de la función de bloques
				xmlWriter.WriteStartElement( "method" );
				xmlWriter.WriteAttributeString( "id", _databaseFileAlarmStorageObject.LanguageModelData.MethodGetSubDirectoryGuid.ToString() );
				xmlWriter.WriteAttributeString( "pou-id", _databaseFileAlarmStorageObject.LanguageModelData.FbInstanceGuid.ToString() );
				xmlWriter.WriteAttributeString( "name", METHOD_GET_SUBDIRECTORY );

				// el declaration del metodo GetSubDirectory de la función de bloques
				xmlWriter.WriteStartElement( "interface" );
				xmlWriter.WriteRaw( MethodGetSubdirectoryDeclaration );
				xmlWriter.WriteEndElement();

				// el implementation del método
				Utils.AddMethodImplementation( MethodGetSubdirectoryImplementation, xmlWriter, codeTables );

				xmlWriter.WriteEndElement();


				// Without a file limit only the function block and GetSubDirectory are generated;
				// GetFileLimit and GetMaxRecordCount are omitted.
				if( null != _databaseFileAlarmStorageObject.FileLimit )
				{
					// el metodo GetFileLimit de la función de bloques
					xmlWriter.WriteStartElement( "method" );
					xmlWriter.WriteAttributeString( "id", _databaseFileAlarmStorageObject.LanguageModelData.MethodGetFileLimitGuid.ToString() );
					xmlWriter.WriteAttributeString( "pou-id", _databaseFileAlarmStorageObject.LanguageModelData.FbInstanceGuid.ToString() );
					xmlWriter.WriteAttributeString( "name", METHOD_GET_FILELIMIT );

					// el declaration del metodo GetFileLimit de la función de bloques
					xmlWriter.WriteStartElement( "interface" );
					xmlWriter.WriteRaw( MethodGetFileLimitDeclaration );
					xmlWriter.WriteEndElement();

					// el implementation del método
					Utils.AddMethodImplementation( MethodGetFileLimitImplementation, xmlWriter, codeTables );

					xmlWriter.WriteEndElement();

					// el metodo GetMaxRowCount de la función de bloques
					xmlWriter.WriteStartElement( "method" );
					xmlWriter.WriteAttributeString( "id", _databaseFileAlarmStorageObject.LanguageModelData.MethodGetMaxRecordCountGuid.ToString() );
					xmlWriter.WriteAttributeString( "pou-id", _databaseFileAlarmStorageObject.LanguageModelData.FbInstanceGuid.ToString() );
					xmlWriter.WriteAttributeString( "name", METHOD_GET_MAX_RECORD_COUNT );

					// el declaration del metodo GetMaxRowCount de la función de bloques
					xmlWriter.WriteStartElement( "interface" );
					xmlWriter.WriteRaw( MethodGetMaxRecordCountDeclaration );
					xmlWriter.WriteEndElement();

					// el implementation del método
					Utils.AddMethodImplementation( MethodGetMaxRecordCountImplementation, xmlWriter, codeTables );

					xmlWriter.WriteEndElement();
				}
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

			return stringWriter.ToString();
		}
        #endregion
    }
    #endregion
}
