/*
 * References a library by a placeholder name that is resolved at run time to a concrete managed
 * library and repository, so Path and loading both depend on that resolution. Resolve caches the
 * resolved name, library and repository, and looks them up again when the name changes, when no
 * library is cached, or when the name contains a wildcard. TryLoad resolves, records whether the
 * library is missing, loads it, updates the language model when a missing library becomes
 * available, and raises ContentChanged when the display name or missing state changed. On newer
 * compiler versions, parameter values come from the resolved library's compiled context.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using System.ComponentModel;
using System.Collections.Generic;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.LibManObject
{
	[StorageVersion("3.3.0.0"), TypeGuid("{51A11660-6C0D-4598-8C08-419C5845EA1F}")]
	public class ManagedLibManItem : AbstractLibManItem, IManagedLibManItem2
	{
		#region Storage and Construction
		[DefaultSerialization("Name"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.Reference)]
		private string _stName;

		/// <summary>
		/// These resolution fields carry no serialization attributes, so they start empty after
		/// loading and are refilled by the next Resolve call.
		/// </summary>
		private string _stEffectiveResolution;
		private IManagedLibrary _effectiveResolution;
		private IManagedLibraryRepository _effectiveRepos;
		private bool _bNotInstalled;


		public ManagedLibManItem()
		{
		}

		public ManagedLibManItem(long nId, string stName)
			: base(nId)
		{
			if (stName == null)
				throw new ArgumentNullException("stName");
			
			_stName = stName;
			_stNamespace = Common.MakeValidIdentifier(stName);

			// Resolved at construction so the namespace can come from the resolved library; if
			// nothing resolves, it stays the identifier made from the placeholder name.
			Resolve (null);
			if (_effectiveResolution != null)
				_stNamespace = Common.GetDefaultNamespace (_effectiveResolution);
		}
		#endregion

		#region Properties

		public override string Name
		{
			get {	return _stName;	}
		}

		public override string Path
		{
			get	
			{
				// Null until Resolve has found both a library and a repository. Repositories that
				// implement IManagedLibraryRepository2 give the file path themselves; otherwise
				// the manager singleton does.
				if (_effectiveResolution != null && _effectiveRepos != null)
				{
					if (_effectiveRepos is IManagedLibraryRepository2)
						return (_effectiveRepos as IManagedLibraryRepository2).GetFilePath(this._effectiveResolution);
					else
						return ((IManagedLibraryManager)ManagedLibraryManager.Singleton).GetFilePath(this._effectiveResolution);
				}
				return null;
			}
		}

		#endregion

		#region Methods

		public override Exception TryLoad(ILibraryResolutionContext ctx)
		{
			// Snapshots taken before resolving, so the finally block can tell whether the display
			// name or the missing state changed.
			IManagedLibrary oldLibrary = _effectiveResolution;
			bool bOldNotInstalled = _bNotInstalled;

			string stResolvedName = Resolve(ctx);
			try
			{
				if (stResolvedName == null)
				{
					_bNotInstalled = true;
					return new PlaceholderLibraryNotResolvedException(_stName);
				}
				// A name resolved to no installed library, or to one without a file path, counts
				// as not installed. An empty resolved name also ends here, with an empty name in
				// the exception, because Resolve returns "" rather than null for it.
				if (_effectiveResolution == null || Path == null)
				{
					_bNotInstalled = true;
					return new ManagedLibraryNotInstalledException(stResolvedName);
				}

				Exception error = Common.LibraryLoader.TryLoadLibrary(_effectiveResolution, Path, null, false);
				if (error != null)
					return error;

				// The language model is updated only on the transition from missing to loaded. If
				// the update throws, the item is marked missing again, so the next successful
				// TryLoad retries the update.
				if (_bNotInstalled)
				{
					try
					{
						_bNotInstalled = false;
						if (SystemInstances.Engine is IEngine2)
							(SystemInstances.Engine as IEngine2).UpdateLanguageModel (_nRootLibManProjectHandle, _rootLibManObjectGuid);
					}
					catch 
					{
						_bNotInstalled = true;
					}
					
				}
				return null;
			}
			finally
			{
				// Make sure that an update of the lib manager UI occurs, after a library
				// has been loaded "otherwise".
				if (_effectiveResolution != null && oldLibrary != null && 
					_effectiveResolution.DisplayName != oldLibrary.DisplayName)
				{
					OnContentChanged (EventArgs.Empty);
				}
				else if (_bNotInstalled != bOldNotInstalled)
				{
					OnContentChanged (EventArgs.Empty);
				}
			}
		}

		private string Resolve(ILibraryResolutionContext ctx)
		{
			string stRepository;
			bool bIsBest;

			// Resolution is scoped to the owning library manager through its root handle and GUID.
			string stResolvedName = Common.ResolvePlaceholderLibrary(ctx, _nRootLibManProjectHandle, _rootLibManObjectGuid, _stName, _stName, false, MappingResolution.TypeGuid, 
				out stRepository, out bIsBest);

			// IMPORTANT: leave this here, even if Effective resolution is not changed, since the _effective Resolution library
			// may not even be loaded - e.G. if it is the standard library and the user opened some project with own 
			// repositories where the library is resolved without version dependency.
			// If the library is then loaded, it would have no parameters! (and that is the error)
			if (stResolvedName != _stEffectiveResolution || _effectiveResolution == null || 
				stResolvedName != null && stResolvedName.Contains("*"))
			{
				// A null or empty name clears both the library and the repository, which makes
				// Path null.
				if (stResolvedName != null && stResolvedName.Length > 0)
				{
					_effectiveResolution = ManagedLibraryManager.Singleton.FindLibrary(ctx, stResolvedName, out _effectiveRepos);
				}
				else
				{
					_effectiveResolution = null;
					_effectiveRepos = null;
				}
				_stEffectiveResolution = stResolvedName;
			}
			
			return _stEffectiveResolution;
		}
		#endregion

		#region Overriden Object members
		/// <summary>
		/// Identity is the placeholder name ignoring case, not the resolved library, so two items
		/// with the same name are equal whatever each one resolves to.
		/// </summary>
		public override bool Equals(object obj)
		{
			ManagedLibManItem item = obj as ManagedLibManItem;
			if (item == null)
				return false;
			return String.Equals(this._stName, item._stName, StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode()
		{
			return StringComparer.OrdinalIgnoreCase.GetHashCode(_stName);
		}

		/// <summary>
		/// Returns the last resolved name, which is null until Resolve has run.
		/// </summary>
		public override string ToString()
		{
			return _stEffectiveResolution;
		}
		#endregion

		#region IManagedLibManItem2 Members

		public IManagedLibrary ManagedLibrary
		{
			get { return GetManagedLibrary (null); }
		}

		/// <summary>
		/// Resolves on every call, so the result follows the given context rather than whatever was
		/// cached before.
		/// </summary>
		public IManagedLibrary GetManagedLibrary(ILibraryResolutionContext ctx)
		{
			Resolve(ctx);
			return _effectiveResolution;
		}

		public override Dictionary<string, IExpression> GetParameterValues(ILibraryResolutionContext ctx)
		{
			if (Common.CompilerVersionManager.CompilerVersionToUse() < new Version(3, 5, 2, 0))
				return base.GetParameterValues (ctx);

			Resolve (ctx);

			// An unresolved item gets a new empty dictionary, not the stored one, so stored
			// overrides are not returned in that case.
			if (_effectiveResolution == null)
				return new Dictionary<string, IExpression>();

			if (_dicParams == null)
				_dicParams = new Dictionary<string, IExpression>();

			IPreCompileContext[] libContexts = SystemInstances.LanguageModelMgr.LibraryContexts;
			foreach (IPreCompileContext context in libContexts)
			{
				// Contexts are matched to the resolved library's DisplayName ignoring case; the
				// merge rule is the same as in the base method, with stored values winning.
				if (String.Compare(context.LibraryPath, _effectiveResolution.DisplayName, true) == 0)
				{
					foreach (ISignature signature in context.GVLSignatures)
					{
						// If the signature is part of a library parameterlist, try to
						// extract the parameter information from it.

						if (signature.HasAttribute (CompileAttributes.ATTRIBUTE_PARAMETERLIST))
						{
							foreach (IVariable variable in signature.All)
							{
								if (!_dicParams.ContainsKey(variable.Name))
								{
									_dicParams[variable.Name] = variable.Initial;
								}
							}
						}
					}
				}
			}
			return _dicParams;
		}
		#endregion

		/// <summary>
		/// Only the placeholder name is copied beyond the base state; the clone's resolution cache
		/// is empty until its first Resolve.
		/// </summary>
		public override object Clone(ILibraryResolutionContext ctx)
		{
			ManagedLibManItem clone = new ManagedLibManItem();
			clone.CloneFromBase (this, ctx);
			clone._stName = _stName;
			return clone;
		}

	}
}
