namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
    internal abstract class OriginalDataSourceTypeGenerator
    {
        /// <summary>
        /// Attribut zum kennzeichnen von Typen deren Originalbezeichung durch den Compiler in der DataTextTable beibehalten werden muessen
        /// - z.B. ALARM_MAN_CLASS_STRUCT (verhindert Probleme in Norwegie)
        /// </summary>
        protected string OriginalDataSourceTypeAttribute
        {
            get
            {
                string stOriginalDataSourceType = string.Empty;
                // Below compiler 3.5.1 the result is an empty string, so callers can concatenate
                // it unconditionally.
                if (CompilerVersions.GE_V35_1)
                {
                    // Doubled braces come out of Format as literal ones, giving {attribute
                    // 'OriginalDataSourceType' := 'original'}.
                    stOriginalDataSourceType = string.Format("{{attribute '{0}' := 'original'}}", "OriginalDataSourceType");
                }
                return stOriginalDataSourceType;
            }
        }

         /// <summary>
        /// Attribut zum kennzeichnen von DUTs die nicht im Variablenkonfiguration-Dialog angezeigt werden sollen 
        /// </summary>
        protected string DataSourceHiddenItemAttribute
        {
            get 
            {
                string stDataSourceHiddenItem = string.Empty;
                if (CompilerVersions.GE_V35_1)
                {
                    // This yields {attribute 'DataSourceHiddenItem'}, or an empty string below
                    // compiler 3.5.1.
                    stDataSourceHiddenItem = string.Format("{{attribute '{0}'}}", "DataSourceHiddenItem");
                }
                return stDataSourceHiddenItem;
            }
        }

        protected OriginalDataSourceTypeGenerator()
        {
        }
    }
}
