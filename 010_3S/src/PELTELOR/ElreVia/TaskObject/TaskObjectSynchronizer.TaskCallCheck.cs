using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.TaskObject
{
	public partial class TaskObjectSynchronizer
	{
		/// <summary>
		/// True when the call objects under the task are the task's POU calls: one for each call, with
		/// its name, id and comment. The order is not compared.
		/// </summary>
		private static bool TaskCallsEqualized(int nProjectHandle, Guid guidTask)
		{
			IMetaObject objectTask = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidTask);
			TaskObject task = (TaskObject)objectTask.Object;
			if (objectTask.SubObjectGuids.Length != task.POUs.Count)
				return false;
			List<IPouObject> pous = new List<IPouObject>();
			foreach (IPouObject pou in task.POUs)
				pous.Add(pou);
			foreach (Guid guidChild in objectTask.SubObjectGuids)
			{
				IMetaObject objectCall = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidChild);
				TaskPOUCallObject call = objectCall.Object as TaskPOUCallObject;
				if (call == null)
					return false;
				IPouObject match = pous.Find(p => p.Name == objectCall.Name && p.Id == call.Id && p.Comment == call.Comment);
				if (match == null)
					return false;
				pous.Remove(match);
			}
			return true;
		}
	}
}
