using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.TaskEditor
{
	/// <summary>
	/// An entry of the task kind combo box. A disabled entry stands for a kind the target doesn't
	/// offer but the task has.
	/// </summary>
	internal class CBTypeItem
	{
		private KindOfTask _type;
		private bool _bDisabled;

		public CBTypeItem(KindOfTask type)
			: this(type, false)
		{
		}

		public CBTypeItem(KindOfTask type, bool bDisabled)
		{
			_type = type;
			_bDisabled = bDisabled;
		}

		public KindOfTask Type
		{
			get { return _type; }
		}

		public bool Disabled
		{
			get { return _bDisabled; }
		}

		/// <summary>
		/// The kind's name, as the task's printout names it.
		/// </summary>
		public override string ToString()
		{
			string stKey;
			switch (_type)
			{
				case KindOfTask.Interval: stKey = "TaskTypeCyclic"; break;
				case KindOfTask.Event: stKey = "TaskTypeEvent"; break;
				case KindOfTask.ExternalEvent: stKey = "TaskTypeExternal"; break;
				case KindOfTask.Freewheeling: stKey = "TaskTypeFreewheeling"; break;
				default: stKey = "TaskTypeStatus"; break;
			}
			return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), stKey);
		}
	}
}
