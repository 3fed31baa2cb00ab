/*
 * Flag definition for the options page that buffers edits. Until Use or Declare is set, its getter
 * reads the stored option through OptionsHelper; after that it returns the buffered value until
 * Flush writes it back.
 */
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.SFCObject
{
	public class OptionFlagDefinition : FlagDefinition
	{

        public OptionFlagDefinition(Flags flag)
            : base(flag)
        {
        }

		#region Properties:
        public override bool Use
        {
            get
            {
                if (this._bUseModified)
                {
                    return _bUse;
                }
                else
                {
                    return OptionsHelper.GetFlagUse(_flag);
                }
            }
            set
            {
                _bUse = value;
                _bUseModified = true;
            }
        }

        public override bool Declare
        {
            get
            {
                if (this._bDeclareModified)
                {
                    return _bDeclare;
                }
                else
                {
                    return OptionsHelper.GetFlagDeclare(_flag);
                }
            }
            set
            {
                _bDeclare = value;
                _bDeclareModified = true;
            }
        }
        #endregion

        #region Methods
        
        /// <summary>
        /// Writes only the values set since the last Flush, then clears both marks so later reads
        /// come from OptionsHelper again. For example, after Use = true, Flush calls
        /// SetFlagUse(flag, true) and leaves Declare untouched. Setting a value equal to the stored
        /// one still counts as a change.
        /// </summary>
        public void Flush()
        {
            if (_bUseModified)
            {
                OptionsHelper.SetFlagUse(_flag, _bUse);
            }
            if (_bDeclareModified)
            {
                OptionsHelper.SetFlagDeclare(_flag, _bDeclare);
            }
            this._bUseModified = false;
            this._bDeclareModified = false;
        }
        #endregion
        #region members
        
        bool _bUse = false;
        bool _bDeclare = false;
        bool _bUseModified = false;
        bool _bDeclareModified = false;

        #endregion		
	}


}
