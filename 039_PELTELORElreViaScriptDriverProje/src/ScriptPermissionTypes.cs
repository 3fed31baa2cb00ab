/*
 * Exposes to scripts the Guids of the known permission checker kinds as one shared instance. The
 * instance is created lazily on first use of Instance. Its constructor also builds the script
 * engine's extended-object wrapper for it. Enumeration yields the keys of Common.Checkers, and
 * equality treats any two non-null instances as equal.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.ScriptDriverProjects
{
    class ScriptPermissionTypes : ScriptEngine.BasicFunctionality.IScriptPermissionTypes, IEquatable<ScriptPermissionTypes>
    {
        /// <summary>
        /// Lazy&lt;T&gt; with a factory defaults to thread-safe initialization, so the private
        /// constructor runs at most once.
        /// </summary>
        static readonly Lazy<ScriptPermissionTypes> s_instance = new Lazy<ScriptPermissionTypes>(delegate
                                                                                              {
                                                                                                  return new ScriptPermissionTypes();
                                                                                              });

        readonly ScriptEngine.IExtendedObject<ScriptEngine.BasicFunctionality.IScriptPermissionTypes> _extender;

        ScriptPermissionTypes()
        {
            // The extender is built here around this instance, cast to the interface so the script
            // engine sees the interface type.
            _extender = Common.ScriptEngine.CreateExtendedObject((ScriptEngine.BasicFunctionality.IScriptPermissionTypes)this);
        }

        internal static ScriptPermissionTypes Instance
        {
            get { return s_instance.Value; }
        }

        #region IScriptPermissionTypes Member

        public Guid usermanagement
        {
            // Each property returns a fixed Guid from Common, matching one checker kind.
            get { return Common.GUID_USERMGR_CHECKER; }
        }

        public Guid objectaccess
        {
            get { return Common.GUID_OBJECT_CHECKER; }
        }

        public Guid objectfactory
        {
            get { return Common.GUID_FACTORY_CHECKER; }
        }

        public Guid commandexecution
        {
            get { return Common.GUID_COMMAND_CHECKER; }
        }

        #endregion

        #region IEquatable<IScriptPermissionTypes> Member

        public bool Equals(ScriptPermissionTypes other)
        {
            if (other == null)
            {
                // Null is unequal; any other ScriptPermissionTypes counts as equal, which fits the
                // single shared instance.
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // A constant hash agrees with equality that ignores all state.
            return 0;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ScriptPermissionTypes);
        }

        #endregion

        #region IEquatable<IScriptPermissionTypes> Members

        public bool Equals(ScriptEngine.BasicFunctionality.IScriptPermissionTypes other)
        {
            // An implementation of the interface that is not a ScriptPermissionTypes becomes null
            // through the cast and so compares unequal.
            return Equals(other as ScriptPermissionTypes);
        }

        #endregion

        #region IEquatable<IExtendedObject<IScriptPermissionTypes>> Members

        public bool Equals(ScriptEngine.IExtendedObject<ScriptEngine.BasicFunctionality.IScriptPermissionTypes> other)
        {
            if (other == null)
            {
                return false;
            }

            // The wrapped object is unwrapped through BaseObject before comparing, so the extender
            // equals the instance it wraps.
            return Equals(other.BaseObject as ScriptPermissionTypes);
        }

        #endregion

        #region IEnumerable<Guid> Member

        public IEnumerator<Guid> GetEnumerator()
        {
            // Both enumerators read the keys of the lazily built Common.Checkers dictionary, so
            // they list the same Guids.
            return Common.Checkers.Value.Keys.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Common.Checkers.Value.Keys.GetEnumerator();
        }

        #endregion

        public ScriptEngine.IExtendedObject<ScriptEngine.BasicFunctionality.IScriptPermissionTypes> Extender
        {
            get
            {
                return _extender;
            }
        }
    }
}
