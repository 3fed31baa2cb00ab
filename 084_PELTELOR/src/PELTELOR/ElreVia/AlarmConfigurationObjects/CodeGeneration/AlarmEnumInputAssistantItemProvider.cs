/*
 * Supplies input-assistant icons and HTML help for generated alarm enums named
 * Alm_<group>_Alarm_IDs and for their ID_ members. GetAlarmGroupName recovers the group from such
 * a name, and both documentation methods return null when it yields nothing, so only enums of that
 * shape get help text. The enum help gets the group as format argument {0}; the member help gets
 * the alarm name as {0} and the group as {1}.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
	[TypeGuid( "{43FE0B64-671E-4699-A719-A163A9383E89}" )]
	internal sealed class AlarmEnumInputAssistantItemProvider : IGeneratedCodeInputAssistantItemProvider
	{
		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon( GetType(), "PELTELOR.ElreVia.AlarmConfigurationObjects.Resources.AlarmGroupSmall.ico" );
			}
		}

		public string GetHtmlDocumentation( string stItem )
		{
			string html = null;
			// The group comes from stItem itself here; the embedded-item variant takes it from the
			// parent enum name instead.
			string document = GetAlarmGroupName( stItem ); 

			if( false == string.IsNullOrEmpty( document ) )
			{
				// The whole HTML, including the resource texts, is the format string, so those
				// texts are where {0} is placed.
				html = string.Format(
@"<html>
<body>
<font face='Tahoma, Arial' size='-1'>
" + Strings.AlarmEnumInputAssistantItemProviderHtmlDocu_Text + @"<br><br>
</font>
<span style=""font-family: monospace;"">AlarmManager.g_AlarmHandler.RaiseEvent<br><br>
</span>

<font face='Tahoma, Arial' size='-1'>
" + Strings.CommonAlarmEnumInputAssistantItemProviderHtmlDocu_Text + @"<br><br>
</font>
</body>
</html>
", document );
			}

			return html;
		}

		public string Provider
		{
			get
			{
				return Strings.AlarmConfigurationProvider;
			}
		}

		public Icon GetEmbeddedItemIcon( string stItem, string stParentItem )
		{
			return SystemInstances.Engine.ResourceManager.GetIcon( GetType(), "PELTELOR.ElreVia.AlarmConfigurationObjects.Resources.AlarmSmall.ico" );
		}

		public string GetEmbeddedItemHtmlDocumentation( string stItem, string stParentItem )
		{
			string html = null;
			string document = GetAlarmGroupName( stParentItem );

			// Both checks must pass: the member needs the ID_ prefix and the parent must be an
			// alarm enum name; for example "ID_Overheat" yields the alarm name "Overheat".
			if( stItem.StartsWith( "ID_" ) && false == string.IsNullOrEmpty( document ) )
			{
				string alarmName = stItem.Substring( 3 );
				html = string.Format( @"<html><body><font face='Tahoma, Arial' size='-1'>" + Strings.AlarmEnumInputAssistantEmbeddedItemProviderHtmlDocu_Text + "</font></body></html>", alarmName, document );
			}

			return html;
		}

		/// <summary>
		/// Example: "Alm_Motor_Alarm_IDs" has length 19, so Substring(4, 19 - 4 - 10 = 5) gives
		/// "Motor". Names without both affixes give null, and "Alm__Alarm_IDs" gives an empty
		/// string, which callers also reject.
		/// </summary>
		private string GetAlarmGroupName( string stEnumName )
		{
			string prefix = "Alm_";
			string postfix = "_Alarm_IDs";
			string alarmGroup = null;

			if( stEnumName.StartsWith( prefix ) && stEnumName.EndsWith( postfix ) )
			{
				alarmGroup = stEnumName.Substring( prefix.Length, ( stEnumName.Length - prefix.Length - postfix.Length ) );
			}

			return alarmGroup;
		}
	}
}
