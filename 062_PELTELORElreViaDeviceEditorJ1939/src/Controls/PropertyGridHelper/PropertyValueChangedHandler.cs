namespace PELTELOR.ElreVia.DeviceEditorJ1939.Controls.PropertyGridHelper
{
    /// <summary>
    /// Handles the change of a grid property's value.
    /// </summary>
    public delegate void PropertyValueChangedHandler(object sender, PropertyValueChangedArgs e);
}
