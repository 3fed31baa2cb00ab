/*
 * Supplies input-assistant icons and HTML help for the alarm-group ID enum; its TypeGuid equals
 * the identifying GUID AlarmGroupEnumGenerator writes into that enum's declaration. The enum-level
 * help is the same text whatever the item, while member help exists only for names starting with
 * ID_.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
	[TypeGuid( "{BE10C9AB-C8D2-477E-840E-881BB4FC7A45}" )]
	internal sealed class AlarmGroupEnumInputAssistantItemProvider : IGeneratedCodeInputAssistantItemProvider
	{
		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon( GetType(), "PELTELOR.ElreVia.AlarmConfigurationObjects.Resources.AlarmConfigurationSmall.ico" );
			}
		}

		public string GetHtmlDocumentation( string stItem )
		{
			return @"<html>
<body>
<font face='Tahoma, Arial' size='-1'>
" + Strings.AlarmGroupEnumInputAssistantItemProviderHtmlDocu_Text + @"<br><br>
</font>
<span style=""font-family: monospace;"">AlarmManager.g_AlarmHandler.RaiseEvent<br><br>
</span>

<font face='Tahoma, Arial' size='-1'>
" + Strings.CommonAlarmEnumInputAssistantItemProviderHtmlDocu_Text + @"<br><br>
</font>
</body>
</html>
";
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
			return SystemInstances.Engine.ResourceManager.GetIcon( GetType(), "PELTELOR.ElreVia.AlarmConfigurationObjects.Resources.AlarmGroupSmall.ico" );
		}

		public string GetEmbeddedItemHtmlDocumentation( string stItem, string stParentItem )
		{
			string html = null;

			// The text after the prefix becomes format argument {0}, for example "ID_Drives" gives
			// "Drives"; any other member gets null.
			if( stItem.StartsWith( "ID_" ) )
			{
				string alarmGroupName = stItem.Substring( 3 );
				html = string.Format( @"<html><body><font face='Tahoma, Arial' size='-1'>" + Strings.AlarmGroupEnumInputAssistantEmbeddedItemProviderHtmlDocu_Text + "</font></body></html>", alarmGroupName );
			}

			return html;
		}
	}
}
