/*
 * Reaches an editor control and its text buffer only through reflection, so this assembly needs no
 * compile-time reference to those types. It matches the control by its full type name and calls
 * members by name. FocusedSynEdControl finds the control, and the SynEdControl_ helpers read or
 * change it. SynEdControl_GetBuffer yields the buffer that the Buffer_ helpers take, and the two
 * Buffer_ manager getters yield the objects passed to the OffsetManager_ and
 * FoldVisibilityManager_ helpers. Each helper takes its target as a plain object and rejects null
 * with ArgumentNullException; the class keeps no state apart from a shared empty argument array.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.TextEditorBase {
    /// <summary>
    /// Abstract with only a protected constructor, so it serves as a holder of static helpers
    /// rather than something created on its own.
    /// </summary>
    internal abstract class Common {
        /// <summary>
        /// Walks the focused controls reported by UIHelper and returns the first whose runtime type
        /// name matches exactly, or null when there are none or none match; a subclass of that type
        /// has a different full name and is not found.
        /// </summary>
        public static object FocusedSynEdControl {
            get {
                Control[] controls = UIHelper.GetFocusedControls();
                if(controls == null) return null;
                foreach(Control control in controls) {
                    if(control.GetType().FullName == "PELTELOR.ElreVia.Controls.Controls.SynEdControl") {
                        return control;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The property helpers look up the public property by name on the runtime type and invoke
        /// its accessor. The result is cast or unboxed to the expected type, so a property of
        /// another type throws InvalidCastException, and an exception thrown inside the accessor
        /// arrives wrapped in TargetInvocationException.
        /// </summary>
        public static bool SynEdControl_GetOverwrite(object synEdControl) {
            if(synEdControl == null) throw new ArgumentNullException("synEdControl");
            PropertyInfo pi = synEdControl.GetType().GetProperty("Overwrite");
            MethodInfo mi = pi.GetGetMethod();
            return (bool) mi.Invoke(synEdControl, null);
        }

        public static void SynEdControl_SetOverwrite(object synEdControl, bool bOverwrite) {
            if(synEdControl == null) throw new ArgumentNullException("synEdControl");
            PropertyInfo pi = synEdControl.GetType().GetProperty("Overwrite");
            MethodInfo mi = pi.GetSetMethod();
            mi.Invoke(synEdControl, new object[] {bOverwrite});
        }

        public static int SynEdControl_GetCaretLine(object synEdControl) {
            if(synEdControl == null) throw new ArgumentNullException("synEdControl");
            PropertyInfo pi = synEdControl.GetType().GetProperty("CaretLine");
            MethodInfo mi = pi.GetGetMethod();
            return (int) mi.Invoke(synEdControl, null);
        }
        
        public static int SynEdControl_GetCaretPosition(object synEdControl) {
            if(synEdControl == null) throw new ArgumentNullException("synEdControl");
            PropertyInfo pi = synEdControl.GetType().GetProperty("CaretPosition");
            MethodInfo mi = pi.GetGetMethod();
            return (int) mi.Invoke(synEdControl, null);
        }

        public static void SynEdControl_SetCaretPosition(object synEdControl, int nPosition) {
            if(synEdControl == null) throw new ArgumentNullException("synEdControl");
            PropertyInfo pi = synEdControl.GetType().GetProperty("CaretPosition");
            MethodInfo mi = pi.GetSetMethod();
            mi.Invoke(synEdControl, new object[] {nPosition});
        }
        
        /// <summary>
        /// Returns the buffer untyped; it is the object the Buffer_ helpers below expect.
        /// </summary>
        public static object SynEdControl_GetBuffer(object synEdControl) {
            if(synEdControl == null) throw new ArgumentNullException("synEdControl");
            PropertyInfo pi = synEdControl.GetType().GetProperty("Buffer");
            MethodInfo mi = pi.GetGetMethod();
            return mi.Invoke(synEdControl, null);
        }
        
        public static string SynEdControl_GetText(object synEdControl) {
            if(synEdControl == null) throw new ArgumentNullException("synEdControl");
            PropertyInfo pi = synEdControl.GetType().GetProperty("Text");
            MethodInfo mi = pi.GetGetMethod();
            return (string) mi.Invoke(synEdControl, null);
        }

        public static string SynEdControl_GetSelectedText(object synEdControl) {
            if(synEdControl == null) throw new ArgumentNullException("synEdControl");
            PropertyInfo pi = synEdControl.GetType().GetProperty("SelectedText");
            MethodInfo mi = pi.GetGetMethod();
            return (string) mi.Invoke(synEdControl, null);
        }

        public static void SynEdControl_ToUpperCase(object synEdControl) {
            if(synEdControl == null) throw new ArgumentNullException("synEdControl");
            // An empty Type array selects the overload with no parameters, whereas GetMethod by
            // name alone would throw AmbiguousMatchException if overloads existed.
            MethodInfo mi = synEdControl.GetType().GetMethod("ToUpperCase", new Type[0]);
            mi.Invoke(synEdControl, NO_ARGS);
        }
        public static void SynEdControl_ToLowerCase(object synEdControl) {
            if(synEdControl == null) throw new ArgumentNullException("synEdControl");
            MethodInfo mi = synEdControl.GetType().GetMethod("ToLowerCase", new Type[0]);
            mi.Invoke(synEdControl, NO_ARGS);
        }
        
        public static void SynEdControl_GotoMatchingBracket(object synEdControl) {
            if(synEdControl == null) throw new ArgumentNullException("synEdControl");
            MethodInfo mi = synEdControl.GetType().GetMethod("GotoMatchingBracket", new Type[0]);
            mi.Invoke(synEdControl, NO_ARGS);
        }
        
        public static void SynEdControl_SelectToMatchingBracket(object synEdControl) {
            if(synEdControl == null) throw new ArgumentNullException("synEdControl");
            MethodInfo mi = synEdControl.GetType().GetMethod("SelectToMatchingBracket", new Type[0]);
            mi.Invoke(synEdControl, NO_ARGS);
        }
        
        /// <summary>
        /// Unlike the other property helpers, this also searches non-public instance properties and
        /// accepts a non-public getter, so it works when the property is not public.
        /// </summary>
        public static object Buffer_GetOffsetManager(object buffer) {
            if(buffer == null) throw new ArgumentNullException("buffer");
            PropertyInfo propInfo = buffer.GetType().GetProperty("OffsetManager",  BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo mi = propInfo.GetGetMethod(true);
            return mi.Invoke(buffer, null);
        }

        public static object Buffer_GetFoldVisibilityManager(object buffer) {
            if(buffer == null) throw new ArgumentNullException("buffer");
            PropertyInfo propInfo = buffer.GetType().GetProperty("FoldVisibilityManager", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );
            MethodInfo mi = propInfo.GetGetMethod(true);
            return mi.Invoke(buffer, null);
        }
        
        public static int Buffer_GetLineCount(object buffer) {
            if(buffer == null) throw new ArgumentNullException("buffer");
            PropertyInfo pi = buffer.GetType().GetProperty("LineCount");
            MethodInfo mi = pi.GetGetMethod();
            return (int) mi.Invoke(buffer, null);
        }
        
        public static int Buffer_GetLineStartOffset(object buffer, int nLine) {
            if(buffer == null) throw new ArgumentNullException("buffer");
            // The parameter types pick the GetLineStartOffset(int) overload; the line number is
            // passed through unchanged, so its numbering base is whatever the buffer uses.
            MethodInfo mi = buffer.GetType().GetMethod("GetLineStartOffset", new Type[] {typeof(int)});
            return (int) mi.Invoke(buffer, new object[] {nLine});
        }

        public static int Buffer_GetVirtualWidth(object buffer, int nLine, int nOffset) {
            if(buffer == null) throw new ArgumentNullException("buffer");
            MethodInfo mi = buffer.GetType().GetMethod("GetVirtualWidth", new Type[] {typeof(int), typeof(int)});
            return (int) mi.Invoke(buffer, new object[] {nLine, nOffset});
        }
        
        /// <summary>
        /// The offset is passed as given; the helper does not read the caret itself.
        /// </summary>
        public static void Buffer_Insert(object buffer, int nCaretPosition, string stText) {
            if(buffer == null) throw new ArgumentNullException("buffer");
            MethodInfo mi = buffer.GetType().GetMethod("Insert", new Type[] {typeof(int), typeof(string)});
            mi.Invoke(buffer, new object[] {nCaretPosition, stText});
        }
        
        public static bool OffsetManager_IsExplicitlyCollapsed(object offsetManager, int line) {
            if (offsetManager == null) throw new ArgumentNullException("offsetManager");
            // The only helper that tolerates a missing method: without IsExplicitlyCollapsed(int)
            // the line is reported as not collapsed.
            MethodInfo mi = offsetManager.GetType().GetMethod("IsExplicitlyCollapsed", new Type[] { typeof(int) });
            if(mi != null) {
                return (bool) mi.Invoke(offsetManager, new object[] {line});
            } else return false;
        }
        
        public static void FoldVisibilityManager_CollapseFold(object foldVisibilityManager, int line) {
            if (foldVisibilityManager == null) throw new ArgumentNullException("foldVisibilityManager");
            // ExpansionStateTracker calls this once for each line saved in an expansion state.
            MethodInfo mi = foldVisibilityManager.GetType().GetMethod("CollapseFold", new Type[] { typeof(int) });
            mi.Invoke(foldVisibilityManager, new object[] {line});
        }
        
        protected Common() { }
        
        /// <summary>
        /// Shared empty argument array for the parameterless method calls, so no call allocates
        /// one; it is never written to.
        /// </summary>
        private static readonly object[] NO_ARGS = new object[0];
    }
}
