// Part of the stand-in for the platform: what the language model manager looks for at a source position.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public enum WhatToFind
    {
        /// <summary>The expression (statement) at the position.</summary>
        WhatExpression,
        FindExpression = WhatExpression,
        EXPRESSION = WhatExpression,
        FIND_LOCATED_EXPRESSION = WhatExpression,
        /// <summary>The identifier at the position, whose identifier infos the caller asks for next.</summary>
        IdentifierInfos = WhatExpression,
        /// <summary>The identifier at the position (the word there, where the position has no length).</summary>
        IDENTIFIER = WhatExpression + 1
    }
}
