/*
 * Copies array bounds and the array variable from a visualization element's configuration into its
 * IEC element when the element is called with flags 0. On that call it resolves the configured
 * visual element once, reads the start index, end index and array variable members, and hands them
 * over through IGenericAccess.SetValuesGeneric as a table keyed by numeric member identifiers.
 * Initialize(IComplexElementCallInitializeParameters) has to run first, since both the lookup and
 * error reporting read the stored parameters.
 */
namespace PELTELOR.ElreVia.VisuElementImplementationExtensions
{
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.VisualElem;
    using PELTELOR.ElreVia.VisuGenerated;
    using System.Collections;

    [TypeGuid("{13E6DA2F-EB3C-43b0-9C84-D75D02C68711}")]
    public sealed class ArrayComplexElementCall :
        IComplexElementCall,
        IComplexElementCallInitialized
    {
        public const string ARRAY_START_INDEX_MEMBER = "m_DataArrayType.iStartIndex";
        public const string ARRAY_END_INDEX_MEMBER = "m_DataArrayType.iEndIndex";
        public const string ARRAY_VAR_AS_STRING = "m_DataArrayVarName";

        /// <summary>
        /// Numeric keys under which the values are placed in the table passed to SetValuesGeneric.
        /// </summary>
        private static readonly long ARRAY_VARIABLE;
        private static readonly long STARTINDEX_MEMBER;
        private static readonly long ENDINDEX_MEMBER;

        static ArrayComplexElementCall()
        {
            ARRAY_VARIABLE = 2700714660;
            STARTINDEX_MEMBER = 3474540816;
            ENDINDEX_MEMBER = 48782508;
        }
        private IComplexElementCallInitializeParameters _initParams;
        private bool _bInitialized;
        private IVisualElem _visualElem;

        /// <summary>
        /// Set vis elem Implementation dependent values to the ct element.
        /// </summary>
        public bool ElementCall(IVisualElementIEC pVisElement, IVisualisationIEC parentVis, long dwFlags, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
        {
            // Only a call with flags 0 does any work; every call returns true.
            if (dwFlags == 0)
            {
                this.Initialize(pVisElement);
                if (_visualElem is IVisualElem5 &&
                    pVisElement is IVisualElementIECGenericAccess)
                {
                    bool bSuccess = true;
                    IVisualElem5 visElem = (IVisualElem5)_visualElem;
                    int iStartIndex = 0;
                    int iEndIndex = 0;

                    IVisualElemMember member = visElem.GetVisualElemMember(ARRAY_START_INDEX_MEMBER);
                    // Once a member is missing, later members are not read, and any index not read
                    // stays 0 but is still written.
                    bSuccess = bSuccess && member != null;
                    if (bSuccess)
                    {
                        // The cast unboxes, so the member value has to be a boxed int or an
                        // InvalidCastException is raised.
                        iStartIndex = (int)member.Value;
                    }
                    member = visElem.GetVisualElemMember(ARRAY_END_INDEX_MEMBER);
                    bSuccess = bSuccess && member != null;
                    if (bSuccess)
                    {
                        iEndIndex = (int)member.Value;
                    }

                    IGenericAccess targetElemAsGenericAccess = pVisElement as IGenericAccess;
                    Hashtable values = new Hashtable();
                    values.Add(STARTINDEX_MEMBER, iStartIndex);
                    values.Add(ENDINDEX_MEMBER, iEndIndex);
                    
                    // The array variable is optional: without the member its key is left out of
                    // the table rather than written as null.
                    IVisualElemMember varMember = visElem.GetVisualElemMember(ARRAY_VAR_AS_STRING);
                    if (varMember != null)
                    {
                        values.Add(ARRAY_VARIABLE, varMember.Value);
                    }
                    targetElemAsGenericAccess.SetValuesGeneric(values);
                }
            }
            return true;
        }

        /// <summary>
        /// Set vis elem Implementation dependent values to the ct element.
        /// </summary>
        public bool ElementCall(IVisualElementIEC pVisElement, IVisualisationIEC parentVis, object callParams, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
        {
            return true;
        }

        /// <summary>
        /// Call immediately after creating instance.
        /// </summary>
        /// <param name="initParams"></param>
        public void Initialize(IComplexElementCallInitializeParameters initParams)
        {
            _initParams = initParams;
        }

        public void PreprocessDynamicArray(ref object[] array)
        {
        }

        /// <summary>
        /// Runs its body once per instance; the flag is set even when no visualization data is
        /// present, so _visualElem then stays null and ElementCall skips the transfer from then on.
        /// </summary>
        private void Initialize(IVisualElementIEC visualElementIEC)
        {
            if (!_bInitialized)
            {
                if (_initParams.VisualizationData != null)
                {
                    IVisualizationData visData = _initParams.VisualizationData;
                    _visualElem = visData.GetVisualElem(visualElementIEC);
                }
                _bInitialized = true;
            }
        }

        /// <summary>
        /// Null or empty messages are dropped; others are reported through the message manager with
        /// the stored source position.
        /// </summary>
        private void AddError(string stErrorMsg)
        {
            if (!string.IsNullOrEmpty(stErrorMsg))
            {
                _initParams.VisuMessageManager.AddError(stErrorMsg, _initParams.SourcePosition);
            }
        }
    }
}
