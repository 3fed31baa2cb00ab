namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    /// <summary>
    /// Contains method names of IVisualisationDialog implementations. The implementation may
    /// use many method names on its own but those returned by the IVisualisationDialog methods must match
    /// </summary>
    internal abstract class VisualisationDialogMethods : VisualisationMethods 
    {
        #region dilaog methods

        // needed by 3.1.0.0

        /// <remarks>
        /// deprecated, kept for old serialisations
        /// </remarks>
        public const string SETDIALOGINTERFACE_OLD = "SetInterface";

        /// <summary>
        /// Each _OLD name sits beside its replacement so older serialisations still resolve, and
        /// both values must stay unchanged.
        /// </summary>
        public const string SETDIALOGINTERFACE = "SetDialogInterface";

        /// <remarks>
        /// deprecated, kept for old serialisations
        /// </remarks>
        public const string GETDIALOGINTERFACE_OLD = "GetInterface";

        public const string GETDIALOGINTERFACE = "GetDialogInterface";

        /// <remarks>
        /// deprecated, kept for old serialisations
        /// </remarks>
        public const string GETDIALOGINTERFACESIZE_OLD = "GetInterfaceSize";

        public const string GETDIALOGINTERFACESIZE = "GetDialogInterfaceSize";

        public const string GETINSTANCE = "GetInstance";

        /// <remarks>
        /// deprecated, kept for old serialisations
        /// </remarks>
        public const string GETRESULT = "GetResult";

        /// <summary>
        /// SetResult has no _OLD partner, while GetResult itself is the deprecated name kept for
        /// old serialisations.
        /// </summary>
        public const string SETRESULT = "SetResult";

        #endregion
    }
}
