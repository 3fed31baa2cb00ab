/*
 * Scopes an edit of a writable object: the constructor checks that the object was opened for
 * modification and keeps its meta object, and Dispose commits it through SDH.Commit. A null object
 * makes both steps do nothing.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ScriptDriverApplicationComposer
{
    class CommitWrapper : IDisposable
    {
        IMetaObject m_mo;
        public CommitWrapper(IObject o)
        {
            if (o != null)
            {
                if (!SystemInstances.ObjectMgr.IsObjectToModify(o.MetaObject))
                    throw new ArgumentException("CommitWrapper");
                m_mo = o.MetaObject;
            }
        }

        public CommitWrapper(IMetaObject mo) : this(mo != null ? mo.Object : null)
        {
        }

        #region IDisposable Members
        public void Dispose()
        {
            if (m_mo != null)
                SDH.Commit(m_mo);
        }
        #endregion
    }
}
