namespace PELTELOR.ElreVia.DeviceEditorSercos3 {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class strings {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal strings() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.DeviceEditorSercos3.strings", typeof(strings).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string DeleteLine {
            get {
                return ResourceManager.GetString("DeleteLine", resourceCulture);
            }
        }

        internal static string InitPhase2 {
            get {
                return ResourceManager.GetString("InitPhase2", resourceCulture);
            }
        }

        internal static string InitPhase3 {
            get {
                return ResourceManager.GetString("InitPhase3", resourceCulture);
            }
        }

        internal static string InitPhase4 {
            get {
                return ResourceManager.GetString("InitPhase4", resourceCulture);
            }
        }

        internal static string MoveNotAllowed {
            get {
                return ResourceManager.GetString("MoveNotAllowed", resourceCulture);
            }
        }

        internal static string Sercos3ModulInitPageName {
            get {
                return ResourceManager.GetString("Sercos3ModulInitPageName", resourceCulture);
            }
        }

        internal static string Sercos3ModulPageName {
            get {
                return ResourceManager.GetString("Sercos3ModulPageName", resourceCulture);
            }
        }

        internal static string Sercos3ModulRealTimeDataPageName {
            get {
                return ResourceManager.GetString("Sercos3ModulRealTimeDataPageName", resourceCulture);
            }
        }

        internal static string Sercos3ModulRealTimeDrivePageName {
            get {
                return ResourceManager.GetString("Sercos3ModulRealTimeDrivePageName", resourceCulture);
            }
        }

        internal static string Sercos3ModulSafetyPageName {
            get {
                return ResourceManager.GetString("Sercos3ModulSafetyPageName", resourceCulture);
            }
        }

        internal static string Sercos3IOMappingSafetyPageName {
            get {
                return ResourceManager.GetString("Sercos3IOMappingSafetyPageName", resourceCulture);
            }
        }

        internal static string Sercos3CCPageName {
            get {
                return ResourceManager.GetString("Sercos3CCPageName", resourceCulture);
            }
        }

        internal static string TreetableCCConsumerName {
            get {
                return ResourceManager.GetString("TreetableCCConsumerName", resourceCulture);
            }
        }

        internal static string TreetableCCIDN {
            get {
                return ResourceManager.GetString("TreetableCCIDN", resourceCulture);
            }
        }

        internal static string TreetableCCName {
            get {
                return ResourceManager.GetString("TreetableCCName", resourceCulture);
            }
        }

        internal static string TreetableCCProducerName {
            get {
                return ResourceManager.GetString("TreetableCCProducerName", resourceCulture);
            }
        }

        internal static string TreetableColumnDefault {
            get {
                return ResourceManager.GetString("TreetableColumnDefault", resourceCulture);
            }
        }

        internal static string TreetableColumnName {
            get {
                return ResourceManager.GetString("TreetableColumnName", resourceCulture);
            }
        }

        internal static string TreetableColumnType {
            get {
                return ResourceManager.GetString("TreetableColumnType", resourceCulture);
            }
        }

        internal static string TreetableColumnValue {
            get {
                return ResourceManager.GetString("TreetableColumnValue", resourceCulture);
            }
        }

        internal static string TreetableColumnIDN {
            get {
                return ResourceManager.GetString("TreetableColumnIDN", resourceCulture);
            }
        }

        internal static string TreetableColumnAbortIfError {
            get {
                return ResourceManager.GetString("TreetableColumnAbortIfError", resourceCulture);
            }
        }

        internal static string TreetableColumnGotoIfError {
            get {
                return ResourceManager.GetString("TreetableColumnGotoIfError", resourceCulture);
            }
        }

        internal static string IDNSelectTitle {
            get {
                return ResourceManager.GetString("IDNSelectTitle", resourceCulture);
            }
        }

        internal static string IDNSelectDirectory {
            get {
                return ResourceManager.GetString("IDNSelectDirectory", resourceCulture);
            }
        }

        internal static string IDNSelectIDN {
            get {
                return ResourceManager.GetString("IDNSelectIDN", resourceCulture);
            }
        }

        internal static string IDNSelectValue {
            get {
                return ResourceManager.GetString("IDNSelectValue", resourceCulture);
            }
        }

        internal static string InvalidIDN {
            get {
                return ResourceManager.GetString("InvalidIDN", resourceCulture);
            }
        }
    }
}
