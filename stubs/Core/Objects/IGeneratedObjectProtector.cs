// Part of the stand-in for the platform: a hook (found by its interface among the plug-ins) that may
// refuse the change of a generated object in an editor, by setting an exception on the event args.
using System;

namespace PELTELOR.ElreVia.Core.Objects
{
    public class MetaObjectCancelEventArgs : EventArgs
    {
        public MetaObjectCancelEventArgs(IMetaObject metaObject)
        {
            MetaObject = metaObject;
        }

        public IMetaObject MetaObject { get; private set; }

        /// <summary>Set by a hook that refuses the change (null: allowed).</summary>
        public Exception Exception { get; set; }

        public int ProjectHandle
        {
            get { return MetaObject.ProjectHandle; }
        }

        public Guid ObjectGuid
        {
            get { return MetaObject.ObjectGuid; }
        }

        /// <summary>Refuses the change with the exception.</summary>
        public void Cancel(Exception exception)
        {
            Exception = exception;
        }
    }

    public interface IGeneratedObjectProtector
    {
        void CheckPermissionToModify(IEditor editor, MetaObjectCancelEventArgs e);
    }
}
