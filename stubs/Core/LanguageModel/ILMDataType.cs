// Part of the stand-in for the platform: a data type (structure, enumeration) of a structured language model.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ILMDataType
    {
        /// <summary>The declaration of the type.</summary>
        ISequenceStatement Interface { get; set; }

        bool InhibitOnlineChange { get; set; }
    }
}
