/*
 * Plugs the alarm generator into the composer under the prefix "alg". DeclSpec hands out the
 * creator that reads the "alg.Alarms" section, and GeneratorFactories offers the alarm generator.
 * The helper given to SetComposerHelperClass is kept in a static field, so Helper returns the last
 * one set, and null before any call. The other members offer nothing: they return empty arrays and
 * lists, and SetDefaultModuleInstanceData does nothing.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core.Components;

namespace ApplicationComposerAlarmGenerator
{
	/// <summary>
	/// The alarm generator's composer extension, prefix "alg": it declares the section "alg.Alarms" of
	/// module declarations, read by the creator of "alg.AlarmDecl", and offers the alarm generator.
	/// </summary>
	[TypeGuid("{5E0B7A4C-2D19-4F63-9C8E-A1B3D5F70C42}")]
	public class Extension : IComposerExtension3
	{
		private static IComposerHelper s_helper;

		public static IComposerHelper Helper
		{
			get { return s_helper; }
		}

		public string ExtensionPrefix
		{
			get { return "alg"; }
		}

		public IModuleInstanceSubeditorFactory[] SubeditorFactories
		{
			get { return new IModuleInstanceSubeditorFactory[0]; }
		}

		public IModuleInstanceDataFactory[] InstanceDataFactories
		{
			get { return new IModuleInstanceDataFactory[0]; }
		}

		/// <summary>
		/// Each read builds a new factory, so no instance is shared between callers.
		/// </summary>
		public IGeneratorFactory[] GeneratorFactories
		{
			get { return new IGeneratorFactory[] { new AlarmGeneratorFactory() }; }
		}

		public IDeclSpec DeclSpec
		{
			get { return new AlarmDeclSpec(); }
		}

		public IEnumerable<IInsertDeclSpec> InsertDeclSpecs
		{
			get { return new List<IInsertDeclSpec>(); }
		}

		public void SetDefaultModuleInstanceData(ISec defSec, IModuleInstanceObject mio)
		{
		}

		public void SetComposerHelperClass(IComposerHelper helperClass)
		{
			s_helper = helperClass;
		}

		public IEnumerable<object> GetScriptObjectExtender(IModuleInstanceObject mio)
		{
			return new List<object>();
		}

		public IEnumerable<object> GetScriptModuleExtender(IModule md)
		{
			return new List<object>();
		}

		private class AlarmDeclSpec : IDeclSpec
		{
			/// <summary>
			/// Each read returns a new list holding a new creator.
			/// </summary>
			public IList<IExtensionDeclCreator> Creators
			{
				get { return new List<IExtensionDeclCreator> { new AlarmDeclCreator() }; }
			}
		}
	}
}
