/*
 * Supplies one shared marker for script objects that are neither module instances nor module
 * references; both of its flags return false, so callers can still test the kind of any extended
 * object.
 */
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverApplicationComposer
{
    public class NoScriptApplicationComposerObject : IScriptApplicationComposerObjectMarker
    {      
        public bool is_module_instance_object
        {
            get { 
                return false; 
            }
        }

        public bool is_module_reference_object
        {
            get {
                return false; 
            }
        }

        internal static readonly  NoScriptApplicationComposerObject SINGLETON = new NoScriptApplicationComposerObject();        
    }
}
