/*
 * Serves input assistant icons and HTML help for the generated alarm group internal ID enum. Its
 * TypeGuid is the GUID that AlarmGroupInternalEnumGenerator passes to GetEnumIdentifyingAttribute.
 * It works like the alarm class provider, but uses the alarm group icon and the alarm group
 * localized texts.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
	/// <summary>
	/// Generiert InputAssistantItemProvider, der die einem Kortext einer Alarm-Variablen zugewiesenen Alarmgruppen anzeigt
	/// </summary>
	[TypeGuid("{0D8627CB-D7F3-46D3-B633-AB5D4B0C47E6}")]
    internal sealed class AlarmGroupInternalEnumInputAssistantItemProvider : IGeneratedCodeInputAssistantItemProvider
	{
		#region IInputAssistantItemProvider Members

		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.AlarmConfigurationObjects.Resources.AlarmConfigurationSmall.ico"); }
		}

		public string GetHtmlDocumentation(string stItem)
		{
            // The help page is a fixed HTML frame around one localized text.
            return "<html>\r\n<body>\r\n<font face='Tahoma, Arial' size='-1'>\r\n" + Strings.AlarmGroupInternalEnumInputAssistantItemProviderHtmlDocu_Text + "<br><br>\r\n</font>\r\n</body>\r\n</html>\r\n";
		}

		public string Provider
		{
            get { return Strings.AlarmConfigurationProvider; }
		}

		public Icon GetEmbeddedItemIcon(string stItem, string stParentItem)
		{
			return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.AlarmConfigurationObjects.Resources.AlarmGroupSmall.ico");
		}

		public string GetEmbeddedItemHtmlDocumentation(string stItem, string stParentItem)
		{
			string stHTMLDocu = null;
			// Only items named ID_<name>, as built by GetEnumMemberName, get member help; for any
			// other item the method returns null.
			if (stItem.StartsWith("ID_"))
			{
                // Removes the three-character ID_ prefix, so ID_Line1 gives Line1.
                string stEnumMember = stItem.Substring(3);
                // The localized text is part of the format string, so its {0} receives the group
                // name, and any other braces in it are read as format items.
                stHTMLDocu = string.Format("<html><body><font face='Tahoma, Arial' size='-1'>" + Strings.AlarmGroupInternalEnumInputAssistantEmbeddedItemProviderHtmlDocu_Text + "</font></body></html>", stEnumMember);
			}
			return stHTMLDocu;
		}
		#endregion
	}
}
