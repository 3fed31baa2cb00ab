/*
 * Script driver that exposes a librarymanager object to scripts when it loads and converts between
 * project-level library types and their script wrappers. Each Wrap and Unwrap overload delegates
 * to the static helper of the matching wrapper class, so callers can pass categories, repositories
 * and libraries across the script boundary.
 */
namespace PELTELOR.ElreVia.ScriptDriverLibManObject
{
	#region Using Directives
	
	
	using PELTELOR.ElreVia.Core.Components;
	using LM = PELTELOR.ElreVia.LibManObject;
	using PI = PELTELOR.ElreVia.ProjectInfoObject;
	using PELTELOR.ElreVia.ScriptEngine;
	using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
	#endregion

    /// <summary>
    /// Implementiert die IScriptDriver-Funktionalität für das LibManObject-Scripting.
    /// </summary>
    [TypeGuid("{3FB5DF2F-3B55-48fd-A11E-A62E3387F0A3}")]
    public class ScriptDriverLibManObject : IScriptDriver, IScriptDriverLibManObject
    {
        #region IScriptDriver Members

        /// <summary>
        /// Registriert das Wissen um die Library Manager in der ScriptEngine.
        /// </summary>
        /// <param name="executor">Der ScriptExecutor in den zu registrieren ist.</param>
        public void OnDriverLoad(IScriptExecutor executor)
        {
            // Registers a new LibManager for each executor under the name scripts use, giving it
            // that executor.
            executor.ProvideObjectForScript("librarymanager", new LibManager(executor));
        }

        #endregion

        #region IScriptDriverLibManObject Members

        /// <summary>
        /// Overload resolution picks the helper by the argument's compile-time type: library
        /// category, repository or managed library.
        /// </summary>
        public ILibCategory Wrap(PI.ILibraryCategory category)
        {
            return LibCategory.Wrap(category);
        }

        public ILibRepository Wrap(LM.IManagedLibraryRepository repository)
        {
            return LibRepository.Wrap(repository);
        }

        public IManagedLib Wrap(LM.IManagedLibrary library)
        {
            return ManagedLib.Wrap(library);
        }

        public PI.ILibraryCategory Unwrap(ILibCategory scriptCategory)
        {
            return LibCategory.Unwrap(scriptCategory);
        }

        public LM.IManagedLibrary Unwrap(IManagedLib scriptLibrary)
        {
            return ManagedLib.Unwrap(scriptLibrary);
        }

        public LM.IManagedLibraryRepository Unwrap(ILibRepository scriptManager)
        {
            return LibRepository.Unwrap(scriptManager);
        }

        #endregion
    }
}
