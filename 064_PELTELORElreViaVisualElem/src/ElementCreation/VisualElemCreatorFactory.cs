/*
 * Maps visual element type names to creator classes and builds a new creator on each request. The
 * constructor fills a name-to-type table once. CreateInstance(string) looks up a name and
 * instantiates the matching class by reflection, throwing ArgumentException for unknown names.
 * CreateInstance(IVisualElem) runs that lookup on the element's TypeName and, for generic
 * elements, fills the new creator from the existing element.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation
{
    [TypeGuid("{C089B9CC-F170-4570-8EC0-F6ACF1116D4C}")]
    sealed class VisualElemCreatorFactory : IVisualElemCreatorFactory
    {
        #region Members

        /// <summary>
        /// Keyed by the same strings the creators return from their TypeName, for example
        /// "VisuFbElemLine" for LineCreator; the keys are compared case-sensitively.
        /// </summary>
        private Dictionary<string, Type> _visualElemCreatorMappings;

        #endregion Members

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualElemCreatorFactory"/> class.
        /// </summary>
        public VisualElemCreatorFactory()
        {
            _visualElemCreatorMappings = new Dictionary<string, Type>();

            // Dictionary.Add throws on a duplicate key, so each type name can be registered only
            // once.
            _visualElemCreatorMappings.Add("VisuFbElemSimple", typeof(SimpleElemCreator));
            _visualElemCreatorMappings.Add("VisuFbElemLine", typeof(LineCreator));
            _visualElemCreatorMappings.Add("VisuFbElemButton", typeof(ButtonCreator));
            _visualElemCreatorMappings.Add("VisuFbElemPolygon", typeof(PolygonCreator));
            _visualElemCreatorMappings.Add("VisuFbElemImage", typeof(ImageCreator));
            _visualElemCreatorMappings.Add("VisuFbFrame", typeof(FrameCreator));
            _visualElemCreatorMappings.Add("VisuFbElemTextfield", typeof(TextfieldCreator));
            _visualElemCreatorMappings.Add("VisuFbElemLamp", typeof(LampCreator));
            _visualElemCreatorMappings.Add("VisuFbElemSwitch", typeof(SwitchCreator));
            _visualElemCreatorMappings.Add("VisuFbElemRotarySwitch", typeof(RotarySwitchCreator));
            _visualElemCreatorMappings.Add("VisuFbComboboxInteger", typeof(ComboboxIntegerCreator));
            _visualElemCreatorMappings.Add("VisuFbElemRuntimeTrace", typeof(RuntimeTraceCreator));
            _visualElemCreatorMappings.Add("VisuFbElemTrace", typeof(TraceCreator));
            _visualElemCreatorMappings.Add("VisuFbElemDateRangeSelector"
                , typeof(DateRangeSelectorCreator));
            _visualElemCreatorMappings.Add("VisuFbElemTimeSelector"
                , typeof(TimeSelectorCreator));
            _visualElemCreatorMappings.Add("VisuFbElemLegendDisplayer"
                , typeof(LegendDisplayerCreator));
        }

        #endregion Construction

        #region IVisualElemCreatorFactory Members

        /// <summary>
        /// Creates an creator for a new instance of a visual element.
        /// </summary>
        /// <param name="stElementTypeName">Name of the element type.</param>
        /// <returns>
        /// a creator for a visual element.
        /// </returns>
        public IVisualElemCreator CreateInstance(string stElementTypeName)
        {
            Type type = null;

            // A null name makes TryGetValue throw ArgumentNullException before the lookup.
            if (_visualElemCreatorMappings.TryGetValue(stElementTypeName, out type))
            {
                // Uses the parameterless constructor, so each call returns a fresh creator with no
                // shared state.
                return Activator.CreateInstance(type) as IVisualElemCreator;
            }

            // Reached only when the name has no mapping; the unknown name goes into the message.
            throw new ArgumentException(string.Format(Strings.InvalidVisualElementTypeName_Error
                , stElementTypeName));
        }

        /// <summary>
        /// Creates an creator for a new instance of a visual element.
        /// </summary>
        /// <param name="visualElem">The visual elem.</param>
        /// <returns>
        /// a creator for a visual element.
        /// </returns>
        public IVisualElemCreator CreateInstance(IVisualElem visualElem)
        {
            // An unmapped TypeName throws here, just as in the string overload.
            IVisualElemCreator visualElemCreator = CreateInstance(visualElem.TypeName);

            // If either check fails, the creator is returned unfilled.
            if (visualElemCreator is Elements.Common.AbstractVisualElemCreator && visualElem is GenericVisualElem)
            {
                Elements.Common.AbstractVisualElemCreator creator = visualElemCreator as Elements.Common.AbstractVisualElemCreator;
                GenericVisualElem genericVisualElem = visualElem as GenericVisualElem;

                // The source element is recorded on the creator first, and then Fill reads its
                // members into the creator.
                creator.GenericVisualElemToDuplicate = genericVisualElem;

                creator.Fill(genericVisualElem);
            }

            return visualElemCreator;
        }

        #endregion
    }
}
