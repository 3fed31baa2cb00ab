#region Using Directives

using PELTELOR.ElreVia.UnitConversionEditor.ConversionTable;
#endregion

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls.TypeSwitchable
{
    #region Delegates

    /// <summary> Delegate SwitchableTypeEventHandler <br></br>
    ///  used for events of type SwitchableConversionNode
    /// </summary>
    public delegate void SwitchableTypeEventHandler(SwitchableConversionNode node);

    /// <summary> Delegate SwitchableTypeNameEventHandler <br></br>
    ///  used for events of type Name
    /// </summary>
    public delegate void SwitchableTypeNameEventHandler(SwitchableConversionNode node, int EntryId);

    #endregion
}
