/*
 * Serves input assistant icons and HTML help for the generated alarm class internal ID enum. Its
 * TypeGuid is the GUID that AlarmClassInternalEnumGenerator passes to GetEnumIdentifyingAttribute.
 * Icons come from embedded resources, and the help text comes from localized strings, both for the
 * enum as a whole and for each ID_ member.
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
	/// Generiert InputAssistantItemProvider, der die einem Kortext einer Alarm-Variablen zugewiesenen Alarmklasse anzeigt
	/// </summary>
	[TypeGuid("{57FD3019-C8EE-47A1-8E78-A63528DEB35F}")]
    internal sealed class AlarmClassInternalEnumInputAssistantItemProvider : IGeneratedCodeInputAssistantItemProvider
	{
		#region IInputAssistantItemProvider Members

		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.AlarmConfigurationObjects.Resources.AlarmConfigurationSmall.ico"); }
		}

		public string GetHtmlDocumentation(string stItem)
		{
            // The help page is a fixed HTML frame around one localized text.
            return "<html>\r\n<body>\r\n<font face='Tahoma, Arial' size='-1'>\r\n" + Strings.AlarmClassInternalEnumInputAssistantItemProviderHtmlDocu_Text + "<br><br>\r\n</font>\r\n</body>\r\n</html>\r\n";
		}

		public string Provider
		{
			get { return Strings.AlarmConfigurationProvider; }
		}

		public Icon GetEmbeddedItemIcon(string stItem, string stParentItem)
		{
			return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.AlarmConfigurationObjects.Resources.AlarmClassSmall.ico");
		}

		public string GetEmbeddedItemHtmlDocumentation(string stItem, string stParentItem)
		{
			string stHTMLDocu = null;
			// Only items named ID_<name> get member help; for any other item the method returns
			// null.
			if(stItem.StartsWith("ID_"))
			{
				// Removes the three-character ID_ prefix, so ID_Warning gives Warning.
				string stEnumMember = stItem.Substring(3);
				// The localized text is part of the format string, so its {0} receives the member
				// name, and any other braces in it are read as format items.
				stHTMLDocu = string.Format("<html><body><font face='Tahoma, Arial' size='-1'>" + Strings.AlarmClassInternalEnumInputAssistantEmbeddedItemProviderHtmlDocu_Text + "</font></body></html>", stEnumMember);
			}
			return stHTMLDocu;
		}
		#endregion
	}
}
