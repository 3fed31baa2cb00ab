/*
 * Negative marker returned for script objects whose stored object is not a library manager; one
 * shared instance serves every such object, since it has no state.
 */
namespace PELTELOR.ElreVia.ScriptDriverLibManObject
{
    #region Using Directives

    using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

    #endregion

    class NoLibManObject : IScriptLibManObjectMarker
    {
        internal static readonly NoLibManObject SINGLETON = new NoLibManObject();

        #region IScriptLibManObjectMarker Members

        public bool is_libman
        {
            get { return false; }
        }

        #endregion
    }
}
