/*
 * Holds the stored settings shared by every library reference in a library manager: id, namespace,
 * visibility and linking flags, and parameter overrides. Loading, naming and path lookup are left
 * to subclasses. Load wraps the abstract TryLoad and throws whatever it returns, while
 * FileReference and GetDependencies build on the subclass Path and back off when it is null. Every
 * flag setter raises Changed only on a real change. Parameter values live in one dictionary that
 * ParametersToSerialize flattens for storage, GetParameterValues fills from compiled library
 * contexts, and CloneFromBase copies into a clone.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using System.Collections.Generic;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.External;

namespace PELTELOR.ElreVia.LibManObject
{
	public abstract class AbstractLibManItem : GenericObject2, ILibManItem5, IExtendedLibManItemAttributes4
	{
		#region Storage
		[StorageVersion("3.3.0.0"), DefaultSerialization("Id"), DefaultDuplication (DuplicationMethod.Reference)]
		protected long _nId;

		[StorageVersion("3.3.0.0"), DefaultDuplication (DuplicationMethod.Reference), DefaultSerialization("Namespace")]
		protected string _stNamespace;

		[DefaultDuplication (DuplicationMethod.Reference), DefaultSerialization ("SystemLibrary"), StorageVersion("3.3.0.0")]
		protected bool _bSystemLibrary;

		[StorageVersion("3.3.0.0"), DefaultSerialization("HideWhenReferencedAsDependency"), DefaultDuplication (DuplicationMethod.Reference)]
		protected bool _bHideWhenReferencedAsDependency;

		[StorageVersion("3.5.3.0"), DefaultSerialization("QualifiedOnly"), DefaultDuplication (DuplicationMethod.Reference), StorageDefaultValue(false)]
		protected bool _bQualifiedOnly;


		[DefaultSerialization ("LinkAllContent"), StorageVersion ("3.3.0.0"), DefaultDuplication (DuplicationMethod.Reference)]
		protected bool _bLinkAllContent;
		
		[DefaultSerialization("PublishSymbolsInContainer"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.Reference)]
		protected bool _bPublishSymbolsInContainer = true;


		[StorageVersion("3.4.0.0"), DefaultSerialization("Params"), DefaultDuplication(DuplicationMethod.Copy)]
		protected ParameterInfo[] ParametersToSerialize
		{
			get
			{
				if (_dicParams == null)
					return null;

				// Keys are copied into an array first so that each index i pairs a name with its
				// looked-up expression in the result array.
				string[] stNames = new string[_dicParams.Keys.Count];
				ParameterInfo[] info = new ParameterInfo[_dicParams.Keys.Count];
				_dicParams.Keys.CopyTo(stNames, 0);
				for (int i = 0; i < stNames.Length; i++)
				{
					info[i] = new ParameterInfo(stNames[i], _dicParams[stNames[i]]);
				}
				return info;
			}

			set
			{
				if (value == null)
				{
					_dicParams = null;
					return;
				}
				_dicParams = new Dictionary<string, IExpression>();
				foreach (ParameterInfo p in value)
					_dicParams[p._stName] = p._exp;
			}
		}


		#region Deserialization (backward compatibility)

		/// <summary>
		/// Overridden Method for reading the instance variables (outdated)
		/// Is needed to ensure backward compatibility, because the dummyvariable was being
		/// serialized [ElreVia 2.2 r9 and later]. 
		/// </summary>
		/// <param name="stValueName"></param>
		/// <param name="value"></param>
		public override void SetSerializableValue(string stValueName, object value, IArchiveReporter reporter)
		{
			// Values stored under the name Dummy are dropped here; every other name goes on to the
			// base implementation.
			if (stValueName == "Dummy")
				return;

			base.SetSerializableValue(stValueName, value, reporter);
		}
		#endregion	// ElreVia 2.2 r9

		#endregion

		#region Construction / Disposal

		public AbstractLibManItem()
		{
		}

		public AbstractLibManItem(long nId)
		{
			_nId = nId;
		}
		#endregion

		#region Methods

		#region Load / Resolve
		/// <summary>
		/// Allow to load a library. This step is need to query the dependencies of a library.
		/// It will throw exceptions when loading is not successfull.
		/// </summary>
		public void Load()
		{
			Load (null);
		}

		/// <summary>
		/// Allow to load a library. This step is need to query the dependencies of a library.
		/// It will throw exceptions when loading is not successfull.
		/// </summary>
		public void Load(ILibraryResolutionContext ctx)
		{
			// TryLoad reports failure as a returned exception, so callers can choose between
			// throwing through Load and inspecting the result; a null context is passed through as
			// is.
			Exception error = TryLoad (ctx);
			if (error != null)
				throw error;
		}


		public Exception TryLoad()
		{
			return TryLoad (null);
		}

		/// <summary>
		/// Must return null on success and the failure as an exception object otherwise, because
		/// Load throws any non-null result.
		/// </summary>
		public abstract Exception TryLoad(ILibraryResolutionContext ctx);

		public IFileReference FileReference
		{
			get 
			{ 
				// Subclasses whose Path is not yet known, such as an unresolved managed item, get
				// null here instead of a loader call.
				if (Path == null)
					return null;
				return Common.LibraryLoader.GetFileReference (Path);
			}
		}

		public ILibManItem[] GetDependencies()
		{
			return GetDependencies (null);
		}

		public ILibManItem[] GetDependencies(ILibraryResolutionContext ctx)
		{
			// An empty array rather than null is returned when there is no path, so callers can
			// iterate the result without a null check.
			if (Path == null)
				return new ILibManItem[] {};
			// The owning root handle and GUID are passed along, and they are -1 and Guid.Empty
			// while the item is not attached to a library manager.
			return Common.LibraryLoader.GetDependencies(ctx, Path, _nRootLibManProjectHandle, _rootLibManObjectGuid);
		}



		#endregion
		#endregion

		#region Properties

		public long Id
		{
			get { return _nId; }
		}

		public string Namespace
		{
			get { return _stNamespace; }
			set
			{
				// Null is rejected but an empty string is accepted; Changed fires only when the
				// new namespace differs from the stored one.
				if (value == null)
					throw new ArgumentNullException();
				if (value != _stNamespace)
				{
					_stNamespace = value;
					OnChanged(EventArgs.Empty);
				}
			}
		}

		public void Release()
		{
		}
    
		public bool SystemLibrary
		{
			get { return _bSystemLibrary; }
			set
			{
				if (value != _bSystemLibrary)
				{
					_bSystemLibrary = value;
					OnChanged(EventArgs.Empty);
				}
			}
		}

		public bool LinkAllContent
		{
			get { return _bLinkAllContent; }
			set
			{
				if (value != _bLinkAllContent)
				{
					_bLinkAllContent = value;
					OnChanged (EventArgs.Empty);
				}
			}
		}

		#region Events

		protected virtual void OnChanged(EventArgs e)
		{
			// Subscribers are kept in a WeakMulticastDelegate, which is invoked with sender and
			// event arguments packed into an object array.
			if (_ehChanged != null)
				_ehChanged.Invoke (new object[] { this, e });
		}

		protected virtual void OnContentChanged(EventArgs e)
		{
			if (_ehContentChanged != null)
				_ehContentChanged.Invoke (new object[] { this, e });
		}

		private WeakMulticastDelegate _ehChanged;
		public event EventHandler Changed
		{
			add { _ehChanged = WeakMulticastDelegate.CombineUnique(_ehChanged, value); }
			remove { _ehChanged = WeakMulticastDelegate.Remove(_ehChanged, value); }
		}

		private WeakMulticastDelegate _ehContentChanged;
		public event EventHandler ContentChanged
		{
			add { _ehContentChanged = WeakMulticastDelegate.CombineUnique(_ehContentChanged, value); }
			remove { _ehContentChanged = WeakMulticastDelegate.Remove(_ehContentChanged, value); }
		}

		/// <summary>
		/// Lets other types in this assembly raise ContentChanged, whose On method is protected.
		/// </summary>
		internal void RaiseContentChanged()
		{
			OnContentChanged (EventArgs.Empty);
		}

		public bool HideWhenReferencedAsDependency
		{
			get { return _bHideWhenReferencedAsDependency; }
			set
			{
				if (value != _bHideWhenReferencedAsDependency)
				{
					_bHideWhenReferencedAsDependency = value;
					OnChanged (EventArgs.Empty);
				}
			}
		}

		public bool PublishSymbolsInContainer
		{
			get { return _bPublishSymbolsInContainer; }
			set
			{
				if (value != _bPublishSymbolsInContainer)
				{
					_bPublishSymbolsInContainer = value;
					OnChanged(EventArgs.Empty);
				}
			}
		}



		public bool QualifiedOnly
		{
			get { return _bQualifiedOnly; }
			set
			{
				if (value != _bQualifiedOnly)
				{
					_bQualifiedOnly = value;
					OnChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// -1 and Guid.Empty mark an item not yet attached to a library manager; the two setters
		/// below treat them as the unset values.
		/// </summary>
		protected int _nRootLibManProjectHandle = -1;
		protected Guid _rootLibManObjectGuid = Guid.Empty;

		public int RootLibManProjectHandle
		{
			get { return _nRootLibManProjectHandle; }
			set 
			{
				// With the handle at 5, setting 5 or -1 succeeds and setting 7 throws; from -1 any
				// value is accepted, so moving to another owner requires resetting to -1 first.
				if (_nRootLibManProjectHandle != -1 && value != -1 && value != _nRootLibManProjectHandle)
					throw new InvalidOperationException ("This item already belongs to another library manager object.");
				_nRootLibManProjectHandle = value; 
			}
		}

		public Guid RootLibManObjectGuid
		{
			get { return _rootLibManObjectGuid; }
			set 
			{ 
				// Same rule as the handle: a set GUID may be cleared to Guid.Empty or set to
				// itself, but not replaced directly by a different GUID.
				if (_rootLibManObjectGuid != Guid.Empty && value != Guid.Empty && value != _rootLibManObjectGuid)
					throw new InvalidOperationException ("This item already belongs to another library manager object.");
				_rootLibManObjectGuid = value;
			}
		}


		public abstract string Name { get; }
		public abstract string Path { get; }

		#endregion

		#endregion

		#region ILibManItem2 Members

		#region Class ParameterInfo
		/// <summary>
		/// One name/expression pair in the stored form of the parameter dictionary; the fields are
		/// internal so the enclosing class reads and writes them directly.
		/// </summary>
		[TypeGuid("{E38DB981-1FBE-4d68-B5B0-D55CA6086DAA}"), StorageVersion("3.4.0.0")]
		public class ParameterInfo : GenericObject2
		{
			[DefaultSerialization("Name"), StorageVersion("3.4.0.0"), DefaultDuplication(DuplicationMethod.Reference)]
			internal string _stName;
			[DefaultDuplication(DuplicationMethod.Reference), DefaultSerialization("Exp"), StorageVersion("3.4.0.0")]
			internal IExpression _exp;

			public ParameterInfo()
			{
			}

			public ParameterInfo(string stName, IExpression exp)
			{
				_stName = stName;
				_exp = exp;
			}
		}
		#endregion

		/// <summary>
		/// Null until it is filled by deserialization, by cloning or by the first
		/// GetParameterValues call.
		/// </summary>
		protected Dictionary<string, IExpression> _dicParams;

		public Dictionary<string, IExpression> GetParameterValues()
		{
			return GetParameterValues (null);
		}

		/// <summary>
		/// Adds defaults from every compiled library context whose LibraryPath matches Name
		/// ignoring case. For each signature marked as a parameter list, a variable's initial value
		/// is added only when no entry with that name exists, so stored overrides win. With stored
		/// {A: 5} and a list declaring A := 1 and B := 2, the result is {A: 5, B: 2}. The live
		/// field is returned, so caller edits change what is stored.
		/// </summary>
		public virtual Dictionary<string, IExpression> GetParameterValues(ILibraryResolutionContext ctx)
		{
			if (_dicParams == null)
				_dicParams = new Dictionary<string, IExpression>();

			IPreCompileContext[] libContexts = SystemInstances.LanguageModelMgr.LibraryContexts;
			foreach (IPreCompileContext context in libContexts)
			{
				if (String.Equals(context.LibraryPath, Name, StringComparison.OrdinalIgnoreCase))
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

		#region ICloneable Members

		public abstract object Clone(ILibraryResolutionContext ctx);

		/// <summary>
		/// Copies fields directly, so no Changed event fires on the clone. The root handle and GUID
		/// are not copied, so the clone starts unattached.
		/// </summary>
		protected void CloneFromBase (AbstractLibManItem source, ILibraryResolutionContext ctx)
		{
			_nId = source._nId;
			_stNamespace = source._stNamespace;
			_bSystemLibrary = source._bSystemLibrary;
			_bHideWhenReferencedAsDependency  = source._bHideWhenReferencedAsDependency;
			_bPublishSymbolsInContainer = source._bPublishSymbolsInContainer;
			_bLinkAllContent = source._bLinkAllContent;
			_bQualifiedOnly = source._bQualifiedOnly;

			// Each ParameterInfo is cloned individually, so the clone gets its own pair objects
			// rather than the source's.
			ParameterInfo[] pp = source.ParametersToSerialize;
			ParameterInfo[] cpp = pp != null ? new ParameterInfo[pp.Length] : null;
			if (pp != null && cpp != null)
			{
				for (int i = 0; i < pp.Length; i++)
					cpp[i] = pp[i].Clone() as ParameterInfo;
			}
			// Assigning through the property builds a new dictionary for the clone, so clone and
			// source never share one dictionary object.
			ParametersToSerialize = cpp;
		}

		#endregion
	}
}
