/*
 * Wraps a meta object stub as an icon list box entry, showing the stub's name and giving the stub
 * back to callers within the assembly.
 */
using System.Drawing;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.ObjectCommands.MultipleSelectionDialog
{
    public sealed class MetaObjectStubListboxItem : IconListboxItem
    {
        private IMetaObjectStub _mos;
        
            public MetaObjectStubListboxItem(IMetaObjectStub mos, Icon icon) : base(mos, icon) 
        { 
            _mos = mos; 
        }

        public override string TextToDisplay 
        {
            get
            {
                // Shows "(null)" instead of failing when the item was built without a stub.
                if (_mos == null)
                    return "(null)";
                return _mos.Name;
            }
        }

        internal IMetaObjectStub MetaObjectStub
        {
            get
            {
                return _mos;
            }
        }
    }
}
