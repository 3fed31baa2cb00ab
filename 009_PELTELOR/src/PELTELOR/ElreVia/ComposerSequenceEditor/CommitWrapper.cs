using System;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    /// <summary>
    /// A commit wrapper for use in <c>using</c> clauses.
    /// Uses <c>OH.Commit</c> and <c>OH.IsToModify</c>.
    /// </summary>
    internal class CommitWrapper : IDisposable
    {
        /// <summary>
        /// Meant for a using block. The object must be modifiable when the wrapper is created, and
        /// it is committed when the block is left.
        /// </summary>
        private IMetaObject m_mo;

        /// <summary>
        /// Ctor may throw exceptions if <paramref name="o"/> is null.
        /// </summary>
        public CommitWrapper(IObject o)
        {
            if (null == o) { throw new ArgumentNullException("CommitWrapper"); }
            if (!OH.IsToModify(o)) { throw new ArgumentException("CommitWrapper"); }
            this.m_mo = o.MetaObject;
        }
        /// <summary>
        /// mo must not be null, because mo.Object is read before the null check in the other
        /// constructor.
        /// </summary>
        public CommitWrapper(IMetaObject mo)
            : this(mo.Object)
        {
        }

        public void Dispose()
        {
            // The commit runs on every Dispose. Inside a using block that includes leaving the
            // block by an exception.
            OH.Commit(m_mo.Object, true);
        }
    }
}
