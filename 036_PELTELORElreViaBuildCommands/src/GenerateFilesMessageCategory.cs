/*
 * Defines the message-view category under which generated-files messages are grouped. The text
 * comes from the string resources at each access, and the icon is always null.
 */
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.BuildCommands
{
	/// <summary>
	/// Category entry in message view.
	/// </summary>
	[TypeGuidAttribute("{B89B1364-9731-4a22-98BB-52CBC02C3BB1}")]
	public class GenerateFilesMessageCategory : IMessageCategory
	{
		#region IMessageCategory Members

		public string Text
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), 
				"GernerateExtLibCategory_Text"); }
		}

		public System.Drawing.Icon Icon
		{
			get
			{
                return null;
			}
        }
		#endregion
	}
}
