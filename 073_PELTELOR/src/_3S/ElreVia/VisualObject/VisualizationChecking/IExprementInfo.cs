namespace PELTELOR.ElreVia.VisualObject.VisualizationChecking
{
    using System;
    using PELTELOR.ElreVia.Core.LanguageModel;

    /// <summary>
    /// Represents the interface to an item of an expression.
    /// </summary>
    internal interface IExprementInfo
    {
        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <value>The position.</value>
        Int64 Position { get; }

        /// <summary>
        /// Gets the length of the position.
        /// </summary>
        /// <value>The length of the position.</value>
        Int16 PositionLength { get; }

        /// <summary>
        /// Gets the expression.
        /// </summary>
        /// <value>The expression.</value>
        String Exprement { get;  }

        /// <summary>
        /// Gets a value indicating whether this this represents whole statement or only an element of
        /// a statement is considered by the statement.
        /// </summary>
        /// <value><c>true</c> if this instance is a statement; otherwise, <c>false</c>.</value>
        Boolean IsStatement { get;  }

        /// <summary>
        /// Gets the visualization expression context.
        /// </summary>
        /// <value>Visualization expression context.</value>
        IVisualizationExprementContext ExprementContext { get; }
    }
}
