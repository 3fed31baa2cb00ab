/*
 * Exposes the fixed list of SFC flags as a FlagsProvider that a flags grid can index by position.
 * The list is static: the first instance builds it and every later instance shares it. Because of
 * this, Flush on any instance calls Flush on every shared flag definition.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.SFCObject
{
	internal class OptionsFlagsProvider : FlagsProvider
	{
		private static Utilities.LList<OptionFlagDefinition>	_flags;

		public OptionsFlagsProvider() : base()
		{
			// Built once per process; later constructors find the list already set and reuse it,
			// so every provider sees the same definition objects.
			if( null == _flags )
			{
				_flags = new Utilities.LList<OptionFlagDefinition>();
				_flags.Add( new OptionFlagDefinition( Flags.Init ) );
				_flags.Add( new OptionFlagDefinition( Flags.Reset ) );
				_flags.Add( new OptionFlagDefinition( Flags.Error ) );
				_flags.Add( new OptionFlagDefinition( Flags.EnableLimit ) );
				_flags.Add( new OptionFlagDefinition( Flags.ErrorStep ) );
				_flags.Add( new OptionFlagDefinition( Flags.ErrorPOU ) );
				_flags.Add( new OptionFlagDefinition( Flags.QuitError ) );
				_flags.Add( new OptionFlagDefinition( Flags.Pause ) );
				_flags.Add( new OptionFlagDefinition( Flags.Trans ) );
				_flags.Add( new OptionFlagDefinition( Flags.CurrentStep ) );
				_flags.Add( new OptionFlagDefinition( Flags.Tip ) );
				_flags.Add( new OptionFlagDefinition( Flags.TipMode ) );
				_flags.Add( new OptionFlagDefinition( Flags.SFCErrorAnalyzation ) );
				_flags.Add( new OptionFlagDefinition( Flags.SFCErrorAnalyzationTable ) );
			}
		}


		public override Int32 Count { get { return _flags.Count; } }


		public override FlagDefinition this[ Int32 idx ] { get { return _flags[ idx ]; } }

        public override bool GetWriteCopy()
        {
            return true;
        }

        public void Flush()
        {
            foreach (OptionFlagDefinition flag in _flags)
            {
                flag.Flush();
            }
        }
	}
}
