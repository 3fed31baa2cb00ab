namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Strings
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings()
        {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.DeviceEditorSoftMotion.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string Acceleration {
            get {
                return ResourceManager.GetString("Acceleration", resourceCulture);
            }
        }

        internal static string ActValue {
            get {
                return ResourceManager.GetString("ActValue", resourceCulture);
            }
        }
        
        internal static string Address {
            get {
                return ResourceManager.GetString("Address", resourceCulture);
            }
        }
        
        internal static string BasicPageName {
            get {
                return ResourceManager.GetString("BasicPageName", resourceCulture);
            }
        }
        
        internal static string Cmd_AddSMConnector_Desc {
            get {
                return ResourceManager.GetString("Cmd_AddSMConnector_Desc", resourceCulture);
            }
        }
        
        internal static string Cmd_AddSMConnector_Name {
            get {
                return ResourceManager.GetString("Cmd_AddSMConnector_Name", resourceCulture);
            }
        }
        
        internal static string Cmd_AddSMLConnector_Desc {
            get {
                return ResourceManager.GetString("Cmd_AddSMLConnector_Desc", resourceCulture);
            }
        }
        
        internal static string Cmd_AddSMLConnector_Name {
            get {
                return ResourceManager.GetString("Cmd_AddSMLConnector_Name", resourceCulture);
            }
        }
        
        internal static string CommissioningPageName {
            get {
                return ResourceManager.GetString("CommissioningPageName", resourceCulture);
            }
        }
        
        internal static string CommunicationState_0_9 {
            get {
                return ResourceManager.GetString("CommunicationState_0_9", resourceCulture);
            }
        }
        
        internal static string CommunicationState_10_19 {
            get {
                return ResourceManager.GetString("CommunicationState_10_19", resourceCulture);
            }
        }
        
        internal static string CommunicationState_100 {
            get {
                return ResourceManager.GetString("CommunicationState_100", resourceCulture);
            }
        }
        
        internal static string CommunicationState_1000 {
            get {
                return ResourceManager.GetString("CommunicationState_1000", resourceCulture);
            }
        }
        
        internal static string CommunicationState_20_29 {
            get {
                return ResourceManager.GetString("CommunicationState_20_29", resourceCulture);
            }
        }
        
        internal static string CommunicationState_200_210 {
            get {
                return ResourceManager.GetString("CommunicationState_200_210", resourceCulture);
            }
        }
        
        internal static string CommunicationState_80_89 {
            get {
                return ResourceManager.GetString("CommunicationState_80_89", resourceCulture);
            }
        }
        
        internal static string CommunicationState_90 {
            get {
                return ResourceManager.GetString("CommunicationState_90", resourceCulture);
            }
        }
        
        internal static string CommunicationState_FFFF {
            get {
                return ResourceManager.GetString("CommunicationState_FFFF", resourceCulture);
            }
        }
        
        internal static string CommunicationState_unknown {
            get {
                return ResourceManager.GetString("CommunicationState_unknown", resourceCulture);
            }
        }
        
        internal static string CouldNotWriteASCIIFile {
            get {
                return ResourceManager.GetString("CouldNotWriteASCIIFile", resourceCulture);
            }
        }
        
        internal static string CyclicObject {
            get {
                return ResourceManager.GetString("CyclicObject", resourceCulture);
            }
        }
        
        internal static string DriverVariable {
            get {
                return ResourceManager.GetString("DriverVariable", resourceCulture);
            }
        }
        
        internal static string EncoderPageName {
            get {
                return ResourceManager.GetString("EncoderPageName", resourceCulture);
            }
        }
        
        internal static string Force {
            get {
                return ResourceManager.GetString("Force", resourceCulture);
            }
        }

        internal static string Info_Commissioning {
            get {
                return ResourceManager.GetString("Info_Commissioning", resourceCulture);
            }
        }
        
        internal static string Info_DS402 {
            get {
                return ResourceManager.GetString("Info_DS402", resourceCulture);
            }
        }
        
        internal static string InvalidNumberOfPlaces {
            get {
                return ResourceManager.GetString("InvalidNumberOfPlaces", resourceCulture);
            }
        }
        
        internal static string InvalidPeriodRatio {
            get {
                return ResourceManager.GetString("InvalidPeriodRatio", resourceCulture);
            }
        }
        
        internal static string InvalidRatio {
            get {
                return ResourceManager.GetString("InvalidRatio", resourceCulture);
            }
        }
        
        internal static string LagMode_Disable {
            get {
                return ResourceManager.GetString("LagMode_Disable", resourceCulture);
            }
        }
        
        internal static string LagMode_Enable {
            get {
                return ResourceManager.GetString("LagMode_Enable", resourceCulture);
            }
        }
        
        internal static string LagMode_Halt {
            get {
                return ResourceManager.GetString("LagMode_Halt", resourceCulture);
            }
        }
        
        internal static string LagMode_None {
            get {
                return ResourceManager.GetString("LagMode_None", resourceCulture);
            }
        }
        
        internal static string LogicPageName {
            get {
                return ResourceManager.GetString("LogicPageName", resourceCulture);
            }
        }
        
        internal static string MappedVariable {
            get {
                return ResourceManager.GetString("MappedVariable", resourceCulture);
            }
        }
        
        internal static string MaxChars15 {
            get {
                return ResourceManager.GetString("MaxChars15", resourceCulture);
            }
        }
        
        internal static string NegativeValueLessPositive {
            get {
                return ResourceManager.GetString("NegativeValueLessPositive", resourceCulture);
            }
        }
        
        internal static string NoCorrectIDValue {
            get {
                return ResourceManager.GetString("NoCorrectIDValue", resourceCulture);
            }
        }
        
        internal static string NoCorrectINT {
            get {
                return ResourceManager.GetString("NoCorrectINT", resourceCulture);
            }
        }
        
        internal static string NotCorrectLREALValue {
            get {
                return ResourceManager.GetString("NotCorrectLREALValue", resourceCulture);
            }
        }
        
        internal static string ObjectNumber {
            get {
                return ResourceManager.GetString("ObjectNumber", resourceCulture);
            }
        }
        
        internal static string PeriodNotIntegralModuleByDrive {
            get {
                return ResourceManager.GetString("PeriodNotIntegralModuleByDrive", resourceCulture);
            }
        }
        
        internal static string PeriodTimesdwRatioTechUnitsDenomNotIntegral {
            get {
                return ResourceManager.GetString("PeriodTimesdwRatioTechUnitsDenomNotIntegral", resourceCulture);
            }
        }
        
        internal static string PosControlPageName {
            get {
                return ResourceManager.GetString("PosControlPageName", resourceCulture);
            }
        }
        
        internal static string Position {
            get {
                return ResourceManager.GetString("Position", resourceCulture);
            }
        }
        
        internal static string ScalingMappingPageName {
            get {
                return ResourceManager.GetString("ScalingMappingPageName", resourceCulture);
            }
        }
        
        internal static string SetValue {
            get {
                return ResourceManager.GetString("SetValue", resourceCulture);
            }
        }
        
        internal static string SoftMotionLightPageName {
            get {
                return ResourceManager.GetString("SoftMotionLightPageName", resourceCulture);
            }
        }
        
        internal static string String1 {
            get {
                return ResourceManager.GetString("String1", resourceCulture);
            }
        }

        internal static string Torque {
            get {
                return ResourceManager.GetString("Torque", resourceCulture);
            }
        }

        internal static string Type {
            get {
                return ResourceManager.GetString("Type", resourceCulture);
            }
        }
        
        internal static string ValueMustBePositive {
            get {
                return ResourceManager.GetString("ValueMustBePositive", resourceCulture);
            }
        }
        
        internal static string ValueMustNotBeNegative {
            get {
                return ResourceManager.GetString("ValueMustNotBeNegative", resourceCulture);
            }
        }
        
        internal static string ValueMustNotBePositive {
            get {
                return ResourceManager.GetString("ValueMustNotBePositive", resourceCulture);
            }
        }
        
        internal static string ValueMustNotBeZero {
            get {
                return ResourceManager.GetString("ValueMustNotBeZero", resourceCulture);
            }
        }

        internal static string Variable {
            get {
                return ResourceManager.GetString("Variable", resourceCulture);
            }
        }
        
        internal static string Velocity {
            get {
                return ResourceManager.GetString("Velocity", resourceCulture);
            }
        }
    }
}
