/*
 * Adapters that bind editor controls to the SFCProperty of the edited object.
 * PropertyFlagDefinition forwards Use and Declare to the live flag entries its assigned property
 * returns from GetFlagData. The flags provider keeps one definition per shown flag and re-points
 * every definition whenever Property is set. Both providers move between the editor's read object
 * and its modifiable object. The build-option setters fetch the modifiable object first and drop
 * the write when there is none.
 */
namespace PELTELOR.ElreVia.SFCObject
{
	using System;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Utilities;
	using static Common;

	using Control = System.Windows.Forms.Control;

	public class PropertyFlagDefinition : FlagDefinition
	{
		/// <summary>
		/// Must be assigned before Use or Declare is accessed. The providers do this through their
		/// Property setter.
		/// </summary>
		private SFCProperty _property;
		public PropertyFlagDefinition(Flags flag) : base(flag)
		{
		}
		public SFCProperty Property
		{
			get
			{
				return _property;
			}
			set
			{
				_property = value;
			}
		}
		public override bool Use
		{
			get
			{
				// Reads whichever table GetFlagData picks for the property's UseDefaults state. A
				// write while UseDefaults is set therefore goes to the global table.
				return Property.GetFlagData(_flag).Use;
			}
			set
			{
				Property.GetFlagData(_flag).Use = value;
			}
		}
		public override bool Declare
		{
			get
			{
				return Property.GetFlagData(_flag).Declare;
			}
			set
			{
				Property.GetFlagData(_flag).Declare = value;
			}
		}
	}
	public class SFCPropertiesFlagsProvider : FlagsProvider
	{
		private IEditor _editor;
		private SFCProperty _property;
		/// <summary>
		/// The order of additions fixes the indexes the indexer exposes to the control.
		/// </summary>
		private LList<PropertyFlagDefinition> _flags;
		private FlagsControl _flagsControl;

		public SFCPropertiesFlagsProvider(IEditor editor, FlagsControl flagsControl)
		{
			_editor = editor;
			_flagsControl = flagsControl;
			_flags = new LList<PropertyFlagDefinition>();
			_flags.Add(new PropertyFlagDefinition(Flags.sfcTransitionClassic));
			_flags.Add(new PropertyFlagDefinition(Flags.sfcSupervision));
			_flags.Add(new PropertyFlagDefinition(Flags.sfcExceptionReset));
			_flags.Add(new PropertyFlagDefinition(Flags.sfcFixIndentation));
			_flags.Add(new PropertyFlagDefinition(Flags.sfcAliasSubCall));
			_flags.Add(new PropertyFlagDefinition(Flags.sfcDependencies));
			_flags.Add(new PropertyFlagDefinition(Flags.sfcChangeNamingConvention));
			_flags.Add(new PropertyFlagDefinition(Flags.sfcOptimizeForCodegenerator));
			_flags.Add(new PropertyFlagDefinition(Flags.sfcWriteStepTimeElements));
			_flags.Add(new PropertyFlagDefinition(Flags.sfcTransitionNameRelation));
			_flags.Add(new PropertyFlagDefinition(Flags.sfcTransitionPrefix));
			_flags.Add(new PropertyFlagDefinition(Flags.sfcTransitionPostfix));

			// The compiler version is checked only once, here. The two error-analysis flags are
			// listed only when it is at least 3.5.2.0.
			if (CompilerVersionManager.CompilerVersionToUse() >= new Version("3.5.2.0"))
			{
				_flags.Add(new PropertyFlagDefinition(Flags.sfcErrorAnalyzation));
				_flags.Add(new PropertyFlagDefinition(Flags.sfcErrorAnalyzationTable));
			}
		}
		public SFCProperty Property
		{
			set
			{
				// Keeps every definition pointing at the same property instance as the provider.
				_property = value;
				foreach(PropertyFlagDefinition def in _flags)
					def.Property = _property;
			}
		}
		public override int Count 
		{
			get { return _flags.Count; }
		}
		public override FlagDefinition this[int idx]
		{
			get { return _flags[idx]; }
		}

