namespace PELTELOR.ElreVia.VisualObject
{
    using System;
    using System.Collections.Generic;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.VisualObject.CodeGeneration;

    /// <summary>
    /// Represents the interface for providers of structured (visualization) parsing messages.
    /// </summary>
    internal interface IParsingMessagesProvider
    {
        /// <summary>
        /// Gets the enumeration of textual message provider statements.
        /// <para>These statements don't contain any information about the line and column that are associated with the 
        /// visualization element whose code has been parsed.</para>
        /// </summary>
        /// <value>The text message statements.</value>
        IEnumerable<String> TextualMessageStatements { get; }

        /// <summary>
        /// Gets the enumeration of messages as statements. These statements have all information of line, column and
        /// length as well as the tree of instances that created this message.
        /// </summary>
        /// <param name="lmHelp">Helper object with some language model services.</param>
        /// <returns>Enumeration of all messages from the creating provider as statements.</returns>
        IEnumerable<IStatement> MessageStatements(LanguageModelHelper lmHelp);
    }
}
