/*
 * Defines the leaf rows of the applications list: each holds one read-only text cell and has no
 * children and no parent. The four node types differ only in the text they pass to the base: an
 * application name, an exception message in angle brackets, or one of two localized messages.
 */
#region Using Directives

using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls.Controls;

#endregion

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Every node is a root-level leaf, so the list has no nesting and child access always throws.
	/// </summary>
	abstract class AbstractApplicationsModelNode : ITreeTableNode
	{
		private string _stText;

		#region Construction

		public AbstractApplicationsModelNode(string stText)
		{
			_stText = stText;
		}
		
		#endregion
		
		#region ITreeTableNode Members
		
		public bool HasChildren
		{
			get 
			{
				return false;
			}
		}

		public int ChildCount
		{
			get 
			{
				return 0;
			}
		}
		
		/// <summary>
		/// Only column 0 exists and other indices throw; ApplicationsPage reads application names
		/// back through GetValue(0).
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			if (nColumnIndex!=0) throw new ArgumentOutOfRangeException("nColumnIndex");
			return _stText;
		}

		public void SetValue(int nColumnIndex, object value)
		{
			// Always throws; IsEditable also reports false for the only column.
			throw new InvalidOperationException("This node is read-only.");
		}

		/// <summary>
		/// Returns -1 because no node has children.
		/// </summary>
		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new ArgumentOutOfRangeException();
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public bool IsEditable(int nColumnIndex)
		{
			if (nColumnIndex!=0) throw new ArgumentOutOfRangeException("nColumnIndex");
			return false;
		}

		public ITreeTableNode Parent
		{
			get 
			{
				return null;
			}
		}
		
		#endregion
	}

	/// <summary>
	/// Only this node type counts as an application in ApplicationsPage; exception and message rows
	/// are skipped when it collects selected or existing names.
	/// </summary>
	class ApplicationNode : AbstractApplicationsModelNode
	{
		public ApplicationNode(string stApplication) : base(stApplication)
		{
		}
	}

	class ExceptionNode : AbstractApplicationsModelNode
	{
		/// <summary>
		/// Brackets the message, so a message Timeout is shown as &lt;Timeout&gt;.
		/// </summary>
		public ExceptionNode(Exception exception) : base("<"+exception.Message+">")
		{
		}
	}

	class NoApplicationsPresentNode : AbstractApplicationsModelNode
	{
		public NoApplicationsPresentNode() : base(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NoApplicationsPresent"))
		{
		}
	}

	class RefreshApplicationsNode : AbstractApplicationsModelNode
	{
		public RefreshApplicationsNode() : base(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ApplicationsRefreshListMessage"))
		{
		}
	}
}
