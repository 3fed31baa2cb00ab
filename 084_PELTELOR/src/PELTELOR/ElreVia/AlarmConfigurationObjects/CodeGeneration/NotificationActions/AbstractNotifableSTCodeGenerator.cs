using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration;
using PELTELOR.ElreVia.LanguageModelUtilities;
using Core = PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration.NotificationActions
{
	internal abstract class AbstractNotifableSTCodeGenerator : IAlarmNotifableSTCodeGenerator
	{
		/// <summary>
		/// Created once in the static constructor from its component GUID and shared by every
		/// instance of every subclass.
		/// </summary>
		internal static ITokenBasedReplacer s_tokenBasedReplacer;
		private static readonly Guid TOKEN_BASED_REPLACER = new Guid( "{5AD43649-7A58-4136-9D10-E30374E5B9C5}" );

		private const string METHOD_EXECUTE = "Execute";

		private IAlarmNotificationAction _alarmNotificationAction;
		private AbstractNotifiable _abstractNotifiable;
		/// <summary>
		/// Row of this action in the use-item editor, used to place compile-error positions.
		/// </summary>
		protected int _iIndex;
		protected string _stMessageGuidPragma;
		private string _stUniqueID;
		private string _stAlarmClassName;

		protected abstract string NotifiableType { get; }
		protected abstract string MethodExecuteImplementationAction { get; }

		static AbstractNotifableSTCodeGenerator()
		{
			s_tokenBasedReplacer = (ITokenBasedReplacer)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance( TOKEN_BASED_REPLACER );
		}


		internal AbstractNotifableSTCodeGenerator( IAlarmNotificationAction alarmNotificationAction, AbstractNotifiable abstractNotifiable, int iIndex,
			string stMessageGuidPragma, string stUniqueID, string stAlarmClassName )
		{
			_alarmNotificationAction = alarmNotificationAction;
			_abstractNotifiable = abstractNotifiable;

			_iIndex = iIndex;
			_stMessageGuidPragma = stMessageGuidPragma;
			_stUniqueID = stUniqueID;
			_stAlarmClassName = stAlarmClassName;
		}

		/// <summary>
		/// Example: alarm class "Warn", NotifiableType "X" and unique ID "A1" give
		/// "__Alm_Warn_X_A1".
		/// </summary>
		public string FbName
		{
			get
			{
				return string.Format( "{0}{1}_{2}_{3}", "__Alm_", _stAlarmClassName, NotifiableType, _stUniqueID );
			}
		}

		/// <summary>
		/// Only the index matters: 2 gives "gen_Notifiable2".
		/// </summary>
		public string GetInstanceName( int iIndex )
		{
			return string.Format( "gen_Notifiable{0}", iIndex );
		}

		private string FbDeclaration
		{
			get
			{
				// Argument {3} is empty unless a subclass overrides FunctionBlockLocalVariables,
				// leaving an empty VAR block.
				string stFbDeclaration = string.Format( @"{{implicit on}}
{0}FUNCTION_BLOCK {1} IMPLEMENTS {2}IAlarmNotifiable
VAR
{3}
END_VAR
{{implicit off}}
", _stMessageGuidPragma, FbName, "AlarmManager.", FunctionBlockLocalVariables );

				return stFbDeclaration;
			}
		}

		private string FbImplementation
		{
			get
			{
				string stFbImplementation = string.Format( "{0};\n",
					_stMessageGuidPragma
						);
				return stFbImplementation;
			}
		}

		private string MethodExecuteDeclaration
		{
			get
			{
				// Execute receives the current state transition, the alarm interface and a byte
				// pointer to additional data; subclass locals go into argument {3}.
				string stMethodExecuteDeclaration = string.Format(
@"{0}METHOD {1}
VAR_INPUT
	eCurrTransition: {2}AlarmStateTransition;
	itfAlarm : {2}IAlarm;
	pbyAdditionalData : POINTER TO BYTE;
END_VAR
VAR
	{3}
END_VAR
", _stMessageGuidPragma, METHOD_EXECUTE, "AlarmManager.", MethodExecuteLocalVariables );

				return stMethodExecuteDeclaration;
			}
		}

		/// <summary>
		/// The result looks like "IF eCurrTransition = AlarmManager.AlarmStateTransition.T1 OR ...
		/// THEN action END_IF". With no relevant transitions the body stays empty and the action is
		/// not generated at all.
		/// </summary>
		private string MethodExecuteImplementation
		{
			get
			{
				StringBuilder stringBuilder = new StringBuilder();

				string stRelevant = RelevantTransitions;
				if( false == string.IsNullOrEmpty( stRelevant ) )
				{
					string beginDeactivation = string.Empty;
					string stEndDeactivation = string.Empty;
					if( false == string.IsNullOrEmpty( _alarmNotificationAction.Deactivation ) )
					{
						string error = GetErrorPositionPragma( AlarmNotificationActionProperty.ConditionDeactive, EditorPosition.ValueInAlarmNotificationActionCell );
						beginDeactivation = string.Format( "{0}{1}\r\nIF NOT {2} THEN", _stMessageGuidPragma, error, _alarmNotificationAction.Deactivation );
						stEndDeactivation = "END_IF";
					}

					// implicit declaration has conflicts with implicit pragma in param table
					stringBuilder.AppendFormat( 
@"{{implicit on}}
{0}
IF {1} THEN
	{2}
END_IF
{3}
{{implicit off}}
"
						, beginDeactivation, stRelevant, MethodExecuteImplementationAction, stEndDeactivation );
				}

				return stringBuilder.ToString();
			}
		}

		public string GenerateCode( List<List<string>> codeTables )
		{
			StringWriter stringWriter = null;
			XmlTextWriter xmlWriter = null;

			try
			{
				stringWriter = new StringWriter();
				xmlWriter = new XmlTextWriter( stringWriter );

				// el declaration y el implementation de la función de bloques
				xmlWriter.WriteStartElement( "pou" );
				xmlWriter.WriteAttributeString( "id", _abstractNotifiable.LanguageModelData.FbInstanceGuid.ToString() );
				xmlWriter.WriteAttributeString( "name", FbName );

				// el declaration de la función de bloques
				xmlWriter.WriteStartElement( "interface" );
				xmlWriter.WriteRaw( FbDeclaration );
				xmlWriter.WriteEndElement();

				// el implementation de la función de bloques
				xmlWriter.WriteStartElement( "body" );
				xmlWriter.WriteRaw( FbImplementation );
				xmlWriter.WriteEndElement();

				xmlWriter.WriteEndElement();

				// el metodo Execute de la función de bloques
				xmlWriter.WriteStartElement( "method" );
				xmlWriter.WriteAttributeString( "id", _abstractNotifiable.LanguageModelData.MethodExecuteGuid.ToString() );
				xmlWriter.WriteAttributeString( "pou-id", _abstractNotifiable.LanguageModelData.FbInstanceGuid.ToString() );
				xmlWriter.WriteAttributeString( "name", METHOD_EXECUTE );

				// el declaration del metodo Execute de la función de bloques
				xmlWriter.WriteStartElement( "interface" );
				xmlWriter.WriteRaw( MethodExecuteDeclaration );
				xmlWriter.WriteEndElement();

				// el implementation del método
				Utils.AddMethodImplementation( MethodExecuteImplementation, xmlWriter, codeTables );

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
		/// Returns null when the state graph has no transition array and an empty string when none
		/// is relevant; MethodExecuteImplementation treats both as nothing to generate. Terms are
		/// joined with OR and name each transition by its enum value.
		/// </summary>
		private string RelevantTransitions
		{
			get
			{
				string stTransitions = null;

				AlarmStateTransition[] alarmStateTransitions = _alarmNotificationAction.StateGraph.Transitions;
				if( null != alarmStateTransitions )
				{
					StringBuilder stringBuilder = new StringBuilder();
					for( uint i = 0; i < alarmStateTransitions.Length; ++i )
					{
						if( _alarmNotificationAction.IsRelevantTransition( alarmStateTransitions[ i ] ) )
						{
							if( 0 < stringBuilder.Length )
							{
								stringBuilder.Append( " OR " );
							}

							stringBuilder.AppendFormat( "eCurrTransition = {0}AlarmStateTransition.{1}", "AlarmManager.", alarmStateTransitions[ i ] );
						}
					}
					stTransitions = stringBuilder.ToString();
				}
				return stTransitions;
			}
		}

		protected string GetErrorPositionPragma( AlarmNotificationActionProperty column, EditorPosition position )
		{
			Utils.AlarmNotificationActionColumnLookup.Initialize( _alarmNotificationAction.StateGraph.Transitions.Length );

			int columnIndex = Utils.AlarmNotificationActionColumnLookup.GetColumnIndex( column );

			// see UseItemEditor.PositionRows
			IEditorPositionCalculator editorPositionCalculator = new EditorPositionCalculator();
			EditorPosition editorPositionOfCell = editorPositionCalculator.CalculateEditorPosition( EmbeddedSubelement.UseItemEditor, _iIndex, (byte)columnIndex );

			long editorPositionError = (long)position | (long)editorPositionOfCell;
			return Utils.GetErrorPositionPragma( (EditorPosition)editorPositionError );
		}

		/// <summary>
		/// The scanner splits the expression into tokens; macro and prototype placeholders become
		/// AlarmManager.ReplaceAlarmPlaceholders(token, alarm), every other token is copied as is,
		/// and the loop stops at EndOfText, whose text is not appended.
		/// </summary>
		protected string ReplacePlaceholders( string stMessageExpression )
		{
			StringBuilder sb = new StringBuilder();
			IScanner scanner = Core.SystemInstances.LanguageModelMgr.CreateScanner( stMessageExpression, false, false, false, true );

			TokenType eTokenType = TokenType.Unknown;
			do
			{
				IToken token = null;
				eTokenType = scanner.GetNext( out token );
				string stText = scanner.GetTokenText( token );

				switch( eTokenType )
				{
					case TokenType.MacroPlaceholder:
					case TokenType.PrototypePlaceholder:
					{
						sb.AppendFormat( "{0}ReplaceAlarmPlaceholders({1}, alarm)", "AlarmManager.", stText );
					}
					break;

					case TokenType.EndOfText:
					break;

					default:
					{
						sb.Append( stText );
					}
					break;
				}
			} while( TokenType.EndOfText != eTokenType );

			return sb.ToString();
		}

		/// <summary>
		/// Defaults to no extra locals; subclasses override this and FunctionBlockLocalVariables to
		/// add declarations.
		/// </summary>
		protected virtual string MethodExecuteLocalVariables
		{
			get { return string.Empty; }
		}

		protected virtual string FunctionBlockLocalVariables
		{
			get { return string.Empty; }
		}
	}
}
