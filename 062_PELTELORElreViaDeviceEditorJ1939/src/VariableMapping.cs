namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    /// <summary>
    /// A variable mapped to a signal's I/O channel, kept while the channel parameters are rebuilt.
    /// </summary>
    public class VariableMapping
    {
        public string sVarName;
        public bool bCreateNewVariable;
    }
}
