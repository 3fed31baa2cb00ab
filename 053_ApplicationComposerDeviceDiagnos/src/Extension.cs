/*
 * Plugs the diagnosis generator into the composer. It contributes one GeneratorFactory and no
 * subeditor, instance-data or insert factories. It has no decl spec and returns empty script
 * extenders. It passes the composer's helper on to CH.Helper when the host supplies it.
 */
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;


namespace ApplicationComposerDeviceDiagnosis
{
	[TypeGuid("{92196D45-764A-46E7-BE96-4627D7BECF52}")]
	public class Extension :  IComposerExtension3
	{
		#region IComposerExtension2 Members

		public String ExtensionPrefix
		{
			get { return "ddg"; }
		}

		public IModuleInstanceSubeditorFactory[] SubeditorFactories
		{
			// A fresh empty array is built on every read, so a caller that keeps or changes it
			// does not affect later reads.
			get { return (new List<IModuleInstanceSubeditorFactory>()).ToArray(); }
		}

		public IModuleInstanceDataFactory[] InstanceDataFactories
		{
			get { return (new List<IModuleInstanceDataFactory>()).ToArray(); }
		}

		public IGeneratorFactory[] GeneratorFactories
		{
			// A new GeneratorFactory is created on each read, so no factory instance is shared
			// between callers.
			get { return Fun.Tuple<GeneratorFactory>(new GeneratorFactory()).ToArr(); }
		}

		public IDeclSpec DeclSpec
		{
			get { return null; }
		}

		public IEnumerable<Object> GetScriptObjectExtender(IModuleInstanceObject mio)
		{
			return (new List<object>());
		}

		public IEnumerable<Object> GetScriptModuleExtender(IModule md)
		{
			return (new List<object>());
		}

		public void SetComposerHelperClass(IComposerHelper helperClass)
		{
			CH.Helper = helperClass;
		}

		#endregion

		#region IComposerExtension Members

		public IEnumerable<IInsertDeclSpec> InsertDeclSpecs
		{
			get { return new List<IInsertDeclSpec>(); }
		}

		public void SetDefaultModuleInstanceData(ISec defSec, IModuleInstanceObject mio)
		{}

		#endregion
	}
}
