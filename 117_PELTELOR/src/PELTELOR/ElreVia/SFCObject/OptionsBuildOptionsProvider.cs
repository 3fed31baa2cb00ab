/*
 * Holds edits to the global SFC build options (library title, company, version, namespace and the
 * active-transitions setting) in memory until they are flushed. Each property reads through to
 * OptionsHelper until it is assigned, and after that returns its local value. Flush writes only
 * the assigned values back to the option store and clears the marks, so later reads go to the
 * store again.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// Provides the build options stored in the global options.
	/// </summary>
	
	public class OptionsBuildOptionsProvider : BuildOptionsProvider
	{
		private string 		_stLibTitle;
		private string		_stLibCompany;
		private string		_stLibVersion;
		private string		_stLibNamespace;
		private bool 		_bCalcActiveTransOnly;

        /// <summary>
        /// One mark per property: it becomes true once the setter runs, even when the value equals
        /// the stored one. The mark makes the getter ignore the store and makes Flush write the
        /// field.
        /// </summary>
        bool _bLibTitleModified = false;
        bool _bLibCompanyModified = false;
        bool _bLibVersionModified = false;
        bool _bLibNamespaceModified = false;
        bool _bCalcActiveTransOnlyModified = false;

		#region IBuildOptionsMethods


		public override string LibTitle 
		{ 
			get 
			{
                // Example: before any set this returns OptionsHelper.LibraryTitle, the stored
                // title or "IecSfc". After LibTitle = "X" it returns "X" without touching the
                // store, even if the store changes in the meantime.
                if (_bLibTitleModified)
                    return _stLibTitle;
                else
                    return OptionsHelper.LibraryTitle;
			}
			set 
			{
                _bLibTitleModified = true;
                _stLibTitle = value;
			} 
		}


		public override string LibCompany 
		{ 
			get 
			{

                if (_bLibCompanyModified)
                    return _stLibCompany;
                else
                    return OptionsHelper.LibraryCompany;
			}
			set 
			{
                _bLibCompanyModified = true;
                _stLibCompany = value;
			} 
		}

		public override string LibVersion 
		{ 
			get 
			{
                if (_bLibVersionModified)
                    return _stLibVersion;
                else
                    return OptionsHelper.LibraryVersion;
			}
			set 
			{
                _bLibVersionModified = true;
                _stLibVersion = value;
			} 
		}

		public override string LibNamespace 
		{ 
			get 
			{
                if (_bLibNamespaceModified)
                    return _stLibNamespace;
                else
                    return OptionsHelper.LibraryNamespace;
			}
			set 
			{
                _bLibNamespaceModified = true;
                _stLibNamespace = value;
			} 
		}
		public override bool CalcActiveTransOnly
		{
			get 
			{
                if (_bCalcActiveTransOnlyModified)
                    return _bCalcActiveTransOnly;
                else
                    return OptionsHelper.CalcActiveTransOnly;
			}
			set 
			{
                _bCalcActiveTransOnlyModified = true;
                _bCalcActiveTransOnly = value;
			}
		}

		#endregion


        public void Flush()
        {
            if (_bLibTitleModified)
                OptionsHelper.LibraryTitle = _stLibTitle;

            if (_bLibCompanyModified)
                OptionsHelper.LibraryCompany = _stLibCompany;

            if (_bLibVersionModified)
                OptionsHelper.LibraryVersion = _stLibVersion;

            if (_bLibNamespaceModified)
                OptionsHelper.LibraryNamespace = _stLibNamespace;

            if (_bCalcActiveTransOnlyModified)
                OptionsHelper.CalcActiveTransOnly = _bCalcActiveTransOnly;

            // Marks are cleared only after every write has run, so if one write throws, no mark is
            // cleared and all edits stay pending.
            _bLibTitleModified = false;
            _bLibCompanyModified = false;
            _bLibVersionModified = false;
            _bLibNamespaceModified = false;
            _bCalcActiveTransOnlyModified = false;
        }
	}
}
