/*
 * Leaf row in the communication-DTM selection tree: it holds a channel ID and its protocol text,
 * shows them in columns 0 and 1, and has no children.
 */
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.FdtIntegration
{
	public class ChannelNode : ITreeTableNode
	{
		#region Variablen
		/// <summary>
		/// Set by DtmNode.AddChild; SelectCommDtmForm reads it back as a DtmNode to find the owning
		/// DTM's GUID.
		/// </summary>
		private DtmNode _parent = null;
		private string _stChannelID = string.Empty;
		private string _stProtocol = string.Empty;
		#endregion

		public ChannelNode(string stChannelID, string stProtocol)
		{
			_stChannelID = stChannelID;
			_stProtocol = stProtocol;
		}

		#region ITreeTableNode Member
		public int ChildCount
		{
			get
			{
				return 0;
			}
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			return null;
		}

		public int GetIndex(ITreeTableNode node)
		{
			return 0;
		}

		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case 0:
					return _stChannelID;
				case 1:
					return _stProtocol;
			}
			// Any column past 1 shows empty text.
			return string.Empty;
		}

		public bool HasChildren
		{
			get
			{
				return false;
			}
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get
			{
				return _parent;
			}
			set
			{
				// Because of the cast, only a DtmNode or null can be assigned; any other node type
				// throws InvalidCastException.
				_parent = (DtmNode)value;
			}
		}

		public void SetValue(int nColumnIndex, object value)
		{
			switch (nColumnIndex)
			{
				case 0:
					// A non-string value throws InvalidCastException; other column indices are
					// ignored.
					_stChannelID = (string)value; break;
				case 1:
					_stProtocol = (string)value; break;
			}
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{

		}
		#endregion
	}

}
