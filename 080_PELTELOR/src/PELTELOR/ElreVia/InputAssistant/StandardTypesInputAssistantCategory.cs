using System;
using System.Text;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;

#if DEBUG


#endif

namespace PELTELOR.ElreVia.InputAssistant
{
	/// <summary>
	/// Represents the standard types category in the input assistant.
	/// </summary>
    [TypeGuid("{6922267C-ED90-4ab7-B273-8DA493EA6541}")]
	public class StandardTypesInputAssistantCategory : IStandardTypesInputAssistantCategory, IInputAssistantCategory2
	{
		private string m_stName = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "StandardTypesInputAssistantCategory");
		private AcceptOperatorEventHandler _callback;
		private IInputAssistantItem[] _items;

        #region IInputAssistantCategory Members

        public IInputAssistantArgumentsFormatter ArgumentsFormatter
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

        public IInputAssistantItem[] GetItems(bool bStructuredView, int nProjectHandle, Guid objectGuid)
		{
			if(_items == null)
			{
				_items = Common.CollectStandardTypes(_callback);
			}
			return _items;
		}

		public string Name
		{
			get
			{
				return m_stName;
			}
			set
			{
				m_stName = value;
			}
		}

		public bool GetFlag(CategoryFlags cfFlag)
		{
			return false;
		}

		public void SetFlag(CategoryFlags cfFlag, bool bSetTrue)
		{
		}

		public bool IsEmpty(int nProjectHandle, Guid objectGuid)
		{
			if(_items == null)
			{
				_items = Common.CollectStandardTypes(_callback);
			}
			if(_items == null || _items.Length==0)
			{
				return true;
			}
			return false;
		}

		public bool Sorted
		{
			get { return false; }
		}

		public bool EnableWithArguments
		{
			get { return false; }
		}

		public bool EnableStructuredView
		{
			get { return false; }
		}
        #endregion

        public AcceptOperatorEventHandler CallbackOperator
		{
			set
			{
				_callback = value;
			}
		}
	}
}
