using System;
using PELTELOR.ElreVia.Core.Objects;

namespace ApplicationComposerDeviceDiagnosis
{
	/// <summary>
	/// Meant for a using block: opens the object for modification and commits it on Dispose, even
	/// when the block throws. A null object opens and commits nothing.
	/// </summary>
	public class ModifyObjectWrapper<T> : IDisposable where T : class, IObject
	{
		private T m_obj;

		public ModifyObjectWrapper(T o)
		{
			if (o != null)
				m_obj = (T)PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToModify(o.MetaObject.ProjectHandle, o.MetaObject.ObjectGuid).Object;
		}

		/// <summary>The object opened for modification.</summary>
		public T Obj
		{
			get { return m_obj; }
		}

		public void Dispose()
		{
			if (m_obj != null)
				PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.SetObject(m_obj.MetaObject, true, null);
		}
	}
}
