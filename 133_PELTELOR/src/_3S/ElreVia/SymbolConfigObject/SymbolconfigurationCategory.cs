/*
 * Provides the message category for symbol configuration messages: its text is read from the
 * resource strings under a fixed key on every access, and it has no icon.
 */
using System.Drawing;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
	[TypeGuid("{87900B29-3BF1-4e32-B06A-0299EFA990A6}")]
	public class SymbolconfigurationCategory : IMessageCategory
	{
		#region IMessageCategory Members

		public string Text
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SymbolConfigCategory_Text");
			}
		}

		public Icon Icon
		{
			get { return null; }
		}

		#endregion
	}
}
