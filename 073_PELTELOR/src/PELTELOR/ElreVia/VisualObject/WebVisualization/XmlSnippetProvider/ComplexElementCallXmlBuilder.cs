/*
 * Recognizes complex element calls and writes XML attributes naming the implementing class.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.VisuGenerated;

namespace PELTELOR.ElreVia.VisualObject.WebVisualization.XmlSnippetProvider
{
    internal sealed class ComplexElementCallXmlBuilder : AbstractXmlSnippetProvider, IComplexElementCallProcessorDelegate
    {
        private String _stImplementingClassName;

        /// <summary>
        /// On a match, obj is replaced by a new builder holding the full name of the runtime type,
        /// which AppendXmlAttributes writes later. This instance stays unchanged, and other objects
        /// are left as they were.
        /// </summary>
        public Boolean IsValidInstance(ref Object obj)
        {
            if (obj is IComplexElementCall)
            {
                ComplexElementCallXmlBuilder celcxmlb = new ComplexElementCallXmlBuilder();
                celcxmlb._stImplementingClassName = obj.GetType().ToString();
                obj = celcxmlb;

                return true;
            }
            return false;
        }

        public override void AppendXmlAttributes(System.Xml.XmlTextWriter xmlwriter)
        {
            xmlwriter.WriteAttributeString("TypeNode", "IBasicTypeNode");
            xmlwriter.WriteAttributeString("IComplexElementCall", _stImplementingClassName);
        }
    }
}
