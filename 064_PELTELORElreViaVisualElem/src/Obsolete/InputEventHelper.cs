/*
 * Builds, once in the constructor, a table from input event name to method name for a visual
 * element. It fills the table from every sub-signature of VisuFbInputBase that carries an
 * InputEvent attribute. AvailableEvents and MethodFromEvent only read this table. The table stays
 * empty when the element has no configurable inputs or the root signature is not found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SystemInstances = PELTELOR.ElreVia.Core.SystemInstances;
using VisualElemStrings = PELTELOR.ElreVia.VisualElem.Strings;

namespace PELTELOR.ElreVia.VisualElem.Obsolete
{
    class InputEventHelper : PELTELOR.ElreVia.VisualElem.InputEventHelper
    {
        private IVisualElem _visualelem;
        /// <summary>
        /// Keyed by event name. A later signature with the same event replaces the method recorded
        /// for an earlier one.
        /// </summary>
        private Hashtable _htEventMethods = new Hashtable();

        public InputEventHelper(IVisualElem elem)
            : base(elem)
        {
            if (elem == null)
                throw new System.ArgumentNullException("elem");
            _visualelem = elem;
            FillEventList();
        }

        public override System.Collections.Generic.IEnumerable<InputEventInfo> AvailableEvents
        {
            get 
            {
                List<InputEventInfo> list = new List<InputEventInfo>();
                foreach (String eventName in _htEventMethods.Keys)
                {
                    // Only the event name is filled in; the other two arguments are null.
                    list.Add(new InputEventInfo(eventName, null, null));
                }
                return list;
            }
        }

        public override string MethodFromEvent(string stEvent)
        {
            // Hashtable returns null for an event that is not in the table.
            return (string)_htEventMethods[stEvent];
        }

        private void FillEventList()
        {
            if (InputInformationTool.Singleton.HasConfigurableInputs(_visualelem))
            {
                Core.LanguageModel.ISignature rootSig = LanguageModelUtilities.FindSignatureGlobally("VisuFbInputBase");
                if (rootSig != null)
                {
                    Core.LanguageModel.ISignature[] sigs = LanguageModelUtilities.GetAllSubSignatures(rootSig);
                    foreach (Core.LanguageModel.ISignature sig in sigs)
                    {
                        if (sig.HasAttribute("InputEvent"))
                        {
                            string stEvent = sig.GetAttributeValue("InputEvent");
                            string stMethod = sig.Name;
                            // A missing or empty InputEvent value falls back to the method name as
                            // the event name.
                            if ((stEvent == null) || (stEvent.Length == 0))
                                stEvent = stMethod;
                            _htEventMethods[stEvent] = stMethod;
                        }
                    }
                }
            }
        }

    }
}
