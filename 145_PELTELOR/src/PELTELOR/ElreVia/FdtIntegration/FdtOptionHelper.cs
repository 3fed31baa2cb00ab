/*
 * Keeps one shared AdvancedOptions object in a static field for the session. The two flag
 * properties read that object anew on each call, so assigning Options changes what they return.
 */
namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>The current FDT options (kept for the session).</summary>
    public static class FdtOptionHelper
    {
        private static FdtOptionControl.AdvancedOptions s_options = new FdtOptionControl.AdvancedOptions();

        public static FdtOptionControl.AdvancedOptions Options
        {
            get { return s_options; }
            // Any value is stored as given. After a null is assigned, both flag getters would
            // throw NullReferenceException.
            set { s_options = value; }
        }

        public static bool RestrictDtmInstanceCount
        {
            get { return s_options.RestrictDtmInstanceCount; }
        }

        public static bool UnlockWhenEditorIsClosed
        {
            get { return s_options.UnlockWhenEditorIsClosed; }
        }
    }
}
