namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    /// <summary>
    /// Contains the canonical method names of IVisualElem implementations. The implementation may
    /// use many method names on its own but those returned by the IVisualElem method must match
    /// </summary>
    internal abstract class VisualElementMethods
    {
        #region visualization

        // needed by 3.1 and higher

        public const string INIT = "Initialize";

        /// <summary>
        /// These strings become generated method names and must match those the element
        /// implementations declare exactly. Each group is needed from the target version noted
        /// above it.
        /// </summary>
        public const string UPDATE = "Update";

        public const string GETUPDATERECTS = "GetUpdateRects";

        public const string SETCLIENTDATA = "SetClientData";

        public const string HANDLEINPUT = "HandleInput";

        public const string PAINT = "Paint";

        public const string SETSTATICSTATE = "SetStaticState";

        public const string CONTAINSPOINT = "ContainsPoint";

        public const string DESTRUCT = "Destruct";

        public const string GETCLIENTDATA = "GetClientData";

        public const string GETTEXTPROPERTIES = "GetTextProperties";

        public const string GETSURROUNDINGRECT = "GetSurroundingRect";

        public const string GETCLIENTSPECIFICDATA = "GetClientSpecificData";

        public const string ELEMENTINFO = "ElementInfo";

        public const string GETTEXT = "GetText";


        // needed by 3.2.1.206 and higher

        public const string GETTOOLTIP = "GetTooltip";

        // needed by 4.0 and higher

        public const string HASINPUTACCESS = "HasInputAccess";

        /// <summary>
        /// Renaming any value here breaks matching against element implementations that already use
        /// it.
        /// </summary>
        public const string HASVISIBILITYACCESS = "HasVisibilityAccess";

        public const string GETLOCALUSERGROUP = "GetLocalUsergroup";
        #endregion
    }
}
