// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: the functions a DTM offers (its function
// XML read into objects): its own functions, the standard functions (by application id) and its documents.
using System.Collections.Generic;

namespace OEMFDTContainer.Runtime.Xml
{
    public class DTMFunctionXml
    {
        public DTMFunctionXml()
        {
            Functions = new List<DTMFunction>();
            StandardFunctions = new List<DTMStandardFunction>();
            RootElements = new List<DTMFunctionBaseElement>();
        }

        public List<DTMFunction> Functions { get; private set; }

        public List<DTMStandardFunction> StandardFunctions { get; private set; }

        /// <summary>The top elements of the function tree (functions and documents).</summary>
        public List<DTMFunctionBaseElement> RootElements { get; private set; }
    }

    public class DTMFunctionStatus
    {
        public DTMFunctionStatus(bool bIsEnabled, bool bIsHidden)
        {
            IsEnabled = bIsEnabled;
            IsHidden = bIsHidden;
        }

        public bool IsEnabled { get; private set; }

        public bool IsHidden { get; private set; }
    }

    public abstract class DTMFunctionBaseElement
    {
        protected DTMFunctionBaseElement(string stName, string stLabel, DTMFunctionStatus status)
        {
            Name = stName;
            Label = stLabel;
            Status = status;
        }

        public string Name { get; private set; }

        public string Label { get; private set; }

        public DTMFunctionStatus Status { get; private set; }
    }

    public abstract class DTMFunctionElement : DTMFunctionBaseElement
    {
        protected DTMFunctionElement(int nFunctionId, string stName, string stLabel, DTMFunctionStatus status, bool bHasGui, bool bIsPrintable)
            : base(stName, stLabel, status)
        {
            FunctionID = nFunctionId;
            HasGUI = bHasGui;
            IsPrintable = bIsPrintable;
        }

        public int FunctionID { get; private set; }

        /// <summary>Whether the function shows a user interface of the DTM.</summary>
        public bool HasGUI { get; private set; }

        public bool IsPrintable { get; private set; }
    }

    public class DTMFunction : DTMFunctionElement
    {
        public DTMFunction(int nFunctionId, string stName, string stLabel, DTMFunctionStatus status, bool bHasGui, bool bIsPrintable)
            : base(nFunctionId, stName, stLabel, status, bHasGui, bIsPrintable)
        {
        }
    }

    public class DTMStandardFunction : DTMFunctionElement
    {
        public DTMStandardFunction(int nFunctionId, int nApplicationId, string stName, string stLabel, DTMFunctionStatus status, bool bHasGui, bool bIsPrintable)
            : base(nFunctionId, stName, stLabel, status, bHasGui, bIsPrintable)
        {
            ApplicationID = nApplicationId;
        }

        /// <summary>The FDT application id of the standard function (configuration, online parameterization, ...).</summary>
        public int ApplicationID { get; private set; }
    }

    public class DTMDocument : DTMFunctionBaseElement
    {
        public DTMDocument(string stName, string stLabel, DTMFunctionStatus status, string stPath)
            : base(stName, stLabel, status)
        {
            Path = stPath;
        }

        public string Path { get; private set; }
    }
}
