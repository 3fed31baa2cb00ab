/*
 * Collects the complex-input types known to the language model and describes them for the
 * visualization repository. GetAvailableInputs walks every signature of every precompile context
 * and wraps each one marked ComplexInput. Each wrapper's constructor immediately reads all
 * non-internal methods through ILanguageModelManager4, together with their attributes, parameters
 * and checked event sink names. Every wrapper is therefore fully built when it is returned. Any
 * exception thrown while a wrapper is built ends the whole collection.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    internal class VisualElementInputSignatureWrapper
    {
        private ISignature _signInput;
        private VisualElementInputMethod[] _eventMethods;

        /// <summary>
        /// The signature must implement ISignature2, because method lookup and the casts below
        /// depend on it. All methods are read once, here, and Methods only returns that cached
        /// array.
        /// </summary>
        public VisualElementInputSignatureWrapper(ISignature signInput)
        {
            if (signInput == null)
                throw new ArgumentNullException("signInput");
            // need the extened interface to read the used macros.
            if (!(signInput is ISignature2))
                throw new NotSupportedException("ISignature2");

            _signInput = signInput;

            // creates the method.
            FillEventMethods();
        }

        /// <summary>
        /// This checks the same attribute that GetAvailableInputs filters on, so wrappers created
        /// there always report true.
        /// </summary>
        public bool Valid
        {
            get { return _signInput.HasAttribute("ComplexInput"); }
        }
        

        /// <summary>
        /// Falls back to the signature's original type name when no Name attribute is set.
        /// Description and Category fall back to an empty string instead.
        /// </summary>
        public string Name
        {
            get
            {
                if (_signInput.HasAttribute("Name"))
                    return _signInput.GetAttributeValue("Name");
                else
                    return TypeName;
            }
        }

        public string Description
        {
            get
            {
                if (_signInput.HasAttribute("Description"))
                    return _signInput.GetAttributeValue("Description");

                return string.Empty;
            }
        }

        public string Category
        {
            get
            {
                if (_signInput.HasAttribute("Category"))
                    return _signInput.GetAttributeValue("Category");

                return string.Empty;
            }
        }

        public ISignature Signature
        {
            get
            {
                return _signInput;
            }
        }

        public string Library
        {
            get { return _signInput.LibraryPath; }
        }

        public string TypeName
        {
            get { return _signInput.OrgName; }
        }

        public VisualElementInputMethod[] Methods
        {
            get { return _eventMethods; }
        }

        /// <summary>
        /// Requires ILanguageModelManager4 and throws NotSupportedException without it. Methods
        /// marked Internal are left out, and every other method becomes one
        /// VisualElementInputMethod with its attributes and classified variables.
        /// </summary>
        private void FillEventMethods()
        {
            // add the methods.
            ILanguageModelManager4 mgr = SystemInstances.LanguageModelMgr as ILanguageModelManager4;
            if (mgr == null)
                throw new NotSupportedException("IlanguageModelManager4");
            ISignature2[] methods = mgr.GetAllMethods((ISignature2)this._signInput);
            // now get the event sinks from includes "EventSink2".
            List<VisualElementInputMethod> methodList = new List<VisualElementInputMethod>();
            foreach (ISignature2 method in methods)
            {
                // do not search for methods declared as internal
                if (method.HasAttribute("Internal"))
                    continue;

                // Attribute values that are null are stored as empty strings, so consumers never
                // see a null value in the table.
                Hashtable prop = new Hashtable();
                // copy all properties
                foreach (string stProp in method.Attributes)
                {
                    string value = method.GetAttributeValue(stProp);
                    if (value == null)
                        value = string.Empty;
                    prop.Add(stProp, value);
                }

                // Only methods that declare EventSink2 are checked. An unsupported sink name
                // throws, which aborts the whole wrapper construction.
                if (method.HasAttribute("EventSink2"))
                {
                    string stEventSink = method.GetAttributeValue("EventSink2");
                    // check eventsink valid
                    CheckValidEventSink(stEventSink);
                }

                methodList.Add(new VisualElementInputMethod(method.OrgName
                    , GetVariables(method), prop));
            }

            // fill the local array.
            _eventMethods = methodList.ToArray();
        }

        /// <summary>
        /// Variables whose kind cannot be classified are left out. Each kept variable carries its
        /// name, its original type text, its kind and its attributes, with null values turned into
        /// empty strings.
        /// </summary>
        private VisualElementInputVariable[] GetVariables(ISignature2 sign)
        {
            Debug.Assert(sign != null);

            List<VisualElementInputVariable> vars = new List<VisualElementInputVariable>();
            foreach (IVariable v in Utilities.GetAllVariables(sign))
            {
                Operator varType = this.GetVariableType(v);
                if (varType != Operator.Unknown)
                {                    
                    Hashtable prop = new Hashtable();
                    foreach (string stProp in v.Attributes)
                    {
                        string value = v.GetAttributeValue(stProp);
                        if (value == null)
                            value = string.Empty;
                        prop.Add(stProp, value);
                    }
                    vars.Add(new VisualElementInputVariable(v.OrgName, v.OriginalType.ToString(), varType, prop));
                }
            }

            return vars.ToArray();
        }

        /// <summary>
        /// The flags are tested in a fixed order: Input, then InOut, then Output, then Local. A
        /// variable with several flags gets the first one that matches, and a variable with none
        /// gets Unknown.
        /// </summary>
        private Operator GetVariableType(IVariable var)
        {            
            if (var.HasFlag(VarFlag.Input))
            {
                return Operator.Input;
            }
            else if (var.HasFlag(VarFlag.InOut))
            {
                return Operator.InOut;
            }
            else if (var.HasFlag(VarFlag.Output))
            {
                return Operator.Output;
            }
            else if (var.HasFlag(VarFlag.Local))
            {
                return Operator.Local;
            }
            else
            {
                return Operator.Unknown;
            }
        }

        /// <summary>
        /// Accepts only the eight mouse and dialog sink names listed below, compared
        /// case-insensitively. Anything else raises a plain Exception whose message is built from
        /// the localized pattern.
        /// </summary>
        private void CheckValidEventSink(string stEventSink)
        {
            if (String.Compare(stEventSink, "OnMouseDown", StringComparison.OrdinalIgnoreCase) != 0
            && String.Compare(stEventSink, "OnMouseUp", StringComparison.OrdinalIgnoreCase) != 0
            && String.Compare(stEventSink, "OnMouseMove", StringComparison.OrdinalIgnoreCase) != 0
            && String.Compare(stEventSink, "OnMouseEnter", StringComparison.OrdinalIgnoreCase) != 0
            && String.Compare(stEventSink, "OnMouseLeave", StringComparison.OrdinalIgnoreCase) != 0
            && String.Compare(stEventSink, "OnMouseDblClick", StringComparison.OrdinalIgnoreCase) != 0
            && String.Compare(stEventSink, "OnMouseClick", StringComparison.OrdinalIgnoreCase) != 0
            && String.Compare(stEventSink, "OnDialogClosed", StringComparison.OrdinalIgnoreCase) != 0
            )
            {
                throw new Exception(string.Format(Strings.Error_EventSinkNotSupported_Pattern,
                    stEventSink));
            }

        }
    }

    internal class ComplexInputSignatureColletor
    {
        public ComplexInputSignatureColletor()
        {
            
        }


        /// <summary>
        /// Returns an empty array when no signature qualifies. The order of the results follows the
        /// contexts and their signature lists.
        /// </summary>
        public static VisualElementInputSignatureWrapper[] GetAvailableInputs()
        {
            ArrayList ret = new ArrayList();
            IPreCompileContext[] contexts = SystemInstances.LanguageModelMgr.AllPreCompileContexts(false, true);            
            foreach (IPreCompileContext context in contexts)
            {                                
                ISignature[] signs = context.AllSignatures;
                foreach (ISignature sign in signs)
                {
                    // only analyser based complex input considered
                    if (sign.HasAttribute("ComplexInput"))
                    {
                        VisualElementInputSignatureWrapper wrapper = new VisualElementInputSignatureWrapper(sign);
                        // add valid wrappers only
                        if (wrapper.Valid)
                        {
                            ret.Add(wrapper);
                        }
                    }
                }
            }

            VisualElementInputSignatureWrapper[] ret2 = new VisualElementInputSignatureWrapper[ret.Count];
            ret.CopyTo(ret2);
            return ret2;
        }
    }
}