		/// <summary>
		/// On success, re-points all definitions at the modifiable object's SFCProperty and returns
		/// true. Otherwise it reloads from the read object and returns false, leaving the
		/// definitions on the read copy.
		/// </summary>
		public override bool GetWriteCopy()
		{
			IMetaObject mo = _editor.GetObjectToModify();
			if (mo != null)
			{
				Guid g = SFCProperty.Guid;
				SFCProperty prop = mo.GetProperty(g) as SFCProperty;
				System.Diagnostics.Debug.Assert(prop != null);
				Property = prop;
			}
			else
				Reload(null);

			return mo != null;
		}

		/// <summary>
		/// Differs from Reload by asking the control to invalidate its model instead of reloading
		/// it.
		/// </summary>
		public void Invalidate()
		{
			IMetaObject mo = _editor.GetObjectToRead();
			System.Diagnostics.Debug.Assert(mo != null);
			SFCProperty prop = mo.GetProperty(SFCProperty.Guid) as SFCProperty;
			System.Diagnostics.Debug.Assert(prop != null);
			Property = prop;
			_flagsControl.InvalidateModel();
		}

		public void Reload(SFCProperty prop)
		{
			// A null argument means: fetch the property from the editor's read object.
			if (prop == null)
			{
				IMetaObject mo = _editor.GetObjectToRead();
				System.Diagnostics.Debug.Assert(mo != null);
				Guid g = SFCProperty.Guid;
				prop = mo.GetProperty(g) as SFCProperty;
				System.Diagnostics.Debug.Assert(prop != null);
			}
			Property = prop;
			_flagsControl.Reload();
		}

	}
	public class SFCPropertyBuildOptionsProvider : BuildOptionsProvider
	{
		private IEditor _editor;
		private SFCProperty _property;
		private BuildControl _buildControl;

		public SFCPropertyBuildOptionsProvider(IEditor editor, BuildControl buildControl)
		{
			_editor = editor;
			_buildControl = buildControl;
		}

		public SFCProperty Property
		{
			set { _property = value; }
		}
		#region BuildOption Stuff
		/// <summary>
		/// Getters read _property directly, so Reload or a setter must have assigned it first.
		/// </summary>
		public override string LibTitle
		{
			get { return _property.LibTitle; }
			// GetWriteCopy first switches _property to the modifiable object. If there is none,
			// the value is discarded and the control reloads from the read object. The same holds
			// for the other setters below.
			set
			{
				if (GetWriteCopy())
					_property.LibTitle = value;
			}
		}

		public override string LibCompany
		{
			get { return _property.LibCompany; }
			set
			{
				if (GetWriteCopy())
					_property.LibCompany = value;
			}
		}

		public override string LibVersion
		{
			get { return _property.LibVersion; }
			set
			{
				if (GetWriteCopy())
					_property.LibVersion = value;
			}
		}

		public override string LibNamespace
		{
			get { return _property.LibNamespace; }
			set
			{
				if (GetWriteCopy())
					_property.LibNamespace = value;
			}
		}

		public override bool CalcActiveTransOnly
		{
			get { return _property.CalcActiveTransOnly; }
			set
			{
				if (GetWriteCopy())
					_property.CalcActiveTransOnly = value;
			}
		}
		#endregion

		public void Reload(SFCProperty prop)
		{
			if (prop == null)
			{
				IMetaObject mo = _editor.GetObjectToRead();
				System.Diagnostics.Debug.Assert(mo != null);
				Guid g = SFCProperty.Guid;
				prop = mo.GetProperty(g) as SFCProperty;
				System.Diagnostics.Debug.Assert(prop != null);
			}
			Property = prop;
			_buildControl.Reload();
		}

		public void Invalidate()
		{
			Reload(null);
		}

		/// <summary>
		/// Same logic as the flags provider's GetWriteCopy. Only _property is re-pointed, since
		/// this provider keeps no definitions.
		/// </summary>
		private bool GetWriteCopy()
		{
			IMetaObject mo = _editor.GetObjectToModify();
			if (mo != null)
			{
				Guid g = SFCProperty.Guid;
				SFCProperty prop = mo.GetProperty(g) as SFCProperty;
				System.Diagnostics.Debug.Assert(prop != null);
				Property = prop;
			}
			else
				Reload(null);

			return mo != null;

		}
	}
}
