#region Using Directives

using PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls.TypeSwitchable;

#endregion

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTable
{
    #region Delegates

    /// <summary> Delegate ConversionEventHandler <br></br>
    ///  used for events of type ConversionNode
    /// </summary>
    public delegate void ConversionEventHandler(ConversionTableNode node);

    /// <summary> Delegate ConversionNameEventHandler <br></br>
    ///  used for events of type Name
    /// </summary>
    public delegate void ConversionNameEventHandler(ConversionTableNode node, string name);

    #endregion
}
