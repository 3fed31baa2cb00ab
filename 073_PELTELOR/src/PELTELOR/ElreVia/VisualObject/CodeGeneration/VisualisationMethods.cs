namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    /// <summary>
    /// Contains method names of IVisualisation implementations. The implementation may
    /// use many method names on its own, but those returned by the IVisualisation methods must match
    /// </summary>
    internal abstract class VisualisationMethods : VisualElementMethods
    {
        #region visualization methods

        // needed by 3.1

        public const string GETSIZE = "GetSize";


        // needed by 3.2.1.20

        public const string GETTRANSLATOR = "GetTranslator";

        // needed by 3.2.2.0

        public const string SETVISUFLAGSINTERNAL = "SetVisuFlagsInternal";


        // needed by 3.3


        public const string GETNAMESPACE = "GetNamespace";

        // needed by OnlineHandling 3.3.x.x

        public const string GETNAME = "GetName";

        /// <summary>
        /// Inherits all element method names. These names, like the others, must match the
        /// visualisation implementations exactly.
        /// </summary>
        public const string GETELEMENTARRAY = "GetElementArray";

        public const string GETELEMENTIDARRAY = "GetElementIdArray";

        #endregion
    }
}
