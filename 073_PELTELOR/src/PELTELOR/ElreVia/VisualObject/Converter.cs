using System;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Exception thrown if conversion failed
    /// </summary>
    class ConversionFailedException : Exception
    {


        public ConversionFailedException() : base() { }
        public ConversionFailedException(string stMsg) : base(stMsg) { }
        public ConversionFailedException(string stMsg, System.Exception exInner)
            : base(stMsg, exInner)
        {

        }

        /// <summary>
        /// Built from a localised heading, then the reason if the base message is not empty, then
        /// the full inner exception text.
        /// </summary>
        public override string Message
        {
            get
            {
                string stResult = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "VisualizationConversionFailed");
                string str = base.Message;
                if (str != null && str.Length > 0)
                    stResult += String.Format("\n{0}\n{1}", SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Reason"), str);
                if (InnerException != null)
                    stResult += String.Format("\n{0}\n{1}",
                        SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CausingException"),
                        InnerException.ToString());
                return stResult;
            }
        }    
    }

    
    /// <summary>
    /// Converter to paste missing method SetVisuFlagsInternal into VisualizationFb
    /// </summary>
    [TypeGuid("{1DDF30C9-06B1-4153-81CE-200F692474A1}")]
    class AddSetVisuFlagsInternalConverter : ILanguageModelConverter
    {
        /// <summary>
        /// The method prototype used to paste
        /// </summary>
        const string METHODPROTOTYPE = "METHOD SetVisuFlagsInternal : BOOL\r\n" +
                                        "VAR_INPUT\r\n" +
                                        "\tdwFlags : DWORD;\r\n" +
                                        "\tdwParam : DWORD;\r\n" +
                                        "END_VAR\r\n";        
        /// <summary>
        /// name of the added method
        /// </summary>
        const string METHODNAME = "SetVisuFlagsInternal";
        /// <summary>
        /// Adds an empty SetVisuFlagsInternal method to the VisualizationFb if it is missing
        /// </summary>
        public void ConvertLanguageModel(ConversionUtility ut)
        {                        
            // The method is only added when it is missing, so running again on a model that has it
            // changes nothing.
            if (!ut.HasMethod(ut.VisuFb, METHODNAME))
            {
                // Insert function
                ut.AddEmptyMethod(ut.VisuFb, METHODNAME, METHODPROTOTYPE);
            }
        }
        /// <summary>
        /// Version Id of the LanguageModel, the first version is  0
        /// </summary>
        public int VersionAfterConversion
        {
            // Each converter runs only for models whose loaded version is below this value. The
            // converters here use 2, 3, 4 and 5.
            get { return 2; }
        }
        /// <summary>
        /// Checks if the version in the lmm is smaller then the one of this converter
        /// </summary>
        /// <param name="iLmmVersionLoaded">version of the LanguageModel</param>
        /// <returns>true if iLmmVersionLoaded is smaller the version of this converter</returns>
        public bool HaveToConvert(int iLmmVersionLoaded)
        {
            // Example: a model loaded at version 1 is converted; one loaded at version 2 or above
            // is not.
            return iLmmVersionLoaded < this.VersionAfterConversion;
        }
    }
    
    /// <summary>
    /// Converter to paste missing method GetNamespace into VisualizationFb
    /// </summary>
    [TypeGuid("{A9D05641-B515-4f89-B4C2-14DFB4558149}")]
    class AddGetNamespaceConverter : ILanguageModelConverter
    {
        /// <summary>
        /// The method prototype used to paste
        /// </summary>
        const string METHODPROTOTYPE = "METHOD GetNamespace : POINTER TO STRING\r\n" +
                                        "VAR_INPUT\r\n" +
                                        "END_VAR\r\n";
        /// <summary>
        /// name of the added method
        /// </summary>
        const string METHODNAME = "GetNamespace";
        /// <summary>
        /// Adds a GetNamespace method returning an empty string to the VisualizationFb if it is missing
        /// </summary>
        public void ConvertLanguageModel(ConversionUtility ut)
        {            
            // The added body assigns VISU_P_EMPTYSTRING as the method's return value.
            if (!ut.HasMethod(ut.VisuFb, METHODNAME))
            {
                // Insert function
                ut.AddMethod(ut.VisuFb, METHODNAME, METHODPROTOTYPE, String.Format("{0} := VISU_P_EMPTYSTRING;", METHODNAME));
            }
        }
        /// <summary>
        /// Version Id of the LanguageModel, the first version is  0
        /// </summary>
        public int VersionAfterConversion
        {
            get { return 3; }
        }
        /// <summary>
        /// Checks if the version in the lmm is smaller then the one of this converter
        /// </summary>
        /// <param name="iLmmVersionLoaded">version of the LanguageModel</param>
        /// <returns>true if iLmmVersionLoaded is smaller the version of this converter</returns>
        public bool HaveToConvert(int iLmmVersionLoaded)
        {
            return iLmmVersionLoaded < this.VersionAfterConversion;
        }
    }
    
    /// <summary>
    /// Converter to add ElementInfo and remove GetClientEntriesCount from VisualizationFb
    /// </summary>
    [TypeGuid("{0362D473-812D-4000-9B32-E7ED83945EAB}")]
    class AddElementInfoRemoveGetClientEntriesDataConverter : ILanguageModelConverter
    {
        /// <summary>
        /// The method prototype for added method
        /// </summary>
        const string METHODPROTOTYPE = "METHOD ElementInfo : INT\r\n" +
                                        "VAR_INPUT\r\n" +
                                        "\tpData : POINTER TO Visu_StructElementInfo;\r\n" +
                                        "END_VAR\r\n";
        /// <summary>
        /// added method is replacing this method
        /// </summary>
        const string METHODNAME = "ElementInfo";
        /// <summary>
        /// removed method, which is replaced by the added method
        /// </summary>
        const string METHODNAMETOREMOVE = "GetClientEntriesCount";
        
        /// <summary>
        /// Version Id of the LanguageModel, the first version is  0
        /// </summary>
        public int VersionAfterConversion
        {
            get { return 4; }
        }
        /// <summary>
        /// Checks if the version in the lmm is smaller then the one of this converter
        /// </summary>
        /// <param name="iLmmVersionLoaded">version of the LanguageModel</param>
        /// <returns>true if iLmmVersionLoaded is smaller the version of this converter</returns>
        public bool HaveToConvert(int iLmmVersionLoaded)
        {
            return iLmmVersionLoaded < this.VersionAfterConversion;
        }      
       
        public void ConvertLanguageModel(ConversionUtility ut)
        {
            // Unlike the version 2 and 3 converters, this one does not check HasMethod first; it
            // removes the old method and then adds ElementInfo.
            ut.RemoveMethod(ut.VisuFb, METHODNAMETOREMOVE);
            ut.AddEmptyMethod(ut.VisuFb, METHODNAME, METHODPROTOTYPE);
        }
    }    
    
    /// <summary>
    /// Converter to add GetName to VisualizationFb
    /// </summary>
    [TypeGuid("{A74EBEBC-EBF3-49D8-864C-C97273806D99}")]
    class AddGetNameConverter : ILanguageModelConverter
    {
        /// <summary>
        /// The method prototype for added method
        /// </summary>
        const string METHODPROTOTYPE = "METHOD GetName : STRING\r\n" +
                                        "VAR_INPUT\r\n" +
                                        "\tbFullName : BOOL;\r\n" +
                                        "END_VAR\r\n";

        /// <summary>
        /// The method body pattern for added method
        /// </summary>
        const string METHODBODY_PATTERN = "GetName := '{0}';\t// we do not know it better during the conversion";

        /// <summary>
        /// name of the added method
        /// </summary>
        const string METHODNAME = "GetName";
        
        /// <summary>
        /// Checks if the version in the lmm is smaller then the one of this converter
        /// </summary>
        /// <param name="iLmmVersionLoaded">version of the LanguageModel</param>
        /// <returns>true if iLmmVersionLoaded is smaller the version of this converter</returns>
        public bool HaveToConvert(int iLmmVersionLoaded)
        {
            return iLmmVersionLoaded < this.VersionAfterConversion;
        }       
        /// <summary>
        /// Adds a GetName method returning the VisualizationFb name to the VisualizationFb
        /// </summary>
        public void ConvertLanguageModel(ConversionUtility ut)
        {            
            // The body returns the string form of ut.VisuFb, whatever the value of bFullName, and
            // is added without a HasMethod check.
            ut.AddMethod(ut.VisuFb, METHODNAME, METHODPROTOTYPE, String.Format(METHODBODY_PATTERN, ut.VisuFb));
        }
        /// <summary>
        /// Version Id of the LanguageModel, the first version is  0
        /// </summary>
        public int VersionAfterConversion
        {
            get { return 5; }
        }
    }        

}
