namespace PELTELOR.ElreVia.VisualObject
{
    using System;

    /// <summary>
    /// Represents the interface for the providers that convert the visu language model to the current language model.
    /// </summary>
    internal interface ILanguageModelConverter
    {
        /// <summary>
        /// Determines whether the provider must converter instances of the given language model version.
        /// </summary>
        /// <param name="iLmmVersionLoaded">The language model version.</param>
        /// <returns><c>true</c> if the provider will convert instances of the given language model version; otherwise <c>false</c>.</returns>
        bool HaveToConvert(Int32 iLmmVersionLoaded);

        /// <summary>
        /// Converts the language model.
        /// </summary>
        /// <param name="ut">The conversion utility that allows access to all necessary information.</param>
        void ConvertLanguageModel(ConversionUtility ut);

        /// <summary>
        /// Gets the version that the language model has after the conversion.
        /// </summary>
        /// <value>The version after conversion.</value>
        Int32 VersionAfterConversion { get; }
    }
}
